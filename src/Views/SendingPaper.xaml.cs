using Messenger.Commons;
using Messenger.Commons.Enums;
using Messenger.Models;
using Messenger.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Messenger.Views
{
    /// <summary>
    /// SendingPaper.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SendingPaper : PaperBaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SendingPaper"/> class.
        /// </summary>
        /// <param name="sendingPaperViewModel">The sending paper view model.</param>
        public SendingPaper(SendingPaperViewModel sendingPaperViewModel)
        {
            this.InitializeComponent();

            // The given view model is used as is; nothing is rebuilt from arguments.
            this.DataContext = sendingPaperViewModel;
            CheckInfoPanel();

            // 창 상단 최대화, 최소화 버튼 컨트롤
            ChangeWindowStateButton();

            // Each constructor hooks LocationChanged so the upload popup follows the window.
            this.LocationChanged += SendingPaper_LocationChanged;
        }
        
        /// <summary>
        /// button_new_paper 버튼을 클릭했을 때
        /// </summary>
        public SendingPaper() : this(new String[] { }, "", "", AttachedFile.EmptyArray, "", SendingPaperFocusElement.Receiver)
        {
        }

        /// <summary>
        /// 쪽지보내기/F1 ~ F10
        /// </summary>
        /// <param name="receivers">The receivers.</param>
        public SendingPaper(String[] receivers, String readPaperRef = "") : this(receivers, "", "", AttachedFile.EmptyArray, "", SendingPaperFocusElement.Title, null, readPaperRef)
        {
        }

        /// <summary>
        /// 답장/전달 하기
        /// </summary>
        /// <param name="receivers">The receivers.</param>
        /// <param name="title">The title.</param>
        /// <param name="content">The content.</param>
        /// <param name="readPaperWindowSettings">IsFocusScope를 위해 추가</param>
        public SendingPaper(String[] receivers, String title, String content, WindowSettings readPaperWindowSettings = null, String readPaperRef = "") : this(receivers, title, content, AttachedFile.EmptyArray, "", SendingPaperFocusElement.Content, readPaperWindowSettings, readPaperRef)
        {
        }

        /// <summary>
        /// 임시 보관함
        /// </summary>
        /// <param name="receivers">The receivers.</param>
        /// <param name="title">The title.</param>
        /// <param name="content">The content.</param>
        /// <param name="attachedFiles">The attached files.</param>
        /// <param name="uploadSerial">The upload serial.</param>
        /// <param name="readPaperWindowSettings">IsFocusScope를 위해 추가</param>
        public SendingPaper(String[] receivers, String title, String content, AttachedFile[] attachedFiles, String uploadSerial, SendingPaperFocusElement sendingPaperFocusElement, WindowSettings readPaperWindowSettings = null, String readPaperRef = "")
        {
            InitializeComponent();
            // Every shorter constructor ends here. They differ only in defaults and in which field
            // gets focus.
            DataContext = new SendingPaperViewModel(receivers, title, content, attachedFiles, uploadSerial, sendingPaperFocusElement, readPaperWindowSettings, readPaperRef);
            CheckInfoPanel();

            // 창 상단 최대화, 최소화 버튼 컨트롤
            ChangeWindowStateButton();

            this.LocationChanged += SendingPaper_LocationChanged;
        }

        /// <summary>
        /// 이동시 Pop을 갱신
        /// </summary>
        private void SendingPaper_LocationChanged(object sender, EventArgs e)
        {
            double offset = uploadPopup.HorizontalOffset;
            // A Popup keeps its screen place when its window moves. Moving HorizontalOffset by 1
            // and back makes it recompute its place and follow the window.
            uploadPopup.HorizontalOffset = offset + 1;
            uploadPopup.HorizontalOffset = offset;
        }

        /// <summary>
        /// 드롭 가능
        /// </summary>
        private void PaperBaseWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Set on every drag so the cursor shows that a drop is allowed.
            e.Effects = DragDropEffects.All;
            // People and files are taken over the text boxes too, which would refuse them.
            if (e.Data.GetDataPresent(typeof(HashSet<TreeViewItemViewModel>)) || e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Handled = true;
            }
        }

        private SendingPaperViewModel ViewModel
        {
            // Both constructors always set a SendingPaperViewModel, which this cast relies on.
            get { return (SendingPaperViewModel)DataContext; }
        }

        /// <summary>
        /// People dragged from the receiver picker go to the view model; files dragged from the
        /// desktop or a folder are attached.
        /// </summary>
        private void PaperBaseWindow_PreviewDrop(object sender, DragEventArgs e)
        {
            // Receivers are checked first, so data carrying both formats is taken as people.
            if (e.Data.GetDataPresent(typeof(HashSet<TreeViewItemViewModel>)))
            {
                ViewModel.DropEventCommand.Execute(e);
                e.Handled = true;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of full paths.
                AttachFiles((string[])e.Data.GetData(DataFormats.FileDrop));
                e.Handled = true;
            }
        }

        #region 첨부 파일

        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Multiselect = true };
            // ShowDialog returns bool?, so cancel and null both skip adding.
            if (dialog.ShowDialog(this) == true)
            {
                AttachFiles(dialog.FileNames);
            }
        }

        /// <summary>
        /// Adds the files to the list, leaving out folders and names already in it, and hands the
        /// whole list to the view model, which uploads the new ones. Nothing changes while an
        /// upload runs.
        /// </summary>
        private void AttachFiles(string[] paths)
        {
            SendingPaperViewModel viewModel = ViewModel;
            // IsUploadPopupOpen stands for a running upload. Drops and picks are ignored until it
            // closes.
            if (viewModel.IsUploadPopupOpen)
            {
                return;
            }

            bool added = false;
            foreach (string path in paths)
            {
                string fileName = Path.GetFileName(path);
                // Duplicates are matched by file name alone: a second report.txt from another
                // folder is skipped, as is one repeated in the same drop. File.Exists is false for
                // folders.
                if (!File.Exists(path) || viewModel.AttachedFiles.Any(x => x.FileName == fileName))
                {
                    continue;
                }

                // The size is read from disk at the time the file is added.
                viewModel.AttachedFiles.Add(new AttachedFile
                {
                    FileName = fileName,
                    FullName = path,
                    IsLocalFile = true,
                    FileSize = new FileInfo(path).Length
                });
                added = true;
            }

            // The view model is told only when something was added, and always with the whole
            // list.
            if (added)
            {
                viewModel.FileCollectedCommand.Execute(new FileCollectedArg
                {
                    Files = viewModel.AttachedFiles.ToList(),
                    FileCollectedArgType = FileCollectedArgType.Added
                });
            }
        }

        /// <summary>
        /// Only added files have the button; the view model cancels the removed one's upload.
        /// </summary>
        private void RemoveFileButton_Click(object sender, RoutedEventArgs e)
        {
            SendingPaperViewModel viewModel = ViewModel;
            // Same guard as AttachFiles: removal waits until the upload popup closes.
            if (viewModel.IsUploadPopupOpen)
            {
                return;
            }

            // The row's AttachedFile is removed by reference.
            viewModel.AttachedFiles.Remove((AttachedFile)((FrameworkElement)sender).DataContext);
            viewModel.FileCollectedCommand.Execute(new FileCollectedArg
            {
                Files = viewModel.AttachedFiles.ToList(),
                FileCollectedArgType = FileCollectedArgType.Deleted
            });
        }

        #endregion

        private void RemoveReceiverButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedItemList.Remove(((FrameworkElement)sender).DataContext);
            // Run with no argument after the list has changed.
            ViewModel.ItemCollectedCommand.Execute(null);
        }

        #region 수신자 정보 보기(info) 패널

        /// <summary>
        /// 수신자 정보 보기(info) 패널의 X 버튼 클릭시.
        /// </summary>
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InfoPanel.Visibility = Visibility.Collapsed;
            // Stored under SendingPaper/ShowInfo. CheckInfoPanel shows the panel only for "1", so
            // later windows open without it.
            Setting.Instance().SaveRegistry("SendingPaper", "ShowInfo", false);
        }

        /// <summary>
        /// info 이미지 클릭 시
        /// </summary>
        private void TextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("https://manual.example/paper/receiver-info");
        }

        #endregion

        #region 정보

        /// <summary>
        /// 수신자 정보 보기(info) 패널을 표시할지 체크합니다.
        /// </summary>
        private void CheckInfoPanel()
        {
            Object show = Setting.Instance().LoadRegistry("SendingPaper", "ShowInfo");
            if (show != null)
            {
                // With no stored value, the visibility set in the XAML stays. The cast throws if
                // the stored value is not a string.
                Boolean showBool = (String)show == "1" ? true : false;
                this.InfoPanel.Visibility = showBool ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void sendingWindow_StateChanged(object sender, EventArgs e)
        {
            // Width kept for the base class's drag out of maximized.
            NormalModeWidth = this.ActualWidth;
            ChangeWindowStateButton();
        }

        private void ChangeWindowStateButton()
        {
            // Minimized leaves both buttons unchanged.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                normalizeButton.Visibility = System.Windows.Visibility.Collapsed;
                maximizeButton.Visibility = System.Windows.Visibility.Visible;
            }
            else if(this.WindowState == System.Windows.WindowState.Maximized)
            {
                normalizeButton.Visibility = System.Windows.Visibility.Visible;
                maximizeButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 제목과 내용 볼 수 있는 영역 클릭시 포커스 이동
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contentGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The window becomes its own focus scope, so the content box takes logical focus
            // within it.
            FocusManager.SetIsFocusScope(this, true);
            contentTextBox.Focus();
        }

        #endregion

        #region 제목

        /// <summary>
        /// 제목과 내용 볼 수 있는 영역 클릭시 포커스 이동
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            titleTextbox.Focus();
        }

        private void titleTextbox_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            // Handled here as well, so the title box does not refuse dragged people or files.
            e.Handled = true;
        }
        #endregion
    }
}
