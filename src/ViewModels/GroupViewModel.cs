/*
 * Builds one group node of the member tree, and through its constructor the whole subtree beneath
 * it. LoadChildren walks the Group model's Members and creates a GroupViewModel for each subgroup,
 * which loads its own children in turn; it creates a MyInfoViewModel for the MyInfo entry and a
 * UserViewModel for each other user. Every node gets an Order number in depth-first sequence. User
 * totals are computed on demand by recursive walks that share a HashSet, so a member listed in
 * several subgroups counts once. ReloadTotalUserCount pushes count notifications up the parent
 * chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messenger.Models;

namespace Messenger.ViewModels
{
    public class GroupViewModel : MemberViewModel
    {
        /// <summary>
        /// A null parent marks the top of the tree. Children are loaded last and inside the
        /// constructor, so creating the root builds the entire tree synchronously. Member must be a
        /// Group, because IsRoot's setter reaches it through an as-cast.
        /// </summary>
        public GroupViewModel(Member member, TreeViewItemViewModel parent, int order) :
            base(member, parent, order)
        {
            if (parent == null)
            {
                IsRoot = true;
            }
            IsGroup = true;

            LoadChildren();
        }

        public string Id
        {
            get
            {
                return this.Member.Id;
            }
        }

        public string PhotoUrl
        {
            get
            {
                return ((Group)this.Member).PhotoUrl;
            }
            set
            {
                ((Group)this.Member).PhotoUrl = value;
                OnPropertyChanged("PhotoUrl");
            }
        }

        public string GroupOwnerSeq
        {
            get
            {
                return ((Group)this.Member).GroupOwnerSeq;
            }
            set
            {
                ((Group)this.Member).GroupOwnerSeq = value;
            }
        }

        public string Talk { get ; set;}
        public Messenger.Networks.UserStatus Status { get; set; }

        /// <summary>
        /// The count is rebuilt with a fresh set on every read, so it reflects the current
        /// Children. Example: group A holds u1 and u2 plus subgroup B with u2 and u3; that gives 3,
        /// because u2 is counted once.
        /// </summary>
        public int AllUserCount
        {
            get
            {
                HashSet<Member> members = new HashSet<Member>();

                return this.GetUserCount(this, members);
            }
        }
        /// <summary>
        /// This uses the same fresh-set walk as AllUserCount, but only users whose Status is ONLINE
        /// or ABSENT add to the total.
        /// </summary>
        public int OnlineUserCount
        {
            get
            {
                HashSet<Member> members = new HashSet<Member>();

                return this.GetOnlineUserCount(this, members);
            }
        }
        public string GroupType
        {
            get
            {
                return ((Group)this.Member).Type;
            }
            set
            {
                ((Group)this.Member).Type = value;
                OnPropertyChanged("GroupType");
            }
        }
        public string GroupNo
        {
            get
            {
                return ((Group)this.Member).GroupNo;
            }
            set
            {
                ((Group)this.Member).GroupNo = value;
                OnPropertyChanged("GroupNo");
            }
        }
        /// <summary>
        /// The flag is stored on the Group model, not in this view model. Both accessors go through
        /// an as-cast of Member to Group.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                Group group = this.Member as Group;
                return group.IsRoot;
            }
            set
            {
                Group group = this.Member as Group;
                group.IsRoot = value;
            }
        }

        public bool IsCSGroup
        {
            get
            {
                Group group = this.Member as Group;
                return group.IsCSGroup;
            }
            set
            {
                Group group = this.Member as Group;
                group.IsCSGroup = value;
            }
        }

        /// <summary>
        /// Counts the nodes below viewModel. Each subgroup counts 1 plus everything under it, and
        /// each leaf counts 1. A group argument does not count itself, while a non-group argument
        /// returns 1. Example: a group with users u1 and u2 and subgroup B holding u3 gives 1 (u1)
        /// + 1 (u2) + 1 (B) + 1 (u3) = 4. LoadChildren uses this to skip the order numbers a
        /// subgroup's subtree used.
        /// </summary>
        public int GetChildTotalCount(MemberViewModel viewModel)
        {
            int count = 0;

            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel child in viewModel.Children)
                {
                    MemberViewModel item = child as MemberViewModel;
                    if (item is GroupViewModel)
                    {
                        count += 1;
                    }
                    // The recursion runs for every child, not only for groups; a leaf returns 1
                    // through the else branch.
                    int itemCount = this.GetChildTotalCount(item);
                    count += itemCount;
                }
            }
            else
            {
                count += 1;
            }

            return count;
        }

        /// <summary>
        /// Groups contribute only their descendants. The shared members set lets each distinct
        /// Member add 1 just once across the whole walk, so each count needs a fresh set. Set
        /// membership uses Member's Equals and GetHashCode.
        /// </summary>
        public int GetUserCount(MemberViewModel viewModel, HashSet<Member> members)
        {
            int count = 0;

            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel child in viewModel.Children)
                {
                    MemberViewModel item = child as MemberViewModel;
                    int itemCount = this.GetUserCount(item, members);
                    count += itemCount;
                }
            }
            else
            {
                if (!members.Contains(viewModel.Member))
                {
                    members.Add(viewModel.Member);
                    count += 1;
                }
            }

            return count;
        }

        public int GetOnlineUserCount(MemberViewModel viewModel, HashSet<Member> members)
        {
            int count = 0;

            if (viewModel is GroupViewModel)
            {
                foreach (TreeViewItemViewModel child in viewModel.Children)
                {
                    MemberViewModel item = child as MemberViewModel;
                    int itemCount = this.GetOnlineUserCount(item, members);
                    count += itemCount;
                }
            }
            else
            {
                // A leaf is recorded as seen even when it is offline or is not a UserViewModel. A
                // later duplicate of that member is therefore skipped too, and non-user leaves
                // never add to the count.
                if (!members.Contains(viewModel.Member))
                {
                    members.Add(viewModel.Member);

                    UserViewModel userViewModel = viewModel as UserViewModel;
                    if (userViewModel != null)
                    {
                        if (userViewModel.Status == Messenger.Networks.UserStatus.ONLINE ||
                           userViewModel.Status == Messenger.Networks.UserStatus.ABSENT)
                        {
                            count += 1;
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Raises AllUserCount and then OnlineUserCount on memberViewModel when it is a group, and
        /// on every group above it. This refreshes the totals shown along the path to the root
        /// after a member changes.
        /// </summary>
        public void ReloadTotalUserCount(MemberViewModel memberViewModel)
        {
            this.ChangeUserCount(memberViewModel, false);
            this.ChangeUserCount(memberViewModel, true);
        }

        /// <summary>
        /// Walks upward through Parent until Parent is null. Non-group nodes raise nothing but
        /// still pass the walk on. Each parent is cast to MemberViewModel before the recursive
        /// call.
        /// </summary>
        public void ChangeUserCount(MemberViewModel memberViewModel, bool isOnline)
        {
            if (memberViewModel is GroupViewModel)
            {
                GroupViewModel groupViewModel = memberViewModel as GroupViewModel;

                if (isOnline)
                {
                    groupViewModel.OnPropertyChanged("OnlineUserCount");
                }
                else
                {
                    groupViewModel.OnPropertyChanged("AllUserCount");
                }
            }

            if (memberViewModel.Parent != null)
            {
                this.ChangeUserCount(memberViewModel.Parent as MemberViewModel, isOnline);
            }
        }

        /// <summary>
        /// orderCnt starts at this node's Order and is pre-incremented for each child, so numbering
        /// is depth-first. Example: with Order 5 and members [subgroup G holding 2 users, user U],
        /// G gets 6 and its users get 7 and 8 inside G's own LoadChildren. orderCnt then becomes 6
        /// + 2 = 8, so U gets 9.
        /// </summary>
        protected override void LoadChildren()
        {
            Group group = this.Member as Group;
            int orderCnt = Order;

            if (group != null && group.Members != null)
            {
                foreach (Member member in group.Members)
                {
                    if (member is Group)
                    {
                        GroupViewModel grp = new GroupViewModel(member, this, ++orderCnt);
                        orderCnt += this.GetChildTotalCount(grp);
                        this.Children.Add(grp);
                    }
                    else if (member is MyInfo)
                    {
                        MyInfo myInfo = member as MyInfo;

                        // Finding the MyInfo entry marks this group and every ancestor as
                        // IsMeGroup and expanded, so the path down to it is open. The ancestors
                        // reached through Parent are still inside their own constructors'
                        // LoadChildren at this point.
                        GroupViewModel cursor = this;
                        while (cursor != null)
                        {
                            cursor.IsMeGroup = true;
                            cursor.IsExpanded = true;

                            cursor = cursor.Parent as GroupViewModel;
                        }

                        this.Children.Add(new MyInfoViewModel(member, this, ++orderCnt));
                    }
                    else if (member is User)
                    {
                        this.Children.Add(new UserViewModel(member, this, ++orderCnt));
                    }
                }
            }
        }
    }
}
