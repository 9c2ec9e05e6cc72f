/*
 * Shows the chat users bound from the given collection; whether it closes or just loses focus, it
 * sets the owner back to full opacity and raises CloseEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Messenger.ViewModels;
namespace Messenger.Views
{
    /// <summary>
    /// ChattingUsersWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ChattingUsersWindow : Window
    {
		public event EventHandler CloseEvent;

        /// <summary>
        /// Set once closing starts, so Window_Deactivated skips its work and ClosedWindow alone
        /// raises CloseEvent.
        /// </summary>
        private bool isClosing;

        public ChattingUsersWindow(ObservableCollection<UserViewModel> chatUsersInfoViewModel)
        {
            this.InitializeComponent();
            this.DataContext = chatUsersInfoViewModel;

            Closing += (s, a) => isClosing = true;
            Closed += ClosedWindow;
            ShowInTaskbar = false;
        }

        public void ClosedWindow(object sender, EventArgs e)
        {
            Owner.Opacity = 1.0;
            // CloseEvent fires here on a real close, and from Window_Deactivated on a loss of
            // focus.
            CloseEvent(this, new EventArgs());
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnKeyHandle(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (isClosing)
            {
                return;
            }
            // Losing focus hides the window instead of closing it, so the window object stays
            // open.
            this.Visibility = Visibility.Collapsed;
            Owner.Opacity = 1.0;
            CloseEvent(this, new EventArgs());
        }
    }
}
