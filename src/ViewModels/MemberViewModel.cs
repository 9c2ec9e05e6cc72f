/*
 * Wraps organization-tree members for a TreeView and filters the tree by search text.
 * MemberViewModel tells its TreeViewItemViewModel base whether the member is a Group, registers
 * itself with its Member, and exposes the name. Apply walks the tree depth-first with a stack of
 * ancestors, so a matching user marks and expands its whole chain. UserViewModel reads each
 * property from its Member cast to User, and MyInfoViewModel starts out selected.
 */
using System;
using Messenger.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using Messenger.Networks;

namespace Messenger.ViewModels
{
    public class MemberViewModel : TreeViewItemViewModel
    {

         

        private Member _member;

        public MemberViewModel(Member member, TreeViewItemViewModel parent)
            : base(parent, member is Group)
        {
            _member = member;
            _member.AddViewModel(this);
        }

        public MemberViewModel(Member member, TreeViewItemViewModel parent, int order)
            : base(parent, member is Group, order)
        {
            _member = member;
            _member.AddViewModel(this);
        }

        
        public string Name
        {
            get
            {
                return _member.Name;
            }

            set
            {
                _member.Name = value;
            }
        }

        public Member Member
        {
            get { return _member; }
            set { _member = value; }
        }

        /// <summary>
        /// Case-insensitive substring test using the invariant culture; empty text or an empty name
        /// gives false. For example, "dev" matches "Dev Team".
        /// </summary>
        public bool NameContainsText(string text)

        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(this.Name))
                return false;

            return Name.IndexOf(text, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Unlike NameContainsText, empty text matches everything, and it lowercases with the
        /// current culture instead of using an invariant comparison.
        /// </summary>
        bool IsMatched(string text)
        {
            return string.IsNullOrEmpty(text) ||
                Name.ToLower().Contains(text.ToLower());
        }

        /// <summary>
        /// With search text, a group never matches by itself: it is set unmatched before its
        /// children run, and a matching user below it sets it back to matched. With empty text,
        /// every user matches and each group's expansion is restored from expandedGroups.
        /// </summary>
        public void Apply(string text, Stack<MemberViewModel> ancestors, Stack<MemberViewModel> selector, Stack<TreeViewItemViewModel> expandedGroups)
        {
            if (this.Member is User)
            {
                if (IsMatched(text))
                {
                    this.IsMatch = true;
                    
                    foreach (MemberViewModel ancestor in ancestors)
                    {
                        ancestor.IsMatch = true;

                        // 그룹의 확장여부는 마지막 상태로 돌아간다.
                        if (string.IsNullOrEmpty(text))
                        {
                            if (ancestor.IsMeGroup == false)
                            {
                                // When the search is cleared, the me-group keeps its current
                                // expansion; other groups return to whether expandedGroups holds
                                // them.
                                ancestor.IsExpanded = expandedGroups.Contains(ancestor);
                            }
                                  
                        }
                        // 텍스트 검색시에만 확장여부를 표시한다.
                        else
                        {
                            // text is non-empty in this branch, so the ancestor is always
                            // expanded.
                            ancestor.IsExpanded = !string.IsNullOrEmpty(text);
                        }
                       
                    }

                    // selector keeps only the first matching user in tree order.
                    if (selector.Count == 0)
                    {
                        selector.Push(this);
                    }
                        
                }
                else
                    this.IsMatch = false;
            }
            else
            {
                if (string.IsNullOrEmpty(text))
                {
                    this.IsExpanded = expandedGroups.Contains(this);
                    this.IsMatch = true;
                }
                else
                {
                    this.IsMatch = false;
                }
            }

            // The push before the child loop and the pop after it keep ancestors equal to the path
            // from the root to the current node.
            ancestors.Push(this);

            // foreach casts each child to MemberViewModel, so every child must be one.
            foreach (MemberViewModel child in this.Children)
            {
                child.Apply(text, ancestors, selector, expandedGroups);
            }

            ancestors.Pop();
        }
    }

    #region UserViewModel
    //단체-개인

    public class UserViewModel : MemberViewModel
    {

        public UserViewModel(Member member, TreeViewItemViewModel parent)
            : base(member, parent)
        {
            User me = member as User;
            
            
        }

        public UserViewModel(Member member, TreeViewItemViewModel parent, int order)
            : base(member, parent, order)
        {
            User me = member as User;


        }

        /// <summary>
        /// Every property of this class casts Member to User, so a UserViewModel built on a Group
        /// throws InvalidCastException when any of them is read.
        /// </summary>
        public string AddType
        {
            get { return ((User)Member).AddType; }
            set { ((User)Member).AddType = value; }
        }

        public string Pos
        {
            get { return ((User)Member).Pos; }
            // Only Pos, Talk and Status raise PropertyChanged; changes to the others do not reach
            // bound views.
            set { ((User)Member).Pos = value; OnPropertyChanged("Pos"); }
        }

        
        public string Talk
        {
            get { return ((User)Member).Talk; }
            set { ((User)Member).Talk = value; OnPropertyChanged("Talk"); }
        }

        public bool IsMe
        {
            get { return ((User)Member).IsMe; }
            set { ((User)Member).IsMe = value; }
        }

        public bool IsCS
        {
            get { return ((User)Member).IsCS; }
            set { ((User)Member).IsCS = value; }
        }


        public string UserSeq
        {
            get { return ((User)Member).UserSeq; }
            set { ((User)Member).UserSeq = value; }
        }

        public string No
        {
            get { return ((User)Member).No; }
            set { ((User)Member).No = value; }
        }

        public bool IsMobile
        {
            get { return ((User)Member).IsMobile; }
            set { ((User)Member).IsMobile = value; }
        }

        public UserStatus Status
        {
            get { return ((User)Member).Status; }
            set { ((User)Member).Status = value; OnPropertyChanged("Status"); }
        }

        public string PhotoUrl
        {
            get 
            {
                User user = (User)Member;

                // A null or empty photo falls back to the STR_NOIMAGE resource without writing it
                // back to the User.
                if (string.IsNullOrEmpty(user.PhotoUrl))
                {
                    return Application.Current.FindResource("STR_NOIMAGE").ToString();
                }

                return user.PhotoUrl;
            }
            set { ((User)Member).PhotoUrl = value; }
        }

        public string GroupType
        {
            get { return ((User)Member).GroupType; }
            set { ((User)Member).GroupType = value; }
        }


    }

    #endregion

    #region MyInfoViewModel
    //개인

    public class MyInfoViewModel : UserViewModel
    {

        /// <summary>
        /// Both constructors select this entry; they differ only in passing the order argument to
        /// the base.
        /// </summary>
        public MyInfoViewModel(Member member, TreeViewItemViewModel parent)
            : base(member, parent)
        {
            this.IsSelected = true; //최초 진입 시 마이 정보 선택됨.
         
            
        }

        public MyInfoViewModel(Member member, TreeViewItemViewModel parent, int order)
            : base(member, parent, order)
        {
            this.IsSelected = true; //최초 진입 시 마이 정보 선택됨.
            
        }

     
    }


    #endregion
}
