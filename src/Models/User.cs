using Messenger.Networks;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    /// <summary>
    /// A person in the organization tree or in the favourite lists.
    /// </summary>
    public class User : Member
    {
        public string UserSeq { get; set; }

        /// <summary>
        /// Employee number; filled only for users under the selected root.
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// Position (job title).
        /// </summary>
        public string Pos { get; set; }

        /// <summary>
        /// Today's message (status text).
        /// </summary>
        public string Talk { get; set; }

        public string PhotoUrl { get; set; }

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

        public UserStatus Status { get; set; }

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
