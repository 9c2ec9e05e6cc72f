using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Messenger.Models
{
    /// <summary>
    /// A group of the organization tree: an office department ("DOMAIN"), a favourite list
    /// ("MYLIST", "DEFAULT"), a group room ("ORGGROUP") or one of the roots (Organization).
    /// </summary>
    public class Group : Member
    {
        private readonly ObservableCollection<Member> _members = new ObservableCollection<Member>();
        private readonly List<User> _groupUserList = new List<User>();
        private readonly List<string> _groupUserSeqList = new List<string>();

        /// <summary>
        /// Favourite list number or group-room number given by the server.
        /// </summary>
        public string GroupNo { get; set; }

        /// <summary>
        /// basic_info_no of an office root; Office matches roots by it when the organization
        /// changes.
        /// </summary>
        public string BasicInfoNo { get; set; }

        public string GroupOwnerSeq { get; set; }

        /// <summary>
        /// DOMAIN, ALLMYLIST, MYLIST, DEFAULT, ALLGROUPLIST, ORGGROUP ...
        /// </summary>
        public string Type { get; set; }

        public string PhotoUrl { get; set; }

        public bool IsRoot { get; set; }

        /// <summary>
        /// A group room of type "C" (customer service).
        /// </summary>
        public bool IsCSGroup { get; set; }

        /// <summary>
        /// The users and subgroups shown under this group.
        /// </summary>
        public ObservableCollection<Member> Members
        {
            get { return _members; }
        }

        /// <summary>
        /// Participants of a group room.
        /// </summary>
        public List<User> GroupUserList
        {
            get { return _groupUserList; }
        }

        /// <summary>
        /// UserSeqs of the participants of a group room.
        /// </summary>
        public List<string> GroupUserSeqList
        {
            get { return _groupUserSeqList; }
        }
    }
}
