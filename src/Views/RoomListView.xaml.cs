/*
 * Shows the user's chat rooms and handles opening, leaving, favouriting, muting and floating them,
 * and searching messages across rooms. A search starts on Enter in the search box once the query
 * length passes the checks: it shows a looping loading GIF, sets _bSearching and _bSearchModel,
 * and hands the query to the view model. SearchCompleate stops the busy state, and SearchInit
 * leaves search mode and reloads the normal list. _bSearching keeps a second request from starting
 * while one is running. _searchText is reused on double-click to decide whether to open a room at
 * the matching message. The empty and search-empty panels are switched in place of the list box by
 * the view model and the exit handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Networks;
using Messenger.ViewModels;
using Image = System.Windows.Controls.Image;
using System.Windows.Media.Animation;
using WpfAnimatedGif;
using Messenger.Models;

namespace Messenger.Views
{
    /// <summary>
    /// RoomListView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class RoomListView : UserControl
    {
        /// <summary>
        /// Last query submitted with Enter; it is null until the first search or SearchInit, and
        /// SearchInit resets it to an empty string.
        /// </summary>
        private String _searchText;
        /// <summary>
        /// True from a search request until SearchCompleate; while it is set, Enter does not send
        /// another request.
        /// </summary>
        private bool _bSearching;
        /// <summary>
        /// True while the list holds search results rather than the normal room list; only
        /// SearchInit clears it.
        /// </summary>
        private bool _bSearchModel;

        public bool bSearchModel
        {
            get { return _bSearchModel; }
            set { _bSearchModel = value; }
        }

        private readonly RoomListViewModel _viewModel;
        private readonly MainWindow _mainWindow;

        public RoomListViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public MainWindow MainWindow
        {
            get { return _mainWindow; }
        }

        public RoomListView(MainWindow mainWindow)
        {
            InitializeComponent();
            this._bSearching = false;
            this._bSearchModel = false;
            _mainWindow = mainWindow;
            _viewModel = new RoomListViewModel(this);
            DataContext = ViewModel;
        }

        /// <summary>
        /// Used on sign-out. It stops any search and clears the query with bLogout true, so the
        /// list is not reloaded. It then closes chat windows and floating rooms and empties the
        /// room collection.
        /// </summary>
        public void InitRoomListView()
        {
            SearchCompleate();
            SearchInit(true);
            if (_viewModel != null)
                _viewModel.AllCloseChat();
            // The floating rooms close too; their registry entries stay for the next sign-in.
            GlobalFunc.FindWindows<FloatingChatRoom>().ForEach(window => window.Close());

            _viewModel.Rooms.Clear();
        }

        public void AllCloseChatWindow()
        {
            if (_viewModel != null)
                _viewModel.AllCloseChat();
        }
        
        /// <summary>
        /// Marking the event handled keeps plain selection changes from bubbling up. Rooms are
        /// opened by double-click only.
        /// </summary>
        private void RoomListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 채팅방오픈과 관계없는 선택이벤트 처리
            e.Handled = true;
        }

        /// <summary>
        /// Outside search mode the room opens normally and is pinned if it is a favourite ("1").
        /// For a search result, the room opens at MsgSeq with the query highlighted only if the
        /// last message contains the query, ignoring case. For example, "Lunch" matches "lunch at
        /// noon". Otherwise it opens with no target message.
        /// </summary>
        private void ItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var sentBy = sender as ListBox;
            var roomInfo = sentBy.SelectedItem as RoomViewModel;

            if (roomInfo == null)
                return;

            if (roomInfo.BSearchMsg == false)
            {
                var stickFlag = false;
                if(roomInfo.Favorites.Equals("1")) stickFlag = true;
                _mainWindow.MainWindowModel.CreateChatWindow(roomInfo.RoomSeq, false, true, false, stickFlag);
            }else{
                if (roomInfo.LastMsg_Message.ToLower().Contains(_searchText.ToLower()))
                {
                    _mainWindow.MainWindowModel.CreateChatWindow(roomInfo.RoomSeq, false, true, false, false, true, roomInfo.MsgSeq, _searchText);
                }
                else
                {
                    _mainWindow.MainWindowModel.CreateChatWindow(roomInfo.RoomSeq, false, true, false, false, false, "", "");
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a ListBoxItem. A
        /// click on empty space reaches the root and returns null.
        /// </summary>
        private ListBoxItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is ListBoxItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            return source as ListBoxItem;
        }

        /// <summary>
        /// A context menu is attached only when the click landed on a room item. The menu stays
        /// assigned to the control afterwards.
        /// </summary>
        private void RoomListBox_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (item != null)
            {
                var menu = new ContextMenu();
                var menuItem4 = new MenuItem();
                menu.Items.Add(menuItem4);

                menuItem4.Header = (String)FindResource("STR_CHATTINGROOM_EXIT");
                menuItem4.Click += delegate(object click, RoutedEventArgs eClick)
                {
                    // The room is read from the list box's selected item at the moment the menu
                    // item is clicked.
                    var sentBy = sender as ListBox;
                    var roomInfo = sentBy.SelectedItem as RoomViewModel;

                    _viewModel.EscapeRoom(roomInfo.RoomSeq);
                    ChatList.Instance().Remove(roomInfo.RoomSeq);

                    // Leaving the last room switches to the empty panel.
                    if (_viewModel.Rooms.Count == 0) { SetEmptyRoomList(true); }
                 };

                ContextMenu = menu;
            }
        }

        /// <summary>
        /// EmptyGrid and RoomListBox are shown one at a time; true shows the empty panel.
        /// </summary>
        public void SetEmptyRoomList(bool empty)
        {
            if (empty)
            {
                EmptyGrid.Visibility = Visibility.Visible;
                RoomListBox.Visibility = Visibility.Collapsed;
            }else{
                EmptyGrid.Visibility = Visibility.Collapsed;
                RoomListBox.Visibility = Visibility.Visible;
            }
        }

        private void OnRoomModifySubjectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (RoomListBox.SelectedItem is RoomViewModel)
            {
                var roomInfo = RoomListBox.SelectedItem as RoomViewModel;

                RoomModifySubjectWindow.Show(MainWindow, roomInfo.RoomSeq);
            }
        }

        /// <summary>
        /// Flips the favourite flag: "0" becomes "1", and any other value becomes "0". The new
        /// value goes to the server through the main window model and then to the list view model.
        /// </summary>
        private void OnRoomFavoritesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (RoomListBox.SelectedItem is RoomViewModel)
            {
                var roomInfo = RoomListBox.SelectedItem as RoomViewModel;

                if (roomInfo.Favorites.Equals("0"))
                {
                    roomInfo.Favorites = "1";
                }
                else
                {
                    roomInfo.Favorites = "0";
                }

                _mainWindow.MainWindowModel.ReqRoomFavorites(roomInfo.RoomSeq, roomInfo.Favorites);
                _viewModel.FavoritesRoom(roomInfo.RoomSeq, roomInfo.Favorites);
            }
        }

        /// <summary>
        /// The room is left through the view model, dropped from ChatList, and the empty panel
        /// shown if no rooms remain.
        /// </summary>
        private void OnRoomExitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (RoomListBox.SelectedItem is RoomViewModel)
            {
                var roomInfo = RoomListBox.SelectedItem as RoomViewModel;

                _viewModel.EscapeRoom(roomInfo.RoomSeq);
                ChatList.Instance().Remove(roomInfo.RoomSeq);

                if (_viewModel.Rooms.Count == 0) SetEmptyRoomList(true);
            }
        }

        /// <summary>
        /// Same steps as the exit button, but for a room sequence given by the caller rather than
        /// the current selection.
        /// </summary>
        public void ExitChatRoom(String roomSeq)
        {
            _viewModel.EscapeRoom(roomSeq);
            ChatList.Instance().Remove(roomSeq);

            if (_viewModel.Rooms.Count == 0) SetEmptyRoomList(true);
        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The cancel button is hidden only when both the box and the last query are empty. Before
        /// any search, _searchText is null, so the button stays visible.
        /// </summary>
        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (searchTextBox.Text.Equals("") && _searchText != null && _searchText.Equals(""))
            {
                searchCancelBtn.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Enter always gets handled here, whether it starts a search, is rejected or is ignored
        /// while busy.
        /// </summary>
        private void searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var search = sender as TextBox;
                _searchText = search.Text;
                // The minimum is checked on the trimmed text, but the maximum uses the raw length.
                // So "  a  " is too short (1 after trimming), and an 11-character query is too
                // long even if some characters are spaces.
                if (_searchText.Trim().Length < 2)
                {
                    ConfirmBoxWindow.Show(this._mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_MESSAGE_WANT").ToString(), true);
                }
                else if (_searchText.Length > 10)
                {
                    ConfirmBoxWindow.Show(this._mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_MESSAGE_OVER").ToString(), true);
                }
                else if (!_bSearching)
                {
                    SearchLoadingBroder.Visibility = Visibility.Visible;

                    // The GIF source is set only the first time; later searches reuse it.
                    if (!ImageAni.HasAnimatedProperties)//gif파일을 한번만 로딩한다.
                    {
                        var swiffImage = new System.Windows.Media.Imaging.BitmapImage();
                        swiffImage.BeginInit();
                        swiffImage.UriSource = new Uri("pack://application:,,,/Resources/Images/search_loading.gif");
                        swiffImage.EndInit();

                        ImageBehavior.SetAnimatedSource(ImageAni, swiffImage);
                    }

                    // Loops forever until SearchCompleate sets a zero duration.
                    ImageBehavior.SetRepeatBehavior(ImageAni, System.Windows.Media.Animation.RepeatBehavior.Forever);

                    _bSearching = true;
                    _bSearchModel = true;
                    _viewModel.RoomListSearchGetData(_searchText);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Scrolls the list to the top, stops and hides the loading animation and clears the busy
        /// flag. Search mode and the query are left unchanged.
        /// </summary>
        public void SearchCompleate()
        {
            if(RoomListBox.Items.Count > 0)
                RoomListBox.ScrollIntoView(RoomListBox.Items[0]);

            ImageBehavior.SetRepeatBehavior(ImageAni, new RepeatBehavior(TimeSpan.FromSeconds(0)));
            SearchLoadingBroder.Visibility = Visibility.Collapsed;

            _bSearching = false;
        }

        /// <summary>
        /// Leaves search mode and clears the query. The cancel button stays visible if the box
        /// still has focus. The room list is reloaded unless this is part of sign-out.
        /// </summary>
        public void SearchInit(bool bLogout = false)
        {
            _bSearchModel = false;
            searchTextBox.Text = "";
            _searchText = "";

            if (!searchTextBox.IsFocused)
                searchCancelBtn.Visibility = Visibility.Hidden;

            if(!bLogout)
                _viewModel.RefreshRoomList();
        }

        /// <summary>
        /// Ends the busy state, returns to the normal list, then shows the search error alarm.
        /// </summary>
        public void SearchError()
        {
            SearchCompleate();
            SearchInit();
            ConfirmBoxWindow.Show(this._mainWindow, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_SEARCH_ERROR").ToString(), true);
        }

        /// <summary>
        /// Stops the search and returns to the normal list in the same order as SearchError.
        /// </summary>
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchCompleate();
            SearchInit();
        }

        /// <summary>
        /// Same switch as SetEmptyRoomList but with the panel for an empty search result.
        /// </summary>
        public void SetSearchEmptyRoomList(bool empty)
        {
            if (empty)
            {
                SearchEmptyGrid.Visibility = Visibility.Visible;
                RoomListBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchEmptyGrid.Visibility = Visibility.Collapsed;
                RoomListBox.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F moves focus to the search box unless it already has it.
            if (!searchTextBox.IsFocused && e.Key == Key.F && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                searchTextBox.Focus();
                e.Handled = true;
            }

            // Escape leaves search mode only when a query has been submitted.
            if (e.Key == Key.Escape && _searchText != null && !_searchText.Equals(""))
            {
                SearchInit();
                e.Handled = true;
            }
        }
    
        private void AlarmOnOffButtonOnClick(object sender, RoutedEventArgs e)
        {
            var roomInfo = RoomListBox.SelectedItem as RoomViewModel;
            // Toggles notifications for the selected room through the view model.
            _viewModel.AlarmOnOffButtonOnClick(roomInfo.RoomSeq);
        }

        /// <summary>
        /// Opens the selected room's floating window next to the mouse, or moves its open one
        /// there.
        /// </summary>
        private void OnFloatChatRoom_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Does nothing when no room is selected.
            var roomInfo = RoomListBox.SelectedItem as RoomViewModel;
            if (roomInfo != null)
                ChatRoomList.Instance().CreateAndShowFloatingRoom(roomInfo.RoomSeq);
        }
    }
}
