/*
 * Runs a WPF tree for picking recipients and managing personal groups. It keeps its own
 * multi-selection set of tree view models, separate from the TreeView's single SelectedItem, and
 * paints each selected item with a shared highlight brush. Mouse handlers (press, release,
 * selection change, right click, drag and drop) grow and shrink that set under Ctrl and Shift
 * rules. Ctrl-letter shortcuts are sent through a dictionary filled in the constructor. Most
 * shortcut handlers first call CheckSelectedItem to sort the selection into flags, return early
 * when a flag rules the action out, and otherwise send group or member requests to the tree view
 * model or pass users to SendingPaperViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Messenger.Resources.Control;
using Messenger.ViewModels;
using Messenger.Models;
using Messenger.Commons.Utils;
using Newtonsoft.Json.Linq;
using Messenger.Commons;
using System.Diagnostics;

namespace Messenger.Views
{
    /// <summary>
    /// PaperInviteOrganizationView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PaperInviteOrganizationView : UserControl
    {
        /// <summary>
        /// Created once in the constructor with this view, then used as the DataContext. Every
        /// group, member and buddy request in this class goes through it.
        /// </summary>
        private readonly PaperInviteOrganizationTreeViewModel _organizationViewModel;
        /// <summary>
        /// Set to the pointer position when a user item is pressed in SingleClick, and reset to
        /// (0,0) when the left button is released over the tree.
        /// </summary>
        private Point _lastMouseDown; 
        /// <summary>
        /// The real selection, kept apart from TreeView.SelectedItem so that several items can be
        /// selected. Being a HashSet, adding an item that is already there changes nothing.
        /// DeselectAll and OnCallDeleteUser walk it as MemberViewModel, so every entry is expected
        /// to be one.
        /// </summary>
        private HashSet<TreeViewItemViewModel> _selectedItems = new HashSet<TreeViewItemViewModel>();
        /// <summary>
        /// The container of the most recent TreeViewItem that raised Selected.
        /// SelectedItem_BringIntoView scrolls to it.
        /// </summary>
        private TreeViewItem _lastSelectedItem;
        /// <summary>
        /// The group whose name is being typed. OnCallInsertGroup and OnCallRenameGroup set it,
        /// TextBox_LostFocus commits it and sets it back to null, and SingleClick ignores presses
        /// on it. While it is non-null, the tree lets Return through to the name box.
        /// </summary>
        private GroupViewModel _editGroupViewModel;
        /// <summary>
        /// Follows the visibility of the context menu's item through ItemChat_IsVisibleChanged.
        /// While it is true, OrganizeTree_MouseMove does not start a drag.
        /// </summary>
        private bool isContextMenuVisible = false;
        /// <summary>
        /// Maps each Ctrl+letter gesture to its handler. OrganizeTree_PreviewKeyDown checks every
        /// key against the event and calls each handler that matches.
        /// </summary>
        private Dictionary<KeyGesture, RoutedEventHandler> gests = new Dictionary<KeyGesture, RoutedEventHandler>();
        /// <summary>
        /// The one brush shared by Select and ChangeSelectedState. Deselect paints items white
        /// again.
        /// </summary>
        private SolidColorBrush selectedColorBrush = new SolidColorBrush(Color.FromRgb(234, 234, 234));

        // 00. Context Menu 관련 변수
        private bool _selectMulti = false;
        /// <summary>
        /// These flags and _selectMulti are all reset and then worked out again from _selectedItems
        /// on each CheckSelectedItem call. They only hold for the selection as it was at that call,
        /// so handlers must call it before reading them.
        /// </summary>
        private bool _inOfficeUser = false;
        private bool _inBuddyUser = false;
        private bool _inMemberUser = false;
        private bool _inOfficeGroup = false;
        private bool _inFavoritesGorup = false;
        private bool _inBuddyGroup = false;
        private bool _inBuddyMemberUser = false;

        /// <summary>
        /// The tree view model as read-only outside the class. It is the same instance that serves
        /// as the DataContext.
        /// </summary>
        public PaperInviteOrganizationTreeViewModel OrganizationTreeViewModel
        {
            get { return _organizationViewModel; }
        }

        public int ClickCounter 
        { 
            get; private set; 
        }

        /// <summary>
        /// Receives the chosen users from OnCreateChat and from a double click. Both calls use it
        /// without a null check, so the owner has to assign it before either can happen.
        /// </summary>
        public SendingPaperViewModel SendingPaperViewModel
        {
            get; internal set;
        }
        
        /// <summary>
        /// Sets up the shortcut table, shows or hides the info panel from the stored setting, and
        /// builds and initializes the tree view model. InitializeComponent runs first, so InfoPanel
        /// exists when the setting is applied.
        /// </summary>
        public PaperInviteOrganizationView()
        {
            InitializeComponent();
            // All ten shortcuts use Ctrl. The dictionary key is the KeyGesture instance, and
            // lookup in OrganizeTree_PreviewKeyDown goes through Matches, not key equality.
            this.gests.Add(new KeyGesture(Key.T, ModifierKeys.Control), OnCreateChat);
            this.gests.Add(new KeyGesture(Key.M, ModifierKeys.Control), OnCallPaper);
            this.gests.Add(new KeyGesture(Key.E, ModifierKeys.Control), OnCallMail);
            this.gests.Add(new KeyGesture(Key.S, ModifierKeys.Control), OnCallSms);
            this.gests.Add(new KeyGesture(Key.P, ModifierKeys.Control), OnCallUserInfo);
            this.gests.Add(new KeyGesture(Key.A, ModifierKeys.Control), OnCallInsertGroup);
            this.gests.Add(new KeyGesture(Key.R, ModifierKeys.Control), OnCallRenameGroup);
            this.gests.Add(new KeyGesture(Key.K, ModifierKeys.Control), OnCallDeleteGroup);
            this.gests.Add(new KeyGesture(Key.I, ModifierKeys.Control), OnCallInsertUser);
            this.gests.Add(new KeyGesture(Key.D, ModifierKeys.Control), OnCallDeleteUser);

            // A stored "1" shows the info panel and any other stored string collapses it. With no
            // stored value (null), the visibility set in the markup stays as it is.
            var obj = Setting.Instance().LoadRegistry("PaperView", "ShowInfo");

            if (obj != null)
            {
                bool show = (string)obj == "1" ? true : false;
                InfoPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            }        

            _lastMouseDown = new Point(0, 0);
            // The view model gets this control and its tree style before it becomes the
            // DataContext. OrgInitialized then runs its initialize step, which happens only once.
            _organizationViewModel = new PaperInviteOrganizationTreeViewModel(this);
            _organizationViewModel.TreeStyle = "OrganizationTreeViewItemHideInvitationMode";
            DataContext = _organizationViewModel;
            OrgInitialized();
        }

        /// <summary>
        /// TreeView의 모든 항목의 컬렉션을 triverse하여 재귀적으로 반환합니다.
        /// </summary>
        /// <param name="parent">Tree View</param>
        /// <returns>Tree View의 TreeViewItem 컬렉션</returns>
        public static List<TreeViewItem> GetLogicalChildCollection(TreeView parent)
        {
            // Adds the containers of the tree's top-level items, and for each non-null one, the
            // containers of its direct children. The TreeViewItem overload does not recurse, so
            // the list ends two levels down.
            List<TreeViewItem> logicalCollection = new List<TreeViewItem>();

            foreach (object child in parent.Items)
            {
                // Child treeviewItem.
                TreeViewItem childTVI = (TreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(child);
                logicalCollection.Add(childTVI);

                if (childTVI != null)
                    GetLogicalChildCollection(childTVI, logicalCollection);
            }

            return logicalCollection;
        }

        /// <summary>
        /// TreeViewItem의 모든 항목의 컬렉션을 triverse하여 재귀적으로 반환합니다.
        /// </summary>
        /// <param name="parent">TreeViewItem</param>
        /// <param name="logicalCollection">컬렉션</param>
        /// <returns>TreeViewItem의 TreeViewItem 컬렉션</returns>
        public static List<TreeViewItem> GetLogicalChildCollection(TreeViewItem parent, List<TreeViewItem> logicalCollection)
        {
            // Appends the container of each direct child to the caller's list, nulls included, and
            // returns that same list.
            foreach (object child in parent.Items)
            {
                TreeViewItem childTVI = (TreeViewItem)parent.ItemContainerGenerator.ContainerFromItem(child);
                logicalCollection.Add(childTVI);
            }

            return logicalCollection;
        }

        /// <summary>
        /// 조직도의 ViewModel을 초기화합니다.
        /// </summary>
        public void OrgInitialized()
        {
            // Guards on Isinitialized so that calling this again, as the constructor does, does
            // not run initialize a second time.
            if (!_organizationViewModel.Isinitialized)
                _organizationViewModel.initialize();
        }

        /// <summary>
        /// 조직도 View를 초기화합니다.
        /// </summary>
        public void InitOrganizationView()
        {
            _organizationViewModel.InitViewModel();
        }

        /// <summary>
        /// 조직도 폴더명을 다국어 설정합니다.
        /// </summary>
        public void LanguageChange()
        {
            // Renames the my-list root and the organization root from the current resource
            // dictionary. FindResource throws if a key is missing, so both keys must exist in
            // every language dictionary.
            var goupViewModel = _organizationViewModel.GetAllMyListGroup();
            goupViewModel.Name = FindResource("STR_ORGANIZTION_MENU_MYLIST").ToString();
            var organizeFolder = _organizationViewModel.GetRootGroup();
            organizeFolder.Name = FindResource("STR_ORGANIZTION_MENU_GROUP").ToString();
        }

        /// <summary>
        /// 선택된 상태로 바꿉니다.
        /// </summary>
        /// <param name="treeViewItem">TreeViewItem View</param>
        private void ChangeSelectedState(TreeViewItemViewModel treeViewItem)
        {
            // Toggles membership: an item not in the set is painted and added, and one already in
            // it goes through Deselect. Unlike Select, the add path leaves IsSelected and
            // IsCreateGroup as they are.
            if (!_selectedItems.Contains(treeViewItem))
            {
                treeViewItem.Background = selectedColorBrush;
                _selectedItems.Add(treeViewItem);
            }
            else
            {
                Deselect(treeViewItem);
            }
        }

        /// <summary>
        /// 모드 선택을 취소합니다.
        /// </summary>
        /// <param name="item">선택할 항목</param>
        private void CancelSelectedState(TreeViewItemViewModel item)
        {
            // Reduces the selection to just this item. Because DeselectAll has just emptied the
            // set, ChangeSelectedState always takes its add path here. A null item leaves the
            // selection untouched.
            if (item != null)
            {
                DeselectAll();
                ChangeSelectedState(item);
                
            }
        }

        /// <summary>
        /// 해당 아이템을 비선택 상태로 바꿉니다.
        /// </summary>
        /// <param name="treeViewItem">TreeViewItem View</param>
        private void Deselect(TreeViewItemViewModel treeViewItem)
        {
            // Clearing IsCreateGroup also ends name editing when the item is the group under edit.
            // Removing an item that is not in the set only resets its flags and brush.
            treeViewItem.IsCreateGroup = false;
            treeViewItem.IsSelected = false;
            treeViewItem.Background = Brushes.White;
            _selectedItems.Remove(treeViewItem);
        }

        /// <summary>
        /// 해당 아이템을 선택 상태로 바꿉니다.
        /// </summary>
        /// <param name="treeViewItem">TreeViewItem View</param>
        private void Select(TreeViewItemViewModel treeViewItem)
        {
            // Unlike ChangeSelectedState, this also sets IsSelected and clears IsCreateGroup.
            // Adding an item already in the set only repaints it.
            treeViewItem.IsCreateGroup = false;
            treeViewItem.IsSelected = true;
            treeViewItem.Background = selectedColorBrush;
            _selectedItems.Add(treeViewItem);
        }

        /// <summary>
        /// 모두 선택 해제합니다.
        /// </summary>
        public void DeselectAll()
        {
            // Copies the set into a list first because Deselect removes from _selectedItems, and
            // changing a HashSet while it is being enumerated throws InvalidOperationException.
            List<MemberViewModel> list = new List<MemberViewModel>();

            foreach (MemberViewModel item in _selectedItems)
                list.Add(item);

            foreach (MemberViewModel target in list)
                Deselect(target);
        }

        /// <summary>
        /// 주어진 기준으로 TreeViewItem을 찾습니다.
        /// </summary>
        /// <param name="source">기준</param>
        /// <returns>TreeViewItem View</returns>
        private TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Climbs parents until it reaches a TreeViewItem or runs out.
            // VisualTreeHelper.GetParent throws for objects that are not visuals, such as text
            // elements inside a TextBlock, and this loop turns that into a null result.
            while (source != null && source is TreeViewItem == false)
            {
                try
                {
                    source = System.Windows.Media.VisualTreeHelper.GetParent(source);
                }
                catch
                {
                    return null;
                } 
            }
            // Null when the click started outside any tree item. Callers treat that as a click on
            // empty space.
            return source as TreeViewItem;
        }

        /// <summary>
        /// 메뉴 그룹의 정보를 반환합니다.
        /// </summary>
        /// <param name="sender">현재 View</param>
        /// <returns>Group 모델</returns>
        private Group GetMenuGroup(Object sender)
        {
            // The sender must be a MenuItem, since its DataContext is read without a check. Null
            // comes back when the context is not a GroupViewModel or its Member is not a Group.
            MenuItem menuItem = sender as MenuItem;
            GroupViewModel groupViewModel = menuItem.DataContext as GroupViewModel;

            if (groupViewModel != null)
            {
                Group group = groupViewModel.Member as Group;
                if (group != null)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// 버디 삭제에 대한 확인 메시지 창을 띄웁니다.
        /// </summary>
        /// <param name="data">삭제 버디 정보</param>
        /// <param name="title">제목</param>
        /// <param name="message">내용</param>
        private void CallDeleteBuddyConfirmBox(Object data, string title, string message)
        {
            // Shows a confirm box for deleting buddies, for either one UserViewModel or a List of
            // them. Both calls pass two callbacks: the first performs the deletion and the second
            // only calls AddTempOrgFavoritesItem. Any other type of data shows nothing.
            if (data is UserViewModel)
            {
                UserViewModel deleteUserViewModel = data as UserViewModel;
                GroupViewModel parentViewModel = deleteUserViewModel.Parent as GroupViewModel;

                // The first callback deletes the buddy from its parent group's number. The parent
                // is captured now, before the box is shown.
                var info = new ConfirmBoxWindow(true, title, message, (click, arg) =>
                {
                    _organizationViewModel.DeleteBuddy(parentViewModel.GroupNo, deleteUserViewModel);
                },
                (click, arg) =>
                {
                   
                    _organizationViewModel.AddTempOrgFavoritesItem(deleteUserViewModel);
                });
                info.Show();
            }
            else if (data is List<UserViewModel>)
            {
                List<UserViewModel> userViewModelList = data as List<UserViewModel>;

                // For each user, the first callback removes the buddy. It then sends one
                // ReqDeleteMembers for each MYLIST group under the my-list folder that holds the
                // same UserSeq. A user found in two such groups leads to two requests of one entry
                // each.
                var info = new ConfirmBoxWindow(true, title, message, (click, arg) =>
                {
                    userViewModelList.ForEach(deleteUserViewModel =>
                    {
                        GroupViewModel parentViewModel = deleteUserViewModel.Parent as GroupViewModel;

                        _organizationViewModel.AddTempOrgFavoritesItem(deleteUserViewModel);
                        _organizationViewModel.DeleteBuddy(parentViewModel.GroupNo, deleteUserViewModel);

                        //내 리스트 자동 삭제
                        GroupViewModel mylistFolder = _organizationViewModel.GetAllMyListGroup();
                        foreach (GroupViewModel group in mylistFolder.Children)
                        {
                            if (group.GroupType.Equals("MYLIST"))
                            {
                                JArray members = new JArray();
                                // Each child of a MYLIST group is cast to UserViewModel and read
                                // without a null check, so these groups are expected to hold only
                                // users.
                                group.Children.ToList().ForEach(treeViewItemViewModel =>
                                {
                                    UserViewModel userViewModel = treeViewItemViewModel as UserViewModel;
                                    if (deleteUserViewModel.UserSeq.Equals(userViewModel.UserSeq))
                                    {
                                        members.Add(userViewModel.UserSeq);

                                        _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
                                    }
                                });
                                // Groups without a match send no request.
                                if (members.Count != 0)
                                {
                                    _organizationViewModel.ReqDeleteMembers(group.GroupNo, members);
                                }
                            }
                        }
                    });
                },
                (click, arg) =>
                {
                    userViewModelList.ForEach(userViewModel =>
                    {
                        _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
                    });
                });
                info.Show();
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Escape end name editing without typing into the box. Handled keeps the
            // key from reaching the tree. The name is saved in TextBox_LostFocus, not here.
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                FocusRemove();
                e.Handled = true;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Saves the edited name when the box loses focus. If the GroupNo matches a child of
            // the my-list folder, the group is renamed. Otherwise it is added as a new group under
            // a number from GetFavoriteDummy. _editGroupViewModel must be non-null when this runs.
            _editGroupViewModel.IsCreateGroup = false;

            bool isExistGroup = false;
            GroupViewModel mylistFolder = _organizationViewModel.GetAllMyListGroup();
            // Each child of the my-list folder is cast to GroupViewModel. The loop keeps going
            // after a match, but the result only depends on whether any child matched.
            foreach (GroupViewModel group in mylistFolder.Children)
            {
                if (group.GroupNo != null && group.GroupNo.Equals(_editGroupViewModel.GroupNo))
                    isExistGroup = true;
            }
            if (_editGroupViewModel.GroupNo != null && isExistGroup)
            {
                _organizationViewModel.RenameGroup(_editGroupViewModel.GroupNo, _editGroupViewModel.Name);
            }
            else
            {    
                // For example, if GetFavoriteDummy returns 5, GroupNo becomes "5" and AddGroup
                // receives the name and 5. The string form makes a later rename find the group by
                // that number.
                int dummyNum = _organizationViewModel.GetFavoriteDummy();
                _editGroupViewModel.GroupNo = dummyNum + "";
                _organizationViewModel.AddGroup(_editGroupViewModel.Name, dummyNum);
            }
            // Clearing this ends edit mode, so SingleClick and the Return key handling treat the
            // group as an ordinary item again.
            _editGroupViewModel = null;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus and SelectAll when the box appears let typing replace the suggested name at
            // once.
            TextBox textBox = sender as TextBox;
            textBox.Focus();
            textBox.SelectAll();
        }

        private void FocusRemove()
        {
            if (_editGroupViewModel != null)
            {
                _editGroupViewModel.IsCreateGroup = false;
            }
        }

        /// <summary>
        /// Moves one user from its parent group to the target group with a single ReqMoveMembers
        /// that holds one UserSeq. The parent must be a GroupViewModel, because its GroupNo is read
        /// without a check.
        /// </summary>
        private void MoveUser(GroupViewModel groupViewModel, UserViewModel userViewModel)
        {
            GroupViewModel parentViewModel = userViewModel.Parent as GroupViewModel;

            _organizationViewModel.AddTempOrgFavoritesItem(userViewModel);
            _organizationViewModel.ReqMoveMembers(parentViewModel.GroupNo, groupViewModel.GroupNo,
                new JArray(userViewModel.UserSeq));
        }

        /// <summary>
        /// Builds one ReqMoveMembers request for each source group. It collects the UserSeq of
        /// every selected user into a JArray keyed by the parent's GroupNo. Every selected item is
        /// cast to UserViewModel and its parent read without a check, so the selection must hold
        /// only users that have group parents.
        /// </summary>
        private void MoveUser(GroupViewModel groupViewModel)
        {
            Dictionary<string, JArray> groups = new Dictionary<string, JArray>();
            JArray tempArr = null;
            _selectedItems.ToList().ForEach(treeItem =>
            {
                UserViewModel selectedItem = treeItem as UserViewModel;
                GroupViewModel selectedItemParent = selectedItem.Parent as GroupViewModel;

                // TryGetValue sets tempArr to null when the key is missing, so the value left from
                // the last pass cannot leak into this group.
                groups.TryGetValue(selectedItemParent.GroupNo, out tempArr);
                if (tempArr == null)
                {
                    tempArr = new JArray();
                    groups.Add(selectedItemParent.GroupNo, tempArr);
                }

                // 이동할 대상 그룹에서 멤버 검색
                List<TreeViewItemViewModel> targetGroupMember = groupViewModel.Children.ToList();

                // 중복되지 않으면 이동할 배열에 추가
                if (_selectedItems.Count(item => ((UserViewModel)item).UserSeq.Equals(selectedItem.UserSeq)) < 2)
                {
                    // The user is left out of the request when a target member's UserSeq matches
                    // this one's. It is still passed to AddTempOrgFavoritesItem.
                    if (!targetGroupMember.Exists(member => ((UserViewModel)member).UserSeq.Equals(selectedItem.UserSeq)))
                        tempArr.Add(selectedItem.UserSeq);

                    _organizationViewModel.AddTempOrgFavoritesItem(selectedItem);
                }
                
            });
            
            // One request for each source group. A group whose array stayed empty still sends a
            // request with an empty array.
            foreach (KeyValuePair<string, JArray> keyValue in groups)
            {
                _organizationViewModel.ReqMoveMembers(keyValue.Key, groupViewModel.GroupNo, keyValue.Value);
            }
        }

        private void OrganizeTree_MouseMove(object sender, MouseEventArgs e)
        {
            // Starts a copy drag while the left button is held, no context menu is showing and
            // something is selected. A selection of exactly one group does not drag. The live set
            // is the drag data, and OrganizeTree_PreviewDrop reads _selectedItems directly.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!isContextMenuVisible && _selectedItems.Count > 0)
                {
                    bool Is = true;
                    // Only the case of one group alone is blocked. A group mixed with users still
                    // drags.
                    if (_selectedItems.Count == 1 && _selectedItems.First() is GroupViewModel)
                    {
                        Is = false;
                    }
                    if (Is)
                    {
                        DragDrop.DoDragDrop(OrganizeTree, _selectedItems, System.Windows.DragDropEffects.Copy);
                    }
                }
            }
        }

        /// <summary>
        /// A plain release, without Shift or Ctrl, on an item that is part of a multi-selection
        /// reduces the selection to that item. This happens on release rather than on press, so
        /// between the two a MouseMove can still drag the whole selection.
        /// </summary>
        private void OrganizeTree_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView)
            {
                TreeViewItem item = VisualUpwardSearch(e.OriginalSource as DependencyObject);

                if (item != null)
                {
                    if (item.HasHeader)
                    {
                        TreeViewItemViewModel treeViewItemViewModel = item.Header as TreeViewItemViewModel;

                        if (!GlobalFunc.IsShiftPressed && !GlobalFunc.IsCtrlPressed && _selectedItems.Count > 1 && _selectedItems.Contains(treeViewItemViewModel))
                        {
                            CancelSelectedState(treeViewItemViewModel);
                        }
                    }
                }
                // Resets the press position that SingleClick stored.
                _lastMouseDown.X = 0;
                _lastMouseDown.Y = 0;
            }
        }

        private void OrganizeTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView)
            {
                // Presses with ClickCount of 2 or more skip SingleClick, so the first press of a
                // double click has already updated the selection before
                // OrganizeTree_MouseDoubleClick reads it.
                if (e.ClickCount < 2)
                    SingleClick(e);
            }
        }

        private void SingleClick(MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1 )
                return;
            // Applies the press rules. A press on empty space clears the selection, and a press on
            // the group under edit is ignored. Each press ends name editing through FocusRemove.
            TreeViewItem item = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (item != null && item.HasHeader)
            {
                TreeViewItemViewModel treeViewItemViewModel = item.Header as TreeViewItemViewModel;
                
                if (!treeViewItemViewModel.Equals(_editGroupViewModel))
                {
                    bool checkImage = false;

                    if (item.Header is UserViewModel)
                    {
                        _lastMouseDown = e.GetPosition(OrganizeTree);
                    }
                    else if (item.Header is GroupViewModel)
                    {
                        // A press on an Image inside a group row skips all selection changes
                        // below.
                        if (e.OriginalSource is System.Windows.Controls.Image)
                        {
                            checkImage = true;
                        }
                        else
                        {
                            // A plain press toggles expansion only when exactly one item is
                            // selected. The count is the one before SelectedItemChanged updates
                            // the selection for this press.
                            if (!GlobalFunc.IsCtrlPressed && _selectedItems.Count == 1)
                            {
                                item.IsExpanded = !item.IsExpanded; 
                            }
                        }
                    }
                    if (!checkImage)
                    {
                        // Ctrl plus a group adds every descendant. The group itself is added later
                        // by SelectedItemChanged, through ChangeSelectedState.
                        if (GlobalFunc.IsCtrlPressed && treeViewItemViewModel is GroupViewModel)
                        {
                            SelectWithChildren(treeViewItemViewModel);
                        }

                        if (_selectedItems.Count > 1 && _selectedItems.Contains(treeViewItemViewModel))
                        {
                            if (GlobalFunc.IsCtrlPressed && treeViewItemViewModel is GroupViewModel)
                            {
                                DeSelectWithChildren(treeViewItemViewModel);
                            }
                            else if(GlobalFunc.IsCtrlPressed)
                            {
                                Deselect(treeViewItemViewModel);
                            }
                            e.Handled = true;
                        }
                    }
                }
            }
            else
            {
                // Also reached when the header is not a tree item, for example a press on empty
                // space inside the tree.
                DeselectAll();
            }
            FocusRemove();
        }

        private ContextMenu CallContextMenu()
        {
            // Builds a one-item menu. With exactly one selected item the header is STR_ADD.
            // Otherwise STR_ADD_ALL is formatted with the number of distinct user No values among
            // the selected users.
            ContextMenu menu = new ContextMenu();

            MenuItem itemChat = new MenuItem();
            menu.Items.Add(itemChat);
          

            if (_selectedItems.Count == 1)
            {
                itemChat.Header = (string)FindResource("STR_ADD");
            }
            else
            {
                var itemUsers = new List<string>();
                var users = 0;

                // Groups are not counted, and users sharing a No count once. For example, a group
                // plus three users where two share a No gives 2.
                foreach (TreeViewItemViewModel temp in _selectedItems)
                {
                    UserViewModel user = temp as UserViewModel;
                    if (user != null)
                    {
                        if (!itemUsers.Exists(x => x == user.No))
                        {
                            users++;
                            itemUsers.Add(user.No);
                        }
                    }
                }

                itemChat.Header = string.Format((string)FindResource("STR_ADD_ALL"), users);
            }
            // Clicking the item hands the whole selection to SendingPaperViewModel. The visibility
            // hook keeps isContextMenuVisible current so drags are blocked while the menu is open.
            itemChat.Click += OnCreateChat;
            itemChat.IsVisibleChanged += ItemChat_IsVisibleChanged;
            return menu;
        }

        private void ItemChat_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            isContextMenuVisible = (bool)e.NewValue;
        }

        private void OnCreateChat(object sender, RoutedEventArgs e)
        {
            // The live set is passed, and DeselectAll empties it right after the call returns.
            SendingPaperViewModel.AddSelectedUsers(_selectedItems);
            DeselectAll();
        }

        /// <summary>
        /// Builds a message about buddy users, whose names came from the recipient walks. One name
        /// gets the STR_BUDDYUSER_WEBSENDSOLO suffix. Several names are formatted with the first
        /// name and the number of others. Type 0, 1 and 2 choose the paper, mail and SMS wording,
        /// and any other type leaves it empty.
        /// </summary>
        private void CheckBuddyUsers(int type, List<string> buddyUsers)
        {
            if (buddyUsers.Count > 0)
            {
                string nameTemp = buddyUsers[0];

                if (buddyUsers.Count > 1)
                {
                    var count = 0;
                    // The loop counts every name, and the count is lowered by one before
                    // formatting. For ["A","B","C"] the format receives "A" and 2.
                    buddyUsers.ForEach(name =>
                    {
                        count++;
                    });
                    nameTemp = string.Format((string)FindResource("STR_BUDDYUSER_WEBSENDNAME"), nameTemp, --count);
                }
                else
                {
                    nameTemp += (string)FindResource("STR_BUDDYUSER_WEBSENDSOLO");
                }

                string typeTemp = "";
                if (type == 0)
                {
                    typeTemp = (string)FindResource("STR_BUDDYUSER_WEBSENDPAPER");
                }
                else if (type == 1)
                {
                    typeTemp = (string)FindResource("STR_BUDDYUSER_WEBSENDMAIL");
                }
                else if (type == 2)
                {
                    typeTemp = (string)FindResource("STR_BUDDYUSER_WEBSENDSMS");
                }

                string msg = string.Format(
                (string)FindResource("STR_BUDDYUSER_WEBSENDMSG"),
                nameTemp,
                typeTemp);
            }
        }

        /// <summary>
        /// Gathers paper recipients as a comma-separated list of user No values. It returns at once
        /// if the selection has a buddy user or a DEFAULT group. Directly selected users with a No
        /// are always listed. Users inside selected groups are listed unless AddType is BUDDY or No
        /// is null, in which case their Name goes to buddyUsers instead.
        /// </summary>
        private void OnCallPaper(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (_inBuddyUser || _inBuddyGroup) { return; }

            var buddyUsers = new List<string>();
            String userInfoIds = "";
            _selectedItems.ToList().ForEach(treeItem =>
            {
                if (treeItem is UserViewModel)
                {
                    UserViewModel user = treeItem as UserViewModel;
                    if (user.No != null)
                    {
                        // The comma is added before every No except the first, so "11" then "22"
                        // gives "11,22". A user selected both directly and through a selected
                        // group is listed twice.
                        if (userInfoIds != "")
                        {
                            userInfoIds += ",";
                        }
                        userInfoIds += user.No;
                    }
                }
                else if (treeItem is GroupViewModel)
                {
                    GroupViewModel group = treeItem as GroupViewModel;
                    foreach (TreeViewItemViewModel gTemp in group.Children)
                    {
                        if (gTemp is UserViewModel)
                        {
                            UserViewModel user = gTemp as UserViewModel;
                            if (!user.AddType.Equals("BUDDY") && user.No != null)
                            {
                                if (userInfoIds != "")
                                {
                                    userInfoIds += ",";
                                }

                                userInfoIds += user.No;
                            }
                            else
                            {
                                buddyUsers.Add(user.Name);
                            }
                        }
                        else if (gTemp is GroupViewModel)
                        {
                            GroupViewModel childGgroup = gTemp as GroupViewModel;
                            // Nested groups are walked by UserNoFactorial, which extends the
                            // string and the buddy list and returns the longer string.
                            userInfoIds = UserNoFactorial(userInfoIds, childGgroup, buddyUsers);
                        }
                    }
                }
            });

            CheckBuddyUsers(0, buddyUsers);
        }

        /// <summary>
        /// Same gathering as OnCallPaper, into sRecver, with mail wording for the buddy message.
        /// </summary>
        private void OnCallMail(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (_inBuddyUser || _inBuddyGroup) { return; }

            var buddyUsers = new List<string>();
            string sRecver = "";
            _selectedItems.ToList().ForEach(treeItem =>
            {
                if (treeItem is UserViewModel)
                {
                    UserViewModel user = treeItem as UserViewModel;
                    if (user.No != null)
                    {
                        if (sRecver != "")
                        {
                            sRecver += ",";
                        }
                        sRecver += user.No;
                    }
                }
                else if (treeItem is GroupViewModel)
                {
                    GroupViewModel group = treeItem as GroupViewModel;
                    foreach (TreeViewItemViewModel gTemp in group.Children)
                    {
                        if (gTemp is UserViewModel)
                        {
                            UserViewModel user = gTemp as UserViewModel;
                            if (!user.AddType.Equals("BUDDY") && user.No != null)
                            {
                                if (sRecver != "")
                                {
                                    sRecver += ",";
                                }

                                sRecver += user.No;
                            }
                            else
                            {
                                buddyUsers.Add(user.Name);
                            }
                        }
                        else if (gTemp is GroupViewModel)
                        {
                            GroupViewModel childGgroup = gTemp as GroupViewModel;
                            sRecver = UserNoFactorial(sRecver, childGgroup, buddyUsers);
                        }
                    }
                }
            });
            CheckBuddyUsers(1, buddyUsers);
            // Counts separators, so more than 99 commas means more than 100 recipients. For
            // example, 101 numbers give 100 commas and show the limit warning.
            if (sRecver.Count(p => p.Equals(',')) > 99)
            {
                ConfirmBoxWindow info = new ConfirmBoxWindow(false, (string)FindResource("STR_ERROR_ALARM"),
                        (string)FindResource("STR_ORG_MAXMAILCOUNTMSG"));
                info.Show();
            }
            
        }

        /// <summary>
        /// Same gathering as OnCallPaper, into sRecver, with SMS wording for the buddy message and
        /// no recipient limit check.
        /// </summary>
        private void OnCallSms(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (_inBuddyUser || _inBuddyGroup) { return; }

            var buddyUsers = new List<string>();
            string sRecver = "";
            _selectedItems.ToList().ForEach(treeItem =>
            {
                if (treeItem is UserViewModel)
                {
                    UserViewModel user = treeItem as UserViewModel;

                    if (user.No != null)
                    {
                        if (sRecver != "")
                        {
                            sRecver += ",";
                        }
                        sRecver += user.No;
                    }
                }
                else if (treeItem is GroupViewModel)
                {
                    GroupViewModel group = treeItem as GroupViewModel;
                    foreach (TreeViewItemViewModel gTemp in group.Children)
                    {
                        if (gTemp is UserViewModel)
                        {
                            UserViewModel user = gTemp as UserViewModel;
                            if (!user.AddType.Equals("BUDDY") && user.No != null)
                            {
                                if (sRecver != "")
                                {
                                    sRecver += ",";
                                }

                                sRecver += user.No;
                            }
                            else
                            {
                                buddyUsers.Add(user.Name);
                            }
                        }
                        else if (gTemp is GroupViewModel)
                        {
                            GroupViewModel childGgroup = gTemp as GroupViewModel;
                            sRecver = UserNoFactorial(sRecver, childGgroup, buddyUsers);
                        }
                    }
                }
            });

            CheckBuddyUsers(2, buddyUsers);
        }

        private void OnCallUserInfo(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            // Proceeds only for a single selection that is not a buddy user and not a DOMAIN,
            // MYLIST or DEFAULT group.
            if (_selectMulti || _inBuddyUser || _inOfficeGroup || _inFavoritesGorup || _inBuddyGroup || _selectedItems.Count > 1) { return; }

            UserViewModel user = _selectedItems.ElementAt(0) as UserViewModel;       
        }


        /// <summary>
        /// Opens every ALLMYLIST root, creates a new group through the view model, makes it the
        /// only selection and puts it into name editing. This handler does not call
        /// CheckSelectedItem, so it runs whatever is selected. TextBox_LostFocus later decides
        /// between rename and add.
        /// </summary>
        private void OnCallInsertGroup(object sender, RoutedEventArgs e)
        {
            foreach (GroupViewModel group in _organizationViewModel.Organizations)
            {
                if (group.GroupType.Equals("ALLMYLIST"))
                {
                    group.IsExpanded = true;
                }
            }

            _editGroupViewModel = _organizationViewModel.CreateGroup();
            CancelSelectedState(_editGroupViewModel);
            _editGroupViewModel.IsCreateGroup = true;
        }

        /// <summary>
        /// Rename needs exactly one selected item with no office, member, buddy or buddy-member
        /// users and no DOMAIN or DEFAULT group flagged. Only a selected GroupViewModel then enters
        /// edit mode, through the same name box as insertion.
        /// </summary>
        private void OnCallRenameGroup(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (_selectMulti || _inOfficeUser || _inMemberUser || _inBuddyMemberUser || _inBuddyUser || _inOfficeGroup || _inBuddyGroup || _selectedItems.Count != 1) { return; }

            if (_selectedItems.ElementAt(0) is GroupViewModel)
            {
                _editGroupViewModel = _selectedItems.ElementAt(0) as GroupViewModel;
                CancelSelectedState(_editGroupViewModel);
                _editGroupViewModel.IsCreateGroup = true;
            }
        }

        private void OnCallDeleteGroup(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            // Any user category or any DOMAIN or DEFAULT group in the selection stops the whole
            // action. Otherwise every selected MYLIST group is deleted by its GroupNo and other
            // items are passed over.
            if (_inOfficeUser || _inMemberUser || _inBuddyUser || _inBuddyMemberUser || _inOfficeGroup || _inBuddyGroup) { return; }

            int total = _selectedItems.Count;
            int count = 0;
            foreach (TreeViewItemViewModel temp in _selectedItems)
            {
                if (temp is GroupViewModel)
                {
                    GroupViewModel selectedItem = temp as GroupViewModel;
                    if (selectedItem.GroupType == "MYLIST")
                    {
                        _organizationViewModel.DeleteGroup(selectedItem.GroupNo);
                    }
                }
                // The counter reaches total on the last item, so the return there ends the loop at
                // the same point the foreach would.
                count++;
                if(total == count)
                {
                    return;
                }
            }
        }

        private void OnCallInsertUser(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            // Continues only for exactly one selected item with no user or DOMAIN group flagged.
            if (_selectMulti || _inOfficeUser || _inMemberUser || _inBuddyUser || _inBuddyMemberUser || _inOfficeGroup || _selectedItems.Count != 1) { return; }

            if (_selectedItems.ElementAt(0) is GroupViewModel)
            {
                GroupViewModel selectedItem = _selectedItems.ElementAt(0) as GroupViewModel;
            }
        }

        /// <summary>
        /// Sorts the selected users into two outcomes. Users whose parent is a DEFAULT group are
        /// gathered for a buddy-deletion confirm. MEMBER users in MYLIST groups are batched by
        /// GroupNo for ReqDeleteMembers. Office users and DOMAIN, MYLIST or DEFAULT groups in the
        /// selection stop the action first.
        /// </summary>
        private void OnCallDeleteUser(object sender, RoutedEventArgs e)
        {
            CheckSelectedItem();

            if (_inOfficeUser || _inOfficeGroup || _inFavoritesGorup || _inBuddyGroup) { return; }

            List<UserViewModel> resultDeleteBuddyList = new List<UserViewModel>();
            Dictionary<string, JArray> groups = new Dictionary<string, JArray>();
            foreach (MemberViewModel temp in _selectedItems)
            {
                if (temp is UserViewModel)
                {
                    UserViewModel selectedItem = temp as UserViewModel;
                    GroupViewModel parent = selectedItem.Parent as GroupViewModel;

                    if (parent.GroupType.Equals("DEFAULT"))
                    {
                        resultDeleteBuddyList.Add(selectedItem);
                    }
                    else if (selectedItem.AddType == "MEMBER")
                    {
                        if (parent.GroupType == "DEFAULT" || parent.GroupType == "MYLIST")
                        {
                            JArray tempArr;
                            groups.TryGetValue(parent.GroupNo, out tempArr);
                            if (tempArr == null)
                            {
                                tempArr = new JArray();
                                groups.Add(parent.GroupNo, tempArr);
                            }
                            tempArr.Add(selectedItem.UserSeq);
                        }
                    }
                    // Every selected user reaches AddTempOrgFavoritesItem, including those that
                    // end up in neither outcome.
                    _organizationViewModel.AddTempOrgFavoritesItem(selectedItem);
                }
            }

            // One ReqDeleteMembers per MYLIST group, carrying all of its selected UserSeq values.
            foreach (KeyValuePair<string, JArray> keyValue in groups)
            {
                _organizationViewModel.ReqDeleteMembers(keyValue.Key, keyValue.Value);
            }

            if (resultDeleteBuddyList.Count > 0)
            {
                string deleteUserNames = "";
                resultDeleteBuddyList.ForEach(buddy =>
                {
                    deleteUserNames = deleteUserNames + buddy.Name + ",";
                });
                // Drops the trailing comma left by the loop, so "A,B," becomes "A,B". The list is
                // non-empty here, so the comma is always found.
                deleteUserNames = deleteUserNames.Substring(0, deleteUserNames.LastIndexOf(","));
                string title = (string)FindResource("STR_FAVORITES_DELETETITLE");
                string message = String.Format((string)FindResource("STR_FAVORITES_DELETEMESSAGE")
                    , deleteUserNames);

                CallDeleteBuddyConfirmBox(resultDeleteBuddyList, title, message);
            }
        }

        /// <summary>
        /// Walks a group's subtree depth first and appends the No of each non-BUDDY user that has
        /// one, comma-separated. Other users add their Name to buddyUsers, which changes the
        /// caller's list. A string is immutable, so the longer string is returned and callers must
        /// assign it back.
        /// </summary>
        private string UserNoFactorial(string userInfoIds, GroupViewModel groupViewModel, List<string> buddyUsers)
        {
            foreach (TreeViewItemViewModel gTemp in groupViewModel.Children)
            {
                if (gTemp is UserViewModel)
                {
                    UserViewModel user = gTemp as UserViewModel;

                    if (!user.AddType.Equals("BUDDY") && user.No != null)
                    {
                        if (userInfoIds != "")
                        {
                            userInfoIds += ",";
                        }

                        userInfoIds += user.No;
                    }
                    else
                    {
                        buddyUsers.Add(user.Name);
                    }
                }
                else if (gTemp is GroupViewModel)
                {
                    GroupViewModel childGgroup = gTemp as GroupViewModel;
                    userInfoIds = UserNoFactorial(userInfoIds, childGgroup, buddyUsers);
                }
            }
            return  userInfoIds;
        }

        /// <summary>
        /// 폴더 선택시 하위 목록을 포함하여 하이라이트 합니다.
        /// </summary>
        /// <param name="treeViewItem"></param>
        private void SelectWithChildren(TreeViewItemViewModel treeViewItem)
        {
            // Adds every descendant of the item, but not the item itself, each with its own new
            // highlight brush. Items already in the set only get repainted. IsSelected is not set.
            foreach(TreeViewItemViewModel item in treeViewItem.Children)
            {
                item.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                _selectedItems.Add(item);

                if (item is GroupViewModel) SelectWithChildren(item);
            }
        }

        /// <summary>
        /// 폴더 비선택시 하위 목록을 포함하여 선택을 해제합니다.
        /// </summary>
        /// <param name="treeViewItem"></param>
        private void DeSelectWithChildren(TreeViewItemViewModel treeViewItem)
        {
            // Removes the item and every descendant through Deselect. A nested group is deselected
            // both by its parent's loop and by its own call, and the second call only resets
            // flags.
            Deselect(treeViewItem);
            foreach (TreeViewItemViewModel item in treeViewItem.Children)
            {
                Deselect(item);

                if (item is GroupViewModel) DeSelectWithChildren(item);
            }
        }

        private void OrganizeTree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right click ends any name editing before the menu is built.
            FocusRemove();

            TreeViewItem item = null;
            try
            {
                // VisualUpwardSearch already turns parent-walk failures into null. This catch also
                // logs anything else that escapes it.
                item = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
                item = null;
            }

            if(item != null)
            {
                var selected = OrganizeTree.SelectedItem;
                var header = item.Header as TreeViewItemViewModel;
                // right click시 하이라이트 변경
                if (header != null && !_selectedItems.Contains(header))
                {
                    header.IsSelected = true;
                }
                Console.WriteLine(_selectedItems);
                // A right-clicked group expands when fewer than two items are selected, and all
                // its descendants join the selection so the menu count includes them.
                if (header is GroupViewModel)
                {
                    var group = header as GroupViewModel;
                    if (_selectedItems.Count < 2)
                    group.IsExpanded = true;

                    SelectWithChildren(header);
                }
            }
            
            if (item != null)
            {
                // A fresh menu is built for each right click, so its header reflects the selection
                // at that moment. Handled stops the TreeView's own right-click handling.
                item.ContextMenu = CallContextMenu();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Sorts the selection into the flags the shortcut handlers check. A MEMBER user is an
        /// office user under a DOMAIN parent, a buddy member if OrgFavoritesList marks its UserSeq
        /// as a friend, and a member otherwise. A BUDDY user is an office user under DOMAIN and a
        /// buddy user otherwise. Any other AddType counts as an office user. Groups of type DOMAIN,
        /// MYLIST and DEFAULT set the office, favorites and buddy group flags.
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

            foreach (TreeViewItemViewModel selectedItem in _selectedItems)
            {
                if (selectedItem is UserViewModel)
                {
                    UserViewModel user = selectedItem as UserViewModel;
                    if (user.AddType == "MEMBER")
                    {
                        // A user whose Parent is not a GroupViewModel sets no flag at all.
                        if (user.Parent is GroupViewModel)
                        {
                            GroupViewModel parent = user.Parent as GroupViewModel;
                            if (parent.GroupType == "DOMAIN")
                            {
                                _inOfficeUser = true;
                            }
                            else if(OrgFavoritesList.Instance().IsFriendUser(user.UserSeq))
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
                            GroupViewModel parent = user.Parent as GroupViewModel;
                            if (parent.GroupType == "DOMAIN")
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
                        _inOfficeUser = true;
                    }
                }
                else if(selectedItem is GroupViewModel)
                {
                    GroupViewModel group = selectedItem as GroupViewModel;
                    if(group.GroupType == "DOMAIN")
                    {
                        _inOfficeGroup = true;
                    }
                    else if(group.GroupType == "MYLIST")
                    {
                        _inFavoritesGorup = true;
                    }
                    else if(group.GroupType == "DEFAULT")
                    {
                        _inBuddyGroup = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the TreeView's own selection changes. A plain selection clears the set, Shift
        /// fills a range, and the new item is then toggled through ChangeSelectedState. With Ctrl
        /// nothing is cleared, so the item is added or removed.
        /// </summary>
        private void OrganizeTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            MemberViewModel selectedItem = OrganizeTree.SelectedItem as MemberViewModel;

            if (selectedItem == null)
              return;

            if (!GlobalFunc.IsCtrlPressed && !GlobalFunc.IsShiftPressed)
            {
                DeselectAll();
            }

            // Shift 선택
            if (GlobalFunc.IsShiftPressed && _selectedItems.Count > 0)
            {
                var goal = selectedItem as TreeViewItemViewModel;
                var first = _selectedItems.Last() as TreeViewItemViewModel;
                 if (goal.Order > first.Order)
                {
                    var current = _organizationViewModel.FindNextItem(first);
                    
                    while (current.Order < goal.Order)
                    {
                        if (current is UserViewModel)
                        {
                            current.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                            _selectedItems.Add(current);
                        }
                        current = _organizationViewModel.FindNextItem(current);
                    }
                }
                else
                {
                    // When goal.Order is not greater than the anchor's, the walk goes backwards
                    // with FindPreviousItem. Equal orders add nothing.
                    var current = _organizationViewModel.FindPreviousItem(first);
                    while (current.Order > goal.Order)
                    {
                        if (current is UserViewModel)
                        {
                            current.Background = new SolidColorBrush(Color.FromRgb(234, 234, 234));
                            _selectedItems.Add(current);
                        }
                        current = _organizationViewModel.FindPreviousItem(current);
                    }
                }
            }

            ChangeSelectedState(selectedItem);
        }

        private void GroupChat()
        {
            if (_selectedItems.ElementAt(0) is GroupViewModel)
            {
                GroupViewModel selectedItem = _selectedItems.ElementAt(0) as GroupViewModel;
                
            }
        }

        private void OrganizeTree_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView)
            {
                // A double click adds the user only when the selection is exactly that one user.
                // Double-click presses skip SingleClick, so the selection comes from the first
                // press.
                if (_selectedItems.Count == 1 && _selectedItems.First() is UserViewModel)
                {
                    SendingPaperViewModel.AddSelectedUsers(_selectedItems);
                }
            }
        }
        
        private void OrganizeTree_PreviewDrop(object sender, DragEventArgs e)
        {
            // A drop is acted on only when it lands on a TextBlock whose DataContext is a group,
            // and only MYLIST groups accept users. Handled is set in every case, so the tree does
            // no default drop handling.
            TextBlock temp = e.OriginalSource as TextBlock;
            if (temp != null && (temp.DataContext is GroupViewModel))
            {
                GroupViewModel targetViewModel = temp.DataContext as GroupViewModel;
                // Where is lazy, so each Count below looks at the target's current children. Every
                // non-group child is cast to UserViewModel.
                var userlist = targetViewModel.Children.Where(treeviewItem => !treeviewItem.IsGroup);
                
                _selectedItems.ToList().ForEach(item =>
                {
                    if (item is UserViewModel)
                    {
                        UserViewModel userViewModel = item as UserViewModel;
                        GroupViewModel parentGroupViewModel = userViewModel.Parent as GroupViewModel;

                        int dupCont = userlist.Count(child => ((UserViewModel)child).UserSeq.Equals(userViewModel.UserSeq));

                        // A user whose UserSeq is already in the target is skipped. Users from
                        // another MYLIST group are moved, and users from any other group are added
                        // with ReqAddMembers.
                        if (dupCont == 0 && targetViewModel.GroupType.Equals("MYLIST"))
                        {
                            if (parentGroupViewModel.GroupType.Equals("MYLIST"))
                            {
                                // A UserSeq selected twice or more is not moved, which matches the
                                // duplicate rule in MoveUser(GroupViewModel).
                                if (_selectedItems.Count(selectItem => selectItem is UserViewModel && ((UserViewModel)selectItem).UserSeq.Equals(userViewModel.UserSeq)) < 2)
                                {
                                    // 이동
                                    MoveUser(targetViewModel, userViewModel);
                                }
                            }
                            else
                            {
                                // 추가
                                _organizationViewModel.ReqAddMembers(targetViewModel.GroupNo,
                                    new JArray(userViewModel.UserSeq));
                            }
                        }
                    }
                });
            }
            e.Handled = true;
        }

        private void OrganizeTree_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Scrolls the tree while dragging near its top or bottom edge. With a height of 400, a
            // pointer at Y 30 scrolls up by 20 and a pointer at Y 350, which is past 340, scrolls
            // down by 20. The handler returns when the sender or its ScrollViewer is missing.
            FrameworkElement scrollableControl = sender as FrameworkElement;
            if (scrollableControl == null)
                return;

            ScrollViewer scrollViewer = GlobalFunc.FindVisualChild<ScrollViewer>(scrollableControl);
            if (scrollViewer == null)
                return;

            double threshold = 60;
            double window = e.GetPosition(scrollableControl).Y;
            double speed = 20;

            if (window < threshold)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - speed);
            }
            else if (window > scrollableControl.ActualHeight - threshold)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + speed);
            }
        }

        private void OrganizeTree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down are left to the TreeView for normal keyboard moves.
            if (e.Key != Key.Down && e.Key != Key.Up)
            {
                if (e.Key == Key.Return)
                {
                    // Return is taken here only when no group name is being edited. During editing
                    // it goes on to TextBox_PreviewKeyDown, which ends the edit.
                    if (_editGroupViewModel == null)
                    {
                        foreach (TreeViewItemViewModel temp in _selectedItems)
                        {
                            if (temp is GroupViewModel)
                            {
                                GroupViewModel selectedItem = temp as GroupViewModel;
                            }
                            FocusRemove();
                        }
                        e.Handled = true;
                    }
                }
                else
                {
                    // Every gesture that matches the key is invoked, and each handler receives the
                    // KeyEventArgs as its RoutedEventArgs.
                    foreach (var gest in this.gests.Keys)
                    {
                        if (gest.Matches(null, e))
                        {
                            this.gests[gest](this, e);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the ALLMYLIST root's add button starts a new group. The sender must be an
            // ImageButton bound to a GroupViewModel.
            ImageButton image = sender as ImageButton;
            GroupViewModel viewModel = image.DataContext as GroupViewModel;
            if (viewModel.GroupType.Equals("ALLMYLIST"))
            {
                OnCallInsertGroup(sender, new RoutedEventArgs());
            }
        }

        private void OrganizeTree_Selected(object sender, RoutedEventArgs e)
        {
            // Selected bubbles up from the TreeViewItem, so OriginalSource is the item container
            // that was selected.
            _lastSelectedItem = e.OriginalSource as TreeViewItem;
        }

        public void SelectedItem_BringIntoView(bool scrollToLeftEnd)
        {
            // Scrolls the last selected container into view, and can also reset horizontal
            // scrolling to the left edge.
            if (_lastSelectedItem != null)
                _lastSelectedItem.BringIntoView();

            if (scrollToLeftEnd)
            {
                ScrollViewer scrollViewer = Messenger.Commons.Utils.GlobalFunc.FindVisualChild<ScrollViewer>(OrganizeTree);
                if (scrollViewer != null)
                    scrollViewer.ScrollToLeftEnd();
            }
        }

        private void searchTextBox_TextChanged(object sender, TextChangedEventArgs e) 
        {

        }

        private void searchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The cancel button appears when the search box gets focus. Pressing it collapses the
            // info panel.
            searchCancelBtn.Visibility = System.Windows.Visibility.Visible;
        }

        private void searchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TextBlock_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a fixed help address through the shell when the link text is released.
            Process.Start("https://support.example/manual/6765/6766");
            
        }

        private void Uc_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes the tree to the parent Grid's height minus a fixed 50, and minus the info
            // panel's height while the panel is visible. A Grid of 600 with a 120-high panel gives
            // 430. The parent must be a Grid, since it is read without a check.
            DependencyObject parent = this.GetUIParentCore();
            Grid grid = parent as Grid;

            if (InfoPanel.Visibility == System.Windows.Visibility.Visible)
            {
                OrganizeTree.Height = grid.ActualHeight - InfoPanel.Height - 50;
            }
            else
            {
                OrganizeTree.Height = grid.ActualHeight - 50;
            }
        }

        private void searchCancelBtn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the info panel and stores false under the same key the constructor reads. The
            // constructor shows the panel only when the stored value reads back as "1".
            InfoPanel.Visibility = Visibility.Collapsed;
            Setting.Instance().SaveRegistry("PaperView", "ShowInfo", false);
        }

        public void AddFriendGridShow(int count)
        {
            // A count of 0 means the current number of buddy alarms is used instead.
            if (count == 0)
            {
                count = _organizationViewModel.BuddyAlarms.Count;
            }
            RefreshAddBuddyFolder(count);
        }

        private void OnItemMouseClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void AddFriendFolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void BuddyAccept_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Accepts the buddy request bound to the clicked text, then refreshes with the number
            // of alarms left.
            TextBlock t = sender as TextBlock;
            var removealarm = _organizationViewModel.AcceptBuddy(t.DataContext);
            RefreshAddBuddyFolder(_organizationViewModel.BuddyAlarms.Count);

        }

        private void BuddyRefuse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock t = sender as TextBlock;
            // Refuses the bound buddy request, then refreshes the same way as accepting.
            _organizationViewModel.RefuseBuddy(t.DataContext, true);

            RefreshAddBuddyFolder(_organizationViewModel.BuddyAlarms.Count);
        }

        public void RefreshAddBuddyFolder(int count)
        {
        }
    }
}
