/*
 * Holds one row of the chat room list: room and message sequences, title, member count, last
 * message, photo and flags, mostly kept as the server's strings such as "0" or "1". Setters of
 * displayed fields call ViewModelPropertyChange with the property name; sequences, type and
 * several flags do not notify. IsBlink also passes its value to the floating window of the same
 * room through ChatRoomList.
 */
namespace Messenger.Models
{
    public class ChatRoom : BaseModel
    {
        private string _msgSeq;
        private string _roomSeq;
        private string _subject;
        private string _joined_username;
        private string _joined_number;
        private string _lastmsg_message;
        private string _lastmsg_date;
        private string _lastmsg_time;
        /// <summary>
        /// Derived value, rebuilt from LastMsg_Date and LastMsg_Time whenever the time is set.
        /// </summary>
        private string _lastmsg_fulltime;
        private string _is_multichat;
        private string _new_message;
        private string _default_photourl;
        private string _photourl;
        private string _favorites;
        private string _rootGroup;
        private bool _bSearchMsg;
        private bool _isMyRoom;
        private bool _isAlarmroom;
        private string _firstMsgSeq;
        private bool _isActivated;
        private string _roomType;
        private string _groupInfoNo;
        private bool _isBlink;

        /// <summary>
        /// Set through ChatRoomList.SetActivated; it raises no change notice.
        /// </summary>
        public bool IsActivated { get { return _isActivated; } set { _isActivated = value; } }
        public string FirstMsgSeq { get { return _firstMsgSeq; } set { _firstMsgSeq = value; } }
        public string MsgSeq { get { return _msgSeq; } set { _msgSeq = value; } }
        public string RoomSeq { get { return _roomSeq; } set { _roomSeq = value; } }
        public string Subject { get { return _subject; } set { _subject = value; } }
        public string Joined_UserName { get { return _joined_username; } set { _joined_username = value; ViewModelPropertyChange("Joined_UserName"); } }
        public string Joined_Number { get { return _joined_number; } set { _joined_number = value; ViewModelPropertyChange("Joined_Number"); } }
        public string LastMsg_Message { get { return _lastmsg_message; } set { _lastmsg_message = value; ViewModelPropertyChange("LastMsg_Message"); } }        
        public string LastMsg_Date { get { return _lastmsg_date; } set { _lastmsg_date = value; ViewModelPropertyChange("LastMsg_Date"); } }
        /// <summary>
        /// The full time is built from the date already stored, so LastMsg_Date must be set before
        /// LastMsg_Time. Setting only the date leaves Lastmsg_fulltime on the old value, and a null
        /// date concatenates as empty, giving " 10:30".
        /// </summary>
        public string LastMsg_Time { get { return _lastmsg_time; } set { _lastmsg_time = value; this.Lastmsg_fulltime = this.LastMsg_Date+" "+this.LastMsg_Time; ViewModelPropertyChange("LastMsg_Time"); } }
        public string Lastmsg_fulltime { get { return _lastmsg_fulltime; } set { _lastmsg_fulltime = value; ViewModelPropertyChange("Lastmsg_fulltime"); } }
        /// <summary>
        /// ChatRoomList compares this with "1" to pick the group placeholder image and with "0" for
        /// one-to-one title rules; it raises no change notice.
        /// </summary>
        public string Is_MultiCaht { get { return _is_multichat; } set { _is_multichat = value; } }
        /// <summary>
        /// Unread flag as text. "1" makes ChatRoomList count the room as unread and set IsBlink.
        /// </summary>
        public string New_Message { get { return _new_message; } set { _new_message = value; } }
        /// <summary>
        /// Notifies only on an actual change; the room's floating window follows it.
        /// </summary>
        public bool IsBlink { get { return _isBlink; } set { if(_isBlink != value) { _isBlink = value; ViewModelPropertyChange("IsBlink"); ChatRoomList.Instance().ModifyFloatingRoomBlink(_roomSeq, value); } } }
        public bool IsMyRoom { get { return _isMyRoom; } set { _isMyRoom = value; } }
        public string RoomType { get { return _roomType; } set { _roomType = value; } }
        public string GroupInfoNo { get { return _groupInfoNo; } set { _groupInfoNo = value; } }
        public bool IsAlarmRoom { get { return _isAlarmroom; } set { _isAlarmroom = value; ViewModelPropertyChange("IsAlarmRoom"); } }
        public string Default_PhotoUrl { get { return _default_photourl; } set { _default_photourl = value; } }
        public string PhotoUrl { get { return _photourl; } set { _photourl = value; ViewModelPropertyChange("PhotoUrl"); } }
        /// <summary>
        /// "1" puts the room in the favorites group, which ChatRoomList keeps at the top of Rooms.
        /// </summary>
        public string Favorites { get { return _favorites; } set { _favorites = value; ViewModelPropertyChange("Favorites"); } }
        public string RootGroup { get { return _rootGroup; } set { _rootGroup = value; ViewModelPropertyChange("RootGroup"); } }
        
        /// <summary>
        /// True only on the copies ChatRoomList builds for search results; rooms from the regular
        /// list set it false.
        /// </summary>
        public bool BSearchMsg
        {
            get { return _bSearchMsg; }
            set { _bSearchMsg = value;}
        }
    }
}
