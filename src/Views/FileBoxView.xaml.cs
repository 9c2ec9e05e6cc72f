/*
 * Backs a file box screen listing the files of the user's chats. The user can search the list,
 * check up to five files, download them to the configured save folder or to a path picked in a
 * dialog, open a saved file or its folder, share a local file, or jump to the file's chat room.
 * The constructor builds a FileBoxViewModel with this view and makes it the binding source. Public
 * methods such as SearchCompleate, SearchError, ShowCompleateMessage and the two empty-list
 * setters let callers update the screen. Search state lives in _searchText and _bSearchModel, and
 * SearchInit resets both whenever the view is shown, on cancel and on Escape.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger.ViewModels;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Messenger.Models;
using Messenger.Properties;
using Messenger.Resources.Control;
using WpfAnimatedGif;
namespace Messenger.Views
{
    public partial class FileBoxView : UserControl
    {
        /// <summary>
        /// The last text submitted with Enter, even if it was rejected for its length. It is null
        /// until SearchInit or Enter first sets it, so every reader checks for null.
        /// </summary>
        private string _searchText;
        /// <summary>
        /// Set to true when a valid search is sent and back to false by SearchInit.
        /// </summary>
        private bool _bSearchModel;
        public bool bSearchModel 
        {
            // The setter changes only the flag, without the text and button reset that SearchInit
            // also does.
            set { _bSearchModel = value; }
            get { return _bSearchModel; }
        }

        private readonly Messenger.ViewModels.FileBoxViewModel _viewModel;
        public FileBoxViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        private readonly MainWindow _mainWindow;
        public MainWindow MainWindow
        {
            get
            {
                return _mainWindow;
            }
        }

        public FileBoxView(MainWindow mainWindow)
        {
            InitializeComponent();
            _bSearchModel = false;
            _mainWindow = mainWindow;
            // The view model receives this view, and the XAML bindings resolve against it through
            // DataContext.
            _viewModel = new FileBoxViewModel(this);
            this.DataContext = _viewModel;
        }

        //일반 모드 화면 초기화
        public void InitFileBoxListView()
        {
            // Resets the search state, then empties the list without reloading it, unlike the
            // visibility handler, which calls FileBoxInit.
            SearchInit();
            _viewModel.FileItems.Clear();
        }

        public void AllCloseChatWindow()
        {
        }
        #region User Control Events

        /// <summary>
        /// The file box is read afresh each time it comes into view (its tab is opened, or the main
        /// screen appears with it open): the files of my chats change while it is hidden.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true only when the control becomes visible, so hiding it leaves the list
            // and search state as they are.
            if ((bool)e.NewValue)
            {
                SearchInit();
                _viewModel.FileBoxInit();
            }
        }

        private void FileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The expired-files toggle row is not a file and cannot be checked (e.g. by Ctrl+A).
            FolderViewModel folder = e.AddedItems.OfType<FolderViewModel>().FirstOrDefault();
            if (folder != null)
            {
                FileBoxListBox.SelectedItems.Remove(folder);
                e.Handled = true;
                return;
            }

            // SelectedItems already includes the item just added, so a sixth check gives a count
            // of 6.
            int selectItemsCount = FileBoxListBox.SelectedItems.Count;
            if (selectItemsCount > 0)
            {
                if (selectItemsCount > 5)
                {
                    // Example: with five files checked, checking another gives 6, so the last
                    // entry of SelectedItems is removed and the alarm shows. CheckCount is not
                    // updated on this path.
                    FileBoxListBox.SelectedItems.RemoveAt(selectItemsCount - 1);
                    _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_FILEBOX_MAXSELECT_TEXT"), true);
                    e.Handled = true;
                    return;
                }

                // The header swaps bars. The first checked item hides the search bar and shows the
                // check bar with its count, and clearing every check swaps them back.
                if (CheckBorder.Visibility.Equals(Visibility.Hidden))
                {
                    SearchBorder.Visibility = Visibility.Hidden;
                    CheckBorder.Visibility = Visibility.Visible;
                }
                CheckCount.Text = FileBoxListBox.SelectedItems.Count.ToString();
            }
            else
            {
                if (SearchBorder.Visibility.Equals(Visibility.Hidden))
                {
                    CheckBorder.Visibility = Visibility.Hidden;
                    SearchBorder.Visibility = Visibility.Visible;
                }
            }

            e.Handled = true;
        }

        // 부모 ListBoxItem 찾기 
        private ListBoxItem VisualUpwardSearch(DependencyObject source)
        {
            // Walks up the visual tree from the hit element until it reaches a ListBoxItem. It
            // returns null if the root is reached without finding one.
            while (source != null && !(source is ListBoxItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as ListBoxItem;
        }

        //채팅방 리스트 우클릭
        private void RoomListBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region Search
        //검색 텍스트박스 포커스가 갔을 때
        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = Visibility.Visible;
        }

        //검색 텍스트박스 포커스가 나갔을 때
        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The cancel button hides on focus loss only when the box is empty and no search text
            // is stored. While _searchText is still null, the button stays visible.
            if (searchTextBox.Text.Equals("") && _searchText != null && _searchText.Equals(""))
            {
                searchCancelBtn.Visibility = Visibility.Hidden;
            }
        }

        //검색 텍스트박스에서 엔터키를 눌렀을 때
        private void searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                _searchText = textBox.Text;
                // The trimmed text must have at least 2 characters and the untrimmed text at most
                // 10. Example: "  a " trims to 1 and is rejected, and "abcdefghijk" has 11 and is
                // rejected. _searchText is stored even when the text is rejected, so a later
                // Escape still treats it as an active search.
                if (_searchText.Trim().Length < 2)
                {
                    ConfirmBoxWindow.Show(_mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_MESSAGE_WANT").ToString(), true, false);
                }
                else if (_searchText.Length > 10)
                {
                    ConfirmBoxWindow.Show(_mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_MESSAGE_OVER").ToString(), true, false);
                }
                else
                {
                    SearchLoadingBroder.Visibility = Visibility.Visible;

                    // The gif source is built and attached only while ImageAni has no animated
                    // properties, so later searches reuse it and only restart its repetition.
                    if (!ImageAni.HasAnimatedProperties)//gif파일을 한번만 로딩한다.
                    {
                        var swiffImage = new System.Windows.Media.Imaging.BitmapImage();
                        swiffImage.BeginInit();
                        swiffImage.UriSource = new Uri("pack://application:,,,/Resources/Images/search_loading.gif");
                        swiffImage.EndInit();

                        ImageBehavior.SetAnimatedSource(ImageAni, swiffImage);
                    }
                    // The loading gif loops until SearchCompleate gives it a zero-length repeat.
                    ImageBehavior.SetRepeatBehavior(ImageAni, RepeatBehavior.Forever);

                    _bSearchModel = true;
                    // The loading overlay stays up until SearchCompleate runs, directly or through
                    // SearchError.
                    _viewModel.FileBoxSearch(_searchText);
                }
                e.Handled = true;
            }
        }

        //검색 완료
        /// <summary>
        /// A list came (or the search failed): the loading overlay stops and the list shows from
        /// its top.
        /// </summary>
        public void SearchCompleate()
        {
            // Scrolling to item 0 shows the new list from its top, and the check on Count keeps an
            // empty list from being indexed.
            if (FileBoxListBox.Items.Count > 0)
                FileBoxListBox.ScrollIntoView(FileBoxListBox.Items[0]);

            // A repeat behaviour with zero duration stops the loading gif from looping.
            ImageBehavior.SetRepeatBehavior(ImageAni, new RepeatBehavior(TimeSpan.FromSeconds(0)));
            SearchLoadingBroder.Visibility = Visibility.Hidden;
        }

        // 일반 모드로 돌아오는 경우 - 화면 초기화
        public void SearchInit()
        {
            _bSearchModel = false;
            searchTextBox.Text = "";
            _searchText = "";

            // While the box still has focus, the cancel button stays, matching what GotFocus
            // shows.
            if (!searchTextBox.IsFocused)
            {
                searchCancelBtn.Visibility = Visibility.Hidden;
            }
        }

        //검색 에러발생
        public void SearchError()
        {
            // The overlay is hidden first, then the search state is cleared, and only then is the
            // error alarm shown.
            SearchCompleate();
            SearchInit();

            ConfirmBoxWindow.Show(_mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_ERROR").ToString(), true, false);
        }

        //검색 취소
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Cancelling reloads the full list through the view model, then clears the search text
            // and flag.
            _viewModel.FileBoxInit();
            SearchInit();
        }
        #endregion Search

        #region key event
        //키보드 이벤트
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F moves focus to the search box. The key is marked handled only when focus
            // actually moves.
            if ((!searchTextBox.IsFocused && e.Key == Key.F) && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                searchTextBox.Focus();
                e.Handled = true;
            }

            if (e.Key == Key.Escape) //ESC키를 누르면 
            {
                // Escape acts only after a search text has been submitted. With a null or empty
                // text, the key is left unhandled for other handlers.
                if (_searchText != null && !_searchText.Equals(""))
                {
                    // The whole list comes back, as with the cancel button.
                    _viewModel.FileBoxInit();
                    SearchInit();
                    e.Handled = true;
                }
            }
        }
        #endregion key event

        #region Context Menu
        //다운로드 (다중선택)
        private void OnDonloadMenu_Click(object sender, RoutedEventArgs e)
        {
            // Downloading needs a non-empty FileSavePath. Without one, only the STR_PATH_ERROR
            // alarm appears.
            if (Setting.Instance().FileSavePath != null && !Setting.Instance().FileSavePath.Equals(""))
            {
                // With more than one checked file, each checked file goes to the save folder.
                // Otherwise the file bound to the clicked menu is used, whether or not it is
                // checked.
                if (FileBoxListBox.SelectedItems.Count > 1)
                {
                    foreach (FileItemViewModel item in FileBoxListBox.SelectedItems)
                    {
                        string path = GetDownloadPath(item.FileName);
                        _viewModel.DownloadFileTransfer(item, path);
                    }
                }
                else
                {
                    MenuItem menu = sender as MenuItem;
                    FileItemViewModel fileItemViewModel = menu.DataContext as FileItemViewModel;
                    if (fileItemViewModel.Path != null && fileItemViewModel.Path != "")
                    {
                        FileInfo fileInfo = new FileInfo(fileItemViewModel.Path);

                        // For a single file: a saved file still on disk is opened with the shell.
                        // An expired file shows STR_NOFILE and loses its saved flag and stored
                        // record. Any other file is downloaded again to the default path, which
                        // also becomes its Path.
                        if (fileItemViewModel.BSavedFile && fileInfo.Exists)
                        {
                            ProcessStartInfo pi = new ProcessStartInfo();
                            pi.FileName = fileItemViewModel.Path;
                            Process.Start(pi);
                        }
                        else if (fileItemViewModel.BExpireFile)
                        {
                            ConfirmBoxWindow.Show(_mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NOFILE"), true, false);
                            fileItemViewModel.BSavedFile = false;

                            SaveFileInfo saveFileInfo = new SaveFileInfo();
                            saveFileInfo.DeleteFileInfoData(fileItemViewModel.RoomSeq, fileItemViewModel.MsgSeq);
                        }
                        else
                        {
                            fileItemViewModel.BSavedFile = false;
                            fileItemViewModel.Path = GetDownloadPath(fileItemViewModel.FileName);
                            _viewModel.DownloadFileTransfer(fileItemViewModel, fileItemViewModel.Path);
                        }
                    }
                    else
                    {
                        fileItemViewModel.BSavedFile = false;
                        fileItemViewModel.Path = GetDownloadPath(fileItemViewModel.FileName);
                        _viewModel.DownloadFileTransfer(fileItemViewModel, fileItemViewModel.Path);
                    }
                }
            }
            else
            {
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_PATH_ERROR"), true);
            }
            e.Handled = true;
        }

        //다른 이름으로 저장
        private void SaveFile(FileItemViewModel fileItemViewModel)
        {
            // The stored record is deleted before the dialog opens, so it is gone even if the user
            // cancels.
            SaveFileInfo saveFileInfo = new SaveFileInfo();
            saveFileInfo.DeleteFileInfoData(fileItemViewModel.RoomSeq, fileItemViewModel.MsgSeq);

            string path = "";

            System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
            string ext = "";
            // The extension is taken from the last dot unless that dot is the first character.
            // Example: "report.pdf" gives ".pdf", while ".profile" gives "".
            if (fileItemViewModel.FileName.LastIndexOf('.') > 0)
            {
                ext = fileItemViewModel.FileName.Substring(fileItemViewModel.FileName.LastIndexOf('.'));
            }
            save.FileName = fileItemViewModel.FileName;

            save.Filter = "All Files (*.*)|*.*";

            if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string savePath = save.FileName;
                if (savePath.Contains('.'))
                {
                    // Example with ext ".pdf": "copy" becomes "copy.pdf", "copy.pdf" stays as it
                    // is, and "copy.txt" becomes "copy.txt.pdf".
                    if (ext.Equals(savePath.Substring(savePath.LastIndexOf('.'))))
                    {
                        path = savePath;
                    }
                    else
                    {
                        path = savePath + ext;
                    }
                }
                else
                {
                    path = savePath + ext;
                }
                _viewModel.DownloadFileTransfer(fileItemViewModel, path);
            }
        }

        // 다른 이름으로 저장
        private void OnDiffDonloadMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            FileItemViewModel fileItemViewModel = menu.DataContext as FileItemViewModel;
            // Save-as follows the same checks as download, but a saved file on disk opens its
            // folder instead of a dialog. An expired file only shows STR_NOFILE and forgets its
            // record.
            if (fileItemViewModel.Path != null && fileItemViewModel.Path != "")
            {
                FileInfo fileInfo = new FileInfo(fileItemViewModel.Path);
                if (fileItemViewModel.BSavedFile && fileInfo.Exists)
                {
                    FolderOpen(fileItemViewModel.Path);
                    return;
                }
                else if (fileItemViewModel.BExpireFile)
                {
                    ConfirmBoxWindow.Show(_mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NOFILE"), true, false);

                    fileItemViewModel.BSavedFile = false;
                    SaveFileInfo saveFileInfo = new SaveFileInfo();
                    saveFileInfo.DeleteFileInfoData(fileItemViewModel.RoomSeq, fileItemViewModel.MsgSeq);
                    return;
                }
                else
                {
                    SaveFile(fileItemViewModel);
                }
            }
            else
            {
                SaveFile(fileItemViewModel);
            }

        }

        //대화방 이동
        private void OnMoveRoomMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            FileItemViewModel fileItemViewModel = menu.DataContext as FileItemViewModel;

            // Asks the main window model for the chat window of the file's RoomSeq, passing the
            // file's MsgSeq among the arguments.
            _mainWindow.MainWindowModel.CreateChatWindow(fileItemViewModel.RoomSeq, false, true, false, false, false, "","", fileItemViewModel.MsgSeq, null, true);
        }

        //파일 공유
        private void OnFileShareMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menu = sender as MenuItem;
            FileItemViewModel fileItemViewModel = menu.DataContext as FileItemViewModel;

            // Sharing needs the file on local disk; a file never downloaded has no path.
            if (!string.IsNullOrEmpty(fileItemViewModel.Path) && new FileInfo(fileItemViewModel.Path).Exists)
            {
                FileShareWindow popup = new FileShareWindow(_mainWindow, fileItemViewModel);
                
                popup.Show();
            }
            else
            {
                ConfirmBoxWindow.Show(_mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NOFILE"), true, false);
            }
        }

        #endregion Context Menu

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the expired-files toggle row goes to the view model's FolderClick; the
            // row itself is not checked.
            _viewModel.FolderClick();
            e.Handled = true;
        }

        //기본 다운로드 폴더 안의 저장 경로
        private string GetDownloadPath(string fileName)
        {
            // Keeps only the part after the last '\\', '/' or ':', so the file lands directly in
            // the save folder. Example: "a/b\\c.txt" gives FileSavePath + "\\c.txt", a name
            // without separators is kept whole, and null becomes an empty name.
            string name = fileName ?? "";
            name = name.Substring(name.LastIndexOfAny(new[] { '\\', '/', ':' }) + 1);
            return Setting.Instance().FileSavePath + "\\" + name;
        }

        //다운로드 클릭 (다중선택)
        private void onDownLoad_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This icon downloads every checked file. Unlike the menu, it does nothing at all when
            // no save path is set.
            if (Setting.Instance().FileSavePath != null && !Setting.Instance().FileSavePath.Equals(""))
            {
                foreach (FileItemViewModel item in FileBoxListBox.SelectedItems)
                {
                    string path = GetDownloadPath(item.FileName);
                    _viewModel.DownloadFileTransfer(item, path);
                }
            }
        }

        //파일 폴더 열기
        private void FolderOpen(string path)
        {
            // The file path is reduced to its directory, which the shell opens. A missing
            // directory shows STR_NOFOLDER instead.
            path = System.IO.Path.GetDirectoryName(path);
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            if(directoryInfo.Exists)
            {
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.FileName = path;
                Process.Start(pi);
            }
            else
            {
                ConfirmBoxWindow.Show(_mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NOFOLDER"), true, false);
            }
        }


        //공유 마우스 왼쪽 클릭
        private void onShare_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click on the share image opens that image's own context menu, placed at the
            // image.
            if(sender is Image)
            {
                Image image = sender as Image;
                ContextMenu contextMenu = image.ContextMenu;
                contextMenu.PlacementTarget = image;
                contextMenu.IsOpen = true;
            }
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        //체크 취소
        private void onCheckCancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing raises SelectionChanged, which brings the search bar back in place of the
            // check bar.
            FileBoxListBox.SelectedItems.Clear();
        }

        //파일 박스 리스트 아이템
        private void listItemGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(sender is Border)
            {
                Border border = sender as Border;
                if(border.ContextMenu != null)
                {
                    // Menu entries are addressed by position 0, 1 and 2, so their order in the
                    // XAML matters. With several files checked, entries 1 and 2 are disabled. For
                    // an expired file that was never saved, entries 0 and 1 are disabled, and
                    // entry 2 stays enabled.
                    MenuItem menuItem1 = border.ContextMenu.Items.GetItemAt(1) as MenuItem;
                    MenuItem menuItem2 = border.ContextMenu.Items.GetItemAt(2) as MenuItem;
                    if (FileBoxListBox.SelectedItems.Count > 1)
                    {                                            
                        menuItem1.IsEnabled = false;
                        menuItem2.IsEnabled = false;
                    }
                    else
                    {
                        menuItem1.IsEnabled = true;
                        menuItem2.IsEnabled = true;
                        if (((FileItemViewModel)border.DataContext).BExpireFile && !((FileItemViewModel)border.DataContext).BSavedFile)
                        {
                            menuItem1.IsEnabled = false;

                            MenuItem menuItem0 = border.ContextMenu.Items.GetItemAt(0) as MenuItem;
                            menuItem0.IsEnabled = false;
                        }
                    }
                }
            }
            e.Handled = true;
        }

        //우클릭 이벤트 강제 캔슬
        private void Border_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Border border = sender as Border;
            // While files are checked, the context menu opens only on a row whose MsgSeq matches a
            // checked item. With nothing checked, it always opens.
            if(FileBoxListBox.SelectedItems.Count > 0)
            {
                FileItemViewModel clickFileItemViewModel = border.DataContext as FileItemViewModel;
                bool bCheck = false;
                foreach (FileItemViewModel item in FileBoxListBox.SelectedItems)
                {
                    if(item.MsgSeq.Equals(clickFileItemViewModel.MsgSeq))
                    {
                        bCheck = true;
                    }
                }
                if(!bCheck)
                {
                    e.Handled = true;
                }
            }
            
        }

        //파일 다운로드 완료 메시지
        public void ShowCompleateMessage(int nErrorCount)
        {
            // A width of 250 fits the error text, with the count substituted into the resource
            // string. A plain success message uses 220.
            if(nErrorCount > 0)
            {
                DonloadCompleateBorder.Width = 250;
                DonloadCompleateText.Text = string.Format(Application.Current.FindResource("STR_DOWNLOADCOMPLEATE_ERRORMESSAGE").ToString(), nErrorCount.ToString());
            }
            else
            {
                DonloadCompleateBorder.Width = 220;
                DonloadCompleateText.Text = Application.Current.FindResource("STR_DOWNLOADCOMPLEATE_MESSAGE").ToString();
            }

            DonloadCompleateBorder.Visibility = Visibility.Visible;

            // Each call starts its own timer. After 2 seconds the tick hides the message, clears
            // the checks and stops that timer.
            DispatcherTimer messageTimer = new DispatcherTimer();
            messageTimer.Tick += CompleateMsg_Tick;
            messageTimer.Interval = TimeSpan.FromSeconds(2);
            messageTimer.Start();
        }

        //다운로드 완료 텍스트 타이머
        private void CompleateMsg_Tick(object sender, EventArgs e)
        {
            DonloadCompleateBorder.Visibility = Visibility.Hidden;
            FileBoxListBox.SelectedItems.Clear();

            DispatcherTimer messageTimer = sender as DispatcherTimer;
            messageTimer.Stop();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            FileItemViewModel item;
            if (border != null)
            {
                item = border.DataContext as FileItemViewModel;
                // Expired rows mark the left press handled, so later handlers that do not ask for
                // handled events skip it.
                if (item.BExpireFile)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        public void SetEmptyFileBox(bool empty)
        {
            // Each empty-list setter toggles only its own placeholder grid. The list is collapsed
            // while that grid shows.
            if(empty)
            {
                EmptyGrid.Visibility = Visibility.Visible;
                FileBoxListBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                FileBoxListBox.Visibility = Visibility.Visible;
            }
        }

        public void SetSearchEmptyFileBox(bool empty)
        {
            if (empty)
            {
                SearchEmptyGrid.Visibility = Visibility.Visible;
                FileBoxListBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchEmptyGrid.Visibility = Visibility.Collapsed;
                FileBoxListBox.Visibility = Visibility.Visible;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            FileItemViewModel fileItemViewModel = grid.DataContext as FileItemViewModel;

            // Acts only on files that are not expired or that were saved. Path is first refreshed
            // from the stored record. A file still on disk is opened. An expired file missing from
            // disk shows STR_NOFILE and forgets its record. Otherwise, or when no record exists,
            // the file is downloaded to the save folder if one is set.
            if (!fileItemViewModel.BExpireFile || fileItemViewModel.BSavedFile)
            {
                SaveFileInfo saveFileInfo = new SaveFileInfo();
                fileItemViewModel.Path = saveFileInfo.CheckFileInfoData(fileItemViewModel.RoomSeq, fileItemViewModel.MsgSeq);
                if (fileItemViewModel.Path != null && fileItemViewModel.Path != "")
                {
                    FileInfo fileInfo = new FileInfo(fileItemViewModel.Path);
                    if (fileInfo.Exists)
                    {
                        ProcessStartInfo pi = new ProcessStartInfo();
                        pi.FileName = fileItemViewModel.Path;
                        Process.Start(pi);
                    }
                    else if(fileItemViewModel.BExpireFile)
                    {
                        ConfirmBoxWindow.Show(_mainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_NOFILE"), true, false);
                        fileItemViewModel.BSavedFile = false;
                        saveFileInfo.DeleteFileInfoData(fileItemViewModel.RoomSeq, fileItemViewModel.MsgSeq);
                    }
                    else if (Setting.Instance().FileSavePath != null && !Setting.Instance().FileSavePath.Equals(""))
                    {
                        string path = GetDownloadPath(fileItemViewModel.FileName);
                        _viewModel.DownloadFileTransfer(fileItemViewModel, path);
                    }
                }
                else if (Setting.Instance().FileSavePath != null && !Setting.Instance().FileSavePath.Equals(""))
                {
                    string path = GetDownloadPath(fileItemViewModel.FileName);
                    _viewModel.DownloadFileTransfer(fileItemViewModel, path);
                }
            }
            e.Handled = true;
        }
    }
}
