/*
 * Builds a tree of group view models from the Office organizations and maintains it. It offers
 * text search, previous and next row navigation, Order numbering, and group and member requests
 * for favorites. The roots live in Organizations: initialize fills it, InitViewModel empties it,
 * and Office create and refresh events add DOMAIN roots on the UI thread. Setting SearchText runs
 * Apply on every root and either selects a hit or clears the view's selection. While a search text
 * is set, the navigation methods skip nodes whose IsMatch is false. Group and member changes go
 * out as OrgFavoritesList requests; only CreateGroup inserts into the local tree.
 */
namespace Messenger.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using Commons.Utils;
    using Models;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;
    using Views;

    public class PaperInviteOrganizationTreeViewModel : ViewModelBase
    {
        #region 변수
        private string _searchText = string.Empty;
        /// <summary>
        /// Users collected by AddTempOrgFavoritesItem without duplicates; InitViewModel empties it.
        /// </summary>
        private List<UserViewModel> _tempOrgFavoritesList = null;
        private bool _initialized = false;
        /// <summary>
        /// Used only by PerformSearch, to clear the selection when a search finds nothing.
        /// </summary>
        private PaperInviteOrganizationView _view;
        /// <summary>
        /// Stored and returned by PreviousSearchText only; the search itself reads SearchText.
        /// </summary>
        private string _previousSearchText = string.Empty;
        private string _treeStyle = string.Empty;

        private ObservableCollection<GroupViewModel> _organizations;
        /// <summary>
        /// Expanded groups pushed by AddExpandedGroup; the same stack is handed to every Apply call
        /// in PerformSearch.
        /// </summary>
        private Stack<TreeViewItemViewModel> _expendedGroups;
        #endregion

        #region 생성자
        /// <summary>
        /// Subscribes to the Office singleton's create and refresh events so their handlers can add
        /// roots whenever Office raises them; the tree starts empty and Isinitialized false until
        /// initialize runs.
        /// </summary>
        public PaperInviteOrganizationTreeViewModel(PaperInviteOrganizationView view)
        {
            Office.Instance().CreateOrgViewModelEvent += OnCreateOrgViewModelEvent;
            Office.Instance().RefreshOrgViewModelEvent += OnRefreshOrgViewModelEvent;
            _buddyAlarms = new ObservableCollection<AlarmViewModel>();
            _organizations = new ObservableCollection<GroupViewModel>();
            _tempOrgFavoritesList = new List<UserViewModel>();
            _expendedGroups = new Stack<TreeViewItemViewModel>();
            _view = view;
            _initialized = false;
        }
        #endregion

        #region 메서드
        public void initialize()
        {
            // A blank or null id means no organization qualifies in the Ishid branch, so the tree
            // stays empty there.
            string SSelectGroupId  = Office.Instance().SelectedGroupId();  // 초대하려는 Group Id

            // Order counter: each added root takes the next number, then the counter skips past
            // that root's descendants, giving a preorder numbering across all roots. Example: a
            // first root with 3 descendants gets 1, the counter ends at 4, and the next root gets
            // 5.
            int curIndex = 0;
            foreach (Organization org in Office.Instance().Organizations) 
            {
                // When Ishid is true only the organization whose Id equals the selected group id
                // becomes a root; otherwise every organization of type domain, compared
                // case-insensitively, does.
                if (Auth.Instance().Ishid == true)
                {
                    if(!String.IsNullOrWhiteSpace(SSelectGroupId))
                    {
                        if(SSelectGroupId.Equals(org.Id))
                        {
                            GroupViewModel groupViewModel = new GroupViewModel(org, null, ++curIndex);
                            curIndex += groupViewModel.GetChildTotalCount(groupViewModel);

                            _organizations.Add(groupViewModel);   // 실제 관리하는 그룹만
                        }                        
                    }                    
                }
                else
                {
                    if(org.Type.ToLower() == "domain")
                    {
                        GroupViewModel groupViewModel = new GroupViewModel(org, null, ++curIndex);
                        curIndex += groupViewModel.GetChildTotalCount(groupViewModel);

                        _organizations.Add(groupViewModel);    // 서비스 그룹만
                    }                    
                }
            }
            // Nothing is cleared first, so a second call without InitViewModel adds the same roots
            // again.
            Isinitialized = true;
        }

        /// <summary>
        /// Prepares a fresh fill by emptying the roots, the temporary favorites and the buddy
        /// alarms and marking the model uninitialized; the Office event subscriptions stay in
        /// place.
        /// </summary>
        public void InitViewModel()
        {
            Isinitialized = false;
            _tempOrgFavoritesList.Clear();
            _organizations.Clear();
            _buddyAlarms.Clear();
        }

        /// <summary>
        /// Renumbers Order over the whole tree in preorder starting at 1, skipping over descendants
        /// as initialize does. Example: roots A with children a1, a2 and then B give A=1, a1=2,
        /// a2=3, B=4.
        /// </summary>
        public void InitOrder()
        {
            int nCount = 0;
            foreach (GroupViewModel group in _organizations)
            {
                group.Order = ++nCount;
                InitOrder(group, nCount);
                nCount += group.GetChildTotalCount(group);
            }
        }
        
        /// <summary>
        /// Numbers a group's children starting after order; a child group is recursed into, then
        /// the counter jumps past its descendant count so the next sibling follows the whole
        /// subtree.
        /// </summary>
        public void InitOrder(MemberViewModel viewModel, int order)
        {
            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel item in viewModel.Children)
                {
                    MemberViewModel mvm = item as MemberViewModel;

                    mvm.Order = ++order;

                    if (mvm is GroupViewModel)
                    {
                        GroupViewModel ggm = mvm as GroupViewModel;

                        InitOrder(ggm, order);

                        order += ggm.GetChildTotalCount(ggm);
                    }
                }
            }
        }

        public bool printInfo(MemberViewModel viewModel)
        {
            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel item in viewModel.Children)
                {
                    MemberViewModel mvm = item as MemberViewModel;
                    printInfo(mvm);
                }
            }
            return true;
        }
        #endregion

        #region 프로퍼티
        public bool Isinitialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        public ObservableCollection<GroupViewModel> Organizations
        {
            get { return _organizations; }
        }

        public string PreviousSearchText
        {
            get { return _previousSearchText; }
            set { _previousSearchText = value; }
        }

        /// <summary>
        /// Only TreeStyle raises PropertyChanged; the other setters change their field without
        /// notifying.
        /// </summary>
        public string TreeStyle
        {
            get { return _treeStyle; }
            set
            {
                _treeStyle = value;
                OnPropertyChanged("TreeStyle");
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Assigning the same text does nothing; any change, including to empty, reruns
                // PerformSearch.
                if (value == _searchText) { return; }

                _searchText = value;
                PerformSearch();
            }
        }
        #endregion

        #region 프라이빗 메서드
        /// <summary>
        /// Runs Apply on each root with the search text, a fresh stack per root, one results stack
        /// shared by all roots, and the expanded-group stack. With an empty search text nothing is
        /// selected or deselected afterwards.
        /// </summary>
        void PerformSearch()
        {
            //Expand all the groups that match
            Stack<MemberViewModel> viewModels = new Stack<MemberViewModel>();

            foreach (GroupViewModel groupViewModel in _organizations)
            {
                groupViewModel.Apply(SearchText, new Stack<MemberViewModel>(), viewModels, _expendedGroups);
            }

            if (!string.IsNullOrEmpty(SearchText))
            {
                if (viewModels.Count > 0)
                {
                    // Pop yields the item pushed last by any Apply call, so the last root that
                    // produced a result decides the selection.
                    var item = viewModels.Pop();
                    item.IsSelected = true;
                }
                else
                {
                    // Text was entered but no item was collected, so the view's selection is
                    // cleared.
                    _view.DeselectAll();
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first and pushes each expanded group onto the expanded-group stack,
        /// parents before their children; items that are not groups are not pushed or walked.
        /// </summary>
        public void AddExpandedGroup(TreeViewItemViewModel group, string text)
        {
            if (group is GroupViewModel)
            {
                if (group.IsExpanded)
                {
                    _expendedGroups.Push(group);
                }

                foreach (TreeViewItemViewModel child in group.Children)
                {
                    if (child != null)
                    {
                        AddExpandedGroup(child, text);
                    }
                }
            }
        }
        #endregion

        #region 내부 메서드
        /// <summary>
        /// ItemViewModel을 인수로 받아, 직전 아이템을 반환한다. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public TreeViewItemViewModel FindPreviousItem(TreeViewItemViewModel item)
        {
            // Steps one visible row up. Inside a group it goes to the previous sibling's deepest
            // last visible descendant, from a first child to its parent, and from a root to the
            // previous root's deepest last descendant. During a search, siblings and roots whose
            // IsMatch is false are skipped. When nothing lies above, the item itself is returned.
            TreeViewItemViewModel parent = item.Parent;

            if (parent != null)
            {
                int index = parent.Children.IndexOf(item);
                if (index > 0 && index < parent.Children.Count)
                {//그룹 내부에 있는 아이템
                    var previousItem = parent.Children[index - 1];
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return FindLastChildren(previousItem);
                    }
                    else
                    {
                        // A non-matching sibling is passed over by repeating the lookup from that
                        // sibling, which then checks the one before it or ends at the parent.
                        if (!previousItem.IsMatch)
                        {
                            return FindPreviousItem(previousItem);
                        }
                        else
                        {
                            return FindLastChildren(previousItem);
                        }
                    }
                }
                else if (index == 0)
                {//그룹의 첫자식
                    // The parent is returned even during a search, without checking its IsMatch.
                    return parent;
                }
            }
            else
            {
                // A root has no parent, so its position in the root list decides; the first root,
                // or an item not in the list, falls through and returns itself.
                int index = _organizations.IndexOf(item as GroupViewModel);
                if (index > 0 && index < _organizations.Count)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return FindLastChildren(_organizations[index - 1]);
                    }
                    else
                    {
                        // Scans backwards for the nearest earlier root with IsMatch; if none
                        // matches, the item itself is returned.
                        for (int i = index - 1; i >= 0; i--)
                        {
                            if (_organizations[i].IsMatch)
                            {
                                return FindLastChildren(_organizations[i]);
                            }
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Descends to the last row a node shows: while the node is expanded and has children, go
        /// to its last child, or during a search its last matching child. Collapsed nodes, leaves
        /// and nodes with no matching child return themselves. Example: expanded G with children x
        /// and a collapsed y returns y.
        /// </summary>
        TreeViewItemViewModel FindLastChildren(TreeViewItemViewModel parent)
        {
            if (parent.Children.Count > 0 && parent.IsExpanded)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    return FindLastChildren(parent.Children[parent.Children.Count - 1]);
                }
                else
                {
                    foreach (var item in parent.Children.Reverse())
                    {
                        if (item.IsMatch)
                        {
                            return FindLastChildren(item);
                        }
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// ItemViewModel을 인수로 받아, 다음 아이템을 반환한다. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public TreeViewItemViewModel FindNextItem(TreeViewItemViewModel item)
        {
            // Steps one visible row down. An expanded group goes to its first child, or its first
            // matching child during a search; otherwise the next sibling follows, or else
            // FindFirstNextParent. During a search an expanded group with no matching child
            // returns itself.
            if (item.IsExpanded && item.Children.Count > 0)
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    return item.Children[0];
                }
                else
                {
                    var nextResult = item.Children.Where(child => child.IsMatch);
                    foreach (var child in nextResult)
                    {
                        return child;
                    }
                }
            }
            else 
            {
                TreeViewItemViewModel parent = item.Parent;

                if (parent != null)
                {
                    var index = parent.Children.IndexOf(item);

                    // When the item is not the last sibling, the next sibling is used, or during a
                    // search the next matching one; if none matches, the lookup climbs past the
                    // parent.
                    if (index >= 0 && index < parent.Children.Count - 1)
                    {
                        if (string.IsNullOrEmpty(SearchText))
                        {
                            return parent.Children[index + 1];
                        }
                        else
                        {
                            for (int i = index + 1; i < parent.Children.Count; i++)
                            {
                                if (parent.Children[i].IsMatch)
                                {
                                    return parent.Children[i];
                                }
                            }

                            // IndexOf gives -1 for a parent that is not a root, so only a parent
                            // that is the last root stops the climb and makes the item return
                            // itself.
                            var parentIdx = _organizations.IndexOf(parent as GroupViewModel);

                            if (parentIdx != _organizations.Count - 1)
                            {
                                return FindFirstNextParent(parent);
                            }
                        }
                    }
                    else if (index == parent.Children.Count - 1)
                    {
                        var parentIdx = _organizations.IndexOf(parent as GroupViewModel);

                        if (parentIdx != _organizations.Count - 1)
                        {
                            return FindFirstNextParent(parent);
                        }
                    }
                }
                else 
                {
                    // A root has no parent and moves on to the following root.
                    return FindFirstNextParent(item);
                }
            }

            return (item);
        }

        /// <summary>
        /// Finds the row after a node's whole subtree. That is its next sibling (the next matching
        /// one during a search), or else the same lookup for its parent, up to the next root. When
        /// no later row exists, the climb ends at a root and that root is returned. Example: with
        /// roots A and B and no search, calling it for A's last child returns B.
        /// </summary>
        TreeViewItemViewModel FindFirstNextParent(TreeViewItemViewModel parent)
        {
            TreeViewItemViewModel ancestor = parent.Parent;

            if (ancestor != null)
            {
                int indexPar = ancestor.Children.IndexOf(parent);

                if (indexPar + 1 < ancestor.Children.Count)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return ancestor.Children[indexPar + 1];
                    }
                    else
                    {
                        for (int i = indexPar + 1; i < ancestor.Children.Count; i++)
                        {
                            if (ancestor.Children[i].IsMatch)
                            {
                                return ancestor.Children[i];
                        }
                    }

                    return FindFirstNextParent(ancestor);
                }
            }
                else
                {
                    return FindFirstNextParent(ancestor);
                }
            }
            else
            {
                int index = _organizations.IndexOf(parent as GroupViewModel);
                if (index >= 0 && index < _organizations.Count - 1)
                {
                    if (string.IsNullOrEmpty(SearchText))
                    {
                        return _organizations[index + 1];
                    }
                    else
                    {
                        for (int i = index + 1; i < _organizations.Count; i++)
                        {
                            if (_organizations[i].IsMatch)
                            {
                                return _organizations[i];
                            }
                        }
                    }
                }
            }

            return parent;
        }

        /// <summary>
        /// Makes room for an item just placed at item.Order: every other root or descendant whose
        /// Order is equal or greater moves up by one. Example: inserting at 3 turns an existing 3
        /// into 4 and 4 into 5, while 1 and 2 keep their numbers.
        /// </summary>
        public void ReOrder(TreeViewItemViewModel item)
        {
            foreach (GroupViewModel group in _organizations)
            {
                // Equals skips the item itself, so its own Order stays where it was set.
                if (!item.Equals(group) && item.Order <= group.Order)
                {
                    group.Order = group.Order + 1;
                }

                ReOrder(item, group);
            }
        }

        /// <summary>
        /// Applies the same shift recursively to each descendant of a group; items that are not
        /// groups end the recursion.
        /// </summary>
        public void ReOrder(TreeViewItemViewModel item, MemberViewModel viewModel)
        {
            if (viewModel is GroupViewModel)
            {
                GroupViewModel group = viewModel as GroupViewModel;

                foreach (TreeViewItemViewModel child in group.Children)
                {
                    MemberViewModel member = child as MemberViewModel;

                    if (!item.Equals(member) && item.Order <= member.Order)
                    {
                        member.Order = member.Order + 1;
                    }

                    ReOrder(item, member);
                }
            }
        }

        /// <summary>
        /// Returns a name not used by any direct child group of the ALLMYLIST root. When the
        /// candidate is taken, the next try is the resource text followed by newCnt, and the check
        /// repeats. Example: with resource text R and children named R and R1, the tries are R, R1,
        /// R2, and R2 is returned. Without an ALLMYLIST root the name comes back unchanged.
        /// </summary>
        string CreateGroupName(string newGroupName, int newCnt)
        {
            string buf = Application.Current.FindResource("STR_ORGANIZTION_MENU_NEWGROUP").ToString();
            GroupViewModel mylist = GetAllMyListGroup();

            if (mylist != null)
            {
                foreach (GroupViewModel childGroup in mylist.Children)
                {
                    if (childGroup.Name.Equals(newGroupName))
                    {
                        newGroupName = buf + (newCnt).ToString();
                        newCnt++;
                        newGroupName = CreateGroupName(newGroupName, newCnt);
                    }
                }
            }

            return newGroupName;
        }

        public GroupViewModel CreateGroup()
        {
            Group group = new Group();

            // Starts from the bare resource text with counter 1, so the first clash becomes the
            // text followed by 1.
            group.Name = CreateGroupName(Application.Current.FindResource("STR_ORGANIZTION_MENU_NEWGROUP").ToString(), 1);
            group.Type = "MYLIST";

            GroupViewModel parent = GetAllMyListGroup();
            GroupViewModel child = new GroupViewModel(group, parent, 1);

            // Without an ALLMYLIST root the new view model is returned but attached to no tree.
            if (parent != null)
            {
                // Inserted as the first child; ReOrder then bumps every other node whose Order is
                // equal or higher.
                parent.Children.Insert(0, child);
                ReOrder(child);
            }

            return child;
        }

        /// <summary>
        /// Follows Parent links upward and returns the root of the item's tree; a root returns
        /// itself.
        /// </summary>
        public TreeViewItemViewModel GetRoomGroup(TreeViewItemViewModel treeViewItemViewModel)
        {
            TreeViewItemViewModel parent = treeViewItemViewModel.Parent;

            if (parent != null)
            {
                parent = GetRoomGroup(parent);
            }
            else
            {
                return treeViewItemViewModel;
            }

            return parent;
        }

        public GroupViewModel GetAllMyListGroup()
        {
            foreach (GroupViewModel group in _organizations)
            {
                if (group.GroupType.Equals("ALLMYLIST"))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up a group by GroupNo. Within the ALLMYLIST root only its direct children are
        /// checked, while any other root is compared itself, so deeper groups are not found. A null
        /// number returns null.
        /// </summary>
        public GroupViewModel FindGroupViewModel(string groupNo)
        {
            if(groupNo == null)
            {
                return null;
            }

            foreach (GroupViewModel group in _organizations)
            {
                if (group.GroupType.Equals("ALLMYLIST"))
                {
                    foreach (GroupViewModel childGroup in group.Children)
                    {
                        if (childGroup.GroupNo == groupNo)
                        {
                            return childGroup;
                        }
                    }
                }
                else
                {
                    if (group.GroupNo == groupNo)
                    {
                        return group;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first direct child of the ALLMYLIST root whose GroupType is DEFAULT, or null
        /// when there is none.
        /// </summary>
        public GroupViewModel DefaultGroupViewModel()
        {
            GroupViewModel parent = GetAllMyListGroup();

            foreach(GroupViewModel group in parent.Children)
            {
                if(group.GroupType.Equals("DEFAULT"))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Contains uses the view model's equality, so adding the same user again has no effect.
        /// </summary>
        public void AddTempOrgFavoritesItem(UserViewModel userViewModel)
        {
            if (!_tempOrgFavoritesList.Contains(userViewModel))
            {
                _tempOrgFavoritesList.Add(userViewModel);
            }
        }

        public int GetFavoriteDummy()
        {
            // Post-increment: the current Dummy value is returned and the stored value grows by
            // one. Example: Dummy 5 returns 5 and leaves 6.
            return OrgFavoritesList.Instance().Dummy++;
        }

        public void AddGroup(string groupName, int dummy)
        {
            OrgFavoritesList.Instance().REQAddGroup(groupName, dummy);
        }

        /// <summary>
        /// The delete request is sent only when the group is found in this tree; the local tree
        /// itself is not changed here.
        /// </summary>
        public void DeleteGroup(string groupNo)
        {
            GroupViewModel groupToDelete = FindGroupViewModel(groupNo);

            if (groupToDelete != null)
            {
                OrgFavoritesList.Instance().REQDeleteGroup(groupNo);
            }
        }

        /// <summary>
        /// As with DeleteGroup, the rename request goes out only for a group this tree knows.
        /// </summary>
        public void RenameGroup(string groupNo, string groupName)
        {
            GroupViewModel groupViewModelToRename = FindGroupViewModel(groupNo);

            if (groupViewModelToRename != null)
            {
                OrgFavoritesList.Instance().REQRenameGroup(groupNo, groupName);
            }
        }

        /// <summary>
        /// Thins out repeated entries, then sends the add request; an empty array sends nothing.
        /// </summary>
        public void ReqAddMembers(string groupNo, JArray members)
        {
            if (members.Count > 0)
            {
                // ToList takes a copy, so entries can be removed from members while the copy is
                // walked. An entry is removed while more than one element of members compares
                // equal to it with Equals.
                members.ToList().ForEach(item =>
                {
                    if (members.Count(member => member.Equals(item)) > 1)
                    {
                        members.Remove(item);
                    }
                });

                OrgFavoritesList.Instance().REQAddMembers(groupNo, members);
            }
        }

        /// <summary>
        /// An empty members array sends nothing.
        /// </summary>
        public void ReqDeleteMembers(string groupNo, JArray members)
        {
            if (members.Count > 0)
            {
                OrgFavoritesList.Instance().REQDeleteMembers(groupNo, members);
            }
        }

        /// <summary>
        /// Same empty check as ReqDeleteMembers; groupNo and targetNo are passed through unchanged.
        /// </summary>
        public void ReqMoveMembers(string groupNo, string targetNo, JArray members)
        {
            if (members.Count > 0)
            {
                OrgFavoritesList.Instance().REQMoveMembers(groupNo, targetNo, members);
            }
        }

        /// <summary>
        /// Sends the user's UserSeq together with the group number, not the view model.
        /// </summary>
        public void DeleteBuddy(string groupNo, UserViewModel userViewModel)
        {
            OrgFavoritesList.Instance().REQDeleteBuddy(groupNo, userViewModel.UserSeq);
        }

        /// <summary>
        /// Returns the first root whose GroupType is ALLGROUPLIST, or null.
        /// </summary>
        public GroupViewModel GetRootGroup()
        {
            foreach (GroupViewModel group in _organizations)
            {
                if (group.GroupType.Equals("ALLGROUPLIST"))
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a root for each organization whose Type is DOMAIN. The work is queued through
        /// DispatcherHelper at Normal priority to run on the UI thread. Existing roots are not
        /// removed first.
        /// </summary>
        private void OnCreateOrgViewModelEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                int curIndex = 0;
                foreach (Organization org in Office.Instance().Organizations)
                {
                    // Unlike initialize, this comparison is case-sensitive.
                    if (org.Type.Equals("DOMAIN"))
                    {
                        // Numbering differs from initialize: a root takes the counter as it
                        // stands, and the counter also grows by one for every organization,
                        // matched or not. Example: a DOMAIN with 2 descendants gets 0 and leaves
                        // the counter at 3, a skipped organization makes it 4, and the next DOMAIN
                        // gets 4.
                        GroupViewModel groupViewModel = new GroupViewModel(org, null, curIndex);
                        curIndex += groupViewModel.GetChildTotalCount(groupViewModel);

                        _organizations.Add(groupViewModel);
                    }

                    curIndex++;
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Replaces the DOMAIN roots: every root whose GroupType is DOMAIN is removed and the
        /// others are kept, then fresh roots are added with the same numbering as the create
        /// handler.
        /// </summary>
        private void OnRefreshOrgViewModelEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // ToList copies the roots first, so removing from Organizations does not disturb
                // the loop.
                Organizations.ToList().ForEach(org => {
                    if (org.GroupType.Equals("DOMAIN")) 
                    { 
                        Organizations.Remove(org); 
                    } 
                });

                int curIndex = 0;
                foreach (Organization org in Office.Instance().Organizations)
                {
                    if (org.Type.Equals("DOMAIN"))
                    {
                        GroupViewModel groupViewModel = new GroupViewModel(org, null, curIndex);
                        curIndex += groupViewModel.GetChildTotalCount(groupViewModel);

                        _organizations.Add(groupViewModel);
                    }

                    curIndex++;
                }
            }, DispatcherPriority.Normal);
        }

        #region 친구신청/요청 처리

        /// <summary>
        /// Pending buddy alarms; InitViewModel empties it and the accept and refuse methods remove
        /// the alarms they handle.
        /// </summary>
        ObservableCollection<AlarmViewModel> _buddyAlarms;
        public ObservableCollection<AlarmViewModel> BuddyAlarms
        {
            get { return _buddyAlarms; }
            set { _buddyAlarms = value; }
        }

        /// <summary>
        /// 친구신청 수락
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string AcceptBuddy(object data)
        {
            // data must be an AlarmViewModel. The request uses its BuddyNo, and the alarm is
            // removed later on the UI thread, so Header is read from the local reference.
            AlarmViewModel alarmViewModel = data as AlarmViewModel;

            OrgFavoritesList.Instance().REQAcceptBuddy(alarmViewModel.BuddyNo);
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _buddyAlarms.Remove(alarmViewModel);
            }, DispatcherPriority.Normal);
            return alarmViewModel.Header;
        }

        /// <summary>
        /// 친구신청 모두거절
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string RefuseBuddy(object data, bool bRequest = true)
        {
            // With bRequest true, one alarm is refused the way AcceptBuddy accepts one. With
            // false, every alarm is dropped locally, no request is sent, and an empty string is
            // returned.
            if (bRequest)
            {
                AlarmViewModel alarmViewModel = data as AlarmViewModel;

                OrgFavoritesList.Instance().REQRefuseBuddy(alarmViewModel.BuddyNo);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _buddyAlarms.Remove(alarmViewModel);
                }, DispatcherPriority.Normal); 
                

                return alarmViewModel.Header;
            }
            else
            {
                // Clear runs at once on the calling thread, unlike the queued single removals.
                _buddyAlarms.Clear();
                return "";
            }            
        }

        #endregion
        #endregion
    }
}    
