using Messenger.Commons;
using Messenger.Models;
using Messenger.ViewModels;
using System;
using System.Diagnostics;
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

            this.DataContext = sendingPaperViewModel;
            CheckInfoPanel();

            // 창 상단 최대화, 최소화 버튼 컨트롤
            ChangeWindowStateButton();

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
            uploadPopup.HorizontalOffset = offset + 1;
            uploadPopup.HorizontalOffset = offset;
        }

        /// <summary>
        /// 드롭 가능
        /// </summary>
        private void PaperBaseWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
        }

        #region 수신자 정보 보기(info) 패널

        /// <summary>
        /// 수신자 정보 보기(info) 패널의 X 버튼 클릭시.
        /// </summary>
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InfoPanel.Visibility = Visibility.Collapsed;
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
                Boolean showBool = (String)show == "1" ? true : false;
                this.InfoPanel.Visibility = showBool ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void sendingWindow_StateChanged(object sender, EventArgs e)
        {
            NormalModeWidth = this.ActualWidth;
            ChangeWindowStateButton();
        }

        private void ChangeWindowStateButton()
        {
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
            e.Handled = true;
        }
        #endregion
    }
}
