/*
 * Builds a picker window for adding users to a group, with two tabs. The organization tab flattens
 * every DOMAIN organization, walking nested groups, and the favorites tab lists the friend users.
 * Each list is shown through a ListCollectionView that is grouped by RootGroup, sorted by Name and
 * filtered by a TextSearchFilter bound to that tab's search box. Selecting users draws orange name
 * tags and records them in a per-tab list; whenever a view raises CollectionChanged, the tags and
 * the list selection are rebuilt from that record. Confirm sends the selected UserNo values of the
 * current tab to ReqAddMembers and then closes the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using Newtonsoft.Json.Linq;
using Messenger.ViewModels;
using Messenger.Models;
using Messenger.Commons.Utils;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Messenger.Views
{
    /// <summary>
    /// AddMemberWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AddMemberWindow : Window
    {
        /// <summary>
        /// True only while SearchTextChanged or FriendSearchTextChanged re-selects the recorded
        /// users; while it is set, SelectUserInsert draws and records nothing, and the selection
        /// handlers ignore removals, so rebuilding neither duplicates tags nor shrinks the recorded
        /// lists.
        /// </summary>
        private bool _bSearchTextChange;

        // 선택된 사용자 리스트
        private List<InvitationUserViewModel> _selectUserList;
        /// <summary>
        /// Favorites-tab counterpart of _selectUserList; its tags go into InviteFavoriteUserStack.
        /// </summary>
        private List<InvitationUserViewModel> _selectFavoriteUserList;

        // 그룹 정보
        private GroupViewModel _groupViewModel;
        /// <summary>
        /// Supplies both MainWindow, used for placement, and OrganizationTreeViewModel, which sends
        /// the add request on confirm.
        /// </summary>
        private OrganizationView _organizationWindow;
        /// <summary>
        /// Stays null when Office has no root groups, in which case AllUserList gets no
        /// DataContext.
        /// </summary>
        private ObservableCollection<InvitationUserViewModel> _users;
        private ObservableCollection<InvitationUserViewModel> _favoritesUsers;

        /// <summary>
        /// When selectTab is true the window opens on the favorites tab (index 1), which is also
        /// the tab ConformButtonOnClick checks.
        /// </summary>
        public AddMemberWindow(OrganizationView organizationWindow, GroupViewModel groupViewModel, bool selectTab = false)
        {
            InitializeComponent();

            if (selectTab)
            {
                MethodTabControl.SelectedIndex = 1;
            }

            // 기본으로 보여질 창 위치 설정
            if (!organizationWindow.MainWindow.WindowState.Equals(WindowState.Maximized))
            {
                // When the main window is not maximized, GlobalFunc places this window
                // horizontally relative to it, top-aligned with it; otherwise the window is
                // centred on screen.
                this.Left = GlobalFunc.GetCreateWinLeftPos(organizationWindow.MainWindow, this.Width);
                this.Top = organizationWindow.MainWindow.Top;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // 필드 초기화
            _organizationWindow = organizationWindow;
            _groupViewModel = groupViewModel;
            _selectUserList = new List<InvitationUserViewModel>();
            _selectFavoriteUserList = new List<InvitationUserViewModel>();

            // 조직도에서 초대할 사용자를 불러온다.
            if (Office.Instance().RootGroupIdDic.Count != 0)
            {
                List<Organization> TotlalOrg = Office.Instance().Organizations;
                String rootOrgName = TotlalOrg.Find(t => t.Type == "DOMAIN" && t.Id == Office.Instance().SelectedGroupId()).Name;
                _users = new ObservableCollection<InvitationUserViewModel>();
                var userMap = Office.Instance().UserMap;

                // Only DOMAIN organizations contribute. Their direct users are added without a
                // duplicate check, while users found inside their groups go through AddUser, which
                // skips any UserSeq already in _users, so which entry wins depends on the order of
                // Organizations.
                TotlalOrg.ForEach(organization =>
                {
                    if (organization.Type == "DOMAIN")
                    {
                        foreach (Member m in organization.Members)
                        {
                            if (m is User)
                            {
                                User user = m as User;
                                // The placeholder image is written onto the shared User object
                                // from Office, not onto a copy, so other views of that user see it
                                // too.
                                if (user.PhotoUrl == null || user.PhotoUrl == "")
                                {
                                    user.PhotoUrl = FindResource("STR_NOIMAGE").ToString();
                                }
                                _users.Add(new InvitationUserViewModel(user, false, organization.Name, true));
                            }
                            else if (m is Group)
                            {
                                AddUser(m, organization.Name);
                            }
                        }
                    }
                });
                // In enclosed mode both firstTab and secondTab are collapsed, even though the
                // lists below are still filled.
                if (Auth.Instance().IsEnclosedType)
                {
                    firstTab.Visibility = System.Windows.Visibility.Collapsed;
                    secondTab.Visibility = System.Windows.Visibility.Collapsed;
                }
                // List UI에서 사용할 ListCollectionView 생성
                var allUsercollectionView = CollectionViewSource.GetDefaultView(_users) as ListCollectionView;
                // Users are shown under headers taken from each view model's RootGroup and sorted
                // by Name within each header.
                allUsercollectionView.GroupDescriptions.Add(new PropertyGroupDescription("RootGroup"));
                allUsercollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                ((System.Collections.Specialized.INotifyCollectionChanged)allUsercollectionView).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.SearchTextChanged);

                // The filter object is not stored in a field; it ties searchTextBox to this view.
                new TextSearchFilter(allUsercollectionView, this.searchTextBox);

                AllUserList.DataContext = allUsercollectionView;
            }

            // Favorites are loaded whether or not the organization data was available.
            _favoritesUsers = new ObservableCollection<InvitationUserViewModel>();
            foreach (KeyValuePair<string, User> pair in OrgFavoritesList.Instance().FriendUserMap)
            {
                // Every favorite gets the same RootGroup text, so the favorites view shows them
                // all under one header; this also changes the shared User object.
                pair.Value.RootGroup = FindResource("STR_ADDBUDDY_FRIEND").ToString();
                if (pair.Value.PhotoUrl == null || pair.Value.PhotoUrl == "")
                {
                    pair.Value.PhotoUrl = FindResource("STR_NOIMAGE").ToString();
                }
                _favoritesUsers.Add(new InvitationUserViewModel(pair.Value, false, pair.Value.RootGroup, true));
            }

            // List UI에서 사용할 ListCollectionView 생성
            var favoriteUsercollectionView = CollectionViewSource.GetDefaultView(_favoritesUsers) as ListCollectionView;
            favoriteUsercollectionView.GroupDescriptions.Add(new PropertyGroupDescription("RootGroup"));
            favoriteUsercollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            ((System.Collections.Specialized.INotifyCollectionChanged)favoriteUsercollectionView).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.FriendSearchTextChanged);

            new TextSearchFilter(favoriteUsercollectionView, this.friendSearchTextBox);

            favoriteUserList.DataContext = favoriteUsercollectionView;
        }

        /// <summary>
        /// 초대창 - 조직도 탭에서 사용자와 그룹을 리스트에 담아준다.
        /// </summary>
        /// <param name="member">Group과 User가 들어감</param>
        /// <param name="rootGroupName"></param>
        private void AddUser(Member member, string rootGroupName)
        {
            // Recursively collects users below a group. Any member that is not a User is treated
            // as a Group, and every user found is filed under the top-level organization's name
            // given in rootGroupName, not under its own subgroup.
            Group group = member as Group;
            foreach (Member childs in group.Members)
            {
                if (childs is User)
                {
                    User user = childs as User;
                    if (user.PhotoUrl == null || user.PhotoUrl == "")
                    {
                        user.PhotoUrl = FindResource("STR_NOIMAGE").ToString();
                    }
                    // A linear scan of _users is made for each user, so the cost grows with the
                    // square of the user count; a match on UserNo and UserSeq means the user is
                    // already listed and is skipped.
                    bool isOverlab = false;
                    foreach (var userViewModel in _users)
                    {
                        if (userViewModel.UserNo.Equals(user.UserSeq))
                        {
                            isOverlab = true;
                        }
                    }
                    if (!isOverlab)
                    {
                        _users.Add(new InvitationUserViewModel(user, false, rootGroupName, true));
                    }
                }
                else
                {
                    AddUser(childs, rootGroupName);
                }
            }
        }

        /// <summary>
        /// The hand cursor is set on the whole window while the pointer is over an image item, and
        /// the arrow is restored when it leaves.
        /// </summary>
        private void OnImageItem_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void OnImageItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 멤버 초대창 닫기 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 검색창 텍스트 변화 이벤트 리스너
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // 검색창 텍스트 변화시 프로필 그리드 초기화
            InviteUserStack.Children.Clear();

            // 선택된 사용자 그리드 스택에 추가
            SelectUserInsert(true, _selectUserList, false);

            // 검색 텍스트 변경으로 유저리스트 선택이 변경하는 구간
            _bSearchTextChange = true;
            // Clearing and re-adding SelectedItems raises UserList_SelectionChanged; with the flag
            // set, SelectUserInsert returns at once and the mass removal is ignored, so
            // _selectUserList keeps its contents.
            AllUserList.SelectedItems.Clear();
            foreach (InvitationUserViewModel user in _selectUserList)
            {
                AllUserList.SelectedItems.Add(user);
            }
            _bSearchTextChange = false;
        }

        /// <summary>
        /// 즐겨찾기 검색창 텍스트 변화 이벤트 리스너
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FriendSearchTextChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // 검색창 텍스트 변화시 프로필 그리드 초기화
            InviteFavoriteUserStack.Children.Clear();

            // 선택된 사용자 그리드 스택에 추가
            SelectUserInsert(false, _selectFavoriteUserList, false);

            // 검색 텍스트 변경으로 유저리스트 선택이 변경하는 구간
            _bSearchTextChange = true;
            // Same restoration for the favorites list, guarded by the same flag.
            favoriteUserList.SelectedItems.Clear();
            foreach (InvitationUserViewModel user in _selectFavoriteUserList)
            {
                favoriteUserList.SelectedItems.Add(user);
            }
            _bSearchTextChange = false;
        }

        /// <summary>
        /// 선택된 유저 추가 처리
        /// </summary>
        /// <param name="addItems">삭제 or 추가되는 인원</param>
        /// <param name="bInsert">true이면 selectedUserList에 추가한다.</param>
        /// <param name="type"> true이면 조직도 탭, false이면 즐겨찾기 탭 </param>
        private void SelectUserInsert(bool type, List<InvitationUserViewModel> addItems, bool bInsert)
        {
            // Nothing is drawn or recorded while a search-driven reselection is in progress.
            if (!_bSearchTextChange)
            {
                foreach (InvitationUserViewModel invitationWindowModel in addItems)
                {
                    Grid profileImageGrid = new Grid();
                    profileImageGrid.Children.Add(new TextBlock
                    {
                        Text = invitationWindowModel.Name,
                        Foreground = Brushes.White,
                        Margin = new Thickness(5, 0, 15, 2),
                        TextAlignment = TextAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    });
                    Image panelClose = new Image();
                    // The name links the close icon back to its list item: a UserNo of 123 gives
                    // "No123", which OnInviteRemoveButtonDown compares against each selected item.
                    panelClose.Name = "No" + invitationWindowModel.UserNo;
                    panelClose.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Images/name_bg_orange_close.png", UriKind.RelativeOrAbsolute));
                    panelClose.Width = 6;
                    panelClose.Height = 6;
                    panelClose.Margin = new Thickness(3, 0, 5, 0);
                    panelClose.VerticalAlignment = VerticalAlignment.Center;
                    panelClose.HorizontalAlignment = HorizontalAlignment.Right;
                    // Clicking the small close icon removes that user from the list selection, and
                    // the selection handler then updates the record and the tags.
                    panelClose.MouseLeftButtonUp += new MouseButtonEventHandler(this.OnInviteRemoveButtonDown);
                    profileImageGrid.Children.Add(panelClose);
                    profileImageGrid.Background = new SolidColorBrush(Color.FromRgb(234, 105, 35));
                    profileImageGrid.Height = 21;
                    profileImageGrid.Margin = new Thickness(0, 7, 5, 0);
                    profileImageGrid.VerticalAlignment = VerticalAlignment.Top;

                    // type picks the tab's stack and record, and bInsert says whether to record
                    // the user as well as draw the tag; redraws pass false so the record is not
                    // appended twice.
                    if (type)
                    {
                        InviteUserStack.Children.Add(profileImageGrid);
                        if (bInsert)
                        {
                            _selectUserList.Add(invitationWindowModel);
                        }
                    }
                    else
                    {
                        InviteFavoriteUserStack.Children.Add(profileImageGrid);
                        if (bInsert)
                        {
                            _selectFavoriteUserList.Add(invitationWindowModel);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Selection handler for the organization list. Newly added items are drawn and recorded. A
        /// single removal that is not part of a search rebuild drops that user from the record,
        /// clears the tags and redraws them from the list box's current selection.
        /// </summary>
        private void UserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            // 선택 추가된 유저의 표시
            IList added = e.AddedItems;
            var invitationViewModels = new List<InvitationUserViewModel>();
            if (added.Count > 0)
            {
                // enumerate는 weak reference이므로, direct object로 복사해준다.
                foreach (InvitationUserViewModel inviteModel in added)
                {
                    invitationViewModels.Add(inviteModel);
                }
                SelectUserInsert(true, invitationViewModels, true);
            }

            // 선택 제외된 유저의 표시 - 텍스트서치 변경에 의한 변경은 제외한다.
            IList removed = e.RemovedItems;
            // Only a removal of exactly one item is handled here; removals of several items at
            // once leave the record and tags as they are.
            if (removed.Count == 1 && _bSearchTextChange == false)
            {
                _selectUserList.Remove(removed[0] as InvitationUserViewModel);
                InviteUserStack.Children.Clear();

                // The redraw uses the list box's live selection rather than _selectUserList, and
                // passes bInsert false so nothing is recorded again.
                IList selectedUsers = lb.SelectedItems;
                if (selectedUsers.Count > 0)
                {
                    // enumerate는 weak reference이므로, direct object로 복사해준다.
                    foreach (InvitationUserViewModel inviteModel in selectedUsers)
                    {
                        invitationViewModels.Add(inviteModel);
                    }
                    SelectUserInsert(true, invitationViewModels, false);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Favorites counterpart of UserList_SelectionChanged; the same rules apply, using
        /// _selectFavoriteUserList and InviteFavoriteUserStack.
        /// </summary>
        private void favoriteUserList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = sender as ListBox;

            // 선택 추가된 유저의 표시
            IList added = e.AddedItems;
            var invitationViewModels = new List<InvitationUserViewModel>();
            if (added.Count > 0)
            {
                // enumerate는 weak reference이므로, direct object로 복사해준다.
                foreach (InvitationUserViewModel inviteModel in added)
                {
                    invitationViewModels.Add(inviteModel);
                }
                SelectUserInsert(false, invitationViewModels, true);
            }

            // 선택 제외된 유저의 표시 - 텍스트서치 변경에 의한 변경은 제외한다.
            IList removed = e.RemovedItems;
            if (removed.Count == 1 && _bSearchTextChange == false)
            {
                _selectFavoriteUserList.Remove(removed[0] as InvitationUserViewModel);
                InviteFavoriteUserStack.Children.Clear();

                IList selectedUsers = lb.SelectedItems;
                if (selectedUsers.Count > 0)
                {
                    // enumerate는 weak reference이므로, direct object로 복사해준다.
                    foreach (InvitationUserViewModel inviteModel in selectedUsers)
                    {
                        invitationViewModels.Add(inviteModel);
                    }
                    SelectUserInsert(false, invitationViewModels, false);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// 선택된 사용자 삭제 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnInviteRemoveButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tab is chosen from MethodTabControl.SelectedIndex, not from the stack the icon
            // sits in. The selected items are searched for the one whose "No"+UserNo equals the
            // icon's name.
            Image img = sender as Image;
            // 조직도 탭인 경우
            if (MethodTabControl.SelectedIndex == 0)
            {
                foreach (var userInfo in AllUserList.SelectedItems)
                {
                    if (("No" + (userInfo as InvitationUserViewModel).UserNo) == img.Name)
                    {
                        AllUserList.SelectedItems.Remove(userInfo as InvitationUserViewModel);
                        // The loop stops right after changing the collection it is enumerating;
                        // removing from SelectedItems raises the selection handler, which updates
                        // the record and the tags.
                        return;
                    }
                }
            }
            // 즐겨찾기 탭인 경우
            else
            {
                foreach (var userInfo in favoriteUserList.SelectedItems)
                {
                    if (("No" + (userInfo as InvitationUserViewModel).UserNo) == img.Name)
                    {
                        favoriteUserList.SelectedItems.Remove(userInfo as InvitationUserViewModel);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// On the organization tab, users who are already direct user children of the group are
        /// left out. On the favorites tab, every recorded user is sent with no such check. The
        /// window closes in every case, including when nothing was selected.
        /// </summary>
        private void ConformButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (MethodTabControl.SelectedIndex == 0)
            {
                if (_selectUserList.Count > 0)
                {
                    var invitationUsers = new JArray();
                    var organizationViewModel = _organizationWindow.OrganizationTreeViewModel;
                    
                    foreach (var invitationWindowModel in _selectUserList)
                    {
                        /// 선택된 사용자가 이미 그룹에 포함되어 있는지 검사한다.
                        /// 검색창 텍스트 변화로 연관되서 이미 차등메신저에 초대되어 있는 사용자가 추가되는 것을 검사한다.
                        /// CollectionViewSource API의 한계로 List<T> 자료구조에 독립적으로 동작하므로, 다음 방법을 사용
                        var items = _groupViewModel.Children.Where((treeviewItem) => !treeviewItem.IsGroup);
                        // Counts the group's non-group children whose UserSeq equals this UserNo.
                        // Example: the group holds users 10 and 11 and 11 and 12 are selected, so
                        // only 12 is sent; if every selected user is already a member,
                        // ReqAddMembers still runs with an empty array.
                        int nIndex = items.Count((child) => ((UserViewModel)child).UserSeq.Equals(invitationWindowModel.UserNo));
                        if (nIndex == 0)
                        {
                            invitationUsers.Add(invitationWindowModel.UserNo);
                        }
                    }
                    // The request carries the group's GroupNo and a JSON array of UserNo values.
                    organizationViewModel.ReqAddMembers(_groupViewModel.GroupNo, invitationUsers);
                }
            }
            
            else if (MethodTabControl.SelectedIndex == 1)
            {
                if (_selectFavoriteUserList.Count > 0)
                {
                    var organizationViewModel = _organizationWindow.OrganizationTreeViewModel;
                    var invitationUsers = new JArray();
                    foreach (var invitationWindowModel in _selectFavoriteUserList)
                    {
                        invitationUsers.Add(invitationWindowModel.UserNo);
                    }
                    organizationViewModel.ReqAddMembers(_groupViewModel.GroupNo, invitationUsers);
                }
            }
            Close();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 이 창의 Key 처리를 리스너에서 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyHandle(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window and marks the key as handled.
            if (e.Key.CompareTo(System.Windows.Input.Key.Escape) == 0)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The cancel button is only visible while its search box has focus, because the GotFocus
        /// and LostFocus handlers below toggle it.
        /// </summary>
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            searchTextBox.Text = "";
        }

        private void friendSearchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            friendSearchTextBox.Text = "";
        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = System.Windows.Visibility.Visible;
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        private void friendSearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            friendSearchCancelBtn.Visibility = System.Windows.Visibility.Visible;
        }

        private void friendSearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            friendSearchCancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Resets both tabs at once. Clearing SelectedItems may raise the selection handlers, which
        /// ignore multi-item removals, so the explicit Clear of each record is what empties them.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            InviteUserStack.Children.Clear();
            AllUserList.SelectedItems.Clear();
            _selectUserList.Clear();

            InviteFavoriteUserStack.Children.Clear();
            favoriteUserList.SelectedItems.Clear();
            _selectFavoriteUserList.Clear();
        }
}
}
