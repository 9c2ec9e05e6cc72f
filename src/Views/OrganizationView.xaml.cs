/*
 * Code-behind for a WPF tree of office members, favourites lists, organization groups and buddies.
 * It keeps its own multi-selection in _selectedItems, builds context menus from what that
 * selection holds, and turns menu clicks, Ctrl shortcuts, drags and double-clicks into requests on
 * OrganizationTreeViewModel or MainWindow. Most command handlers first call CheckSelectedItem,
 * which rebuilds the _in* flags from the current selection, and then return early when a flag
 * rules the command out. Inline group creation and renaming go through _editGroupViewModel: the
 * insert and rename commands set it, and TextBox_LostFocus commits it. The pending buddy request
 * folder is refreshed through RefreshAddBuddyFolder, and search results reach the add-buddy dialog
 * through InsertFindUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Messenger.ViewModels;
using Messenger.Models;
using Messenger.Commons.Utils;
using Messenger.Resources.Control;
using Newtonsoft.Json.Linq;

namespace Messenger.Views
{
    public partial class OrganizationView : UserControl
    {
        /// <summary>
        /// Owner window for every dialog this view opens, and the receiver of web link, SMS, user
        /// info and room-create calls; it can be replaced through the MainWindow property.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Holds the most recently opened add-member dialog; it is replaced each time
        /// OnCallInsertUser opens a new one.
        /// </summary>
        private AddMemberWindow _addMemberWindow;
        /// <summary>
        /// Kept after ShowDialog returns so InsertFindUser can forward search replies to the
        /// dialog, but only while it is still visible.
        /// </summary>
        private AddBuddyWindow _addBuddyWindow;
        /// <summary>
        /// Created once in the constructor with a reference back to this view, and used as the
        /// DataContext of the whole control.
        /// </summary>
        private readonly OrganizationTreeViewModel _organizationViewModel;

        /// <summary>
        /// The view's own multi-selection, separate from TreeView.SelectedItem, which holds one
        /// item only. Every member is painted light grey; Deselect repaints it white and removes
        /// it. The same user can sit in the set twice as two different view models (one per list),
        /// which is why MoveUser and PreviewDrop count matches by UserSeq.
        /// </summary>
        private HashSet<TreeViewItemViewModel> _selectedItems = new HashSet<TreeViewItemViewModel>();
        /// <summary>
        /// Ctrl+letter shortcuts mapped to command handlers; OrganizeTree_PreviewKeyDown scans this
        /// map. The InputGestureText on the context menu items only displays these letters and
        /// binds nothing.
        /// </summary>
        private Dictionary<KeyGesture, RoutedEventHandler> gests = new Dictionary<KeyGesture, RoutedEventHandler>();
        /// <summary>
        /// Tree-relative position of the last left press on a user row, used by
        /// OrganizeTree_MouseMove to start a drag. (0,0) means no press; because the drag check
        /// needs both X and Y to be non-zero, a press on either zero axis never starts a drag.
        /// </summary>
        private Point _lastMouseDown;
        /// <summary>
        /// Container of the last TreeViewItem that raised Selected; SelectedItem_BringIntoView
        /// scrolls to it.
        /// </summary>
        private TreeViewItem _lastSelectedItem;
        /// <summary>
        /// Group whose name is being typed inline. It is set by OnCallInsertGroup or
        /// OnCallRenameGroup and cleared in TextBox_LostFocus. While it is set, left presses on it
        /// pass through to the TextBox, and Return in the tree does not start a chat.
        /// </summary>
        private GroupViewModel _editGroupViewModel;

        /// <summary>
        /// Selection flags filled by CheckSelectedItem. They keep their old values until the next
        /// call, so each command handler recomputes them before it reads them.
        /// </summary>
        private bool _selectMulti;
        private bool _inOfficeUser;
        private bool _inBuddyUser;
        private bool _inMemberUser;
        private bool _inOfficeGroup;
        private bool _inFavoritesGorup;
        private bool _inBuddyGroup;
        private bool _inBuddyMemberUser;

        /// <summary>
        /// Exposes the view model that the constructor created; there is no setter, so it never
        /// changes after construction.
        /// </summary>
        public OrganizationTreeViewModel OrganizationTreeViewModel
        {
            get { return _organizationViewModel; }
        }

        /// <summary>
        /// Registers ten Ctrl shortcuts, creates the view model with a back reference to this view,
        /// applies the saved tree style and sets the DataContext.
        /// </summary>
        public OrganizationView(MainWindow mainWindow)
        {
            // Must run first so that named parts such as searchTextBox and OrganizeTree exist
            // before any handler can touch them.
            InitializeComponent();
            // Example: Ctrl+T calls OnCreateChat, the same handler as the Chat menu item, so the
            // keyboard and the menu share one code path.
            gests.Add(new KeyGesture(Key.T, ModifierKeys.Control), new RoutedEventHandler(OnCreateChat));
            gests.Add(new KeyGesture(Key.M, ModifierKeys.Control), new RoutedEventHandler(OnCallPaper));
            gests.Add(new KeyGesture(Key.E, ModifierKeys.Control), new RoutedEventHandler(OnCallMail));
            gests.Add(new KeyGesture(Key.S, ModifierKeys.Control), new RoutedEventHandler(OnCallSms));
            gests.Add(new KeyGesture(Key.P, ModifierKeys.Control), new RoutedEventHandler(OnCallUserInfo));
            gests.Add(new KeyGesture(Key.A, ModifierKeys.Control), new RoutedEventHandler(OnCallInsertGroup));
            gests.Add(new KeyGesture(Key.R, ModifierKeys.Control), new RoutedEventHandler(OnCallRenameGroup));
            gests.Add(new KeyGesture(Key.K, ModifierKeys.Control), new RoutedEventHandler(OnCallDeleteGroup));
            gests.Add(new KeyGesture(Key.I, ModifierKeys.Control), new RoutedEventHandler(OnCallInsertUser));
            gests.Add(new KeyGesture(Key.D, ModifierKeys.Control), new RoutedEventHandler(OnCallDeleteUser));

            _mainWindow = mainWindow;
            _lastMouseDown = new Point(0, 0);
            _organizationViewModel = new OrganizationTreeViewModel(this);
            // TreeStyle is copied from the Setting singleton once at construction; later setting
            // changes are not picked up here.
            _organizationViewModel.TreeStyle = Setting.Instance().TreeStyle;
            // Assigned after TreeStyle is set, so bindings see the configured style from their
            // first evaluation.
            DataContext = this._organizationViewModel;
        }

        public MainWindow MainWindow
        {
            get { return _mainWindow; }
            set { _mainWindow = value; }
        }

        /// <summary>
        /// Initializes the view model once; later calls do nothing while Isinitialized stays true.
        /// </summary>
        public void OrgInitialized()
        {
            if (!_organizationViewModel.Isinitialized)
            {
                _organizationViewModel.initialize();
            }
        }

        /// <summary>
        /// Resets the view model and empties the search box. If the box held text, Clear raises
        /// searchTextBox_TextChanged, which records the previous search text in the view model.
        /// </summary>
        public void InitOrganizationView()
        {
            _organizationViewModel.InitViewModel();
            searchTextBox.Clear();
        }

        /// <summary>
        /// Re-reads the localized names of the two root groups after a language switch. The My List
        /// root is read without a null check, so it must already exist.
        /// </summary>
        public void LanguageChange()
        {
            GroupViewModel allMyListGroup = _organizationViewModel.GetAllMyListGroup();
            // FindResource resolves against the current resources, so the new language's string is
            // picked up.
            allMyListGroup.Name = this.FindResource("STR_ORGANIZTION_MENU_MYLIST").ToString();

            // The organization-group root exists only while the user belongs to a group.
            GroupViewModel rootGroup = _organizationViewModel.GetRootGroup();
            if (rootGroup != null)
                rootGroup.Name = this.FindResource("STR_ORGANIZTION_MENU_GROUP").ToString();
        }

        /// <summary>
        /// Toggles one item. The first call adds it and paints it grey; a second call on the same
        /// item deselects it. With Ctrl held, clicking an item adds it and clicking it again
        /// removes it.
        /// </summary>
        private void ChangeSelectedState(TreeViewItemViewModel treeViewItem)
        {
            if (!_selectedItems.Contains(treeViewItem))
            {
                treeViewItem.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                _selectedItems.Add(treeViewItem);
            }
            else
            {
                this.Deselect(treeViewItem);
            }
        }

        /// <summary>
        /// Collapses the selection to the single given item by clearing everything and then
        /// toggling that item on; a null item leaves the selection as it is.
        /// </summary>
        private void CancelSelectedState(TreeViewItemViewModel item)
        {
            if (item != null)
            {
                DeselectAll();
                ChangeSelectedState(item);
            }
        }
        /// <summary>
        /// Besides repainting, this turns off IsCreateGroup, so deselecting a group that is being
        /// edited also ends its edit mode. IsSelected is reset on the view model.
        /// </summary>
        private void Deselect(TreeViewItemViewModel treeViewItem)
        {
            treeViewItem.IsCreateGroup = false;
            treeViewItem.IsSelected = false;
            treeViewItem.Background = Brushes.White;
            _selectedItems.Remove(treeViewItem);
        }

        /// <summary>
        /// Deselect removes items from _selectedItems, and a HashSet cannot be changed while a
        /// foreach walks it, so the items are copied into a list first. Each foreach casts its
        /// element to MemberViewModel.
        /// </summary>
        public void DeselectAll()
        {
            List<MemberViewModel> deleteItems = new List<MemberViewModel>();
            foreach (MemberViewModel tview in _selectedItems)
                deleteItems.Add(tview);

            foreach (MemberViewModel tview in deleteItems)
            {
                this.Deselect(tview);
            }
        }

        /// <summary>
        /// Walks the visual parent chain from the element that was hit (for example a TextBlock in
        /// a row header) up to the nearest TreeViewItem. It returns null when no such item is
        /// found, as on a click in empty space.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            return source as TreeViewItem;
        }

        /// <summary>
        /// A menu with one item, Insert Group. It is used when the right-click hits no item or hits
        /// the My List root, and it is assigned to the whole view, not to a row.
        /// </summary>
        private ContextMenu EmptyCallContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem insertGroup = new MenuItem();

            contextMenu.Items.Add(insertGroup);

            // Display text only; the shortcut itself works through the gests map.
            insertGroup.InputGestureText = "Ctrl+A";
            insertGroup.Header = (string)FindResource("STR_ORGANIZTION_MENU_INSERTGROUP");
            insertGroup.Click += new RoutedEventHandler(this.OnCallInsertGroup);

            return contextMenu;
        }

        /// <summary>
        /// Menu for organization groups (ORGGROUP) and their users. Its group handlers read the
        /// group from the clicked MenuItem's DataContext through GetMenuGroup, not from
        /// _selectedItems.
        /// </summary>
        private ContextMenu MyGroupContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem chatting = new MenuItem();
            MenuItem createPaper = new MenuItem();
            MenuItem sendMail = new MenuItem();
            MenuItem sendMsg = new MenuItem();
            MenuItem copylink = new MenuItem();

            contextMenu.Items.Add(chatting);
            contextMenu.Items.Add(createPaper);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(sendMail);
            contextMenu.Items.Add(sendMsg);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(copylink);

            // The displayed Ctrl+L is not registered in gests, so only the menu click opens the
            // group link.
            chatting.InputGestureText = "Ctrl+T";
            chatting.Header = (string)FindResource("STR_ORGANIZTION_MENU_CHAT");
            chatting.Click += new RoutedEventHandler(this.OnCallMyGroupChatting);

            createPaper.InputGestureText = "Ctrl+M";
            createPaper.Header = (string)FindResource("STR_ORGANIZTION_MENU_PAPER");
            createPaper.Click += new RoutedEventHandler(this.OnCallGroupPaper);

            sendMail.InputGestureText = "Ctrl+E";
            sendMail.Header = (string)FindResource("STR_ORGANIZTION_MENU_MAIL");
            sendMail.Click += new RoutedEventHandler(this.OnCallGroupMail);

            sendMsg.InputGestureText = "Ctrl+S";
            sendMsg.Header = (string)FindResource("STR_ORGANIZTION_MENU_SMS");
            sendMsg.Click += new RoutedEventHandler(this.OnCallGroupSms);

            copylink.InputGestureText = "Ctrl+L";
            copylink.Header = (string)FindResource("STR_ORGANIZTION_MENU_GROUPLINK");
            copylink.Click += new RoutedEventHandler(this.OnCallGroupLink);

            return contextMenu;
        }


        /// <summary>
        /// A reduced menu for groups flagged IsCSGroup: chat and group link only.
        /// </summary>
        private ContextMenu CSGroupContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem chatting = new MenuItem();
            MenuItem copylink = new MenuItem();

            contextMenu.Items.Add(chatting);
            contextMenu.Items.Add(copylink);

            chatting.InputGestureText = "Ctrl+T";
            chatting.Header = (string)FindResource("STR_ORGANIZTION_MENU_CHAT");
            chatting.Click += new RoutedEventHandler(this.OnCallMyGroupChatting);

            copylink.InputGestureText = "Ctrl+L";
            copylink.Header = (string)FindResource("STR_ORGANIZTION_MENU_GROUPLINK");
            copylink.Click += new RoutedEventHandler(this.OnCallGroupLink);

            return contextMenu;
        }

        /// <summary>
        /// Group chat needs exactly one selected item. GroupChat then acts only if that item is a
        /// group; with any other count the user gets an alarm message.
        /// </summary>
        private void OnCallMyGroupChatting(object sender, RoutedEventArgs e)
        {
            if (_selectedItems.Count == 1)
                GroupChat();
            else
                ConfirmBoxWindow.Show(_mainWindow, (string)FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_ORGANIZTION_MYGROUP_CHAT"), false);
        }

        /// <summary>
        /// Returns the Group model behind the menu item's data context. It returns null when that
        /// context is not a GroupViewModel or its Member is not a Group. The sender is assumed to
        /// be a MenuItem.
        /// </summary>
        private Messenger.Models.Group GetMenuGroup(object sender)
        {
            MenuItem menuItem = sender as MenuItem;
            GroupViewModel groupViewModel = menuItem.DataContext as GroupViewModel;

            if (groupViewModel != null)
            {
                Messenger.Models.Group group = groupViewModel.Member as Messenger.Models.Group;
                if (group != null)
                    return group;
            }

            return null;
        }

        /// <summary>
        /// Builds a comma-joined list of each group user's No and splits it back into an array for
        /// SendingPaper. Example: users with No "a" and "b" give "a,b", then {"a","b"}. An empty
        /// group gives "", which Split turns into a single empty string.
        /// </summary>
        private void OnCallGroupPaper(object sender, RoutedEventArgs e)
        {
            Messenger.Models.Group group = GetMenuGroup(sender);

            if (group != null)
            {
                string userInfoIds = "";

                // The test on an empty string keeps a comma from being added before the first
                // number.
                group.GroupUserList.ForEach(delegate(Messenger.Models.User user)
                {
                    if (userInfoIds != "")
                        userInfoIds += ",";
                    userInfoIds += user.No;
                });

                SendingPaper sendingPaper = new SendingPaper(userInfoIds.Split(','));

                sendingPaper.Show();
                sendingPaper.Activate();
            }
        }

        /// <summary>
        /// Same comma-joined recipient list as the paper command. The group's mail goes through the
        /// web link "mailsend" unless the list is too long.
        /// </summary>
        private void OnCallGroupMail(object sender, RoutedEventArgs e)
        {
            Messenger.Models.Group group = GetMenuGroup(sender);

            if (group != null)
            {
                string sRecver = "";
                group.GroupUserList.ForEach(delegate(Messenger.Models.User user)
                {
                    if (sRecver != "")
                        sRecver += ",";
                    sRecver += user.No;
                }
                );
                //2145 최대 100명 까지만 메일 보내기 요청                        

                if (sRecver.Count(p => p.Equals(',')) > 99)
                {
                    // Reached when the list holds more than 99 commas, that is 101 or more
                    // numbers. Example: 101 recipients give 100 commas and are refused; 100
                    // recipients give 99 commas and go through. The box is modeless and owned by
                    // the main window.
                    ConfirmBoxWindow w = new ConfirmBoxWindow(false, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_ORG_MAXMAILCOUNTMSG"));
                    w.Owner = _mainWindow as Window;
                    w.Show();
                    return;
                }
                else
                {
                    // An empty group reaches this call with an empty recipient string.
                    _mainWindow.WebLinkOpen("mailsend", false, sRecver);
                }
            }
        }

        /// <summary>
        /// Same recipient list as the mail command but with no size limit; the second argument to
        /// CallSendSMS is passed as an empty string.
        /// </summary>
        private void OnCallGroupSms(object sender, RoutedEventArgs e)
        {
            Messenger.Models.Group group = GetMenuGroup(sender);

            if (group != null)
            {
                string sRecver = "";
                group.GroupUserList.ForEach(delegate(Messenger.Models.User user)
                {
                    if (sRecver != "")
                        sRecver += ",";
                    sRecver += user.No;
                }
                );
                _mainWindow.CallSendSMS(sRecver, "");
            }
        }

        /// <summary>
        /// Opens the web page keyed "grouplist" for the group's number; nothing happens when the
        /// menu item has no group behind it.
        /// </summary>
        private void OnCallGroupLink(object sender, RoutedEventArgs e)
        {
            Messenger.Models.Group group = GetMenuGroup(sender);

            if (group != null)
            {
                _mainWindow.WebLinkOpen("grouplist", false, group.GroupNo);
            }
        }

        /// <summary>
        /// Shows a two-handler confirm box for deleting buddies. A single UserViewModel or a
        /// List&lt;UserViewModel&gt; is accepted; any other data shows nothing. The first handler
        /// performs the deletion, the second only calls AddTempOrgFavoritesItem on the affected
        /// users.
        /// </summary>
        private void CallDeleteBuddyConfirmBox(object data, string title, string message)
        {
            if (data is UserViewModel)
            {
                UserViewModel deleteUserViewModel = data as UserViewModel;
                // The parent group is captured before the box opens, so the deletion later uses
                // the group number the user had when the command ran.
                GroupViewModel parentViewModel = deleteUserViewModel.Parent as GroupViewModel;

                ConfirmBoxWindow w = new ConfirmBoxWindow(true, title, message, new RoutedEventHandler((click, arg) =>
                {
                    _organizationViewModel.DeleteBuddy(parentViewModel.GroupNo, deleteUserViewModel);
                }),
                new RoutedEventHandler((click, arg) =>
                {
                    _organizationViewModel.AddTempOrgFavoritesItem(deleteUserViewModel);
                }));
                w.Owner = _mainWindow as Window;
                w.Show();
            }
            else if (data is List<UserViewModel>)
            {
                List<UserViewModel> userViewModelList = data as List<UserViewModel>;

                // For a list, each buddy is deleted from its own parent group and is then also
                // removed from every favourites list that holds the same UserSeq.
                ConfirmBoxWindow w = new ConfirmBoxWindow(true, title, message, new RoutedEventHandler((click, arg) =>
                {
                    userViewModelList.ForEach(delegate(UserViewModel deleteUserViewModel)
                    {
                        GroupViewModel parentViewModel = deleteUserViewModel.Parent as GroupViewModel;

                        // Called before DeleteBuddy for each user, in the same order as in the
                        // single-user branch's second handler.
                        _organizationViewModel.AddTempOrgFavoritesItem(deleteUserViewModel);
                        _organizationViewModel.DeleteBuddy(parentViewModel.GroupNo, deleteUserViewModel);

                        // Only direct children of the My List root with GroupType MYLIST are
                        // scanned; each matching list gets its own ReqDeleteMembers call.
                        GroupViewModel allMyListGroup = _organizationViewModel.GetAllMyListGroup();
                        foreach (GroupViewModel childViewModel in allMyListGroup.Children)
                        {
                            if (childViewModel.GroupType.Equals("MYLIST"))
                            {
                                JArray members = new JArray();
                                // The children are copied with ToList before the scan; every child
                                // is treated as a UserViewModel.
                                childViewModel.Children.ToList().ForEach(delegate(TreeViewItemViewModel treeViewItemViewModel)
                                {
                                    UserViewModel userViewModel = treeViewItemViewModel as UserViewModel;
                                    if (deleteUserViewModel.UserSeq.Equals(userViewModel.UserSeq))
                                    {
                                        members.Add(userViewModel.UserSeq);
                                        _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
                                    }
                                });
                                // A list that holds none of the deleted user's entries sends no
                                // request.
                                if (members.Count != 0)
                                {
                                    _organizationViewModel.ReqDeleteMembers(childViewModel.GroupNo, members);
                                }
                            }
                        }
                    });
                }),
                new RoutedEventHandler((click, arg) =>
                {
                    userViewModelList.ForEach(delegate(UserViewModel userViewModel)
                    {
                        _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
                    });
                }));
                w.Owner = _mainWindow as Window;
                w.Show();
            }
        }

        /// <summary>
        /// Adds the selected users to a favourites list, skipping users whose UserSeq is already
        /// among the list's user children. Selected groups are ignored. Example: with users 5 and 7
        /// selected and 7 already in the list, the request carries [5]. The request is sent even
        /// when the array is empty.
        /// </summary>
        public void AddMembers(GroupViewModel groupViewModel)
        {
            // A lazy query; it is re-evaluated against the list's current children on every Count
            // call below.
            IEnumerable<TreeViewItemViewModel> userlist = groupViewModel.Children.Where(treeviewItem => !treeviewItem.IsGroup);
            JArray members = new JArray();

            _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
            {
                if (treeItem is UserViewModel)
                {
                    UserViewModel userViewModel = treeItem as UserViewModel;

                    int count = userlist.Count(child => ((UserViewModel)child).UserSeq.Equals(userViewModel.UserSeq));
                    if (count == 0)
                        members.Add(userViewModel.UserSeq);

                }
            });

            _organizationViewModel.ReqAddMembers(groupViewModel.GroupNo, members);
        }


        /// <summary>
        /// Dropped unless the add-buddy window is open and visible. The reply comes on the
        /// websocket thread, and the window is asked on the UI thread.
        /// </summary>
        public void InsertFindUser(OrgFavoritesArgs args)
        {
            // The work is queued to the UI dispatcher at Normal priority, so the visibility check
            // and the call into the dialog happen on the thread that owns the window.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // The reference outlives the dialog, so IsVisible is what drops replies that
                // arrive after the dialog has closed.
                if (_addBuddyWindow != null && _addBuddyWindow.IsVisible)
                    _addBuddyWindow.InsertFindUser(args);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Up and Down hand focus to the tree, where OrganizeTree_PreviewKeyDown steps through
        /// items while search text is present. Return starts a chat with the current selection.
        /// Marking these keys handled keeps the TextBox from acting on them.
        /// </summary>
        private void searchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                OrganizeTree.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                Chat();
                e.Handled = true;
            }
        }

        /// <summary>
        /// For the inline group-name TextBox, Return and Escape both end edit mode the same way;
        /// neither one discards the typed name here.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                FocusRemove();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Commits an inline edit. If the edited group's number matches a child of the My List
        /// root, it is renamed; otherwise it is treated as new: an int from GetFavoriteDummy
        /// becomes its GroupNo and is passed with the name to AddGroup. _editGroupViewModel must be
        /// set when focus leaves the box.
        /// </summary>
        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            _editGroupViewModel.IsCreateGroup = false;

            //그룹 이름 변경시에 
            bool isCurrentGroup = false;
            // The loop does not stop at the first match; any matching child sets the flag.
            GroupViewModel allMyList = _organizationViewModel.GetAllMyListGroup();
            foreach (GroupViewModel childViewModel in allMyList.Children)
            {
                if (childViewModel.GroupNo != null && childViewModel.GroupNo.Equals(_editGroupViewModel.GroupNo))
                {
                    isCurrentGroup = true;
                }
            }

            if (_editGroupViewModel.GroupNo != null & isCurrentGroup)
            {
                _organizationViewModel.RenameGroup(_editGroupViewModel.GroupNo, _editGroupViewModel.Name);
            }
            else
            {
                // Example: if GetFavoriteDummy returns 3, the group's GroupNo becomes "3" and
                // AddGroup receives the typed name and 3.
                int dummy = _organizationViewModel.GetFavoriteDummy();
                _editGroupViewModel.GroupNo = dummy.ToString();

                _organizationViewModel.AddGroup(_editGroupViewModel.Name, dummy);
            }

            // Clearing it ends the edit; the next left click on this group is then handled
            // normally again.
            _editGroupViewModel = null;
        }

        /// <summary>
        /// Focuses the name box as soon as it appears and selects all its text, so typing replaces
        /// the old or default name.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// Turns off the group's edit mode but keeps _editGroupViewModel set; TextBox_LostFocus
        /// does the commit and the clearing.
        /// </summary>
        private void FocusRemove()
        {
            if (_editGroupViewModel != null)
                _editGroupViewModel.IsCreateGroup = false;
        }

        /// <summary>
        /// Moves one user out of its parent list into the target list with a single-element array.
        /// The user is first passed to AddTempOrgFavoritesItem.
        /// </summary>
        private void MoveUser(GroupViewModel groupViewModel, UserViewModel userViewModel)
        {
            GroupViewModel parentViewModel = userViewModel.Parent as GroupViewModel;
            _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
            _organizationViewModel.ReqMoveMembers(parentViewModel.GroupNo, groupViewModel.GroupNo, new JArray(userViewModel.UserSeq));
        }

        /// <summary>
        /// Moves every selected user into the target list, batching them by source group number so
        /// each source list gets one ReqMoveMembers call. Example: user 5 from list A and user 9
        /// from list B give {A:[5], B:[9]}. Every selected item is treated as a UserViewModel.
        /// </summary>
        private void MoveUser(GroupViewModel groupViewModel)
        {
            Dictionary<string, JArray> groups = new Dictionary<string, JArray>();

            JArray members = null;
            bool bDuplication = false;
            _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
            {
                UserViewModel userViewModel = treeItem as UserViewModel;
                GroupViewModel parentViewModel = userViewModel.Parent as GroupViewModel;

                // TryGetValue sets members to null when the key is missing, which the next check
                // relies on to create the array.
                groups.TryGetValue(parentViewModel.GroupNo, out members);

                // The array is registered before any user is added, so a source list whose users
                // are all skipped still gets a request with an empty array.
                if (members == null)
                {
                    members = new JArray();
                    groups.Add(parentViewModel.GroupNo, members);
                }

                List<TreeViewItemViewModel> groupTreeViewItemList = groupViewModel.Children.ToList<TreeViewItemViewModel>();
                // Counts how many selected view models share this UserSeq; the same person can be
                // selected once in each of two lists.
                int selectedCount = _selectedItems.Count(item => ((UserViewModel)item).UserSeq.Equals(userViewModel.UserSeq));

                // Example: user 5 selected from list A and from list B gives a count of 2 for both
                // copies, so neither is moved and the duplication alert is shown once after the
                // loop.
                if (selectedCount < 2)
                {
                    // A user already in the target is not moved but still passes through
                    // AddTempOrgFavoritesItem below.
                    if (!groupTreeViewItemList.Exists(member => ((UserViewModel)member).UserSeq.Equals(userViewModel.UserSeq)))
                    {
                        members.Add(userViewModel.UserSeq);
                    }
                    _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
                }
                else 
                {
                    bDuplication = true;
                }


            });

            if (bDuplication)
            {
                ConfirmBoxWindow.Show(_mainWindow, (string)FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_FAVORITES_DUPLICATIONUSER"), false);
            }

            foreach (KeyValuePair<string, JArray> entry in groups)
            {
                _organizationViewModel.ReqMoveMembers(entry.Key, groupViewModel.GroupNo, entry.Value);
            }
        }

        /// <summary>
        /// Starts a drag of the whole selection once the left button has moved more than 10 pixels
        /// on either axis from the recorded press. Example: a press at (100,50) and a move to
        /// (105,62) gives dY = 12, so the drag starts. DoDragDrop does not return until the drop
        /// ends.
        /// </summary>
        private void OrganizeTree_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (_lastMouseDown.X != 0 && _lastMouseDown.Y != 0 && _selectedItems.Count > 0)
                {
                    Point mousePos = e.GetPosition(OrganizeTree);

                    if ((Math.Abs(mousePos.X - _lastMouseDown.X) > 10 || Math.Abs(mousePos.Y - _lastMouseDown.Y) > 10))
                    {
                        // The data object is the selection set itself; OrganizeTree_PreviewDrop
                        // reads _selectedItems directly rather than this data.
                        if (_selectedItems.Count > 0)
                            DragDrop.DoDragDrop(OrganizeTree, _selectedItems, DragDropEffects.Copy);
                    }
                }
            }
        }

        /// <summary>
        /// A plain click (no Shift or Ctrl) on an item that is part of a multi-selection collapses
        /// the selection to that item. This happens on release because the press handler keeps the
        /// multi-selection alive so it can still be dragged.
        /// </summary>
        private void OrganizeTree_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null && treeViewItem.HasHeader)
            {
                TreeViewItemViewModel vm = treeViewItem.Header as TreeViewItemViewModel;

                if (!GlobalFunc.IsShiftPressed && !GlobalFunc.IsCtrlPressed)
                {
                    if (_selectedItems.Count > 1 && _selectedItems.Contains(vm))
                    {
                        CancelSelectedState(vm);
                    }
                }
            }

            // Clearing the press point here stops a later mouse move without a new press from
            // starting a drag.
            _lastMouseDown.X = 0;
            _lastMouseDown.Y = 0;
        }

        private void OrganizeTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second press of a double-click is ignored, so the selection stays as the first
            // press left it for OrganizeTree_MouseDoubleClick.
            if (e.ClickCount > 1)
                return;

            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null && treeViewItem.HasHeader)
            {
                TreeViewItemViewModel vm = treeViewItem.Header as TreeViewItemViewModel;
                // Presses on the group being edited are not processed, so they reach the name
                // TextBox.
                if (!vm.Equals(_editGroupViewModel))
                {
                    bool bImage = false;

                    // For a user row, only the press point is recorded for a possible drag;
                    // selection changes come through OrganizeTree_SelectedItemChanged.
                    if (treeViewItem.Header is UserViewModel)
                    {
                        //기본적으로 앞뒤로 selectItem 이 _selectedItems 에 들어감

                        _lastMouseDown = e.GetPosition(OrganizeTree);
                    }
                    else if (treeViewItem.Header is GroupViewModel)
                    {
                        // A click on a group's text toggles its expansion when Ctrl is up and
                        // exactly one item is selected before this click. A click on an Image
                        // inside the row leaves expansion alone and also skips the multi-selection
                        // handling below.
                        if (!(e.OriginalSource is System.Windows.Controls.Image))
                        {
                            if (!GlobalFunc.IsCtrlPressed && _selectedItems.Count == 1)
                                treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
                        }
                        else
                        {
                            bImage = true;
                        }
                    }

                    // When the pressed item is already part of a multi-selection, the event is
                    // marked handled so the TreeView does not replace the selection. Ctrl+press
                    // removes just that item; a plain press keeps everything for a drag, and the
                    // release handler collapses it if no drag happens.
                    if (!bImage && _selectedItems.Count > 1 && _selectedItems.Contains(vm))
                    {
                        if (GlobalFunc.IsCtrlPressed)
                        {
                            Deselect(vm);
                        }

                        //이미 보유하고 있는 것은 드래그앤드롭을, 그렇지 않은 것은 제거를 해준다.
                        e.Handled = true;
                    }
                }
            }
            else
            {
                // A press outside any row clears the whole selection.
                DeselectAll();
            }

            // Every press that is not a double-click ends inline edit mode, including presses on
            // other rows.
            FocusRemove();
        }

        /// <summary>
        /// Builds the full item menu, then lets each flag disable a fixed set of entries. Flags
        /// only disable and never re-enable, so a mixed selection gets the union of all disabled
        /// items. Example: a favourites list plus an office user disables both sets. The
        /// right-click handler passes inMyListInsertFavorites as inBuddyUser and inMyListGroup as
        /// inMemberUser.
        /// </summary>
        private ContextMenu CallContextMenu(
            bool selectMulti,
            bool inOfficeUser,
            bool inBuddyUser,
            bool inMemberUser,
            bool inOfficeGroup,
            bool inFavoritesGorup,
            bool inBuddyGroup,
            bool inBuddyMemberUser
            )
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem chatting = new MenuItem();
            MenuItem createPaper = new MenuItem();
            MenuItem sendMail = new MenuItem();
            MenuItem sendMsg = new MenuItem();
            MenuItem insertfavorites = new MenuItem();
            MenuItem insertMyList = new MenuItem();
            MenuItem renameGroup = new MenuItem();
            MenuItem deleteGroup = new MenuItem();
            MenuItem moveUser = new MenuItem();
            MenuItem insertUser = new MenuItem();
            MenuItem deleteUser = new MenuItem();

            contextMenu.Items.Add(chatting);
            contextMenu.Items.Add(createPaper);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(sendMail);
            contextMenu.Items.Add(sendMsg);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(insertfavorites);
            contextMenu.Items.Add(insertMyList);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(renameGroup);
            contextMenu.Items.Add(deleteGroup);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(moveUser);
            contextMenu.Items.Add(insertUser);
            contextMenu.Items.Add(deleteUser);

            // With several items selected, user info, rename and insert user are disabled because
            // those handlers act on a single item.
            if (selectMulti)
            {
                insertfavorites.IsEnabled = false;
                renameGroup.IsEnabled = false;
                insertUser.IsEnabled = false;
            }

            // Office users can be chatted with, messaged, given user info or added to a list, but
            // all editing entries are disabled.
            if (inOfficeUser)
            {
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                moveUser.IsEnabled = false;
                insertUser.IsEnabled = false;
                deleteUser.IsEnabled = false;
            }

            // Non-friend users inside a list keep move and delete but cannot be added to another
            // list this way.
            if (inMemberUser)
            {
                insertMyList.IsEnabled = false;
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                insertUser.IsEnabled = false;
            }

            // Buddy-type users lose paper, mail, SMS, user info and all group editing; chat, add
            // to list and delete stay enabled.
            if (inBuddyUser)
            {
                createPaper.IsEnabled = false;
                sendMail.IsEnabled = false;
                sendMsg.IsEnabled = false;
                insertfavorites.IsEnabled = false;
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                moveUser.IsEnabled = false;
                insertUser.IsEnabled = false;
            }

            // An office group allows only paper, mail and SMS, which these handlers expand to the
            // group's users.
            if (inOfficeGroup)
            {
                chatting.IsEnabled = false;
                insertfavorites.IsEnabled = false;
                insertMyList.IsEnabled = false;
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                moveUser.IsEnabled = false;
                insertUser.IsEnabled = false;
                deleteUser.IsEnabled = false;
            }

            // A favourites list keeps paper, mail, SMS, rename, delete group and insert user.
            if (inFavoritesGorup)
            {
                chatting.IsEnabled = false;
                insertfavorites.IsEnabled = false;
                insertMyList.IsEnabled = false;
                moveUser.IsEnabled = false;
                deleteUser.IsEnabled = false;
            }

            // A buddy group keeps only insert user, which opens the add-buddy dialog.
            if (inBuddyGroup)
            {
                chatting.IsEnabled = false;
                createPaper.IsEnabled = false;
                sendMail.IsEnabled = false;
                sendMsg.IsEnabled = false;
                insertfavorites.IsEnabled = false;
                insertMyList.IsEnabled = false;
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                moveUser.IsEnabled = false;
                deleteUser.IsEnabled = false;
            }

            // Friend users inside a list keep chat, move and delete.
            if (inBuddyMemberUser)
            {
                createPaper.IsEnabled = false;
                sendMail.IsEnabled = false;
                sendMsg.IsEnabled = false;
                insertfavorites.IsEnabled = false;
                insertMyList.IsEnabled = false;
                renameGroup.IsEnabled = false;
                deleteGroup.IsEnabled = false;
                insertUser.IsEnabled = false;

            }



            // The shortcut text matches the gests map; only the lists submenus below have no
            // shortcut.
            chatting.InputGestureText = "Ctrl+T";
            chatting.Header = (string)FindResource("STR_ORGANIZTION_MENU_CHAT");
            chatting.Click += new RoutedEventHandler(this.OnCreateChat);

            createPaper.InputGestureText = "Ctrl+M";
            createPaper.Header = (string)FindResource("STR_ORGANIZTION_MENU_PAPER");
            createPaper.Click += new RoutedEventHandler(this.OnCallPaper);

            sendMail.InputGestureText = "Ctrl+E";
            sendMail.Header = (string)FindResource("STR_ORGANIZTION_MENU_MAIL");
            sendMail.Click += new RoutedEventHandler(this.OnCallMail);

            sendMsg.InputGestureText = "Ctrl+S";
            sendMsg.Header = (string)FindResource("STR_ORGANIZTION_MENU_SMS");
            sendMsg.Click += new RoutedEventHandler(this.OnCallSms);

            insertfavorites.InputGestureText = "Ctrl+P";
            insertfavorites.Header = (string)FindResource("STR_ORGANIZTION_MENU_USERINFO");
            insertfavorites.Click += new RoutedEventHandler(this.OnCallUserInfo);

            // This entry has no handler of its own; it opens a submenu with one item per
            // favourites list.
            insertMyList.Header = (string)FindResource("STR_ORGANIZTION_MENU_MYLISTINSERTUSER");

            GroupViewModel allMyListGroup = _organizationViewModel.GetAllMyListGroup();
            // One item per MYLIST child of the My List root, labeled with the list's name;
            // clicking it calls AddMembers with that list. With no lists the submenu is empty.
            foreach (GroupViewModel childViewModel in allMyListGroup.Children)
            {
                if (childViewModel.GroupType == "MYLIST")
                {
                    MenuItem menuItem = new MenuItem();

                    menuItem.Header = childViewModel.Name;
                    menuItem.Click += new RoutedEventHandler(delegate(object click, RoutedEventArgs eClick)
                    {
                        AddMembers(childViewModel);
                    });

                    insertMyList.Items.Add(menuItem);
                }
            }

            renameGroup.InputGestureText = "Ctrl+R";
            renameGroup.Header = (string)FindResource("STR_ORGANIZTION_MENU_RENAMEGROUP");
            renameGroup.Click += new RoutedEventHandler(this.OnCallRenameGroup);

            deleteGroup.InputGestureText = "Ctrl+K";
            deleteGroup.Header = (string)FindResource("STR_ORGANIZTION_MENU_DELETEGROUP");
            deleteGroup.Click += new RoutedEventHandler(this.OnCallDeleteGroup);

            moveUser.Header = (string)FindResource("STR_ORGANIZTION_MENU_MOVEUSER");

            // Built from the same lists as the add submenu; clicking an item calls MoveUser with
            // that list as the target.
            foreach (GroupViewModel childViewModel in allMyListGroup.Children)
            {
                if (childViewModel.GroupType == "MYLIST")
                {
                    MenuItem menuItem = new MenuItem();

                    menuItem.Header = childViewModel.Name;
                    menuItem.Click += new RoutedEventHandler(delegate(object click, RoutedEventArgs eClick)
                    {
                        MoveUser(childViewModel);
                    });

                    moveUser.Items.Add(menuItem);
                }
            }

            insertUser.InputGestureText = "Ctrl+I";
            insertUser.Header = (string)FindResource("STR_ORGANIZTION_MENU_INSERTUSER");
            insertUser.Click += new RoutedEventHandler(this.OnCallInsertUser);

            deleteUser.InputGestureText = "Ctrl+D";
            deleteUser.Header = (string)FindResource("STR_ORGANIZTION_MENU_DELETEUSER");
            deleteUser.Click += new RoutedEventHandler(this.OnCallDeleteUser);

            return contextMenu;
        }

        /// <summary>
        /// Chat runs unless the selection contains an office, favourites or buddy group; Chat
        /// itself then keeps only the selected users.
        /// </summary>
        private void OnCreateChat(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (!_inOfficeGroup && !_inFavoritesGorup && !_inBuddyGroup)
                Chat();
        }

        /// <summary>
        /// Tells the user which buddy-type users a paper, mail or SMS command skipped; an empty
        /// list shows nothing. Type 0 selects the paper text, 1 mail and 2 SMS. Example: names A, B
        /// and C are formatted with "A" and 2, meaning the first name plus two more.
        /// </summary>
        private void CheckBuddyUsers(int type, List<string> buddyUsers)
        {
            if (buddyUsers.Count > 0)
            {
                String userNames = buddyUsers[0];
                if (buddyUsers.Count > 1)
                {
                    int count = 0;
                    // Counts the names; the result equals buddyUsers.Count.
                    buddyUsers.ForEach(delegate(string name)
                    {
                        count++;
                    });

                    userNames = string.Format(
                        (string)FindResource("STR_BUDDYUSER_WEBSENDNAME"), userNames, (count - 1));
                }
                else
                {
                    // A single skipped name gets the solo suffix instead of the "and N more"
                    // format.
                    userNames += (string)FindResource("STR_BUDDYUSER_WEBSENDSOLO");
                }

                string typeText = "";
                if (type == (0))   //createpaper
                {
                    typeText = (string)FindResource("STR_BUDDYUSER_WEBSENDPAPER");
                }
                else if (type == (1))   //sendmail
                {
                    typeText = (string)FindResource("STR_BUDDYUSER_WEBSENDMAIL");
                }
                else if (type == (2))   //sendmessage
                {
                    typeText = (string)FindResource("STR_BUDDYUSER_WEBSENDSMS");
                }

                string message = string.Format(
                    (string)FindResource("STR_BUDDYUSER_WEBSENDMSG"), userNames, typeText);

                ConfirmBoxWindow.Show(_mainWindow, (string)FindResource("STR_ERROR_ALARM"), message, true);
            }
        }

        /// <summary>
        /// Sends a paper to the selected users and to the users inside the selected groups. It is
        /// blocked entirely when a buddy user or buddy group is selected. Directly selected users
        /// need only a non-null No; users found inside groups must also not have AddType BUDDY.
        /// </summary>
        private void OnCallPaper(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();
            if (!_inBuddyUser && !_inBuddyGroup)
            {
                string userInfoIds = "";
                List<string> buddyUsers = new List<string>();

                _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
                {
                    if (treeItem is UserViewModel)
                    {
                        UserViewModel user = treeItem as UserViewModel;
                        // Directly selected users without a No are dropped silently and are not
                        // listed in the warning.
                        if (user.No != null)
                        {
                            if (userInfoIds != "")
                                userInfoIds += ",";
                            userInfoIds += user.No;
                        }
                    }
                    else if (treeItem is GroupViewModel)
                    {
                        //기본그룹일 때
                        GroupViewModel group = treeItem as GroupViewModel;
                        foreach (TreeViewItemViewModel child in group.Children)
                        {
                            if (child is UserViewModel)
                            {
                                UserViewModel user = child as UserViewModel;

                                // Users inside a group that are BUDDY, or that have no No, are
                                // reported by name through CheckBuddyUsers instead.
                                if (!user.AddType.Equals("BUDDY") && user.No != null)
                                {
                                    if (userInfoIds != "")
                                        userInfoIds += ",";
                                    userInfoIds += user.No;
                                }
                                else
                                {
                                    buddyUsers.Add(user.Name);
                                }
                            }
                            else if (child is GroupViewModel)
                            {
                                GroupViewModel childGroup = child as GroupViewModel;

                                // Nested groups are walked recursively; the returned string
                                // replaces the current one because strings are immutable.
                                userInfoIds = UserNoFactorial(userInfoIds, childGroup, buddyUsers);
                            }
                        }
                    }
                });

                // The warning is modal-free and the paper window still opens with whatever numbers
                // were collected.
                CheckBuddyUsers(0, buddyUsers);

                // With nothing collected, SendingPaper receives an array holding one empty string.
                SendingPaper sendingPaper = new SendingPaper(userInfoIds.Split(','));

                sendingPaper.Show();
                sendingPaper.Activate();
            }
        }

        /// <summary>
        /// Collects mail recipients the same way as OnCallPaper, then applies the same
        /// more-than-100 limit before opening the mail page.
        /// </summary>
        private void OnCallMail(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();
            if (!_inBuddyUser && !_inBuddyGroup)
            {

                string sRecver = "";
                List<string> buddyUsers = new List<string>();

                _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
                {
                    if (treeItem is UserViewModel)
                    {
                        UserViewModel user = treeItem as UserViewModel;
                        if (user.No != null)
                        {
                            if (sRecver != "")
                                sRecver += ",";
                            sRecver += user.No;
                        }
                    }
                    else if (treeItem is GroupViewModel)
                    {
                        GroupViewModel group = treeItem as GroupViewModel;
                        foreach (TreeViewItemViewModel child in group.Children)
                        {
                            if (child is UserViewModel)
                            {
                                UserViewModel user = child as UserViewModel;
                                if (!user.AddType.Equals("BUDDY") && user.No != null)
                                {
                                    if (sRecver != "")
                                        sRecver += ",";
                                    sRecver += user.No;
                                }
                                else
                                {
                                    buddyUsers.Add(user.Name);
                                }
                            }
                            else if (child is GroupViewModel)
                            {
                                GroupViewModel childGroup = child as GroupViewModel;
                                sRecver = UserNoFactorial(sRecver, childGroup, buddyUsers);
                            }
                        }
                    }

                });

                // The skipped-buddy warning appears before the limit check, so both boxes can
                // appear for one command.
                CheckBuddyUsers(1, buddyUsers);

                //2145 최대 100명 까지만 메일 보내기 요청
                if (sRecver.Count(p => p.Equals(',')) > 99)
                {
                    ConfirmBoxWindow w = new ConfirmBoxWindow(false, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_ORG_MAXMAILCOUNTMSG"));
                    w.Owner = _mainWindow as Window;
                    w.Show();
                    return;
                }
                else
                {
                    // Up to 100 comma-joined numbers are passed to the "mailsend" web link.
                    _mainWindow.WebLinkOpen("mailsend", false, sRecver);
                }
            }
        }

        /// <summary>
        /// Collects SMS recipients the same way as OnCallPaper and hands the comma list to
        /// MainWindow; no count limit applies.
        /// </summary>
        private void OnCallSms(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();
            if (!_inBuddyUser && !_inBuddyGroup)
            {
                string sRecver = "";
                List<string> buddyUsers = new List<string>();

                _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
                {
                    if (treeItem is UserViewModel)
                    {
                        UserViewModel user = treeItem as UserViewModel;

                        if (user.No != null)
                        {
                            if (sRecver != "")
                                sRecver += ",";
                            sRecver += user.No;
                        }
                    }
                    else if (treeItem is GroupViewModel)
                    {
                        GroupViewModel group = treeItem as GroupViewModel;
                        foreach (TreeViewItemViewModel child in group.Children)
                        {
                            if (child is UserViewModel)
                            {
                                UserViewModel user = child as UserViewModel;
                                if (!user.AddType.Equals("BUDDY") && user.No != null)
                                {
                                    if (sRecver != "")
                                        sRecver += ",";
                                    sRecver += user.No;
                                }
                                else
                                {
                                    buddyUsers.Add(user.Name);
                                }
                            }
                            else if (child is GroupViewModel)
                            {
                                GroupViewModel childGroup = child as GroupViewModel;
                                sRecver = UserNoFactorial(sRecver, childGroup, buddyUsers);
                            }
                        }
                    }
                });

                CheckBuddyUsers(2, buddyUsers);
                _mainWindow.CallSendSMS(sRecver, "");
            }
        }

        /// <summary>
        /// Shows user info only when exactly one item is selected, it is a user with a No, and no
        /// buddy user or non-user group is in the selection.
        /// </summary>
        private void OnCallUserInfo(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (!_selectMulti && !_inBuddyUser && !_inOfficeGroup && !_inFavoritesGorup && !_inBuddyGroup && _selectedItems.Count == 1)
            {
                UserViewModel userViewModel = _selectedItems.ElementAt(0) as UserViewModel;

                if (userViewModel != null && userViewModel.No != null)
                {
                    _mainWindow.CallUserInfo(userViewModel.No);
                }
            }


        }

        

        /// <summary>
        /// Creates a new favourites list and enters inline naming at once. The My List root is
        /// expanded so the new row is visible, the new group becomes the only selection, and
        /// IsCreateGroup switches its row to the name TextBox. The selection is not checked, so the
        /// command works from any state.
        /// </summary>
        private void OnCallInsertGroup(object sender, RoutedEventArgs e)
        {
            foreach (GroupViewModel groupViewModel in _organizationViewModel.Organizations)
            {
                if (groupViewModel.GroupType.Equals("ALLMYLIST"))
                {
                    groupViewModel.IsExpanded = true;
                }
            }

            _editGroupViewModel = _organizationViewModel.CreateGroup();
            CancelSelectedState(_editGroupViewModel);
            _editGroupViewModel.IsCreateGroup = true;
        }

        private void OnCallRenameGroup(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();
            // Only a single selected favourites list can be renamed, and only when no users are
            // selected.
            if (!_selectMulti && !_inOfficeUser && !_inMemberUser && !_inBuddyMemberUser
                && !_inBuddyUser && !_inOfficeGroup && !_inBuddyGroup && _inFavoritesGorup)
            {
                // The flag test already demands a favourites list; this also requires it to be the
                // only selected item.
                if (_selectedItems.Count == 1 && _selectedItems.ElementAt(0) is GroupViewModel)
                {
                    // The existing group becomes the edit target, so TextBox_LostFocus finds its
                    // number under My List and calls RenameGroup instead of AddGroup.
                    _editGroupViewModel = _selectedItems.ElementAt(0) as GroupViewModel;
                    CancelSelectedState(_editGroupViewModel);
                    _editGroupViewModel.IsCreateGroup = true;
                }
            }
        }

        /// <summary>
        /// Deletes every selected MYLIST group and skips all other selected items. It is blocked
        /// when the selection has any user, office group or buddy group.
        /// </summary>
        private void OnCallDeleteGroup(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();
            if (!_inOfficeUser && !_inMemberUser
                && !_inBuddyUser && !_inBuddyMemberUser && !_inOfficeGroup && !_inBuddyGroup)
            {
                // The counter stops the loop once as many items as were selected at the start have
                // been visited.
                int selectSize = _selectedItems.Count;
                int count = 0;
                foreach (TreeViewItemViewModel treeItem in _selectedItems)
                {
                    if (treeItem is GroupViewModel)
                    {
                        GroupViewModel group = treeItem as GroupViewModel;
                        if (group.GroupType == "MYLIST")
                        {
                            _organizationViewModel.DeleteGroup(group.GroupNo);
                        }
                    }
                    count++;
                    if (selectSize == count)
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the add dialog for a single selected group, modally and owned by the main window.
        /// A DEFAULT group opens the add-buddy dialog; any other type opens the add-member dialog.
        /// </summary>
        private void OnCallInsertUser(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (!_selectMulti && !_inOfficeUser && !_inMemberUser && !_inBuddyUser
                && !_inBuddyMemberUser && !_inOfficeGroup)
            {
                if (_selectedItems.Count == 1 && _selectedItems.ElementAt(0) is GroupViewModel)
                {
                    GroupViewModel group = _selectedItems.ElementAt(0) as GroupViewModel;

                    /*2645 내보관함 선택 시, 멤버 추가로 뜸.*/
                    if (group.GroupType.Equals("DEFAULT"))
                    {
                        _addBuddyWindow = new AddBuddyWindow(this, group.GroupNo);
                        _addBuddyWindow.Owner = _mainWindow as Window;
                        _addBuddyWindow.ShowDialog();

                    }
                    else
                    {
                        _addMemberWindow = new AddMemberWindow(this, group, false);
                        _addMemberWindow.Owner = _mainWindow as Window;
                        _addMemberWindow.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected users. Users under a DEFAULT group are collected for a buddy
        /// confirm box; MEMBER users under a MYLIST are removed at once with one request per list.
        /// Every selected user goes through AddTempOrgFavoritesItem, whichever branch applies.
        /// </summary>
        private void OnCallDeleteUser(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (!_inOfficeUser && !_inOfficeGroup && !_inFavoritesGorup && !_inBuddyGroup)
            {
                List<UserViewModel> buddyUsers = new List<UserViewModel>();
                Dictionary<string, JArray> groups = new Dictionary<string, JArray>();

                foreach (TreeViewItemViewModel tview in _selectedItems)
                {
                    if (tview is UserViewModel)
                    {
                        UserViewModel user = tview as UserViewModel;
                        GroupViewModel groupViewModel = user.Parent as GroupViewModel;
                        if (groupViewModel.GroupType.Equals("DEFAULT"))
                        {
                            buddyUsers.Add(user);
                        }
                        else if (user.AddType == "MEMBER")
                        {
                            if (groupViewModel.GroupType == "DEFAULT" || groupViewModel.GroupType == "MYLIST")
                            {
                                JArray members;
                                // TryGetValue leaves members null for a new list number, which
                                // creates and registers the array.
                                groups.TryGetValue(groupViewModel.GroupNo, out members);
                                if (members == null)
                                {
                                    members = new JArray();
                                    groups.Add(groupViewModel.GroupNo, members);
                                }
                                members.Add(user.UserSeq);
                            }
                        }

                        _organizationViewModel.AddTempOrgFavoritesItem(user);
                    }
                }




                // Example: users 5 and 6 from list A and user 9 from list B produce two requests,
                // A:[5,6] and B:[9].
                foreach (KeyValuePair<string, JArray> entry in groups)
                {
                    _organizationViewModel.ReqDeleteMembers(entry.Key, entry.Value);
                }

                if (buddyUsers.Count > 0)
                {
                    List<UserViewModel> resultDeleteBuddyList = new List<UserViewModel>();
                    string deleteUserNames = "";
                    buddyUsers.ForEach(delegate(UserViewModel buddy)
                    {
                        deleteUserNames += buddy.Name + ",";
                        resultDeleteBuddyList.Add(buddy);
                    });

                    // Removes the trailing comma: "A,B," becomes "A,B".
                    deleteUserNames = deleteUserNames.Substring(0, deleteUserNames.LastIndexOf(","));

                    string title = (string)FindResource("STR_FAVORITES_DELETETITLE");
                    string message = string.Format(
                        (string)FindResource("STR_FAVORITES_DELETEMESSAGE"), deleteUserNames);

                    // Always passed as a list, so the list branch of the confirm box runs even for
                    // a single buddy.
                    this.CallDeleteBuddyConfirmBox(resultDeleteBuddyList, title, message);
                }
            }
        }

        /// <summary>
        /// Depth-first walk of a group and all its subgroups. It appends the No of each non-buddy
        /// user to the comma list and adds the names of other users to buddyUsers. It returns the
        /// extended string; for example, "1" with child users 2 and 3 becomes "1,2,3". An empty
        /// group returns the input unchanged.
        /// </summary>
        private string UserNoFactorial(string userInfoIds, GroupViewModel groupViewModel, List<string> buddyUsers)
        {
            if (groupViewModel.Children.ToList().Count > 0)
            {
                foreach (TreeViewItemViewModel child in groupViewModel.Children)
                {
                    if (child is UserViewModel)
                    {
                        UserViewModel user = child as UserViewModel;
                        if (!user.AddType.Equals("BUDDY") && user.No != null)
                        {
                            if (userInfoIds != "")
                                userInfoIds += ",";
                            userInfoIds += user.No;
                        }
                        else
                        {
                            buddyUsers.Add(user.Name);
                        }
                    }
                    else if (child is GroupViewModel)
                    {
                        GroupViewModel childGroup = child as GroupViewModel;
                        userInfoIds = UserNoFactorial(userInfoIds, childGroup, buddyUsers);
                    }
                }
            }

            return userInfoIds;
        }

        /// <summary>
        /// Ends inline editing, makes sure the clicked item is selected, classifies the selection
        /// into local flags and attaches the matching context menu. The flags here use GetRoomGroup
        /// and the root group, so they differ from the ones CheckSelectedItem later computes for
        /// the command handlers.
        /// </summary>
        private void OrganizeTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            FocusRemove();

            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                TreeViewItemViewModel vm = treeViewItem.Header as TreeViewItemViewModel;
                // Only items not already selected are marked, so right-clicking inside a
                // multi-selection keeps the whole selection for the menu.
                if (vm != null && !_selectedItems.Contains(vm))
                {
                    vm.IsSelected = true;
                }

            }

            bool inOfficeUser = false;
            bool inMyGroupUser = false;
            bool inOfficeGroup = false;
            bool inMyGroup = false;
            bool inAllGroupList = false;
            bool inCSGroup = false;
            bool inMyListGroup = false;
            bool inMyListInsertFavorites = false;
            bool inFavorites = false;
            bool inFavoritesGroup = false;
            bool inBuddyGroup = false;
            bool selectMulti = false;
            bool inBuddyMemberUser = false;

            // More than one selected item disables the single-item entries in CallContextMenu.
            if (_selectedItems.Count > 1)
            {
                selectMulti = true;
            }

            foreach (TreeViewItemViewModel tview in _selectedItems)
            {
                if (tview is UserViewModel)
                {
                    // Users are classified by the group that GetRoomGroup returns rather than by
                    // their direct parent.
                    TreeViewItemViewModel parent = _organizationViewModel.GetRoomGroup(tview);
                    if (parent != null && parent is GroupViewModel)
                    {
                        GroupViewModel groupViewModel = parent as GroupViewModel;

                        if (groupViewModel.GroupType.Equals("DOMAIN"))
                        {
                            inOfficeUser = true;
                        }
                        else if (groupViewModel.GroupType.Equals("ALLGROUPLIST"))
                        {
                            inMyGroupUser = true;
                        }
                        else
                        {
                            UserViewModel userViewModel = tview as UserViewModel;

                            // For other groups, a friend under a DEFAULT parent sets
                            // inMyListInsertFavorites, a friend elsewhere sets inBuddyMemberUser,
                            // and a non-friend sets inMyListGroup.
                            if (OrgFavoritesList.Instance().IsFriendUser(userViewModel.UserSeq))
                            {
                                if (((GroupViewModel)tview.Parent).GroupType.Equals("DEFAULT"))
                                {
                                    inMyListInsertFavorites = true;
                                }

                                else
                                {
                                    inBuddyMemberUser = true;
                                }
                            }
                            else
                            {
                                inMyListGroup = true;
                            }
                        }
                    }
                }
                else if (tview is GroupViewModel)
                {
                    GroupViewModel group = tview as GroupViewModel;
                    if (group.GroupType == "DOMAIN")
                    {
                        inOfficeGroup = true;
                    }
                    else if (group.GroupType == "MYLIST")
                    {
                        inFavoritesGroup = true;
                    }
                    else if (group.GroupType == "DEFAULT")
                    {
                        inBuddyGroup = true;
                    }
                    else if (group.GroupType.Equals("ALLMYLIST"))
                    {
                        inFavorites = true;
                    }
                    else if (group.GroupType.Equals("ALLGROUPLIST"))
                    {
                        inAllGroupList = true;
                    }
                    else if (group.GroupType.Equals("ORGGROUP"))
                    {
                        inMyGroup = true;
                        if (group.IsCSGroup)
                        {
                            inCSGroup = true;
                        }
                    }
                }


                // Any item whose root is neither the office group currently selected in Office nor
                // one of the two list roots also sets inMyListInsertFavorites, which
                // CallContextMenu treats as a buddy user.
                GroupViewModel root = tview.Root as GroupViewModel;
                if (root.Id != Office.Instance().SelectedGroupId()
                    && !root.GroupType.Equals("ALLMYLIST")
                    && !root.GroupType.Equals("ALLGROUPLIST"))
                {
                    inMyListInsertFavorites = true;
                }

            }

            // Precedence: a selected My List root gets the Insert Group menu on the view;
            // organization groups and their users get the CS or group menu on the row; everything
            // else gets the full item menu. An All Group List root alone assigns no new menu.
            if (treeViewItem != null)
            {
                if (inFavorites)
                {
                    this.ContextMenu = EmptyCallContextMenu();
                }
                else if (inAllGroupList | inMyGroup | inMyGroupUser)
                {
                    // The row keeps its previous ContextMenu when only the All Group List root is
                    // involved.
                    if (inMyGroup | inMyGroupUser)
                    {
                        if (inCSGroup)
                        {
                            treeViewItem.ContextMenu = CSGroupContextMenu();
                        }
                        else
                        {
                            treeViewItem.ContextMenu = MyGroupContextMenu();
                        }
                    }
                }
                else
                {
                    // The arguments are positional; inMyListInsertFavorites fills the inBuddyUser
                    // slot and inMyListGroup fills the inMemberUser slot.
                    treeViewItem.ContextMenu = CallContextMenu
                        (selectMulti, inOfficeUser, inMyListInsertFavorites, inMyListGroup, inOfficeGroup, inFavoritesGroup, inBuddyGroup, inBuddyMemberUser);
                }
            }
            else
            {
                // A right-click on empty space attaches the Insert Group menu to the whole view.
                this.ContextMenu = EmptyCallContextMenu();
            }

            // Marked handled so the TreeView's own right-button processing does not run after the
            // menu is set up.
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the command flags from the current selection, using each user's AddType and
        /// direct parent. All flags are reset first so an earlier selection cannot leak into this
        /// one.
        /// </summary>
        private void CheckSelectedItem()
        {
            _selectMulti = false;
            _inOfficeUser = false;
            _inBuddyUser = false;
            _inMemberUser = false;
            _inOfficeGroup = false;
            _inFavoritesGorup = false;
            _inBuddyGroup = false;
            _inBuddyMemberUser = false;

            if (_selectedItems.Count > 1)
            {
                _selectMulti = true;
            }

            foreach (TreeViewItemViewModel tview in _selectedItems)
            {
                if (tview is UserViewModel)
                {
                    UserViewModel user = tview as UserViewModel;

                    // A MEMBER user is an office user under a DOMAIN parent, a buddy member when
                    // OrgFavoritesList knows the user as a friend, and a plain member otherwise.
                    // If its parent is not a group, no flag is set.
                    if (user.AddType == "MEMBER")
                    {
                        if (user.Parent is GroupViewModel)
                        {
                            GroupViewModel group = user.Parent as GroupViewModel;
                            if (group.GroupType == "DOMAIN")
                            {
                                _inOfficeUser = true;
                            }
                            else if (OrgFavoritesList.Instance().IsFriendUser(user.UserSeq))
                            {
                                _inBuddyMemberUser = true;
                            }
                            else
                            {
                                _inMemberUser = true;
                            }

                        }
                    }
                    else if (user.AddType == "BUDDY")
                    {
                        if (user.Parent is GroupViewModel)
                        {
                            GroupViewModel group = user.Parent as GroupViewModel;
                            if (group.GroupType == "DOMAIN")
                            {
                                _inOfficeUser = true;
                            }
                            else
                            {
                                _inBuddyUser = true;
                            }
                        }
                    }
                    else
                    {
                        // A user whose AddType is neither MEMBER nor BUDDY counts as an office
                        // user.
                        _inOfficeUser = true;
                    }
                }
                else if (tview is GroupViewModel)
                {
                    // Only DOMAIN, MYLIST and DEFAULT groups set a flag; the roots and
                    // organization groups leave all flags false.
                    GroupViewModel group = tview as GroupViewModel;
                    if (group.GroupType == "DOMAIN")
                    {
                        _inOfficeGroup = true;
                    }
                    else if (group.GroupType == "MYLIST")
                    {
                        _inFavoritesGorup = true;
                    }
                    else if (group.GroupType == "DEFAULT")
                    {
                        _inBuddyGroup = true;
                    }
                }
            }
        }

        /// <summary>
        /// Feeds the tree's single selection into _selectedItems. Anything that is not a
        /// MemberViewModel, including null, is ignored. A plain click, or any change while the
        /// search box has focus, replaces the selection. Ctrl keeps it and toggles the new item,
        /// and Shift adds the range up to the new item.
        /// </summary>
        private void OrganizeTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = OrganizeTree.SelectedItem as MemberViewModel;
            if (item == null)
                return;

            if (searchTextBox.IsFocused)
                DeselectAll();
            else
                if (!GlobalFunc.IsCtrlPressed && !GlobalFunc.IsShiftPressed)
                    DeselectAll();

            // Range selection starts from the item last in the set's enumeration order and walks
            // item by item using Order.
            if (GlobalFunc.IsShiftPressed && _selectedItems.Count > 0 && !searchTextBox.IsFocused)
            {
                TreeViewItemViewModel tivm = (TreeViewItemViewModel)item;
                TreeViewItemViewModel last = _selectedItems.Last<TreeViewItemViewModel>();

                // Example: last Order 3 and clicked Order 7 add items 4, 5 and 6 here; item 7 is
                // then added by ChangeSelectedState below.
                if (tivm.Order > last.Order)
                {
                    TreeViewItemViewModel next = _organizationViewModel.FindNextItem(last);
                                
                    // Stops before the clicked item itself, so the final toggle adds it rather
                    // than removing it.
                    while (next.Order < tivm.Order)
                    {
                        next.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                        _selectedItems.Add(next);
                        next = _organizationViewModel.FindNextItem(next);
                    }
                }
                else
                {
                    // Walks backwards the same way when the clicked item lies above the last one.
                    TreeViewItemViewModel prev = _organizationViewModel.FindPreviousItem(last);

                    while (prev.Order > tivm.Order)
                    {
                        prev.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                        _selectedItems.Add(prev);
                        prev = _organizationViewModel.FindPreviousItem(prev);
                    }
                }
            }

            // With Shift, the clicked item is toggled too, so clicking an item that is already
            // selected removes it.
            ChangeSelectedState(item);
        }

        /// <summary>
        /// Opens a group chat room for the first selected item when it is a group, sending the
        /// group's user sequence list and group number. The group's Member is cast to Group without
        /// a check.
        /// </summary>
        private void GroupChat()
        {
            if (_selectedItems.ElementAt(0) is GroupViewModel)
            {
                GroupViewModel groupViewModel = _selectedItems.ElementAt(0) as GroupViewModel;
                _mainWindow.MainWindowModel.REQGroupRoomCreate(
                    (groupViewModel.Member as Messenger.Models.Group).GroupUserSeqList, groupViewModel.GroupNo);
            }
        }

        /// <summary>
        /// Opens a chat room with the distinct UserSeq values of the selected users and leaves the
        /// current user out of the list. Groups in the selection are ignored. Example: self, user
        /// 5, and user 5 from another list give ["5"] with "0".
        /// </summary>
        private void Chat()
        {
            List<string> userList = new List<string>();
            bool bMyInfo = false;
            (_selectedItems as HashSet<TreeViewItemViewModel>).ToList().ForEach(delegate(TreeViewItemViewModel treeItem)
            {
                // The current user is recognized either as MyInfoViewModel or as a user row whose
                // UserSeq equals the logged-in one.
                if (treeItem is MyInfoViewModel ||
                    (treeItem is UserViewModel &&
                     (treeItem as UserViewModel).UserSeq.Equals(Auth.Instance().UserSeq)))
                {
                    bMyInfo = true;
                    return; //continue
                }

                if (treeItem is UserViewModel)
                {
                    UserViewModel userViewModel = treeItem as UserViewModel;

                    if (!userList.Contains(userViewModel.UserSeq))
                    {
                        userList.Add(userViewModel.UserSeq);
                    }
                }
            });

            // Only the current user selected: REQRoomCreate gets an empty list and "1".
            if (bMyInfo && userList.Count == 0)
            {
                _mainWindow.MainWindowModel.REQRoomCreate(userList, "1");
            }
            else if (userList.Count > 0)
            {
                _mainWindow.MainWindowModel.REQRoomCreate(userList, "0");
            }
            else
            {
                // Nothing usable was selected, for example only groups, so the user gets an
                // empty-selection message instead of a request.
                ConfirmBoxWindow.Show(_mainWindow, (string)FindResource("STR_TITLE_ALARM"), (string)FindResource("STR_ORG_EMPTYMSG"), true);
            }
        }

        /// <summary>
        /// A double-click on a user row chats with the whole current selection; on an ORGGROUP row
        /// it opens that group's chat. Other groups do nothing.
        /// </summary>
        private void OrganizeTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null && treeViewItem.HasHeader)
            {

                TreeViewItemViewModel vm = treeViewItem.Header as TreeViewItemViewModel;

                if (treeViewItem.Header is UserViewModel)
                {
                    Chat();
                }
                else if (treeViewItem.Header is GroupViewModel)
                {
                    GroupViewModel groupViewModel = treeViewItem.Header as GroupViewModel;
                    if (groupViewModel.GroupType.Equals("ORGGROUP"))
                    {
                        GroupChat();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts drops only when the drop lands on a TextBlock whose DataContext is a group, and
        /// only MYLIST targets change anything. Each selected user not yet in the target is moved
        /// when it came from another list, or added when it came from elsewhere. The event is
        /// always marked handled.
        /// </summary>
        private void OrganizeTree_PreviewDrop(object sender, DragEventArgs e)
        {
            TextBlock textBlock = e.OriginalSource as TextBlock;
            if (textBlock != null && textBlock.DataContext is GroupViewModel)
            {
                GroupViewModel targetViewModel = textBlock.DataContext as GroupViewModel;

                // User children of the target are used to skip people who are already in it.
                IEnumerable<TreeViewItemViewModel> userlist = targetViewModel.Children.Where(treeviewItem => !treeviewItem.IsGroup);

                bool bDuplicationMove = false;

                _selectedItems.ToList().ForEach(delegate(TreeViewItemViewModel item)
                {
                    if (item is UserViewModel)
                    {
                        UserViewModel userViewModel = item as UserViewModel;
                        GroupViewModel parentViewModel = userViewModel.Parent as GroupViewModel;
                        int count = userlist.Count(child => ((UserViewModel)child).UserSeq.Equals(userViewModel.UserSeq));

                        if (count == 0 && targetViewModel.GroupType.Equals("MYLIST"))
                        {
                            if (parentViewModel.GroupType.Equals("MYLIST"))
                            {
                                // The same person selected from two lists is not moved; the alert
                                // is shown once after the loop.
                                int selectCount = _selectedItems.Count(selectItem => selectItem is UserViewModel && ((UserViewModel)selectItem).UserSeq.Equals(userViewModel.UserSeq));

                                if (selectCount < 2)
                                {
                                    MoveUser(targetViewModel, userViewModel);
                                }
                                else
                                {
                                    bDuplicationMove = true;
                                }

                            }
                            else
                            {
                                // Users dragged from outside a list are copied into the target,
                                // one request per user.
                                _organizationViewModel.ReqAddMembers(targetViewModel.GroupNo, new JArray(userViewModel.UserSeq));
                            }
                        }
                    }
                });

                if (bDuplicationMove)
                {
                    ConfirmBoxWindow.Show(_mainWindow, (string)FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_FAVORITES_DUPLICATIONUSER"), false);
                }

            }

            e.Handled = true;
        }

        /// <summary>
        /// Auto-scrolls during a drag when the pointer is within 60 pixels of the top or bottom
        /// edge, moving 20 pixels per DragOver event. Example: with an ActualHeight of 400, a
        /// pointer at y = 370 is past 340, so the view scrolls down 20.
        /// </summary>
        private void OrganizeTree_PreviewDragOver(object sender, DragEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return;

            // The first ScrollViewer found below the sender; without one the drag does not scroll.
            ScrollViewer sv = GlobalFunc.FindVisualChild<ScrollViewer>(fe);
            if (sv == null)
                return;

            double tolerance = 60; //This value is mearured in pixels.
            double verticalPos = e.GetPosition(fe).Y;
            double offset = 20;

            if (verticalPos < tolerance) //Top of visible list?
            {
                //Scroll up.
                sv.ScrollToVerticalOffset(sv.VerticalOffset - offset);
            }
            else if (verticalPos > fe.ActualHeight - tolerance) //Bottom of visible list?
            {
                //Scroll down.                                                
                sv.ScrollToVerticalOffset(sv.VerticalOffset + offset);
            }
        }

        /// <summary>
        /// Arrow keys step through items while search text is present, Return starts a chat, and
        /// other keys are matched against the Ctrl shortcuts.
        /// </summary>
        private void OrganizeTree_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up)
            {
                // Without search text, or without a next or previous item, the TreeView's default
                // arrow handling runs.
                if (OrganizeTree.SelectedItem != null && !string.IsNullOrEmpty(searchTextBox.Text))
                {
                    TreeViewItemViewModel vm = null;
                    if (e.Key == Key.Down)
                        vm = _organizationViewModel.FindNextItem(OrganizeTree.SelectedItem as TreeViewItemViewModel);
                    else
                        vm = _organizationViewModel.FindPreviousItem(OrganizeTree.SelectedItem as TreeViewItemViewModel);

                    if (vm != null)
                    {
                        vm.IsSelected = true;
                        SelectedItem_BringIntoView(false);
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                // While a group name is being edited, Return is left unhandled here so the name
                // TextBox receives it.
                if (_editGroupViewModel == null)
                {
                    bool isCreateGroup = false;
                    foreach (TreeViewItemViewModel tvim in _selectedItems.ToList<TreeViewItemViewModel>())
                    {
                        if (tvim is GroupViewModel)
                        {
                            GroupViewModel groupViewModel = tvim as GroupViewModel;
                            if (groupViewModel.IsCreateGroup)
                            {
                                isCreateGroup = true;
                            }
                        }
                        // Called once per selected item; each call ends edit mode for the current
                        // edit target.
                        FocusRemove();
                    }

                    // A selected group still in create mode suppresses the chat, so Return does
                    // not open a room while a new list is being named.
                    if (!isCreateGroup)
                    {
                        Chat();
                    }

                    e.Handled = true;
                }
            }
            else if (!(e.OriginalSource is TextBox))
            {
                // Keys typed into a TextBox are skipped so that Ctrl shortcuts do not fire while a
                // group name is being edited.
                foreach (KeyGesture gest in gests.Keys)
                {
                    if (gest.Matches(null, e))
                    {
                        // The handler receives this view as sender and the key event as its
                        // argument; every matching gesture runs.
                        gests[gest].Invoke(this, e);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The add button on a group row: on the My List root it starts a new list, on any other
        /// group it opens the modal add-buddy dialog for that group.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ImageButton addButton = sender as ImageButton;
            GroupViewModel groupViewModel = addButton.DataContext as GroupViewModel;
            if (groupViewModel.GroupType.Equals("ALLMYLIST"))
            {
                this.OnCallInsertGroup(sender, new RoutedEventArgs());
            }
            else
            {
                _addBuddyWindow = new AddBuddyWindow(this, groupViewModel.GroupNo);
                _addBuddyWindow.Owner = _mainWindow as Window;
                _addBuddyWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Records the container of each newly selected item, so keyboard navigation can scroll it
        /// into view.
        /// </summary>
        private void OrganizeTree_Selected(object sender, RoutedEventArgs e)
        {
            _lastSelectedItem = e.OriginalSource as TreeViewItem;

        }

        /// <summary>
        /// Scrolls the last selected container into view and, when asked, resets horizontal
        /// scrolling to the left edge.
        /// </summary>
        public void SelectedItem_BringIntoView(bool scrollToLeftEnd)
        {
            if (_lastSelectedItem != null)
                _lastSelectedItem.BringIntoView();

            if (scrollToLeftEnd)
            {
                ScrollViewer sv = GlobalFunc.FindVisualChild<ScrollViewer>(OrganizeTree);
                if (sv != null)
                {
                    sv.ScrollToLeftEnd();
                }
            }
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The previous text must be non-null, because its Length is read next.
            _organizationViewModel.PreviousSearchText = _organizationViewModel.SearchText;

            // The expanded-group snapshot is taken only when a search starts from an empty box.
            // Example: "" to "a" takes it, "a" to "ab" does not.
            if (_organizationViewModel.PreviousSearchText.Length == 0)
            {
                _organizationViewModel.ExpandedGroupSnapShot();
            }

            // Assigning SearchText last lets the view model see the new text after the previous
            // value and the snapshot are in place.
            _organizationViewModel.SearchText = searchTextBox.Text;
        }

        /// <summary>
        /// The cancel button shows while the box has focus, and after focus leaves it stays visible
        /// as long as text remains.
        /// </summary>
        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchCancelBtn.Visibility = System.Windows.Visibility.Visible;
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (searchTextBox.Text.Equals(""))
                searchCancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Clearing the text raises TextChanged, so the search in the view model is reset too.
        /// </summary>
        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            searchTextBox.Text = "";
            if (!searchTextBox.IsFocused)
                searchCancelBtn.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// A count of 0 means "use the view model's BuddyAlarms count", so the badge hides only
        /// when that collection is also empty.
        /// </summary>
        public void AddFriendGridShow(int count)
        {


            if (count == 0)
            {
                count = _organizationViewModel.BuddyAlarms.Count;
            }

            RefreshAddBuddyFolder(count);
        }


        private void OnItemMouseClick(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Toggles the pending buddy list by the panel's Tag, which must hold "close" or "open".
        /// The event argument is not read, which lets OpenAddBuddyFolder pass null.
        /// </summary>
        private void AddFriendFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel panel = sender as StackPanel;


            if (panel.Tag.Equals("close"))
            {
                BuddyListBox.Visibility = System.Windows.Visibility.Visible;
                FriendBtn.Source = Application.Current.FindResource("BTN_ROOM_SEARCH_UP_N") as System.Windows.Media.Imaging.BitmapImage;

                panel.Tag = "open";
            }
            else
            {
                BuddyListBox.Visibility = System.Windows.Visibility.Collapsed;
                FriendBtn.Source = Application.Current.FindResource("BTN_ROOM_SEARCH_DOWN_N") as System.Windows.Media.Imaging.BitmapImage;

                panel.Tag = "close";
            }
        }
        /// <summary>
        /// Opens the pending buddy request list, as a click on its folder does (buddy request
        /// popup).
        /// </summary>
        public void OpenAddBuddyFolder()
        {
            // Only acts when the folder is closed; an open folder is left as it is.
            if (AddFriendFolder.Tag.Equals("close"))
                AddFriendFolder_MouseLeftButtonDown(AddFriendFolder, null);
        }

        /// <summary>
        /// Accepts the request bound to the clicked TextBlock, updates the badge from the remaining
        /// alarms and shows a message with the returned nickname.
        /// </summary>
        private void BuddyAccept_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            String nickname = _organizationViewModel.AcceptBuddy(textBlock.DataContext);

            RefreshAddBuddyFolder(_organizationViewModel.BuddyAlarms.Count);
            ConfirmBoxWindow.Show(_mainWindow,
                Application.Current.FindResource("STR_FAVORITES_ACCEPTTITLE").ToString(),
                string.Format(Application.Current.FindResource("STR_FAVORITES_ACCEPTMESSAGE").ToString(), nickname), true);
        }


        /// <summary>
        /// Refuses the request bound to the clicked TextBlock and updates the badge; no message is
        /// shown.
        /// </summary>
        private void BuddyRefuse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            _organizationViewModel.RefuseBuddy(textBlock.DataContext, true);

            RefreshAddBuddyFolder(_organizationViewModel.BuddyAlarms.Count);
        }

        /// <summary>
        /// Shows the badge with the count when it is positive; zero or a negative count hides the
        /// badge and resets its text to "0".
        /// </summary>
        public void RefreshAddBuddyFolder(int count)
        {
            if (count > 0)
            {
                AddFriendCount.Text = count.ToString();
                AddFriendGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                AddFriendCount.Text = "0";
                AddFriendGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }      
    }
}
