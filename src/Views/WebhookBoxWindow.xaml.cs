/*
 * Dialog for creating or editing a room's incoming webhook: a name, an icon and a generated URL. A
 * non-null WebhookInfoViewModel switches it to edit mode. That mode builds the URL from the
 * existing key and locks the URL box; otherwise the window model's GetKey supplies a fresh URL for
 * the room. Confirming updates the owning WebhookSettingWindow's list item and then registers the
 * webhook through WebhookBoxWindowModel. The icon picker opens as a separate non-modal child
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Messenger.ViewModels;
using Messenger.Commons;

namespace Messenger.Views
{
    /// <summary>
    /// Interaction logic for WebhookBoxWindow.xaml
    /// </summary>
    public partial class WebhookBoxWindow : Window
    {
        private string _url;
        private string _roomSeq;
        private WebhookBoxWindowModel _webhookBoxWindowModel;
        private WebhookImageBoxWindow _webhookImageBoxWin;
        private WebhookSettingWindow _webhookSettingWindow;
        private WebhookInfoViewModel _webhookInfoViewModel;

        public WebhookSettingWindow WebhookSettingWindow
        {
            get { return _webhookSettingWindow; }
        }

        public WebhookBoxWindow(WebhookSettingWindow webhookSettingWindow, string roomSeq, WebhookInfoViewModel webhookInfoViewModel)
        {
            this.InitializeComponent();
            bool isModify = false;
            this._webhookSettingWindow = webhookSettingWindow;
            this._webhookInfoViewModel = webhookInfoViewModel;

            string img = "";

            if (webhookInfoViewModel != null)
            {
                isModify = true;
                // An empty image on the passed view model is overwritten in place with the default
                // large icon resource.
                if (webhookInfoViewModel.Image == "") {
                    webhookInfoViewModel.Image = Application.Current.FindResource("STR_WEBHOOK_ICON1_L").ToString();
                }
                img = webhookInfoViewModel.Image;
                Title = Application.Current.FindResource("STR_WEBHOOK_MODIFY_TITLE").ToString(); ;
                TitleMsg.Text = Application.Current.FindResource("STR_WEBHOOK_MODIFY_TITLE").ToString();
                InfoText.Text = Application.Current.FindResource("STR_WEBHOOK_SETTING_MODIFY_INFO").ToString();
                LinkText.Visibility = Visibility.Collapsed;
                // The key is lowercased into the fixed-format address, giving six slash-separated
                // parts with the key last.
                _url = string.Format("https://hooks.webhook-host.example/messenger/chat/{0}", webhookInfoViewModel.Key.ToLower());
                NameTextBox.Text = webhookInfoViewModel.Name;
                WebhookTextBox.IsReadOnly = true;
            }
            else
            {
                img = Application.Current.FindResource("STR_WEBHOOK_ICON1_L").ToString();
            }
            // The model must exist before GetKey can produce a new URL.
            _webhookBoxWindowModel = new WebhookBoxWindowModel(this, img, isModify);

            if (webhookInfoViewModel == null)
            {
                this._url = _webhookBoxWindowModel.GetKey(roomSeq);
            }
            // The group name is copied from the setting window's model so both dialogs show the
            // same group.
            _webhookBoxWindowModel.GroupName = this._webhookSettingWindow.WebhookSettingWindowModel.GroupName;
            this._roomSeq = roomSeq;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            WebhookTextBox.Text = this._url;
            ConfirmBtn.Focus();
            this.DataContext = _webhookBoxWindowModel;
        }

        public static void Show(WebhookSettingWindow webhookSettingWindow, string roomSeq, WebhookInfoViewModel webhookInfoViewModel)
        {
            WebhookBoxWindow webhookBoxWindow = new WebhookBoxWindow(webhookSettingWindow, roomSeq, webhookInfoViewModel);
            // The owner is set before ShowDialog so the CenterOwner startup location can take
            // effect.
            webhookBoxWindow.Owner = webhookSettingWindow;
            webhookBoxWindow.ShowDialog();
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ConformButtonOnClick(object sender, RoutedEventArgs e)
        {
            string name = NameTextBox.Text;
            // A blank name falls back to the default-name resource.
            if (name.Equals(""))
            {
                name = Application.Current.FindResource("STR_WEBHOOK_SETTING_DEFAULT_NAME").ToString();
            }
            var split = _url.Split('/');
            // For the six-part address the key is the last segment. With eight parts, two segments
            // follow the key, so it sits third from the end.
            string replaceKey = split[split.Length - 1];

            /* 수정시 _generate, _profile, _profileOn 가 있으므로 key항목 때문에 수정 */
            if(split.Length == 8)
            {
                replaceKey = split[split.Length - 3];
            }
            // The image source string goes to the list, while only its file name without extension
            // (".../icon2.png" gives "icon2") is sent to SetIncommingWebHook.
            _webhookSettingWindow.WebhookSettingWindowModel.UpdateItem(replaceKey, SettingImage.Source.ToString(), name);
            string o = System.IO.Path.GetFileNameWithoutExtension(SettingImage.Source.ToString());
            _webhookBoxWindowModel.SetIncommingWebHook(_roomSeq, _url, name, o);
            Close();
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }

        private void SettingImage_ChangeLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A new picker is created on each click, offset 25 and 430 units from this window, and
            // shown non-modally with this window as owner.
            _webhookImageBoxWin = new WebhookImageBoxWindow(this);
            _webhookImageBoxWin.Left = this.Left + 25;
            _webhookImageBoxWin.Top = this.Top + 430;
            _webhookImageBoxWin.Owner = this;
            _webhookImageBoxWin.Show();
        }

        private void CalcelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DescriptionLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _webhookSettingWindow.ChatWindow.MainWindow.WebLinkOpen("webhookguidelink", false, "");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Copies whatever the URL box currently holds as plain text.
            Clipboard.SetData(DataFormats.Text, WebhookTextBox.Text);
        }
    }
}
