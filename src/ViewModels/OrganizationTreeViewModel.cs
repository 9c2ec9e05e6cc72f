/*
 * Maintains the organization, favorites and group tree shown by an OrganizationView, keeping it in
 * step with Office, OrgFavoritesList and Transport. The constructor subscribes to their events,
 * and initialize and the create/refresh handlers build top-level GroupViewModels from
 * Office.Instance().Organizations. The request methods forward user actions to OrgFavoritesList,
 * and replies come back through OnReceivedEvent, which recovers each request's parameters by its
 * Dummy number; group notifications arrive through OnGroupReceivedEvent. Tree edits mostly go
 * through DispatcherHelper, and inserts are followed by ReOrder or InitOrder so Order stays a
 * preorder number. FindPreviousItem and FindNextItem walk the tree, skipping non-matching nodes
 * during a search.
 */
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Group = Messenger.Models.Group;
using Organization = Messenger.Models.Organization;

namespace Messenger.ViewModels
{
    public class OrganizationTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// Users registered through AddTempOrgFavoritesItem, each instance held once. The
        /// RESDeleteMembers, RESMoveMembers and RESDeleteBuddy handlers look a user up here with
        /// First, so a user has to be added before its delete or move request is sent. Each handled
        /// user is removed from this list again.
        /// </summary>
        private List<UserViewModel> _tempOrgFavoritesList;
        /// <summary>
        /// Backs Isinitialized: false after construction and InitViewModel, true once initialize
        /// has added the roots.
        /// </summary>
        private Boolean _initialized;
        private OrganizationView _view;
        /// <summary>
        /// Top-level tree nodes bound by the view. Their order here is the order FindPreviousItem
        /// and FindNextItem step through at root level.
        /// </summary>
        private ObservableCollection<GroupViewModel> _organizations; 
        /// <summary>
        /// Expanded groups captured by ExpandedGroupSnapShot in preorder, so the entry pushed last
        /// is the last expanded group in tree order. PerformSearch hands this stack to every root's
        /// Apply call.
        /// </summary>
        private Stack<TreeViewItemViewModel> _expendedGroups;
        /// <summary>
        /// Pending incoming buddy requests. New alarms are inserted at index 0 so the newest shows
        /// first; AcceptBuddy, RefuseBuddy and RESCancelBuddy take them out again.
        /// </summary>
        private ObservableCollection<AlarmViewModel> _buddyAlarms;
        public ObservableCollection<AlarmViewModel> BuddyAlarms
        {
            get { return _buddyAlarms; }
            set { _buddyAlarms = value; }
        }

        /// <summary>
        /// Subscribes to the Office, OrgFavoritesList and Transport singletons and creates empty
        /// collections. The tree stays empty until initialize or OnCreateOrgViewModelEvent fills
        /// it, and the handlers subscribed here make the later edits.
        /// </summary>
        public OrganizationTreeViewModel(OrganizationView view)
        {      
            Office.Instance().CreateOrgViewModelEvent += OnCreateOrgViewModelEvent;
            Office.Instance().RefreshOrgViewModelEvent += OnRefreshOrgViewModelEvent;
            Office.Instance().SetOrgBuddyEvent += OnSetOrgBuddyEvent;
            OrgFavoritesList.Instance().ReqBuddyAlarmEvent += OnReqBuddyAlarmEvent;
            _buddyAlarms = new ObservableCollection<AlarmViewModel>();
            _organizations = new ObservableCollection<GroupViewModel>();
            //이벤트 등록
            Transport.Instance().OrgFavoritesEvent += OnReceivedEvent;
            Transport.Instance().OrgGroupTreeEvent += OnGroupReceivedEvent;
            //UI에서 처리할 Message의 임시 저장
            _tempOrgFavoritesList = new List<UserViewModel>();
            _expendedGroups =  new Stack<TreeViewItemViewModel>();
            _view = view;
            _initialized = false;
        }

