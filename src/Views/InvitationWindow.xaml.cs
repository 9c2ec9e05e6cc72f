/*
 * Lets the user pick people to add to an open chat and shows each pick as a removable tag next to
 * tags for the current members. The constructor copies the chat window's member list into a new
 * InvitationWindowModel and draws grey tags for members still in the room. AllUserList's selection
 * drives _selectUserList: selecting adds orange tags, a tag's close icon deselects its list item,
 * and SearchTextChanged redraws every tag and reapplies the stored picks while _bSearchTextChange
 * mutes the selection handlers. Confirm sends the picked UserNo values to the chat window, and any
 * close restores the owner's opacity and raises CloseEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// InvitationWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InvitationWindow : Window
    {
        private readonly InvitationWindowModel _invitationWindowModel;
        /// <summary>
        /// The invitees in the order they were picked; the tags, the selection restore and the
        /// confirm request all come from this list.
        /// </summary>
        private List<InvitationUserViewModel> _selectUserList;
        private ChatWindow _chatWindow;
        /// <summary>
        /// True only while SearchTextChanged reapplies the selection, so that the SelectionChanged
        /// events this raises neither draw tags nor change _selectUserList.
        /// </summary>
        private bool _bSearchTextChange;

        public event EventHandler CloseEvent;

        public InvitationWindow(ChatWindow chatWindow)
        {
            InitializeComponent();

            // A window that is not maximized gives this window its top edge; a maximized one would
            // give a position that makes no sense here, so the window is centred instead.
            if (!chatWindow.WindowState.Equals(WindowState.Maximized))
            {
                Top = chatWindow.Top;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            _chatWindow = chatWindow;

            IEnumerable<ChatUserViewModel> es = _chatWindow.ChatWindowModel.ChatUserViewModels;
            // Copying into a new List gives the model its own snapshot, so later changes to the
            // chat window's collection do not alter it.
            var chatUserList = new List<ChatUserViewModel>(es);
            _selectUserList = new List<InvitationUserViewModel>();

            _invitationWindowModel = new InvitationWindowModel(this, chatUserList);
            // The members' tags are shown from the start, not only after the first filtering.
            SetRoomUsers();

            searchTextBox.Focus();
            DataContext = _invitationWindowModel;
            // Closed fires on every path that closes the window (Escape, the close, cancel and
            // confirm buttons), so ClosedWindow runs once however the window was closed.
            Closed += ClosedWindow;
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                // Marking the key handled stops the Escape press from routing on to other
                // handlers.
                e.Handled = true;
            }
        }

        public void ClosedWindow(object sender, EventArgs e)
        {
            Owner.Opacity = 1.0;

            CloseEvent.Invoke(this, new EventArgs());
        }

        private void OnImageItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void OnImageItem_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A member gets a grey tag only if BreakAway and Withdrawal are both "0" and UserSeq is
        /// not the signed-in user's. Each tag is built inside the delegate handed to
        /// DispatcherHelper, which keeps the UI work on the dispatcher.
        /// </summary>
        private void SetRoomUsers()
        {
            IEnumerable<ChatUserViewModel> es = _chatWindow.ChatWindowModel.ChatUserViewModels;
            var chatUserList = new List<ChatUserViewModel>(es);
           
            foreach (ChatUserViewModel chatUser in chatUserList)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Grid gridPannel =null;

                    if (chatUser.BreakAway.CompareTo("0") == 0 && chatUser.UserSeq.CompareTo(Auth.Instance().UserSeq) != 0 && chatUser.Withdrawal.Equals("0"))
                    {
                        TextBlock userName = new TextBlock();
                        userName.Text = chatUser.UserName;
                        userName.Foreground = Brushes.White;
                        userName.Margin = new Thickness(5, 0, 5, 2);
                        userName.TextAlignment = TextAlignment.Center;
                        userName.VerticalAlignment = VerticalAlignment.Center;

                        gridPannel = new Grid();
                        gridPannel.Children.Add(userName);
                        gridPannel.Background = new SolidColorBrush(Color.FromRgb(149, 149, 149));
                        gridPannel.Height = 21;
                        gridPannel.Margin = new Thickness(0, 7, 5, 0);
                        gridPannel.VerticalAlignment = VerticalAlignment.Top;

                        InviteUserStack.Children.Add(gridPannel);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Clearing the panel and then redrawing member tags before invitee tags keeps the members
        /// first in InviteUserStack.
        /// </summary>
        public void SearchTextChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InviteUserStack.Children.Clear();

            SetRoomUsers();
            // Runs before the flag is set, so the invitee tags are redrawn. bInsert is false
            // because the users are already in _selectUserList.
            SelectUserInsert(_selectUserList, false);

            _bSearchTextChange = true;

            // Clearing and refilling SelectedItems raises SelectionChanged. With the flag set, the
            // removals leave _selectUserList alone and the additions add no second tag.
            AllUserList.SelectedItems.Clear();
            foreach (InvitationUserViewModel inviteUser in _selectUserList)
            {
                AllUserList.SelectedItems.Add(inviteUser);
            }

            _bSearchTextChange = false;
        }

        /// <summary>
        /// bInsert true also records each user in _selectUserList. False only redraws the tags for
        /// users already recorded.
        /// </summary>
        private void SelectUserInsert(List<InvitationUserViewModel> addItems, bool bInsert)
        {
            if (_bSearchTextChange)
            {
                return;
            }

            foreach (InvitationUserViewModel inviteUser in addItems)
            {
                var gridPannel = new Grid();
                gridPannel.Children.Add(new TextBlock { Text = inviteUser.Name, Foreground = Brushes.White, Margin = new Thickness(5, 0, 15, 2), TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center });

                Image imageItem = new Image();
                // The image name links the tag to its list item; for UserNo "42" it is "No42",
                // which OnInviteRemoveButtonDown compares against each selected user.
                imageItem.Name = "No" + inviteUser.UserNo;
                imageItem.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(FindResource("STR_NAME_BG_ORANGE_CLOSE").ToString(), UriKind.RelativeOrAbsolute));
                imageItem.Width = 6; imageItem.Height = 6;
                imageItem.Margin = new Thickness(3, 0, 5, 0);
                imageItem.VerticalAlignment = VerticalAlignment.Center;
                imageItem.HorizontalAlignment = HorizontalAlignment.Right;
                imageItem.MouseLeftButtonUp += OnInviteRemoveButtonDown;

                gridPannel.Children.Add(imageItem);

                gridPannel.Background = new SolidColorBrush(Color.FromRgb(234, 105, 35));
                gridPannel.Height = 21;
                gridPannel.Margin = new Thickness(0, 7, 5, 0);
                gridPannel.VerticalAlignment = VerticalAlignment.Top;

                InviteUserStack.Children.Add(gridPannel);

                if (bInsert)
                {
                    _selectUserList.Add(inviteUser);
                }
            }
        }

        private void UserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listBox = sender as ListBox;

            IList addItems = e.AddedItems;
            List<InvitationUserViewModel> addItemsRoot = new List<InvitationUserViewModel>();
            if (addItems.Count > 0)
            {
              foreach (InvitationUserViewModel inviteAddUser in addItems)
              {
                 addItemsRoot.Add(inviteAddUser);
              }

              SelectUserInsert(addItemsRoot, true);
            }

            IList removeItems = e.RemovedItems;
            // Only a single removal outside a search redraw is handled here; this is the case
            // raised by a deselect or by a tag's close icon.
            if (removeItems.Count == 1 && !_bSearchTextChange)
            {
                _selectUserList.Remove(removeItems[0] as InvitationUserViewModel);

                InviteUserStack.Children.Clear();
                SetRoomUsers();

                // The invitee tags are redrawn from the ListBox's current selection, not from
                // _selectUserList, with bInsert false so nothing is added to the list twice.
                IList selectedItem = listBox.SelectedItems;
                if (selectedItem.Count > 0)
                {
                    addItemsRoot.Clear();
                    foreach (InvitationUserViewModel inviteSelectedUser in selectedItem)
                    {
                        addItemsRoot.Add(inviteSelectedUser);
                    }

                    SelectUserInsert(addItemsRoot, false);
                }
            }

            e.Handled = true;
        }

        private void OnInviteRemoveButtonDown(object sender, MouseButtonEventArgs e)
        {
            var imageItem = sender as Image;

            foreach (InvitationUserViewModel inviteUser in AllUserList.SelectedItems)
            {
                if ("No" + inviteUser.UserNo == imageItem.Name)
                {
                    // Taking the item out of SelectedItems raises SelectionChanged with one
                    // removed item, and that handler updates _selectUserList and the tags.
                    AllUserList.SelectedItems.Remove(inviteUser);

                    // The loop stops right after the removal because it is enumerating the same
                    // collection it just changed.
                    break;
                }
            }
        }

        private void ConformButtonOnClick(object sender, RoutedEventArgs e)
        {
            // With no invitees the window closes without sending a request.
            if (_selectUserList.Count > 0)
            {
                List<string> invitionList = new List<string>();
                foreach (InvitationUserViewModel inviteUser in _selectUserList)
                {
                    invitionList.Add(inviteUser.UserNo);
                }

                _chatWindow.OnAddUserRequest(invitionList);
            }
            Close();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            searchTextBox.Text = "";
        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The clear button shows only while the search box has focus. Hidden, unlike
            // Collapsed, keeps its layout space, so the box does not shift when focus changes.
            searchCancelBtn.Visibility = Visibility.Visible;
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = Visibility.Hidden;
        }
    }
}
