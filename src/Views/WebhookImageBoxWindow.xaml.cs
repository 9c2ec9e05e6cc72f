using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// WebhookImageBoxWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WebhookImageBoxWindow : Window
    {
        // 이미지를 선택하거나(true) 실패했을 경우(false)를 체크
        private bool _changePhoto = false;
        /// <summary>
        /// The owner window, whose SettingImage is read to place the ring and replaced on a pick.
        /// </summary>
        private WebhookBoxWindow _webhookBoxWindow;

        /// <summary>
        /// Gets or sets a value indicating whether [change photo].
        /// </summary>
        /// <value><c>true</c> if [change photo]; otherwise, <c>false</c>.</value>
        public bool ChangePhoto
        {
            get { return _changePhoto; }
            set { _changePhoto = value; }
        }

        /// <summary>
        /// WebhookBox에서 호출시
        /// </summary>
        /// <param name="webhookBoxWindow">The webhook box window.</param>
        public WebhookImageBoxWindow(WebhookBoxWindow webhookBoxWindow)
        {
            InitializeComponent();
            _webhookBoxWindow = webhookBoxWindow;
            SelectSettingImage();
        }
        #region 기본대표 이미미 보여줄시 선택 작업

        /// <summary>
        /// 웹 훅 이미지 컨트롤
        /// </summary>
        private void SelectSettingImage()
        {
            // The ring moves 50 px right per icon, from icon1 at 0 to icon5 at 200. Any other
            // source leaves the XAML margin.
            if (_webhookBoxWindow.SettingImage.Source.ToString().Contains("webhook_icon1"))
                SelectEllipse.Margin = new Thickness() { Top = 0, Left = 0, Right = 0, Bottom = 0 };
            else if (_webhookBoxWindow.SettingImage.Source.ToString().Contains("webhook_icon2"))
                SelectEllipse.Margin = new Thickness() { Top = 0, Left = 50, Right = 0, Bottom = 0 };
            else if (_webhookBoxWindow.SettingImage.Source.ToString().Contains("webhook_icon3"))
                SelectEllipse.Margin = new Thickness() { Top = 0, Left = 100, Right = 0, Bottom = 0 };
            else if (_webhookBoxWindow.SettingImage.Source.ToString().Contains("webhook_icon4"))
                SelectEllipse.Margin = new Thickness() { Top = 0, Left = 150, Right = 0, Bottom = 0 };
            else if (_webhookBoxWindow.SettingImage.Source.ToString().Contains("webhook_icon5"))
                SelectEllipse.Margin = new Thickness() { Top = 0, Left = 200, Right = 0, Bottom = 0 };
        }
        #endregion
        #region KeyDown - 프로필 사진 변경시 look으로 넘어가는데 esc를 누르면 첫 페이지로 팅김을 방지
        /// <summary>
        /// Handles the KeyDown event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void OnKeyHandle(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape only hides the window, while picking an image closes it.
                this.Hide();
                e.Handled = true;
            }
        }
        #endregion
        #region 웹 후치 이미지 선택 이벤트 처리
        private void SettingImage_ChangeLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image currentImage = sender as Image;
            // new Uri(string) takes only absolute URIs, so the clicked image's source must be one,
            // such as a pack URI.
            System.Uri imageUri = new System.Uri(currentImage.Source.ToString());

            // The pick goes straight into the owner window's SettingImage.
            _webhookBoxWindow.SettingImage.Source = new BitmapImage(imageUri);

            this.Close();
        }
        #endregion
    }
}