        /// <summary>
        /// Builds one root per Office organization and numbers them so each root's Order follows
        /// the last number used by the previous root's subtree. It then hides the DEFAULT group
        /// when buddy support is off. Example: if GetChildTotalCount reports 3 for the first root,
        /// that root gets Order 1 and cnt becomes 4, so the second root gets Order 5.
        /// </summary>
        public void initialize()
        {
            int cnt = 0;
            //기본 그룹
            foreach (Organization group in Office.Instance().Organizations)
            {
                GroupViewModel organization = new GroupViewModel(group, null, ++cnt);
                cnt += organization.GetChildTotalCount(organization);
                _organizations.Add(organization);
            }

            // With BuddyFlag off, the DEFAULT group's view model is dropped from ALLMYLIST while
            // its Group stays in Office. DefaultGroupViewModel enumerates the ALLMYLIST root's
            // children, so that root must be present here.
            if (!Office.Instance().BuddyFlag)
            {
                GroupViewModel group = DefaultGroupViewModel();
                if (group != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        // ToList snapshots the roots so the lambda walks a fixed list.
                        // ReloadTotalUserCount is called with the removed group after it has left
                        // Children.
                        Organizations.ToList().ForEach(groupViewModel => { 
                            if (groupViewModel.GroupType.Equals("ALLMYLIST"))
                            {
                                groupViewModel.Children.Remove(group);
                                groupViewModel.ReloadTotalUserCount(group);
                            }
                        });
                    }, DispatcherPriority.Normal);
                }
            }
            Isinitialized = true;
        }

        /// <summary>
        /// Resets for a fresh load: clears the queued favorites, every root and every alarm and
        /// marks the model uninitialized, so initialize can rebuild from Office.
        /// </summary>
        public void InitViewModel()
        {
            Isinitialized = false;
            this._tempOrgFavoritesList.Clear();
            this._organizations.Clear();
            this._buddyAlarms.Clear();
        }

        /// <summary>
        /// Renumbers the whole tree in preorder from 1. found is the number last handed out, and
        /// after a root and its subtree are numbered it jumps past the subtree by
        /// GetChildTotalCount. Example: roots A and B, where A has children a1 and a2 and a2 has
        /// child x, give A=1, a1=2, a2=3, x=4, and B=5 when GetChildTotalCount reports 3 for A.
        /// </summary>
        public void InitOrder()
        {
            int found = 0;
            foreach (GroupViewModel _organization in this._organizations)
            {
                _organization.Order = ++ found;
                InitOrder(_organization, found);
                found += _organization.GetChildTotalCount(_organization);
            }
        }

        /// <summary>
        /// Numbers a group's children in order, starting after the given number. order is passed by
        /// value, so the numbers a recursive call gives a subgroup's children are not seen here;
        /// the caller adds GetChildTotalCount of that subgroup to skip past them. Every child must
        /// be a MemberViewModel, since the as-cast result is used without a null check.
        /// </summary>
        public void InitOrder(MemberViewModel viewModel, int order)
        {
            if (viewModel is GroupViewModel)
            {
                foreach(TreeViewItemViewModel item in viewModel.Children)
                {
                    MemberViewModel child = item as MemberViewModel;
                    child.Order = ++order;
                    if(child is GroupViewModel)
                    {
                        GroupViewModel groupViewModel = child as GroupViewModel;
                        InitOrder(groupViewModel, order);
                        order += groupViewModel.GetChildTotalCount(groupViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively visits every descendant of a group. The visit records nothing, and the
        /// result is always true.
        /// </summary>
        public Boolean printInfo(MemberViewModel viewModel)
        {
            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel item in viewModel.Children)
                {
                    MemberViewModel child = item as MemberViewModel;
                    printInfo(child);
                }
            }
            return true;
        }

        public Boolean Isinitialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public ObservableCollection<GroupViewModel> Organizations
        {
            get { return _organizations; }
        }

        private string _searchText = string.Empty;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // A new value runs PerformSearch at once, while assigning the same text again does
                // nothing. No property change is raised for SearchText.
                if (value == _searchText) return;
                _searchText = value;
                PerformSearch();
            }
        }
        private string _previousSearchText = string.Empty;
        public string PreviousSearchText
        {
            get { return _previousSearchText; }
            set { _previousSearchText = value; }
        }
        private string _treeStyle = string.Empty;
        public string TreeStyle
        {
            get { return _treeStyle; }
            set
            {
                // Raises the TreeStyle change on every assignment, even when the value is
                // unchanged.
                _treeStyle = value;
                OnPropertyChanged("TreeStyle");
            }
        }

        /// <summary>
        /// Applies SearchText to every root and then picks a selection. Each root gets a fresh
        /// stack, while notExpand is one stack shared by all roots, so entries pushed by any root's
        /// Apply collect there. With a non-empty search, the entry pushed last is selected, or the
        /// view clears its selection when there is none. An empty search leaves the selection as it
        /// is.
        /// </summary>
        private void PerformSearch()
        {
            Stack<MemberViewModel> notExpand = new Stack<MemberViewModel>();
            foreach (GroupViewModel organization in _organizations)
            {
                organization.Apply(SearchText, new Stack<MemberViewModel>() , notExpand , _expendedGroups);
            }

            if (!string.IsNullOrEmpty(SearchText))
            {
                if (notExpand.Count > 0)
                {
                    // Pop returns the entry pushed last by the Apply calls.
                    MemberViewModel viewModel = notExpand.Pop();
                    viewModel.IsSelected = true;
                }
                else
                {
                    _view.DeselectAll();
                }
            }
        }

        /// <summary>
        /// Rebuilds _expendedGroups from scratch by walking every root in preorder.
        /// </summary>
        public void ExpandedGroupSnapShot()
        {
            _expendedGroups.Clear();
            foreach (GroupViewModel organization in _organizations)
            {
                AddExpandedGroup(organization, SearchText);
            }
        }

        /// <summary>
        /// Pushes the group before visiting its children, so parents sit below their expanded
        /// descendants in the stack. Collapsed groups are still walked, so expanded groups beneath
        /// a collapsed one are captured too. A non-group node ends the walk on its branch, and null
        /// children are skipped.
        /// </summary>
        public void AddExpandedGroup(TreeViewItemViewModel group, string text)
        {
            if (!(group is GroupViewModel)) return;

            if (group.IsExpanded)
            {
                _expendedGroups.Push(group);
            }

            foreach (TreeViewItemViewModel item in group.Children)
            {
                if (item == null) continue;
                AddExpandedGroup(item , text);
            }
        }

        /// <summary>
        /// Returns the node shown directly above item, or item itself when nothing is above. Inside
        /// a group it is the previous sibling's deepest last visible descendant, or the parent when
        /// item is the first child; at root level it is the last visible descendant of the previous
        /// root. While SearchText is set, siblings and roots whose IsMatch is false are skipped.
        /// </summary>
        public TreeViewItemViewModel FindPreviousItem(TreeViewItemViewModel item)
        {
            TreeViewItemViewModel parent = item.Parent;
            if (parent != null)
            {
                int index = parent.Children.IndexOf(item);
                // index - 1 is valid because index is at least 1 here. A node missing from its
                // parent gives -1, skips both branches and returns item.
                if (index > 0 && index < parent.Children.Count)
                {
                    TreeViewItemViewModel previous = parent.Children[--index];
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        // Without a search, stepping up lands on the bottom-most visible node
                        // under the previous sibling, not on the sibling itself. Example: if the
                        // previous sibling is expanded and its last child y is collapsed, y is
                        // returned.
                        return FindLastChildren(previous);
                    }
                    else
                    {
                        if (!previous.IsMatch)
                        {
                            // Recursing on the non-matching sibling keeps stepping left, and if
                            // that sibling was the first child the call returns the parent.
                            // Example: with siblings a, b and c, c current, b not matching and a
                            // matching, FindPreviousItem(b) reaches a and returns
                            // FindLastChildren(a).
                            return FindPreviousItem(previous);
                        }
                        else
                        {
                            return FindLastChildren(previous);
                        }
                    }
                }
                else if (index == 0)
                {
                    return parent;
                }
            }
            else
            {
                // A root has no Parent, so its position comes from _organizations. A non-group
                // item turns into null through the as-cast, gets -1, and falls through to return
                // item.
                int index = _organizations.IndexOf(item as GroupViewModel);
                if (index > 0 && index < _organizations.Count)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return FindLastChildren(_organizations[--index]);
                    }
                    // Scans backwards for the nearest matching root; when none matches, item is
                    // returned.
                    for (int idx = --index; idx >= 0; idx--)
                    {
                        if (_organizations[idx].IsMatch)
                        {
                            return FindLastChildren(_organizations[idx]);
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Descends to the bottom-most visible node under parent. While a node is expanded and has
        /// children, it moves to the last child, or during a search to the last child whose IsMatch
        /// is true. A collapsed or childless node, or one with no matching child, returns itself.
        /// </summary>
        private TreeViewItemViewModel FindLastChildren(TreeViewItemViewModel parent)
        {
            if (parent.Children.Count > 0 && parent.IsExpanded)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    return FindLastChildren(parent.Children[parent.Children.Count - 1]);
                }
                else
                {
                    // LINQ Reverse enumerates a reversed sequence, so Children keeps its own
                    // order.
                    foreach(TreeViewItemViewModel item in parent.Children.Reverse())
                    {
                        if(item.IsMatch)
                        {
                            return FindLastChildren(item);
                        }
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Returns the node shown directly below item, or item itself when nothing follows. An
        /// expanded group with children yields its first child, or its first matching child during
        /// a search. Otherwise the next sibling is returned, and after the last sibling
        /// FindFirstNextParent climbs to whatever follows an ancestor. A root goes straight to
        /// FindFirstNextParent, which gives the next root.
        /// </summary>
        public TreeViewItemViewModel FindNextItem(TreeViewItemViewModel item)
        {
            bool isSearch = !string.IsNullOrEmpty(SearchText);

            if (item.IsExpanded && item.Children.Count > 0)
            {
                if (!isSearch)
                {
                    return item.Children[0];
                }
                else
                {
                    // Where is lazy and the loop returns on the first match. With no matching
                    // child, control falls through to return item.
                    IEnumerable<TreeViewItemViewModel> matchList = item.Children.Where(child => {
                        return child.IsMatch;
                    });

                    foreach(TreeViewItemViewModel match in matchList)
                    {
                        return match;
                    }
                }
            }
            else
            {
                TreeViewItemViewModel parent = item.Parent;
                if (parent != null)
                {
                    int index = parent.Children.IndexOf(item);
                    // A node that is not the last child has a following sibling.
                    if (index >= 0 && index < parent.Children.Count - 1)
                    {
                        if (!isSearch)
                        {
                            return parent.Children[++index];
                        }
                        else
                        {
                            for (int idx = index + 1; idx < parent.Children.Count; idx++)
                            {
                                if (parent.Children[idx].IsMatch)
                                {
                                    return parent.Children[idx];
                                }
                            }

                            // No matching sibling follows, so the walk climbs. When the parent is
                            // the last root, the climb is skipped and item is returned; a nested
                            // parent gives -1 from IndexOf and so climbs.
                            int upIndex = _organizations.IndexOf(parent as GroupViewModel);
                            if (upIndex != _organizations.Count - 1)
                            {
                                return FindFirstNextParent(parent);
                            }
                        }

                    }
                    else if (index == parent.Children.Count - 1)
                    {
                        // The last child climbs the same way, and under the last root nothing
                        // follows, so item is returned.
                        int upIndex = _organizations.IndexOf(parent as GroupViewModel);
                        if (upIndex != _organizations.Count - 1)
                        {
                            return FindFirstNextParent(parent);
                        }
                    }
                }
                else
                {
                    // Only roots have no Parent here, and their successor is the next root.
                    return FindFirstNextParent(item);
                }
            }

            return item;
        }

        /// <summary>
        /// Finds what follows parent's subtree: the next sibling of parent or, failing that, the
        /// next sibling of the nearest ancestor that has one. During a search, siblings whose
        /// IsMatch is false are skipped. At root level it returns the next root, or the next
        /// matching root during a search. When nothing follows, it returns the top-level node it
        /// reached, which is the ancestor and not the starting node.
        /// </summary>
        private TreeViewItemViewModel FindFirstNextParent(TreeViewItemViewModel parent)
        {
            TreeViewItemViewModel grandParent = parent.Parent;
            if (grandParent != null)
            {
                int upIndex = grandParent.Children.IndexOf(parent);
                if (upIndex + 1 < grandParent.Children.Count)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return grandParent.Children[upIndex + 1];
                    }
                    else
                    {
                        for (int idx = upIndex + 1; idx < grandParent.Children.Count; idx++)
                        {
                            if (grandParent.Children[idx].IsMatch)
                            {
                                return grandParent.Children[idx];
                            }
                        }

                        // No matching sibling remains at this level, so the search continues one
                        // level up.
                        return FindFirstNextParent(grandParent);
                    }
                }
                else
                {
                    return FindFirstNextParent(grandParent);
                }
            }
            else
            {
                // At root level the next root is the answer. The last root, or a node not found
                // among the roots, falls through and is returned itself.
                int upIndex = _organizations.IndexOf(parent as GroupViewModel);
                if (upIndex >= 0 && upIndex < _organizations.Count - 1)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return _organizations[upIndex + 1];
                    }
                    else
                    {
                        for (int idx = upIndex + 1; idx < _organizations.Count; idx++)
                        {
                            if (_organizations[idx].IsMatch)
                            {
                                return _organizations[idx];
                            }
                        }
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Makes room in the numbering for a newly inserted node. Every other node at any depth
        /// whose Order is at least item.Order is raised by exactly one, and item keeps its own
        /// number. Example: inserting a node with Order 3 moves existing Orders 3, 4 and 5 to 4, 5
        /// and 6 and leaves 1 and 2 alone.
        /// </summary>
        public void ReOrder(TreeViewItemViewModel item)
        {
            foreach (GroupViewModel group in _organizations)
            {
                // Roots are compared with Equals, so an inserted root keeps its Order while its
                // subtree is still walked.
                if (!item.Equals(group))
                {
                    if (item.Order <= group.Order)
                    {
                        group.Order++;
                    }
                }

                ReOrder(item, group);
            }
        }

        /// <summary>
        /// Recursive half of ReOrder. Equals keeps the inserted node from being shifted, and every
        /// child must be a MemberViewModel because the as-cast result is used directly.
        /// </summary>
        public void ReOrder(TreeViewItemViewModel item, MemberViewModel viewModel)
        {
            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel temp_item in viewModel.Children)
                {
                    MemberViewModel child = temp_item as MemberViewModel;
                    if (!item.Equals(child))
                    {
                        if (item.Order <= child.Order)
                        {
                            child.Order++;
                        }
                    }
                    ReOrder(item, child);
                }
            }
        }

        /// <summary>
        /// Produces a name that no direct child of ALLMYLIST already uses. When newGroupName is
        /// taken, it tries the resource text followed by newCnt and recurses with newCnt + 1.
        /// Example: with base text N and children named N and N1, N clashes so N1 is tried with
        /// count 2; N1 clashes so N2 is tried with count 3, and being free N2 is returned.
        /// </summary>
        private String CreateGroupName(string newGroupName, int newCnt)
        {
            string newGroup = Application.Current.FindResource("STR_ORGANIZTION_MENU_NEWGROUP").ToString();

            GroupViewModel groupViewModel = GetAllMyListGroup();
            if (groupViewModel != null)
            {
                // Every child of ALLMYLIST must be a GroupViewModel, since the foreach casts each
                // one.
                foreach (GroupViewModel groupView in groupViewModel.Children)
                {
                    if (groupView.Name.Equals(newGroupName))
                    {
                        newGroupName = newGroup + newCnt;
                        newCnt++;

                        // The recursive result replaces the candidate, and the loop goes on
                        // checking the remaining children against it.
                        newGroupName = CreateGroupName(newGroupName, newCnt);
                    }
                }
            }


            return newGroupName;
        }

        /// <summary>
        /// Builds a MYLIST group locally, gives it a unique name and inserts it first under
        /// ALLMYLIST with Order 1, after which ReOrder raises every other node at Order 1 or above.
        /// GroupNo is not set here. RESAddGroup later finds the group by comparing GroupNo with the
        /// reply's Dummy, so GroupNo must carry that dummy as text until the server number replaces
        /// it. Without ALLMYLIST, the view model is returned unattached.
        /// </summary>
        public GroupViewModel CreateGroup()
        {
            Group newGroup = new Group();
            newGroup.Name = CreateGroupName(Application.Current.FindResource("STR_ORGANIZTION_MENU_NEWGROUP").ToString(), 1);
            newGroup.Type = "MYLIST"; //내목록
            GroupViewModel parent = GetAllMyListGroup();
            GroupViewModel newGroupViewModel = new GroupViewModel(newGroup, parent, 1);
            if (parent != null)
            {
                // Index 0 puts the new group first among ALLMYLIST's children.
                parent.Children.Insert(0, newGroupViewModel);
                ReOrder(newGroupViewModel);
            }
            return newGroupViewModel;
        }

        /// <summary>
        /// Follows Parent links upward and returns the top-level ancestor; a node without a parent
        /// returns itself.
        /// </summary>
        public TreeViewItemViewModel GetRoomGroup(TreeViewItemViewModel treeViewItemViewModel)
        {
            TreeViewItemViewModel parent = treeViewItemViewModel.Parent;
            if(parent != null)
            {
                if(parent != null)
                {
                    parent = GetRoomGroup(parent);
                }
            }
            else
            {
                return treeViewItemViewModel;
            }
            return parent;
        }

        /// <summary>
        /// Returns the first root whose GroupType is ALLMYLIST, or null when there is none.
        /// </summary>
        public GroupViewModel GetAllMyListGroup()
        {
            foreach (GroupViewModel groupViewModel in _organizations)
            {
                if(groupViewModel.GroupType.Equals("ALLMYLIST"))
                {                    
                    return groupViewModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches one level only: children of an ALLMYLIST root are compared, and any other root
        /// is compared itself, so children of other roots and deeper groups are not reached. String
        /// == compares values, and a null groupNo returns null at once.
        /// </summary>
        public GroupViewModel FindGroupViewModel(String groupNo)
        {
            if (groupNo == null) return null;
            foreach (GroupViewModel groupViewModel in _organizations)
            {
                if (groupViewModel.GroupType.Equals("ALLMYLIST"))
                {
                    foreach (GroupViewModel childViewModel in groupViewModel.Children)
                    {
                        if (childViewModel.GroupNo == groupNo) return childViewModel;
                    }
                }
                else
                {
                    if (groupViewModel.GroupNo == groupNo) return groupViewModel;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first DEFAULT group directly under ALLMYLIST, or null. The ALLMYLIST root
        /// must exist, because its Children is enumerated without a null check.
        /// </summary>
        public GroupViewModel DefaultGroupViewModel()
        {
            GroupViewModel parent = GetAllMyListGroup();
            foreach(GroupViewModel groupViewModel in parent.Children)
            {
                if (groupViewModel.GroupType.Equals("DEFAULT")) return groupViewModel;
            }
            return null;
        }

        /// <summary>
        /// Contains uses Equals, so the same view model is held once even if it is added
        /// repeatedly.
        /// </summary>
        public void AddTempOrgFavoritesItem(UserViewModel userViewModel)
        {
            if (!_tempOrgFavoritesList.Contains(userViewModel))
            {
                _tempOrgFavoritesList.Add(userViewModel);
            }
        }

        //REQ

        public int GetFavoriteDummy()
        {
            // Returns the shared request counter and then increments it, and responses later pass
            // this value back to GetReqData. Example: with Dummy at 7, the call returns 7 and
            // leaves 8.
            return OrgFavoritesList.Instance().Dummy++;
        }

        public void AddGroup(string groupName , int dummy)
        {
            OrgFavoritesList.Instance().REQAddGroup(groupName , dummy);
        }

        /// <summary>
        /// The request goes out only for a group FindGroupViewModel knows. The tree changes when
        /// RESDeleteGroup reports success.
        /// </summary>
        public void DeleteGroup(String groupNo)
        {
            GroupViewModel groupViewModel = FindGroupViewModel(groupNo);
            if(groupViewModel != null)
            {
                OrgFavoritesList.Instance().REQDeleteGroup(groupNo);
            }
        }

        public void RenameGroup(string groupNo, string groupName)
        {
            // Sent only for a known group; the RESRenameGroup case makes no tree change.
            GroupViewModel groupViewModel = FindGroupViewModel(groupNo);
            if(groupViewModel != null)
            {
                OrgFavoritesList.Instance().REQRenameGroup(groupNo, groupName);
            }
        }

        /// <summary>
        /// Appends a user to group and keeps the shared records in step. The new view model's Order
        /// is one past the last child's Order, or one past the group's own Order when the group is
        /// empty. The User is also added to the Members of any top-level Office organization with
        /// the same GroupNo, registered in UserFavoritesMap, and for BUDDY users also in
        /// FriendUserMap. Example: a group at Order 10 whose last child has Order 14 gives the user
        /// Order 15, and ReOrder then raises every other node at 15 or above.
        /// </summary>
        private void NewUserViewModel(GroupViewModel group , User user)
        {
            TreeViewItemViewModel lastChildren = null;
            if(group.Children.Count > 0)
            {
                lastChildren = group.Children.Last();
            }
            else
            {
                lastChildren = group;
            }

            UserViewModel userViewModel = new UserViewModel(user, group, lastChildren.Order + 1);
            group.Children.Add(userViewModel);

            // Only the top-level Office organizations are compared by GroupNo, and each match gets
            // the User appended to its Members.
            Office.Instance().Organizations.ForEach(org => 
            { 
                if(org.GroupNo == group.GroupNo)
                {
                    org.Members.Add(user);
                }
            });

            // ContainsKey keeps the first User registered under a UserSeq, and a later one with
            // the same key is not stored.
            if(user.AddType.Equals("BUDDY"))
            {
                if(!OrgFavoritesList.Instance().FriendUserMap.ContainsKey(user.UserSeq))
                    OrgFavoritesList.Instance().FriendUserMap.Add(user.UserSeq, user);
            }

            if (!OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(user.UserSeq))
                OrgFavoritesList.Instance().UserFavoritesMap.Add(user.UserSeq, user);

            // The count reload and order shift run only when the new view model's Parent is a
            // GroupViewModel.
            GroupViewModel parent = userViewModel.Parent as GroupViewModel;
            if (parent != null)
            {
                parent.ReloadTotalUserCount(userViewModel);
                ReOrder(userViewModel);
            }
            
        }

        /// <summary>
        /// Drops duplicate entries before sending. ToList gives a fixed snapshot, and each snapshot
        /// item that still deep-equals another entry in the live array is removed, so exactly one
        /// copy of each value survives, the last. Example: a, b, a loses the first a (two copies),
        /// keeps b and keeps the second a (now one copy), so b, a is sent. The caller's JArray is
        /// changed in place, and an empty array sends nothing.
        /// </summary>
        public void ReqAddMembers(string groupNo , JArray members)
        {
            if (members.Count > 0)
            {
                members.ToList().ForEach(item =>
                {
                    if (members.Count(member => JToken.DeepEquals(member, item)) > 1)
                    {
                        members.Remove(item);
                    }
                });
                OrgFavoritesList.Instance().REQAddMembers(groupNo, members);
            }
        }

        public void ReqDeleteMembers(string groupNo, JArray members)
        {
            // Delete and move requests are sent only when members is non-empty.
            if (members.Count > 0)
            {
                OrgFavoritesList.Instance().REQDeleteMembers(groupNo, members);
            }
        }

        public void ReqMoveMembers(string groupNo , string targetNo, JArray members)
        {
            if (members.Count > 0)
            {
                OrgFavoritesList.Instance().REQMoveMembers(groupNo, targetNo, members);
            }
        }

        public void ReqFindUser(string userId)
        {
            OrgFavoritesList.Instance().REQFindUser(userId);
        }

        public void ReqAddBuddy(string groupNo , string buddyNo)
        {
            // No request is made for a null group number.
            if(groupNo != null)
            {
                OrgFavoritesList.Instance().REQAddBuddy(groupNo, buddyNo);
            }            
        }

        public void CancelBuddy(string buddyNo)
        {
            OrgFavoritesList.Instance().REQCancelBuddy(buddyNo);
        }

        public void DeleteBuddy(string groupNo, UserViewModel userViewModel)
        {
            OrgFavoritesList.Instance().REQDeleteBuddy(groupNo , userViewModel.UserSeq);
        }
        /// <summary>
        /// Maps the server status text: "1" becomes ONLINE, "2" becomes ABSENT, and any other value
        /// OFFLINE. strStatus must not be null, and both callers check for null and empty first.
        /// </summary>
        private UserStatus ChangeStatus(String strStatus)
        {
            UserStatus status = UserStatus.OFFLINE;
            if (strStatus.Equals("1"))
            {
                status = UserStatus.ONLINE;
            }
            else if (strStatus.Equals("2"))
            {
                status = UserStatus.ABSENT;
            }
            return status;
        }
        ///////////Group
        public GroupViewModel GetRootGroup()
        {
            // Returns the first root with GroupType ALLGROUPLIST, the root that
            // OnGroupReceivedEvent fills with ORGGROUP entries, or null.
            foreach (GroupViewModel groupViewModel in _organizations)
            {
                if (groupViewModel.GroupType.Equals("ALLGROUPLIST"))
                {                    
                    return groupViewModel;
                }
            }
            return null;
        }

        public GroupViewModel FindMyGroupViewModel(string groupInfoNo)
        {

            // Looks only among the direct children of ALLGROUPLIST roots, where
            // OnGroupReceivedEvent places group entries. Null input returns null.
            if (groupInfoNo == null) return null;
            foreach (GroupViewModel groupViewModel in _organizations)
            {
                if (groupViewModel.GroupType.Equals("ALLGROUPLIST"))
                {
                    foreach (GroupViewModel childViewModel in groupViewModel.Children)
                    {
                        if (childViewModel.GroupNo == groupInfoNo) return childViewModel; 
                    }
                }
            }
            return null;
        }

        #region OnEvent

        /// <summary>
        /// Handles group notifications relayed by Transport. e is cast with as and used directly,
        /// so only OrgGroupArgs may arrive here. With ErrorCode 0000 the Method selects the update;
        /// any other code shows an error box built from STR_ERROR_ALARM and
        /// STR_FAVORITES_DELETEGROUPERROR, whatever the method.
        /// </summary>
        private void OnGroupReceivedEvent(object sender, EventArgs e)
        {
            OrgGroupArgs receivedArgs = e as OrgGroupArgs;
            if(receivedArgs.ErrorCode.Equals("0000"))
            {
                switch (receivedArgs.Method)
                {
                    case "GroupCreateWebNotify":
                        {
                            Group group = new Group();
                            group.Name = receivedArgs.GroupName;
                            group.Type = "ORGGROUP";
                            // ToUpper makes the room-type check accept c as well as C, and
                            // RoomType must not be null.
                            group.IsCSGroup = receivedArgs.RoomType.ToUpper().Equals("C");
                            group.GroupNo = receivedArgs.GroupInfoNo;
                            group.PhotoUrl = receivedArgs.MainImage;
                            group.GroupOwnerSeq = receivedArgs.OwnerSeq;

                            // Entries without user_no are skipped. The others must also carry
                            // user_id, name and no, since those values are read with ToString
                            // directly.
                            receivedArgs.Users.ToList().ForEach(user=> {
                                if(user["user_no"] != null)
                                {
                                    string user_no = user["user_no"].ToString();
                                    group.GroupUserSeqList.Add(user_no);

                                    User channelUser = new User();
                                    channelUser.UserSeq = user_no;
                                    channelUser.Id = user["user_id"].ToString();
                                    channelUser.UserSeq = user_no;
                                    channelUser.Name = user["name"].ToString();
                                    channelUser.No = user["no"].ToString();

                                    group.GroupUserList.Add(channelUser);
                                }
                            });

                            // Office's list and the bound collection are changed together inside
                            // the dispatched block. Afterwards the group is added to
                            // ALLGROUPLIST's Members, and a view model is appended under the root
                            // found by GetRootGroup and shifted into the numbering by ReOrder.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Organization orgGroup = Office.Instance().Organizations.Find(org => org.Type.Equals("ALLGROUPLIST"));
                                // The ALLGROUPLIST root is created only when Office has none, and
                                // later notifications reuse it.
                                if (orgGroup == null)
                                {
                                    orgGroup = new Organization();
                                    orgGroup.Type = "ALLGROUPLIST";
                                    orgGroup.Name = Application.Current.FindResource("STR_ORGANIZTION_MENU_GROUP").ToString();
                                    // Position 1 places the root second in both Office's list and
                                    // _organizations, which needs at least one root to be present
                                    // already. The new root view model gets Order 1, and ReOrder
                                    // raises every other node at 1 or above.
                                    Office.Instance().Organizations.Insert(1, orgGroup);

                                    GroupViewModel organization = new GroupViewModel(orgGroup, null, 1);
                                    _organizations.Insert(1, organization);
                                    ReOrder(organization);
                                }

                                orgGroup.Members.Add(group);
                                GroupViewModel parentGroupViewModel = GetRootGroup();
                                GroupViewModel groupViewModel = new GroupViewModel(group, parentGroupViewModel, 1);
                                if (parentGroupViewModel != null)
                                {
                                    parentGroupViewModel.Children.Add(groupViewModel);
                                    ReOrder(groupViewModel);
                                }
                            }, DispatcherPriority.Normal);
                        }
                        break;
                    // Closing a group and losing membership are handled alike: the entry leaves
                    // ALLGROUPLIST's children and the root's count is reloaded. ToList snapshots
                    // the roots so the walk does not run over the live collection.
                    case "GroupCloseWebNotify":
                    case "GroupDeleteMemberWebNotify":
                        {
                            GroupViewModel group = FindMyGroupViewModel(receivedArgs.GroupInfoNo);
                            if (group != null)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Organizations.ToList().ForEach(groupViewModel => {
                                        if (groupViewModel.GroupType.Equals("ALLGROUPLIST"))
                                        {
                                            groupViewModel.Children.Remove(group);
                                            groupViewModel.ReloadTotalUserCount(group);

                                            // Once the last group entry is gone, the root itself
                                            // is removed from Office, with its Member cast to
                                            // Organization, and from the bound list in a second
                                            // dispatched block.
                                            if(groupViewModel.Children.Count <= 0)
                                            {
                                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                {
                                                    Office.Instance().Organizations.Remove((Organization)groupViewModel.Member);
                                                    Organizations.Remove(groupViewModel);
                                                }, DispatcherPriority.Normal);
                                            }
                                        }
                                    });
                                }, DispatcherPriority.Normal);
                            }
                        }
                        break;
                    // Only the fields present in the notification are applied, and they are set
                    // directly on the existing view model rather than through DispatcherHelper. An
                    // unknown group number ends the case.
                    case "GroupSettingWebNotify":
                        {
                            GroupViewModel group = FindMyGroupViewModel(receivedArgs.GroupInfoNo);
                            if (group == null) break;
                            if (receivedArgs.GroupName != null)
                                group.Name = receivedArgs.GroupName;
                            if (receivedArgs.OwnerSeq != null)
                                group.GroupOwnerSeq = receivedArgs.OwnerSeq;
                            if(receivedArgs.MainImage != null)
                                group.PhotoUrl = receivedArgs.MainImage;
                        }                        
                        break;
                    case "GroupAddMemberWebNotify":
                        {
                            // When the group is not yet known locally, the whole group is built
                            // and attached just as for GroupCreateWebNotify. Otherwise every entry
                            // with a user_no is appended to the existing Group's GroupUserSeqList
                            // and GroupUserList, and the tree's child nodes stay unchanged.
                            GroupViewModel oldGroup = FindMyGroupViewModel(receivedArgs.GroupInfoNo);
                            if(oldGroup == null)
                            {
                                Group group = new Group();
                                group.Name = receivedArgs.GroupName;
                                group.Type = "ORGGROUP";
                                group.IsCSGroup = receivedArgs.RoomType.ToUpper().Equals("C");
                                group.GroupNo = receivedArgs.GroupInfoNo;
                                group.PhotoUrl = receivedArgs.MainImage;
                                group.GroupOwnerSeq = receivedArgs.OwnerSeq;

                                receivedArgs.Users.ToList().ForEach(user => {
                                    if (user["user_no"] != null)
                                    {
                                        string user_no = user["user_no"].ToString();
                                        group.GroupUserSeqList.Add(user_no);

                                        User channelUser = new User();
                                        channelUser.UserSeq = user_no;
                                        channelUser.Id = user["user_id"].ToString();
                                        channelUser.UserSeq = user_no;
                                        channelUser.Name = user["name"].ToString();
                                        channelUser.No = user["no"].ToString();

                                        group.GroupUserList.Add(channelUser);
                                    }
                                });

                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Organization orgGroup = Office.Instance().Organizations.Find(org => org.Type.Equals("ALLGROUPLIST"));
                                    if (orgGroup == null)
                                    {
                                        orgGroup = new Organization();
                                        orgGroup.Type = "ALLGROUPLIST";
                                        orgGroup.Name = Application.Current.FindResource("STR_ORGANIZTION_MENU_GROUP").ToString();
                                        Office.Instance().Organizations.Insert(1, orgGroup);

                                        GroupViewModel organization = new GroupViewModel(orgGroup, null, 1);
                                        _organizations.Insert(1, organization);
                                        ReOrder(organization);
                                    }

                                    orgGroup.Members.Add(group);
                                    GroupViewModel parentGroupViewModel = GetRootGroup();
                                    GroupViewModel groupViewModel = new GroupViewModel(group, parentGroupViewModel, 1);
                                    if (parentGroupViewModel != null)
                                    {
                                        parentGroupViewModel.Children.Add(groupViewModel);
                                        ReOrder(groupViewModel);
                                    }
                                }, DispatcherPriority.Normal);
                            }
                            else
                            {
                                receivedArgs.Users.ToList().ForEach(user => {
                                    if (user["user_no"] != null)
                                    {
                                        string user_no = user["user_no"].ToString();
                                        ((Group)oldGroup.Member).GroupUserSeqList.Add(user_no);

                                        User channelUser = new User();
                                        channelUser.UserSeq = user_no;
                                        channelUser.Id = user["user_id"].ToString();
                                        channelUser.UserSeq = user_no;
                                        channelUser.Name = user["name"].ToString();
                                        channelUser.No = user["no"].ToString();

                                        ((Group)oldGroup.Member).GroupUserList.Add(channelUser);
                                    }
                                });
                            }

                        }                        
                        break;
                }
            }
            else
            {
                _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                (String)Application.Current.FindResource("STR_FAVORITES_DELETEGROUPERROR"), true);
            }
            
        }

        /// <summary>
        /// Handles OrgFavoritesList responses. e must be an OrgFavoritesArgs, since it is used
        /// without a null check. errorCode 0000 marks success, and request parameters are recovered
        /// with GetReqData from the response's Dummy, so each handled response depends on the data
        /// stored when its request went out. Tree changes go through DispatcherHelper, while some
        /// lookups run first on the calling thread.
        /// </summary>
        private void OnReceivedEvent(object sender, EventArgs e)
        {
            OrgFavoritesArgs orgFavoritesArgs = e as OrgFavoritesArgs;
            switch (orgFavoritesArgs.Method)
            {
                case "RESAddMembers" :
                    // Each member number is resolved first in Office.UserMap, then in
                    // FriendUserMap, and numbers found in neither are skipped. E0005 shows the
                    // user-not-found message, and any other failure shows the generic add error.
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        JToken param = OrgFavoritesList.Instance().GetReqData(orgFavoritesArgs.Dummy);
                        GroupViewModel group = FindGroupViewModel(param["group_no"].ToString());

                        if (group != null)
                        {
                            foreach (JValue member in param["members"])
                            {
                                User user = null;
                                Office.Instance().UserMap.TryGetValue(member.ToString() , out user);
                                if (user == null)
                                {
                                    OrgFavoritesList.Instance().FriendUserMap.TryGetValue(member.ToString(), out user);
                                }

                                if(user != null)
                                {
                                    // AddType is set on the shared User before NewUserViewModel
                                    // reads it, so that method does not register the user in
                                    // FriendUserMap. user is declared inside the loop, so each
                                    // queued lambda appends its own user.
                                    user.AddType = "MEMBER";
                                    DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                        NewUserViewModel(group, user);
                                    }, DispatcherPriority.Normal);
                                }
                            }
                        }
                    }
                    else if(orgFavoritesArgs.errorCode.Equals("E0005"))
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_ERROR_NOTFOUNDUSER"), true);                        
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_ADDUSERERROR"), true);
                    }
                    break;
                case "RESDeleteMembers":
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        JToken param = OrgFavoritesList.Instance().GetReqData(orgFavoritesArgs.Dummy);                        

                        foreach (JValue member in param["members"])
                        {
                            // member is a fresh variable on each iteration, so each queued block
                            // matches its own member.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { 
                                // A member is matched by UserSeq and by its parent's GroupNo equal
                                // to the request's group_no. First requires that match to exist,
                                // so the user must have been registered with
                                // AddTempOrgFavoritesItem. The view model then leaves its group
                                // and the temporary list together, and the count is reloaded.
                                UserViewModel userViewModel = _tempOrgFavoritesList.First(item => item.UserSeq.Equals(member.ToString()) 
                                && ((GroupViewModel)item.Parent).GroupNo.Equals(param["group_no"].ToString()));

                                GroupViewModel parentViewModel = (GroupViewModel)userViewModel.Parent;
                                parentViewModel.Children.Remove(userViewModel);
                                _tempOrgFavoritesList.Remove(userViewModel);

                                GroupViewModel parent = userViewModel.Parent as GroupViewModel;
                                parent.ReloadTotalUserCount(userViewModel);
                            }, DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_DELETEUSERERROR"), true);
                    }
                    break;
                case "RESMoveMembers":
                    if(orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        // Source and target come from group_no and target_no of the stored
                        // request, and the move runs only when both are found. Each moved view
                        // model is removed from the source and from the temporary list on the UI
                        // thread. It is then rebuilt under the target from UserFavoritesMap
                        // through NewUserViewModel, which appends it and shifts the numbering.
                        JToken param = OrgFavoritesList.Instance().GetReqData(orgFavoritesArgs.Dummy);
                        GroupViewModel sourceGroup = FindGroupViewModel(param["group_no"].ToString());
                        GroupViewModel targetGroup = FindGroupViewModel(param["target_no"].ToString());

                        if (sourceGroup != null && targetGroup != null)
                        {
                            if (sourceGroup != null && targetGroup != null)
                            {
                                foreach (JValue member in param["members"])
                                {
                                    // This lookup runs on the calling thread before dispatching.
                                    // First requires a queued entry whose parent GroupNo is the
                                    // source group, so the moved users must have been registered
                                    // beforehand.
                                    UserViewModel userViewModel = _tempOrgFavoritesList.First(item => item.UserSeq == member.ToString() && ((GroupViewModel)item.Parent).GroupNo.Equals(param["group_no"].ToString()));
                                    if (userViewModel != null)
                                    {                                        
                                        DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                            sourceGroup.Children.Remove(userViewModel);
                                            _tempOrgFavoritesList.Remove(userViewModel);

                                            GroupViewModel parent = userViewModel.Parent as GroupViewModel;
                                            parent.ReloadTotalUserCount(userViewModel);

                                            User user = null;
                                            if (OrgFavoritesList.Instance().UserFavoritesMap.TryGetValue(member.ToString(), out user))
                                            {
                                                NewUserViewModel(targetGroup, user);
                                            }
                                        }, DispatcherPriority.Normal);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_MOVEUSERERROR"), true);
                    }
                    break;
                case "RESAddBuddy":
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        switch (orgFavoritesArgs.State)
                        {
                            // sent only shows a confirmation window with the add-buddy title and
                            // message.
                            case "sent":
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    ConfirmBoxWindow.Show(this._view.MainWindow, (string)this._view.FindResource("STR_FAVORITES_ADDBUDDYTITLE"), GlobalFunc.GetStringResource("STR_FAVORITES_ADDBUDDYMESSAGE"), true, false);
                                }
                                , DispatcherPriority.Normal);
                                break;
                            // received builds a BUDDY User from the response, registers it in both
                            // maps, queues an alarm and calls the taskbar with ReceiveBuddy. This
                            // happens only when a DEFAULT group view model exists; otherwise the
                            // request is not registered, alarmed or shown. Other State values do
                            // nothing.
                            case "received":
                                User user = new User();
                                user.AddType = "BUDDY";
                                user.UserSeq = orgFavoritesArgs.UserNo;
                                user.Name = orgFavoritesArgs.Name;
                                user.Talk = orgFavoritesArgs.Today;
                                user.PhotoUrl = orgFavoritesArgs.ProfileImage;

                                GroupViewModel groupViewModel = DefaultGroupViewModel();
                                if(groupViewModel != null)
                                {
                                    if(!OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(user.UserSeq))
                                        OrgFavoritesList.Instance().UserFavoritesMap.Add(user.UserSeq , user);

                                    if (!OrgFavoritesList.Instance().FriendUserMap.ContainsKey(user.UserSeq))
                                        OrgFavoritesList.Instance().FriendUserMap.Add(user.UserSeq, user);

                                    AddBuddyAlarm(orgFavoritesArgs);

                                    //taskbar 처리
                                    _view.MainWindow.CallBuddyTaskBar(orgFavoritesArgs , "ReceiveBuddy");
                                }
                                break;
                        }                        
                    }
                    else if(orgFavoritesArgs.errorCode.Equals("E0008"))
                    {
                        // E0008 offers a confirm box whose callback cancels the pending request
                        // through CancelBuddy with the BuddyNo captured from this response. E0007
                        // shows the same-group message, and other codes show the generic add-buddy
                        // error.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ConfirmBoxWindow repeatedeAddConfirmBox = new ConfirmBoxWindow(true, (string)this._view.FindResource("STR_FAVORITES_ADDBUDDYTITLE"), (string)this._view.FindResource("STR_FAVORITES_REPEATEADDMESSAGE"), null, (click, arg) => {
                                this.CancelBuddy(orgFavoritesArgs.BuddyNo);
                            }, null, false);
                            repeatedeAddConfirmBox.Owner = this._view.MainWindow;
                            repeatedeAddConfirmBox.Show();
                        }
                        , DispatcherPriority.Normal);
                    }
                    else if(orgFavoritesArgs.errorCode.Equals("E0007"))
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ConfirmBoxWindow sameGroupMsg = new ConfirmBoxWindow(false, (string)this._view.FindResource("STR_FAVORITES_ADDBUDDYTITLE"), (string)this._view.FindResource("STR_FAVORITES_ADDBUDDYSAMEGROUP"));
                            sameGroupMsg.Owner = this._view.MainWindow;
                            sameGroupMsg.Show();
                        }
                        , DispatcherPriority.Normal);
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_ADDBUDDYERROR"), true);
                    }
                    break;
                case "RESAcceptBuddy":
                    // added takes the user that was registered in UserFavoritesMap when the
                    // request arrived and targets the DEFAULT group. accepted builds a new User
                    // for the group named in the response and registers it in both maps. In either
                    // case, the user is appended as BUDDY only when both a group and a user were
                    // found.
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        User user = null;
                        GroupViewModel parentSource = null;

                        if(orgFavoritesArgs.State == "added")
                        {
                            GroupViewModel groupViewModel = DefaultGroupViewModel();

                            if(groupViewModel != null)
                            {
                                // The user must be in UserFavoritesMap whenever a status value
                                // comes with the response, because its Status is then set without
                                // a null check.
                                OrgFavoritesList.Instance().UserFavoritesMap.TryGetValue(orgFavoritesArgs.BuddyNo, out user);
                                if(orgFavoritesArgs.BuddyStatus != null && !orgFavoritesArgs.BuddyStatus.Equals(""))
                                {
                                    user.Status = ChangeStatus(orgFavoritesArgs.BuddyStatus);
                                }
                            }
                            parentSource = groupViewModel;
                        }
                        else if(orgFavoritesArgs.State == "accepted")
                        {
                            // The group comes from FindGroupViewModel, so it must be a direct
                            // child of ALLMYLIST or a root. When it is missing, no user is built
                            // and nothing is added, though the taskbar call still runs.
                            GroupViewModel parent = FindGroupViewModel(orgFavoritesArgs.GroupNo);

                            if(parent != null)
                            {
                                user = new User();
                                user.UserSeq = orgFavoritesArgs.UserNo;
                                user.Name = orgFavoritesArgs.Name;
                                user.Talk = orgFavoritesArgs.Today;
                                user.PhotoUrl = orgFavoritesArgs.ProfileImage;
                                if (orgFavoritesArgs.UserStatus != null && !orgFavoritesArgs.UserStatus.Equals(""))
                                {
                                    user.Status = ChangeStatus(orgFavoritesArgs.UserStatus);
                                }
                            }

                            if (user != null && !OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(user.UserSeq))
                                OrgFavoritesList.Instance().UserFavoritesMap.Add(user.UserSeq, user);

                            if (user != null && !OrgFavoritesList.Instance().FriendUserMap.ContainsKey(user.UserSeq))
                                OrgFavoritesList.Instance().FriendUserMap.Add(user.UserSeq, user);

                            parentSource = parent;

                            //taskbar 처리
                            _view.MainWindow.CallBuddyTaskBar(orgFavoritesArgs, "AcceptBuddy");
                        }

                        // AddType is set inside the dispatched block right before NewUserViewModel
                        // reads it, so the user is also placed in FriendUserMap there.
                        if (parentSource != null && user != null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                user.AddType = "BUDDY";
                                NewUserViewModel(parentSource, user);
                            }, DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_ACCEPTBUDDYERROR"), true);
                    }
                    break;
                case "RESSetAdminBuddy":
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        // BuddyFlag Y adds the Office DEFAULT group under ALLMYLIST with Order 1
                        // and shifts the rest of the tree. Any other value clears every buddy
                        // alarm without sending refusals, passes the alarm count to the view and
                        // removes the DEFAULT group from ALLMYLIST. Failure codes get no message
                        // here.
                        if(orgFavoritesArgs.BuddyFlag.Equals("Y"))
                        {
                            GroupViewModel parentViewModel = GetAllMyListGroup();
                            if(parentViewModel != null)
                            {
                                Group group = Office.Instance().FindDefaultGroup();
                                if (group != null)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        GroupViewModel childGroupViewModel = new GroupViewModel(group, parentViewModel, 1);
                                        parentViewModel.Children.Add(childGroupViewModel);
                                        ReOrder(childGroupViewModel);
                                    }, DispatcherPriority.Normal);
                                }
                            }
                        }
                        else
                        {
                            // The clear and the count refresh run in one dispatched block, and the
                            // DEFAULT-group removal is queued from inside it.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                RefuseBuddy(null, false);

                                // The count is read after the clear above, so the view receives 0.
                                _view.RefreshAddBuddyFolder(BuddyAlarms.Count);

                                GroupViewModel group = DefaultGroupViewModel();
                                if (group != null)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Organizations.ToList().ForEach(groupViewModel => {
                                            if (groupViewModel.GroupType.Equals("ALLMYLIST"))
                                            {
                                                groupViewModel.Children.Remove(group);
                                                groupViewModel.ReloadTotalUserCount(group);
                                            }
                                        });
                                    }, DispatcherPriority.Normal);
                                }
                            }, DispatcherPriority.Normal);
                        }
                    }
                    break;
                // Refusal replies need no tree work here, since RefuseBuddy already removed the
                // alarm when the request was sent.
                case "RESRefuseBuddy":
                    break;
                case "RESCancelBuddy":
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        RESCancelBuddy(orgFavoritesArgs);
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_CANCELBUDDYERROR"), true);
                    }
                    break;
                case "RESDeleteBuddy":
                    if (orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        // broke removes the buddy by UserSeq wherever it sits in a MYLIST or
                        // DEFAULT group under ALLMYLIST and drops it from both maps. deleted
                        // removes the entry named by the stored request's buddy_no from the
                        // request's group.
                        if(orgFavoritesArgs.State == "broke")
                        {
                            GroupViewModel parentViewModel = GetAllMyListGroup();
                            foreach(GroupViewModel childViewModel in parentViewModel.Children)
                            {
                                // Only MYLIST and DEFAULT groups are searched, and other children
                                // of ALLMYLIST are skipped.
                                if (childViewModel.GroupType == "MYLIST" || childViewModel.GroupType == "DEFAULT")
                                {
                                    // Every child of these groups must be a UserViewModel, since
                                    // the foreach casts each one.
                                    foreach (UserViewModel userViewModel in childViewModel.Children)
                                    {
                                        if (userViewModel.UserSeq == orgFavoritesArgs.BuddyNo)
                                        {   
                                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                            {
                                                childViewModel.Children.Remove(userViewModel);
                                                GroupViewModel parent = userViewModel.Parent as GroupViewModel;
                                                parent.ReloadTotalUserCount(userViewModel);

                                                if (OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(userViewModel.UserSeq))
                                                {
                                                    OrgFavoritesList.Instance().UserFavoritesMap.Remove(userViewModel.UserSeq);
                                                }

                                                if (OrgFavoritesList.Instance().FriendUserMap.ContainsKey(userViewModel.UserSeq))
                                                {
                                                    OrgFavoritesList.Instance().FriendUserMap.Remove(userViewModel.UserSeq);
                                                }

                                            }, DispatcherPriority.Normal);

                                            // Leaving the loop right after queuing the removal
                                            // means this group's Children is not enumerated again
                                            // after it may have changed. At most one entry per
                                            // group is removed.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else if(orgFavoritesArgs.State == "deleted")
                        {
                            JToken param = OrgFavoritesList.Instance().GetReqData(orgFavoritesArgs.Dummy);
                            GroupViewModel group = FindGroupViewModel(param["group_no"].ToString());

                            if(group != null)
                            {
                                // The temporary list is searched by buddy_no alone, on the calling
                                // thread, and First needs the entry to be present. The removal
                                // then targets the group named in the request.
                                UserViewModel userViewModel = _tempOrgFavoritesList.First(item => item.UserSeq == param["buddy_no"].ToString());
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    group.Children.Remove(userViewModel);
                                    _tempOrgFavoritesList.Remove(userViewModel);
                                    GroupViewModel parent = userViewModel.Parent as GroupViewModel;
                                    parent.ReloadTotalUserCount(userViewModel);

                                    if (OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(userViewModel.UserSeq))
                                    {
                                        OrgFavoritesList.Instance().UserFavoritesMap.Remove(userViewModel.UserSeq);
                                    }

                                    if (OrgFavoritesList.Instance().FriendUserMap.ContainsKey(userViewModel.UserSeq))
                                    {
                                        OrgFavoritesList.Instance().FriendUserMap.Remove(userViewModel.UserSeq);
                                    }
                                }, DispatcherPriority.Normal);
                            }
                        }
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_DELETEBUDDYERROR"), true);
                    }
                    break;
                case "RESFindUser":
                    // The response is passed to the view as it is, whatever its error code.
                    _view.InsertFindUser(orgFavoritesArgs);
                    break;
                case "RESAddGroup":
                    // On success, the locally created group is found by the Dummy it carries as
                    // GroupNo and receives the server's GroupNo; a missing group is only logged.
                    // On failure, that group is removed from its parent and an error box is shown.
                    if(orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        GroupViewModel groupViewModel = FindGroupViewModel(orgFavoritesArgs.Dummy);
                        if(groupViewModel != null)
                        {
                            groupViewModel.GroupNo = orgFavoritesArgs.GroupNo;
                        }
                        else
                        {
                            Logger.Error("groupViewModel null");
                        }
                    }
                    else
                    {
                        GroupViewModel destroyGroup = FindGroupViewModel(orgFavoritesArgs.Dummy);
                        if(destroyGroup != null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                GroupViewModel parent = destroyGroup.Parent as GroupViewModel;
                                parent.Children.Remove(destroyGroup);
                            }, DispatcherPriority.Normal);
                        }
                        

                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_ADDGROUPERROR"), true);
                    }

                    break;
                case "RESRenameGroup":
                    break;
                case "RESDeleteGroup":
                    // The group leaves ALLMYLIST's children and that root's count is reloaded;
                    // other roots are left alone.
                    if(orgFavoritesArgs.errorCode.Equals("0000"))
                    {
                        GroupViewModel groupViewModel = FindGroupViewModel(orgFavoritesArgs.GroupNo);
                        if(groupViewModel != null)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                Organizations.ToList().ForEach(parentViewModel =>
                                {
                                    if (parentViewModel.GroupType.Equals("ALLMYLIST"))
                                    {
                                        parentViewModel.Children.Remove(groupViewModel);
                                        parentViewModel.ReloadTotalUserCount(groupViewModel);
                                    }
                                });
                            }, DispatcherPriority.Normal);
                        }
                    }
                    else
                    {
                        _view.MainWindow.CallConfirmBox((String)Application.Current.FindResource("STR_ERROR_ALARM"),
                        (String)Application.Current.FindResource("STR_FAVORITES_DELETEGROUPERROR"), true);
                    }
                    break;
            }
        }

        

        /// <summary>
        /// Removes every root except ALLMYLIST on the UI thread. ToList snapshots the roots, so
        /// removing from _organizations inside ForEach is allowed.
        /// </summary>
        public void OrgClear()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _organizations.ToList().ForEach(org => {
                    if(!org.GroupType.Equals("ALLMYLIST"))
                    {
                        _organizations.Remove(org);
                    }
                });
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Applies the change lists collected in Office to the tree in a fixed order: deletions,
        /// additions, moves, then an optional clear of the non-ALLMYLIST roots. The lists are then
        /// emptied and InitOrder renumbers. Each change names a parent Group, and the first entry
        /// of its ViewModelList is the node that is edited. The queued blocks capture each change
        /// entry and view model directly, so clearing the lists afterwards leaves queued work
        /// intact.
        /// </summary>
        public void OrgChangeCheck()
        {
            // Deletion removes each view model of the child whose Parent is the parent's first
            // view model; copies of the same child under other parents stay.
            Office.Instance().DeleteMemberList.ForEach(structMember => { 
                Group parent = structMember.Parent as Group;
                // ViewModelList[0] requires the parent Group to have at least one view model.
                GroupViewModel parentViewModel = parent.ViewModelList[0] as GroupViewModel;
                if(structMember.Child is User)
                {
                    User user = structMember.Child as User;
                    user.ViewModelList.ForEach(viewModel => {
                        UserViewModel userViewModel = viewModel as UserViewModel;
                        if(userViewModel.Parent != null && userViewModel.Parent.Equals(parentViewModel))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                parentViewModel.Children.Remove(userViewModel);
                                parentViewModel.ReloadTotalUserCount(userViewModel);
                            }, DispatcherPriority.Normal);
                        } 
                    });
                }
                else if(structMember.Child is Group)
                {
                    Group child = structMember.Child as Group;
                    child.ViewModelList.ForEach(viewModel => {
                        GroupViewModel groupViewModel = viewModel as GroupViewModel;
                        if (groupViewModel.Parent != null && groupViewModel.Parent.Equals(parentViewModel))
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                parentViewModel.Children.Remove(groupViewModel);
                                parentViewModel.ReloadTotalUserCount(groupViewModel);
                            }, DispatcherPriority.Normal);
                        }
                    });
                }
            });

            Office.Instance().AddMemberList.ForEach(structMember => { 
                Group parent = structMember.Parent as Group;
                GroupViewModel parentViewModel = parent.ViewModelList[0] as GroupViewModel;
                MemberViewModel addViewModel = null;                
                TreeViewItemViewModel lastChildren = null;

                if (structMember.Child is User)
                {
                    // A new user is numbered after the last user child, a new group after the last
                    // group child, or right after the parent when no child of that kind exists.
                    // Example: a parent at Order 20 whose last user child has Order 26 gives a new
                    // user Order 27.
                    lastChildren = parentViewModel.Children.LastOrDefault(memberViewModel => memberViewModel is UserViewModel);

                    if(lastChildren != null)
                    {
                        addViewModel = new UserViewModel(structMember.Child, parentViewModel, lastChildren.Order + 1);
                    }
                    else
                    {
                        addViewModel = new UserViewModel(structMember.Child, parentViewModel, parentViewModel.Order + 1);
                    }
                }
                else if(structMember.Child is Group)
                {
                    lastChildren = parentViewModel.Children.LastOrDefault(memberViewModel => memberViewModel is GroupViewModel);

                    if (lastChildren != null)
                    {   
                        addViewModel = new GroupViewModel(structMember.Child, parentViewModel, lastChildren.Order + 1);
                    }
                    else
                    {
                        addViewModel = new GroupViewModel(structMember.Child, parentViewModel, parentViewModel.Order + 1);
                    }
                    
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    // structMember.Order is used as the insert index, so it must lie between 0 and
                    // the parent's current child count.
                    parentViewModel.Children.Insert(structMember.Order, addViewModel);
                    parentViewModel.ReloadTotalUserCount(addViewModel);
                }, DispatcherPriority.Normal);
            });

            Office.Instance().MoveMemberList.ForEach(structMember => {

                Group parent = structMember.Parent as Group;
                GroupViewModel parentViewModel = parent.ViewModelList[0] as GroupViewModel;

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    // The target index is read from parent.Members when the block runs, so it
                    // reflects the model's order at that moment. Each view model of the moved
                    // child found in this parent is moved there, and ones under other parents are
                    // skipped by the -1 check.
                    int index = parent.Members.IndexOf(structMember.Child);
                    if (structMember.Child is User)
                    {
                        User user = structMember.Child as User;
                        foreach (ViewModelBase viewModel in user.ViewModelList)
                        {
                            TreeViewItemViewModel moveViewModel = viewModel as TreeViewItemViewModel;
                            
                            int orgIndex = parentViewModel.Children.IndexOf(moveViewModel);
                            if (orgIndex != -1)
                            {
                                parentViewModel.Children.Move(orgIndex, index);
                            }
                        }
                    }
                    else if (structMember.Child is Group)
                    {
                        Group group = structMember.Child as Group;
                        foreach (ViewModelBase viewModel in group.ViewModelList)
                        {
                            TreeViewItemViewModel moveViewModel = viewModel as TreeViewItemViewModel;

                            int orgIndex = parentViewModel.Children.IndexOf(moveViewModel);
                            if (orgIndex != -1)
                            {
                                parentViewModel.Children.Move(orgIndex, index);
                            }
                        }
                    }
                }, DispatcherPriority.Normal);
            });

            // BClearOrg is reset right after OrgClear is queued, so each setting of the flag leads
            // to one clear.
            if (Office.Instance().BClearOrg)
            {
                OrgClear();
                Office.Instance().BClearOrg = false;
            }

            Office.Instance().DeleteMemberList.Clear();
            Office.Instance().AddMemberList.Clear();
            Office.Instance().MoveMemberList.Clear();

            // Renumbers the whole tree, since additions took their Order from a neighbour and
            // moves changed no Order.
            InitOrder();
        }
        #endregion

        #region UIEvent

        /// <summary>
        /// Adds a root for each DOMAIN organization on the UI thread. cnt gains one for every
        /// organization of any type plus the subtree size of each DOMAIN root, and a DOMAIN root
        /// takes cnt before that increment. Example: with organizations ALLMYLIST then DOMAIN and a
        /// DOMAIN subtree of 5, cnt is 1 when the DOMAIN root is built, so it gets Order 1, and cnt
        /// ends at 7.
        /// </summary>
        private void OnCreateOrgViewModelEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                int cnt = 0;
            foreach (Organization group in Office.Instance().Organizations)
            {
                // Only DOMAIN organizations get nodes here, while other types still advance cnt by
                // one.
                if (group.Type.Equals("DOMAIN"))
                {
                    GroupViewModel organization = new GroupViewModel(group, null, cnt);
                    cnt += organization.GetChildTotalCount(organization);
                    _organizations.Add(organization);
                }
                cnt ++;
            }
            }
                , DispatcherPriority.Normal);
        }

        private void OnRefreshOrgViewModelEvent(object sender, EventArgs e)
        {
            // Replaces the DOMAIN roots: the old ones are removed through a ToList snapshot, and
            // new ones are built from Office with the same numbering as OnCreateOrgViewModelEvent
            // and appended after the remaining roots.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Organizations.ToList().ForEach(org => { 
                    if(org.GroupType.Equals("DOMAIN"))
                    {
                        Organizations.Remove(org);
                    }
                });
                int cnt = 0;
                foreach (Organization group in Office.Instance().Organizations)
                {
                    if (group.Type.Equals("DOMAIN"))
                    {
                        GroupViewModel organization = new GroupViewModel(group, null, cnt);
                        cnt += organization.GetChildTotalCount(organization);
                        _organizations.Add(organization);
                    }
                    cnt++;
                }
            }, DispatcherPriority.Normal);
        }

        private void OnReqBuddyAlarmEvent(object sender, EventArgs e)
        {
            // Turns the server's list of pending requests into alarms. The view gets the list's
            // count rather than the total number of alarms, and each alarm is inserted at index 0,
            // so the last user in ReqBuddyList ends up first.
            if(e is ReqBuddyAlarmArgs)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ReqBuddyAlarmArgs reqBuddyAlarmArgs = e as ReqBuddyAlarmArgs;
                    _view.AddFriendGridShow(reqBuddyAlarmArgs.ReqBuddyList.Count);
                    reqBuddyAlarmArgs.ReqBuddyList.ForEach(user => {
                        Alarm alarm = new Alarm();
                        alarm.Type = "buddy";
                        alarm.RootGroup = "buddy";
                        alarm.Header = user.Name;
                        alarm.Message = (String)Application.Current.FindResource("STR_FAVORITES_ALARMMESSAGE");
                        alarm.BuddyNo = user.UserSeq;
                        alarm.PhotoUrl = user.PhotoUrl;
                        _buddyAlarms.Insert(0, new AlarmViewModel(alarm));
                    });
                }, DispatcherPriority.Normal);
            }
        }

        private void AddBuddyAlarm(OrgFavoritesArgs args)
        {
            // Adds one alarm at the top for an incoming request and passes the total alarm count
            // to the view.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Alarm alarm = new Alarm();
                alarm.Type = "buddy";
                alarm.RootGroup = "buddy";
                alarm.Header = args.Name;
                alarm.Message = (String)Application.Current.FindResource("STR_FAVORITES_ALARMMESSAGE");
                alarm.BuddyNo = args.UserNo;
                alarm.PhotoUrl = args.ProfileImage;
                _buddyAlarms.Insert(0, new AlarmViewModel(alarm));

                _view.AddFriendGridShow(_buddyAlarms.Count);
            }, DispatcherPriority.Normal);
        }

        public string AcceptBuddy(object data)
        {
            // Sends the acceptance for the alarm's BuddyNo, removes that alarm and returns its
            // Header, while the tree changes in the RESAcceptBuddy handler. data must be an
            // AlarmViewModel.
            AlarmViewModel alarm = data as AlarmViewModel;
            OrgFavoritesList.Instance().REQAcceptBuddy(alarm.BuddyNo);

            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                _buddyAlarms.Remove(alarm);
            }, DispatcherPriority.Normal);

            return alarm.Header;
        }

        private void OnSetOrgBuddyEvent(object sender, EventArgs e)
        {
            // Follows Office.BuddyFlag. When it is on, the Office DEFAULT group is added under
            // ALLMYLIST with Order 1 and the rest of the tree is shifted; when it is off, the
            // DEFAULT group view model is removed. Unlike the RESSetAdminBuddy path, alarms are
            // left as they are.
            if (Office.Instance().BuddyFlag)
            {
                GroupViewModel parentViewModel = GetAllMyListGroup();
                if (parentViewModel != null)
                {
                    Group group = Office.Instance().FindDefaultGroup();
                    if (group != null)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            GroupViewModel childGroupViewModel = new GroupViewModel(group, parentViewModel, 1);
                            parentViewModel.Children.Add(childGroupViewModel);
                            ReOrder(childGroupViewModel);
                        }, DispatcherPriority.Normal);
                    }
                }
            }
            else
            {
                GroupViewModel group = DefaultGroupViewModel();
                if (group != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        Organizations.ToList().ForEach(groupViewModel => {
                            if (groupViewModel.GroupType.Equals("ALLMYLIST"))
                            {
                                groupViewModel.Children.Remove(group);
                                groupViewModel.ReloadTotalUserCount(group);
                            }
                        });
                    }, DispatcherPriority.Normal);
                }
            }
        }

        public String RefuseBuddy(object data , Boolean bRequest = true)
        {
            // With bRequest true, sends a refusal for the alarm in data, removes that alarm and
            // returns its Header. With false, empties all alarms at once without any request and
            // returns an empty string.
            if(bRequest)
            {
                AlarmViewModel alarm = data as AlarmViewModel;
                OrgFavoritesList.Instance().REQRefuseBuddy(alarm.BuddyNo);

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    _buddyAlarms.Remove(alarm);
                }, DispatcherPriority.Normal);

                return alarm.Header;
            }
            else
            {
                // Within this class, the false branch is called only from inside a dispatched
                // block, so the bound collection is cleared on the UI thread.
                _buddyAlarms.Clear();
                return "";
            }
        }

        public void RESCancelBuddy(OrgFavoritesArgs args)
        {
            // Removes the first alarm whose BuddyNo matches the cancelled request and refreshes
            // the view's count; when none matches, nothing changes.
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                AlarmViewModel buddyAlarmViewModle = _buddyAlarms.FirstOrDefault(item => item.BuddyNo.Equals(args.BuddyNo));
                if (buddyAlarmViewModle != null)
                {
                    _buddyAlarms.Remove(buddyAlarmViewModle);
                    _view.RefreshAddBuddyFolder(_buddyAlarms.Count );
                }
            }, DispatcherPriority.Normal);
        }

        #endregion
    }
}
