/*
 * Lists a chat room's incoming webhooks and lets the user add, edit or delete them. It is placed
 * beside the owning chat window and binds to a WebhookSettingWindowModel built from this window,
 * the room sequence and the chat's view model. Adding and editing open WebhookBoxWindow, with null
 * or the row's WebhookInfoViewModel. Deleting goes through a confirmation box. On close, the chat
 * window is notified.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger.Commons.Utils;
using Messenger.Resources.Control;
using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// WebhookSettingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WebhookSettingWindow : Window
    {
        private Messenger.ViewModels.WebhookSettingWindowModel _webhookSettingWindowModel;

        public WebhookSettingWindowModel WebhookSettingWindowModel
        {
            get { return _webhookSettingWindowModel; }
            set { _webhookSettingWindowModel = value; }
        }

        private readonly ChatWindow _chatWindow;

        public ChatWindow ChatWindow
        {
            get { return _chatWindow; }
        }

        /// <summary>
        /// Room whose webhooks are shown; it is passed to every WebhookBoxWindow opened from here.
        /// </summary>
        private string roomSeq;

        public WebhookSettingWindow(ChatWindow chatWindow, string roomSeq)
        {
            InitializeComponent();
            _chatWindow = chatWindow;
            this.roomSeq = roomSeq;
            // Horizontal position is computed from the chat window and this window's width; the
            // top edge is aligned with the chat window.
            Left = GlobalFunc.GetCreateWinLeftPos(_chatWindow, this.Width);
            Top = _chatWindow.Top;

            _webhookSettingWindowModel = new WebhookSettingWindowModel(this, roomSeq, chatWindow.ViewModel);
            DataContext = _webhookSettingWindowModel;
        }

        /// <summary>
        /// Swaps the webhook list for the empty page; SetList does the reverse.
        /// </summary>
        public void SetEmptyList()
        {
            CategoryList.Visibility = Visibility.Collapsed;
            EmptyPage.Visibility = Visibility.Visible;
        }

        public void SetList()
        {
            CategoryList.Visibility = Visibility.Visible;
            EmptyPage.Visibility = Visibility.Collapsed;
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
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

        private void StatusBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// The delete only runs in the confirmation's OK callback. The cancel callback does
        /// nothing.
        /// </summary>
        private void OnDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            var struuid = this.FindResource("STR_WEBHOOK_DELETE_MESSAGE").ToString();

            var msgBox = new ConfirmBoxWindow(true, (String)this.FindResource("STR_ERROR_ALARM"), struuid,
                delegate(object click, RoutedEventArgs arg)
                {
                    // sender is the row's delete button, captured by the callback. Its DataContext
                    // identifies which webhook to delete.
                    if (sender is ImageButton)
                    {
                        var senderBtn = sender as ImageButton;
                        WebhookInfoViewModel info = senderBtn.DataContext as WebhookInfoViewModel;

                        _webhookSettingWindowModel.DeleteIncommingWebhook(info);
                    }
                },
                delegate(object click, RoutedEventArgs arg){});

            // Owning the box keeps it tied to this window.
            msgBox.Owner = this;
            msgBox.Show();
        }

        private void AddWebhook_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing null info opens the box to create a new webhook.
            WebhookBoxWindow.Show(this, roomSeq, null);
        }

        private void OnModifyButton_Click(object sender, RoutedEventArgs e)
        {
            var senderBtn = sender as ImageButton;
            WebhookInfoViewModel info = senderBtn.DataContext as WebhookInfoViewModel;

            // Passing the row's info opens the box to edit that webhook.
            WebhookBoxWindow.Show(this, roomSeq, info);
        }

        private void DescriptionLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _chatWindow.MainWindow.WebLinkOpen("webhookguidelink", false);
        }

        /// <summary>
        /// Runs however the window closes (close button, Escape or system close), so the chat
        /// window is always told it has closed.
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            _chatWindow.WebhookSettingWinClose();
        }
    }
}
