/*
 * Builds the list of people who can be invited into a chat, leaving out anyone still in it, for
 * the invitation window's grouped and searchable list. The constructor first walks the groups of
 * every non-"DOMAIN" organization. It then walks every entry of Office's UserMap. For each User it
 * sets RootGroup, fills in a placeholder photo, and adds an InvitationUserViewModel unless a chat
 * user matches. The collection's default view is then grouped by RootGroup and sorted by Name.
 * That view is handed, with the window's search box, to a TextSearchFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Views;
using System.ComponentModel;
using System.Windows.Data;

namespace Messenger.ViewModels
{
  public class InvitationWindowModel : ViewModelBase
    {
      /// <summary>
      /// The window whose search box and SearchTextChanged handler are wired to the collection view
      /// at the end of the constructor.
      /// </summary>
      private InvitationWindow _invitationWindow;
      private ObservableCollection<InvitationUserViewModel> _invitationUsers;

      public InvitationWindowModel(InvitationWindow invitationWindow , List<ChatUserViewModel> chatUsers)
      {
          _invitationWindow = invitationWindow;

          _invitationUsers = new ObservableCollection<InvitationUserViewModel>();

          // Shared by both passes: set when the current user matches a chat user still in the
          // room, and reset after each user so one match does not hide the next user.
          bool isEnter = false;

          var orgs = Office.Instance().Organizations;
          orgs.ForEach(org =>
                           {
                               if (org.Type != "DOMAIN") 
                               {
                                   List<Member> members = org.Members.ToList();

                                   members.ForEach(member =>
                                           {
                                               if (member is Group)
                                               {
                                                   Group group = member as Group;
                                                   // A group passes unless its Type is "DEFAULT"; a
                                                   // "DEFAULT" group passes only while Office's
                                                   // BuddyFlag is true.
                                                   if (group.Type.Equals("DEFAULT") == false || (group.Type.Equals("DEFAULT") && Office.Instance().BuddyFlag))
                                               {
                                                       foreach (User user  in group.Members)
                                                       {
                                                           // RootGroup is written on the User object itself,
                                                           // and the collection view groups on it.
                                                           user.RootGroup = group.Name;

                                                           if (user.PhotoUrl == null || user.PhotoUrl == "")
                                                           {
                                                               user.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                                                           }
                                                           foreach (ChatUserViewModel chatUser in chatUsers)
                                                           {
                                                               // A chat user excludes this user only when the
                                                               // UserSeq matches and BreakAway equals "0". A
                                                               // matching chat user with any other BreakAway value
                                                               // does not exclude them.
                                                               if (user.UserSeq.CompareTo(chatUser.UserSeq) == 0 && chatUser.BreakAway.CompareTo("0") == 0)
                                                               {
                                                                   isEnter = true;
                                                               } 
                                                           }

                                                           if (!isEnter)
                                                           {
                                                               _invitationUsers.Add(new InvitationUserViewModel(user, false, group.Name,true));
                                                           } 
                                                           
                                                           isEnter = false;
                                                       }
                                                   }
                                               }

                                           });
                               }
                           });
          
          // Second pass: every user in Office's UserMap is tagged with the "DOMAIN" organization's
          // name. If a User object was already tagged in the first pass, it now holds this later
          // value.
          foreach (KeyValuePair<string, User> keypair in Office.Instance().UserMap)
          {
              keypair.Value.RootGroup = orgs.Find(org => org.Type == "DOMAIN").Name;
              
              User user = keypair.Value;

              
              
              if (user.PhotoUrl == null || user.PhotoUrl == "")
              {
                  user.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
              }


              foreach (ChatUserViewModel chatUser in chatUsers)
              {
                  // Unlike the first pass, a null UserSeq is checked first, so such a user never
                  // matches a chat user and is always listed.
                  if (user.UserSeq != null && user.UserSeq.CompareTo(chatUser.UserSeq) == 0 && chatUser.BreakAway.CompareTo("0") == 0)
                  {
                      
                      isEnter = true;
                  }
              }

              if (!isEnter)
              {
                  _invitationUsers.Add(new InvitationUserViewModel(user, false, orgs.Find(org => org.Type == "DOMAIN").Name, true));
              }

              isEnter = false;
          }

          
          // GetDefaultView returns the same view for this collection to every binding, so the
          // grouping and sorting apply wherever InvitationUsers is shown.
          var orgView = CollectionViewSource.GetDefaultView(_invitationUsers);

          orgView.GroupDescriptions.Add(new PropertyGroupDescription("RootGroup"));
          orgView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
          // Changes to the view's contents call the window's SearchTextChanged handler.
          orgView.CollectionChanged += _invitationWindow.SearchTextChanged;

          TextSearchFilter filter = new TextSearchFilter(orgView, _invitationWindow.searchTextBox);
      }

      /// <summary>
      /// A collection assigned through this setter has none of the grouping, sorting or filtering
      /// set up in the constructor, which apply to the original collection's default view.
      /// </summary>
      public ObservableCollection<InvitationUserViewModel> InvitationUsers
      {
          get { return _invitationUsers; }
          set { _invitationUsers = value; }
      }
    }        
}
