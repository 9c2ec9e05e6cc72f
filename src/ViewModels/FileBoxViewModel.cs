/*
 * Drives the file box list: it asks a FileBox model for the stored files, turns the answer into
 * view models and starts the download of one file. FileBoxCommand calls FileBox.GetData with or
 * without a search text. FileBox later raises Loaded, CompleateEvent or FileSearchEvent, and each
 * handler moves to the UI thread before it touches _fileItems or the view. The list holds the
 * current files, followed by a FolderViewModel row when expired files exist; FolderClick uses that
 * row to show or hide the expired files.
 */
using Messenger.Commands;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Messenger.ViewModels
{
    /// <summary>
    /// 화일박스 목록을 보여주는 ViewModel
    /// </summary>
    public class FileBoxViewModel : ViewModelBase
    { 
        #region Fields
        private FileBoxView _fileBoxview;
        private FileBox _fileBox;
        /// <summary>
        /// Mixed list of FileItemViewModel rows and at most one trailing FolderViewModel;
        /// FolderClick depends on the folder being the last entry.
        /// </summary>
        private ObservableCollection<ViewModelBase> _fileItems;
        #endregion

        #region Properties
        /// <summary>
        /// 파일박스 조회 커맨드
        /// </summary>
        public ICommand FileBoxCommand
        {
            get;
            private set;
        }



        public ObservableCollection<ViewModelBase> FileItems
        {
            get { return _fileItems; }
            set { _fileItems = value; }
        }

        #endregion

        #region Constructors
        public FileBoxViewModel(FileBoxView fileBoxView)
        {
            _fileBoxview = fileBoxView;
            _fileItems = new ObservableCollection<ViewModelBase>();
            _fileBox = new FileBox();
            _fileBox.Loaded += OnLoaded;
            _fileBox.CompleateEvent = OnCompleateEvent;
            _fileBox.FileSearchEvent = OnFileSearchEvent;

            FileBoxCommand = new DelegateCommand<object>(GetData);
        }

        #endregion

        #region Operations

        /// <summary>
        /// A null parameter, an empty string and a non-string parameter all pass null as the search
        /// value; any other text is passed unchanged.
        /// </summary>
        private void GetData(object param)
        {
            string search = "";

            if (param != null)
            {
                search = param as string;
            }

            _fileBox.GetData("", "F", "N", null, "", search == "" ? null : search);
        }

        /// <summary>
        /// 파일박스를 조회한다.
        /// </summary>
        /// <param name="searchText"></param>
        public void FileBoxSearch(string searchText)
        {
            // Both entry points go through FileBoxCommand, so the search text reaches GetData as
            // the command parameter.
            FileBoxCommand.Execute(searchText);
        }

        public void FileBoxInit()
        {
            FileBoxCommand.Execute(null);
        }

        /// <summary>
        /// _fileItems is cleared on every load, which also drops any expanded expired rows along
        /// with the folder state.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _fileItems.Clear();

                // With no current and no expired files, SearchArgs marks the load as a search
                // result, so the view shows the search-empty state instead of the plain empty one.
                if (_fileBox.FileList.Count == 0 && _fileBox.ExpireFileList.Count == 0)
                {
                    if (e is SearchArgs)
                    {
                        _fileBoxview.SetEmptyFileBox(false);
                        _fileBoxview.SetSearchEmptyFileBox(true);
                    }
                    else
                    {
                        _fileBoxview.SetEmptyFileBox(true);
                        _fileBoxview.SetSearchEmptyFileBox(false);
                    }
                }
                else
                {
                    _fileBoxview.SetEmptyFileBox(false);
                    _fileBoxview.SetSearchEmptyFileBox(false);

                    _fileBox.FileList.ForEach(fileItem =>
                    {
                        _fileItems.Add(new FileItemViewModel(fileItem));
                    });

                    // The folder row is added with BOpen true and the STR_FILBOX_OPEN label, so
                    // the first FolderClick opens it.
                    if (_fileBox.ExpireFileList.Count > 0)
                    {
                        FolderViewModel folder = new FolderViewModel();
                        folder.Text = Application.Current.FindResource("STR_FILBOX_OPEN").ToString();
                        folder.BOpen = true;
                        _fileItems.Add(folder);
                    }
                }

                // Called on both the empty and the filled paths.
                _fileBoxview.SearchCompleate();
            }, DispatcherPriority.Normal);

        }

        private void OnCompleateEvent(object sender, EventArgs e)
        {

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                FileBoxCompleateArgs args = e as FileBoxCompleateArgs;
                // NErrorCount is shown first, whether or not a matching item is found below.
                _fileBoxview.ShowCompleateMessage(args.NErrorCount);

                // Marks the item whose MsgSeq matches as saved and records where the file went; a
                // failed download left no file, and a reloaded list may no longer hold the item.
                FileItemViewModel fileItemViewModel = _fileItems.OfType<FileItemViewModel>().FirstOrDefault(fileItem => fileItem.MsgSeq == args.MsgSeq);

                if (fileItemViewModel != null && File.Exists(args.Path))
                {
                    fileItemViewModel.BSavedFile = true;
                    fileItemViewModel.Path = args.Path;
                }

            }, DispatcherPriority.Normal);

        }

        /// <summary>
        /// The search failed (FileBox.SearchError): the view ends it and says so.
        /// </summary>
        private void OnFileSearchEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _fileBoxview.SearchError();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// MsgSeq와 SaveFilePath로 파일다운로드를 한다
        /// </summary>
        /// <param name="fileItemViewModel"></param>
        /// <param name="saveFilePath"></param>
        public void DownloadFileTransfer(FileItemViewModel fileItemViewModel, string saveFilePath)
        {
            //해당 아이템의 MsgSeq를 사용하여 파일을 다운로드 받는다.
            string extension = "";

            // The extension is taken from the stored file name only when a dot follows the first
            // character, so "notes" and ".profile" give none.
            if (fileItemViewModel.FileName.LastIndexOf('.') > 0)
            {
                extension = fileItemViewModel.FileName.Substring(fileItemViewModel.FileName.LastIndexOf('.'));
            }

            // The extension is appended unless the save path already ends in it. For "report.pdf",
            // a save path "C:\out\report" becomes "C:\out\report.pdf", "C:\out\report.txt" becomes
            // "C:\out\report.txt.pdf", and "C:\out\report.pdf" stays as it is.
            if (saveFilePath.Contains("."))
            {
                if (!extension.Equals(saveFilePath.Substring(saveFilePath.LastIndexOf('.'))))
                {
                    saveFilePath += extension;
                }
            }
            else
            {
                saveFilePath += extension;
            }


            MsgFile file = new MsgFile();
            file.FileSeq = fileItemViewModel.FileSeq;
            file.MsgSeq = fileItemViewModel.MsgSeq;
            // A taken path gets a free numbered name before the transfer starts; the result comes
            // back through OnCompleateEvent.
            file.Path = CheckDuplicationFile(saveFilePath);
            file.UserSeq = Auth.Instance().UserSeq;
            file.Service = fileItemViewModel.Service;
            file.RoomSeq = fileItemViewModel.RoomSeq;
            file.SentDate = fileItemViewModel.SentDate;
            file.SentTime = fileItemViewModel.SentTime;
            _fileBox.FileTransfer(file);

          
        }

        /// <summary>
        /// Returns fullPath unchanged if no file exists there. Otherwise it tries "name (1).ext",
        /// "name (2).ext" and so on in the same folder, so "report.pdf" becomes "report (1).pdf".
        /// The loop stops at the first free number.
        /// </summary>
        private string CheckDuplicationFile(string fullPath)
        {
            string returnFilePath = fullPath;

            if (File.Exists(fullPath))
            {
                string extension = Path.GetExtension(fullPath);
                string fileName = Path.GetFileNameWithoutExtension(fullPath);
                int i = 1;
                while (true)
                {
                    // The number goes before the extension; a path without an extension gets it at
                    // the end, as in "notes (1)".
                    returnFilePath = Path.Combine(Path.GetDirectoryName(fullPath), fileName) + @" (" + Convert.ToString(i) + @")" + extension;
                    if (!File.Exists(returnFilePath))
                    {
                        break;
                    }
                    ++i;
                }
            }

            return returnFilePath;
        }

        /// <summary>
        /// Does nothing unless the last row is the folder. Opening removes the folder row, appends
        /// every expired file and adds a closing folder row. Closing removes the folder row, then
        /// every row whose MsgSeq matches an expired file, and adds an opening folder row. Removing
        /// the folder first is what lets the closing pass cast each remaining row to
        /// FileItemViewModel.
        /// </summary>
        public void FolderClick()
        {
            ViewModelBase item = _fileItems.LastOrDefault();

            if (item != null)
            {
                if (item is FolderViewModel)
                {
                    FolderViewModel folderView = item as FolderViewModel;
                    if (folderView.BOpen)
                    {
                        _fileItems.RemoveAt(_fileItems.Count - 1);
                        _fileBox.ExpireFileList.ForEach(_item =>
                        {
                            _fileItems.Add(new FileItemViewModel(_item));
                        });
                        FolderViewModel newFolderVeiw = new FolderViewModel();
                        newFolderVeiw.BOpen = false;
                        newFolderVeiw.Text = Application.Current.FindResource("STR_FILBOX_CLOSE").ToString();
                        _fileItems.Add(newFolderVeiw);
                    }
                    else
                    {
                        _fileItems.RemoveAt(_fileItems.Count - 1);

                        // Iterates a copy from ToList because rows are removed from _fileItems
                        // inside the loop.
                        _fileItems.ToList().ForEach(_item =>
                        {
                            if (_fileBox.ExpireFileList.Exists(expireItem => expireItem.MsgSeq == ((FileItemViewModel)_item).MsgSeq))
                            {
                                _fileItems.Remove(_item);
                            }
                        });

                        FolderViewModel newFolderVeiw = new FolderViewModel();
                        newFolderVeiw.BOpen = true;
                        newFolderVeiw.Text = Application.Current.FindResource("STR_FILBOX_OPEN").ToString();
                        _fileItems.Add(newFolderVeiw);


                    }

                }
            }
        }
        #endregion
    }
}
