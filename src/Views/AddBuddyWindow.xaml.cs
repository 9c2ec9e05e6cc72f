using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Messenger.Commons.Utils;
using Messenger.Models;

namespace Messenger.Views
{
    /// <summary>
    /// Finds a user by ID and sends that user a buddy request for one buddy list. The search
    /// reply (RESFindUser) comes back through OrganizationView.InsertFindUser; the reply to the
    /// request itself is shown by the organization tree's view model.
    /// </summary>
    public partial class AddBuddyWindow : Window
    {
        private readonly OrganizationView _organizationView;
        private readonly string _groupNo;
        private string _foundUserNo;

        public AddBuddyWindow(OrganizationView view, string groupNo)
        {
            InitializeComponent();
            _organizationView = view;
            _groupNo = groupNo;
        }

        /// <summary>
        /// Shows the RESFindUser reply. It arrives on the websocket thread, so the controls are
        /// updated on the UI thread. An error code means no user has that ID. A user whose
        /// buddy_flag is "N" cannot take buddy requests, so Add stays disabled for them.
        /// </summary>
        public void InsertFindUser(OrgFavoritesArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (args.errorCode.Equals("0000"))
                {
                    _foundUserNo = args.UserNo;
                    FoundName.Text = args.Name;
                    FoundToday.Text = args.Today;
                    FoundPhoto.ImageUrl = string.IsNullOrEmpty(args.ProfileImage)
                        ? Application.Current.FindResource("STR_NOIMAGE").ToString()
                        : args.ProfileImage;

                    NotFoundText.Visibility = Visibility.Collapsed;
                    ResultPanel.Visibility = Visibility.Visible;
                    AddBtn.IsEnabled = !"N".Equals(args.BuddyFlag);
                }
                else
                {
                    _foundUserNo = null;
                    ResultPanel.Visibility = Visibility.Collapsed;
                    NotFoundText.Visibility = Visibility.Visible;
                    AddBtn.IsEnabled = false;
                }
            }, DispatcherPriority.Normal);
        }

        private void Search()
        {
            string userId = IdTextBox.Text.Trim();
            if (userId.Length == 0)
                return;

            // The previous result stays shown but cannot be added while the new search runs.
            AddBtn.IsEnabled = false;
            _organizationView.OrganizationTreeViewModel.ReqFindUser(userId);
        }

        private void SearchButtonOnClick(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void IdTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Search();
                e.Handled = true;
            }
        }

        private void AddButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (_foundUserNo != null)
            {
                _organizationView.OrganizationTreeViewModel.ReqAddBuddy(_groupNo, _foundUserNo);
            }
            Close();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}
