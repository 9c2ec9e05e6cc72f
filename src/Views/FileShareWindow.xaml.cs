/*
 * Lets the user share one file in one of two ways: pick people on the first tab to start a new
 * room with it, or pick one of their existing rooms on the second tab. Chosen people appear as
 * orange chips, each with a remove image, in InviteUserStack. The chips are built from
 * _selectUserList, which the selection-change handler keeps in step with AllUserList, and
 * SearchTextChanged restores the list's selection from it after a filter change. Room searches go
 * through FileShareWindowModel, which calls back SearchCompleate and the two empty-list setters.
 * Each handler here that closes the window first calls InitWindowModel on the model.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Messenger.ViewModels;

#endregion

namespace Messenger.Views {
    public partial class FileShareWindow : Window {
        #region Window - Field

        /// <summary>
        /// True only while SearchTextChanged reselects items in AllUserList. While it is set,
        /// SelectUserInsert builds no chips and UserList_SelectionChanged skips its removal branch,
        /// so the resync neither duplicates chips nor drops chosen users.
        /// </summary>
        private bool _bSearchTextChange;
        private string _searchText = "";
        /// <summary>
        /// The chosen users, in the order they were picked. This list, not the ListBox selection,
        /// is what the chips are rebuilt from and what ConformButtonOnClick sends.
        /// </summary>
        private List<InvitationUserViewModel> _selectUserList;

        private MainWindow _mainWindow;
        private FileShareWindowModel _fileShareWindowModel;
        private FileItemViewModel _fileItemViewModel;
        /// <summary>
        /// Set when a room search is sent and cleared in SearchCompleate, so pressing Enter again
        /// before the result arrives sends no second request.
        /// </summary>
        private bool _bSearching;

        #endregion

        /// <summary>
        /// If the main window is not maximized, this one opens at the same Top as the main window,
        /// with Left computed from the main window and this window's Width. If it is maximized,
        /// this window is centered on screen.
        /// </summary>
        public FileShareWindow(MainWindow mainWindow, FileItemViewModel fileItemViewModel) {
            InitializeComponent();
            if (!mainWindow.WindowState.Equals(WindowState.Maximized)) {
                this.Left = Commons.Utils.GlobalFunc.GetCreateWinLeftPos(mainWindow, Width);
                this.Top = mainWindow.Top;
            }
            else {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            _mainWindow = mainWindow;
            _fileItemViewModel = fileItemViewModel;
            _selectUserList = new List<InvitationUserViewModel>();
            // The model receives this window so it can call the public callbacks below, so the
            // fields above are set before it is constructed.
            _fileShareWindowModel = new FileShareWindowModel(this);
            DataContext = _fileShareWindowModel;
            // The room tab lists my rooms as the room list's next reply brings them.
            _fileShareWindowModel.REQRoomList();
        }

        #region Event - Window

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e) {
            _fileShareWindowModel.InitWindowModel();
            this.Close();
        }

        #endregion

        #region Event - Users ListBox

        /// <summary>
        /// First redraws the chips from _selectUserList while the flag is still false. Then it
        /// raises the flag and copies the same users back into AllUserList.SelectedItems, so the
        /// selection events this raises change nothing.
        /// </summary>
        public void SearchTextChanged(object sender, NotifyCollectionChangedEventArgs e) {
            InviteUserStack.Children.Clear();
            SelectUserInsert(true, _selectUserList, false);

            _bSearchTextChange = true;
            AllUserList.SelectedItems.Clear();
            foreach (var item in _selectUserList) {
                AllUserList.SelectedItems.Add(item);
            }
            _bSearchTextChange = false;
        }

        /// <summary>
        /// Builds one chip per user. Only when type is true is the chip added to InviteUserStack,
        /// and only when bInsert is true is the user also appended to _selectUserList. With the
        /// flag set, the method does nothing.
        /// </summary>
        private void SelectUserInsert(bool type, List<InvitationUserViewModel> addItems, bool bInsert) {
            if (!_bSearchTextChange) {
                foreach (InvitationUserViewModel userModel in addItems) {
                    Grid itemPanel = new Grid();

                    itemPanel.Children.Add(new TextBlock() {
                        Text = userModel.Name,
                        Foreground = Brushes.White,
                        Margin = new Thickness(5, 0, 15, 2),
                        TextAlignment = TextAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    });

                    Image itemImage = new Image();
                    // This name is the only link from the chip back to its user:
                    // OnInviteRemoveButtonDown compares it with "No" + UserNo of each selected
                    // item.
                    itemImage.Name = "No" + userModel.UserNo;

                    itemImage.Source =
                        new BitmapImage(new Uri("pack://application:,,,/Resources/Images/name_bg_orange_close.png",
                            UriKind.RelativeOrAbsolute));
                    itemImage.Width = 6;
                    itemImage.Height = 6;
                    itemImage.Margin = new Thickness(3, 0, 5, 0);
                    itemImage.VerticalAlignment = VerticalAlignment.Center;
                    itemImage.HorizontalAlignment = HorizontalAlignment.Right;

                    itemImage.MouseLeftButtonUp += OnInviteRemoveButtonDown;
                    itemPanel.Children.Add(itemImage);
                    itemPanel.Background =
                        new SolidColorBrush(Color.FromRgb(234, (byte)105, (byte)35));
                    itemPanel.Height = 21;
                    itemPanel.Margin = new Thickness(0, 7, 5, 0);
                    itemPanel.VerticalAlignment = VerticalAlignment.Top;

                    if (type) {
                        InviteUserStack.Children.Add(itemPanel);
                        if (bInsert) {
                            _selectUserList.Add(userModel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Added items become new chips and new entries in _selectUserList. When exactly one item
        /// is removed outside a resync, that user is dropped and every chip is rebuilt from the
        /// ListBox's current selection, without adding to the list again.
        /// </summary>
        private void UserList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            ListBox selectUserList = sender as ListBox;

            IList aList = e.AddedItems;
            List<InvitationUserViewModel> addList = new List<InvitationUserViewModel>();
            if (aList.Count > 0) {
                foreach (InvitationUserViewModel addList1 in aList) {
                    addList.Add(addList1);
                }

                SelectUserInsert(true, addList, true);
            }

            IList rList = e.RemovedItems;
            // With two or more removed items, as when Panel_MouseLeftButtonDown clears the
            // selection, this branch is skipped and that caller clears _selectUserList itself.
            if (rList.Count == 1 && !_bSearchTextChange) {
                _selectUserList.Remove(rList[0] as InvitationUserViewModel);

                InviteUserStack.Children.Clear();
                IList allList = selectUserList.SelectedItems;
                if (allList.Count > 0) {
                    foreach (InvitationUserViewModel addList1 in allList) {
                        addList.Add(addList1);
                    }
                    SelectUserInsert(true, addList, false);
                }
            }
            // SelectionChanged bubbles, so without this the event would also reach
            // MethodTabControl_SelectionChanged and clear both search boxes.
            e.Handled = true;
        }

        /// <summary>
        /// Removing the matching item from the ListBox selection raises SelectionChanged with one
        /// removed item, and that handler updates _selectUserList and redraws the chips. The method
        /// returns right after the removal rather than keep enumerating the collection it just
        /// changed.
        /// </summary>
        private void OnInviteRemoveButtonDown(object sender, MouseButtonEventArgs e) {
            Image selectedUser = sender as Image;
            if (MethodTabControl.SelectedIndex == 0) {
                foreach (InvitationUserViewModel user in AllUserList.SelectedItems) {
                    if ("No" + user.UserNo == selectedUser.Name) {
                        AllUserList.SelectedItems.Remove(user);
                        return;
                    }
                }
            }
            else {
                foreach (InvitationUserViewModel user in RoomList.SelectedItems) {
                    if ("No" + user.UserNo == selectedUser.Name) {
                        RoomList.SelectedItems.Remove(user);
                        return;
                    }
                }
            }
        }

        #endregion

        #region Event - Button

        /// <summary>
        /// On the first tab, the UserNo of each chosen user is sent to create a room that carries
        /// the file, and nothing is sent when no one is chosen. On the second tab, a chat window
        /// opens for the selected room with the file, and a Favorites value of "1" is passed on as
        /// true. The window closes in every case.
        /// </summary>
        private void ConformButtonOnClick(object sender, RoutedEventArgs e) {
            if (MethodTabControl.SelectedIndex == 0) {
                if (_selectUserList.Count > 0) {
                    List<string> userList = new List<string>();
                    _selectUserList.ForEach((invitationWindowModel) => { userList.Add(invitationWindowModel.UserNo); });
                    _mainWindow.MainWindowModel.REQRoomCreate(userList, _fileItemViewModel);
                }
            }
            else if (MethodTabControl.SelectedIndex == 1) {
                RoomViewModel selected = RoomList.SelectedItem as RoomViewModel;
                if (selected != null) {
                    bool bFavorit = false;
                    if (selected.Favorites.Equals("1")) {
                        bFavorit = true;
                    }
                    _mainWindow.MainWindowModel.CreateChatWindow(selected.RoomSeq, false, true, false, bFavorit, false, "", "", "", _fileItemViewModel, true);
                }
            }
            _fileShareWindowModel.InitWindowModel();
            this.Close();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e) {
            _fileShareWindowModel.InitWindowModel();
            this.Close();
        }

        private void OnKeyHandle(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                _fileShareWindowModel.InitWindowModel();
                this.Close();
                e.Handled = true;
            }
        }
        #endregion

        #region User List

        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            searchTextBox.Text = "";
        }
        #endregion

        #region Friend List

        private void friendSearchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            RoomSearchTextBox.Text = "";
            // Asking for the room list again restores the full list after a search.
            _fileShareWindowModel.REQRoomList();
        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e) {
            searchCancelBtn.Visibility = Visibility.Visible;
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e) {
            searchCancelBtn.Visibility = Visibility.Hidden;
        }

        private void friendSearchTextBox_GotFocus(object sender, RoutedEventArgs e) {
            friendSearchCancelBtn.Visibility = Visibility.Visible;
        }

        private void friendSearchTextBox_LostFocus(object sender, RoutedEventArgs e) {
            friendSearchCancelBtn.Visibility = Visibility.Hidden;
        }

        #endregion

        /// <summary>
        /// Clearing SelectedItems raises a selection change, but when several users were selected
        /// its removal branch does not run, so _selectUserList is cleared here as well.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            InviteUserStack.Children.Clear();

            AllUserList.SelectedItems.Clear();
            _selectUserList.Clear();
        }

        private void OnSearchBoxKeyDownHandler(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                TextBox addressBox = sender as TextBox;
                _searchText = addressBox.Text;
                // The length is checked trimmed for the minimum but untrimmed for the maximum. For
                // example, " a " trims to 1 character and gets the too-short message, while 11
                // characters get the too-long message.
                if (_searchText.Trim().Length < 2) {
                    ConfirmBoxWindow.Show(_mainWindow, FindResource("STR_TITLE_ALARM").ToString(),
                           FindResource("STR_SEARCH_MESSAGE_WANT").ToString(),
                            true, false);
                }
                else if (_searchText.Length > 10) {
                    ConfirmBoxWindow.Show(_mainWindow, FindResource("STR_TITLE_ALARM").ToString(),
                           FindResource("STR_SEARCH_MESSAGE_OVER").ToString(),
                            true, false);
                }
                else {
                    if (!_bSearching) {
                        _bSearching = true;
                        _fileShareWindowModel.RoomListSearchGetData(_searchText);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Called when search results arrive: it scrolls back to the first room and allows the next
        /// search.
        /// </summary>
        public void SearchCompleate()
        {
            if (RoomList.Items.Count > 0)
            {
                RoomList.ScrollIntoView(RoomList.Items[0]);
            }
            _bSearching = false;
        }

        /// <summary>
        /// Switches between the no-rooms placeholder and the room list. It leaves SearchEmptyGrid
        /// as it is.
        /// </summary>
        public void SetEmptyRoomList(bool empty)
        {
            if (empty)
            {
                EmptyGrid.Visibility = Visibility.Visible;
                RoomList.Visibility = Visibility.Collapsed;
            }
            else
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                RoomList.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Works like SetEmptyRoomList but for the no-results placeholder. It leaves EmptyGrid as
        /// it is.
        /// </summary>
        public void SetSearchEmptyRoomList(bool empty)
        {
            if (empty)
            {
                SearchEmptyGrid.Visibility = Visibility.Visible;
                RoomList.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchEmptyGrid.Visibility = Visibility.Collapsed;
                RoomList.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Switching tabs clears both search boxes.
        /// </summary>
        private void MethodTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            searchTextBox.Text = "";
            RoomSearchTextBox.Text = "";
        }
    }
}
