using Messenger.Networks;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    /// <summary>
    /// A person in the organization tree or in the favourite lists.
    /// </summary>
    public class User : Member
    {
        private string _pos;
        private string _talk;
        private string _photoUrl;
        private UserStatus _status;

        public string UserSeq { get; set; }

        /// <summary>
        /// Employee number; filled only for users under the selected root.
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// Position (job title).
        /// </summary>
        public string Pos
        {
            get { return _pos; }
            set { _pos = value; ViewModelPropertyChange("Pos"); }
        }

        /// <summary>
        /// Today's message (status text). The server's notices change it on the model, and the
        /// tree nodes that show the user are told.
        /// </summary>
        public string Talk
        {
            get { return _talk; }
            set { _talk = value; ViewModelPropertyChange("Talk"); }
        }

        public string PhotoUrl
        {
            get { return _photoUrl; }
            set { _photoUrl = value; ViewModelPropertyChange("PhotoUrl"); }
        }

        /// <summary>
        /// How the user was added to a list: "MEMBER" or "BUDDY".
        /// </summary>
        public string AddType { get; set; }

        /// <summary>
        /// Where the user originally comes from: "MEMBER" or "BUDDY".
        /// </summary>
        public string OrginTyep { get; set; }

        public string GroupType { get; set; }

        /// <summary>
        /// Name of the root the user is listed under, shown in the invitation lists.
        /// </summary>
        public string RootGroup { get; set; }

        public bool IsAdmin { get; set; }

        /// <summary>
        /// A customer-service member of a CS chat room.
        /// </summary>
        public bool IsCS { get; set; }

        public bool IsMe { get; set; }

        public bool IsMobile { get; set; }

        public bool IsSelectedItem { get; set; }

        /// <summary>
        /// Presence, set by Office from the status replies; the presence icons follow it.
        /// </summary>
        public UserStatus Status
        {
            get { return _status; }
            set { _status = value; ViewModelPropertyChange("Status"); }
        }

        /// <summary>
        /// Builds the user of a CS chat room from one entry of the room's "users" (RESRoomInfo).
        /// The photo is taken only when default_photourl is "1", as Chat does; otherwise it stays
        /// empty, which the view models show as the no-image picture.
        /// </summary>
        public static User CreateCSUser(JObject user)
        {
            User csUser = new User();
            csUser.UserSeq = user["userSeq"].ToString();
            csUser.Id = user["user_id"].ToString();
            csUser.Name = user["user_name"].ToString();
            csUser.PhotoUrl = user["default_photourl"].ToString() == "1" ? user["photourl"].ToString() : "";
            csUser.IsCS = true;

            return csUser;
        }
    }
}
