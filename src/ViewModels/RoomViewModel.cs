/*
 * Exposes a ChatRoom to data binding by passing each property through to the room and raising
 * change notifications, so the values are stored on the ChatRoom and not on the view model. The
 * constructor registers the view model with its room through AddViewModel. Two methods act on the
 * alarm flag: REQSetAlarmRoom sends the room's current flag through Networks.Transport, and
 * ChangeChatAlarmRoom copies it onto the matching Chat in ChatList.
 */
using Messenger.Models;

using Newtonsoft.Json.Linq;

namespace Messenger.ViewModels
{
    public class RoomViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing model for every property below; any other view model built on the same ChatRoom
        /// reads and writes the same values.
        /// </summary>
        private ChatRoom _chatRoom = null;

        public RoomViewModel(ChatRoom room)
        {
            _chatRoom = room;
            // Registers this view model with its room, so code holding the ChatRoom can reach the
            // view models built on it.
            _chatRoom.AddViewModel(this);
        }

        public string MsgSeq {
            get { return _chatRoom.MsgSeq; }
            set { _chatRoom.MsgSeq = value; OnPropertyChanged("MsgSeq"); }
        }

        public string RoomSeq
        {
            get { return _chatRoom.RoomSeq; }
            set { _chatRoom.RoomSeq = value; OnPropertyChanged("RoomSeq"); }
        }

        public string RootGroup
        {
            get { return _chatRoom.RootGroup; }
            set { _chatRoom.RootGroup = value; OnPropertyChanged("RootGroup"); }
        }

        public string Subject
        {
            get { return _chatRoom.Subject; }
            set { _chatRoom.Subject = value; OnPropertyChanged("Subject"); }
        }

        public string Joined_UserName
        {
            get { return _chatRoom.Joined_UserName; }
            set { _chatRoom.Joined_UserName = value; OnPropertyChanged("Joined_UserName"); }
        }

        public string Joined_Number
        {
            get { return _chatRoom.Joined_Number; }
            set { _chatRoom.Joined_Number = value; OnPropertyChanged("Joined_Number"); }
        }


        public string LastMsg_Message
        {
            get { return _chatRoom.LastMsg_Message; }
            set { _chatRoom.LastMsg_Message = value; OnPropertyChanged("LastMsg_Message"); }
        }

        public string LastMsg_Date
        {
            get { return _chatRoom.LastMsg_Date; }
            set {_chatRoom.LastMsg_Date = value; OnPropertyChanged("LastMsg_Date"); }
        }

        public string LastMsg_Time
        {
            get { return _chatRoom.LastMsg_Time; }
            set { _chatRoom.LastMsg_Time = value; OnPropertyChanged("LastMsg_Time"); }
        }

        public string Lastmsg_fulltime
        {
            get { return _chatRoom.Lastmsg_fulltime; }
            set { _chatRoom.Lastmsg_fulltime = value; OnPropertyChanged("Lastmsg_fulltime"); }
        }

        public string Is_MultiCaht
        {
            get { return _chatRoom.Is_MultiCaht; }
            set { _chatRoom.Is_MultiCaht = value; OnPropertyChanged("Is_MultiCaht"); }
        }

        public string Favorites
        {
            get { return _chatRoom.Favorites; }
            set { _chatRoom.Favorites = value; OnPropertyChanged("Favorites"); }
        }

        public string New_Message
        {
            get { return _chatRoom.New_Message; }
            set { _chatRoom.New_Message = value; OnPropertyChanged("New_Message"); }
        }

        public bool IsAlarmRoom {
            get { return _chatRoom.IsAlarmRoom;}
            set { _chatRoom.IsAlarmRoom = value; OnPropertyChanged("IsAlarmRoom"); }
        }

        /// <summary>
        /// Unlike most setters here, this one raises no change notification, so a binding on
        /// IsBlink does not update when the value is set through this property.
        /// </summary>
        public bool IsBlink {
            get { return _chatRoom.IsBlink; }
            set { _chatRoom.IsBlink = value; }
        }

        public bool IsMyRoom {
            get { return _chatRoom.IsMyRoom; }
            set { _chatRoom.IsMyRoom = value; OnPropertyChanged("IsMyRoom"); }
        }

        public string Default_PhotoUrl
        {
            get { return _chatRoom.Default_PhotoUrl; }
            // Returns early when the value is unchanged, so an equal assignment raises no
            // notification.
            set
            {
                if (_chatRoom.Default_PhotoUrl == value)
                {
                    return;
                }
                _chatRoom.Default_PhotoUrl = value;
                OnPropertyChanged("Default_PhotoUrl");
            }
        }

        public string PhotoUrl
        {
            get { return _chatRoom.PhotoUrl; }
            set
            {
                if (_chatRoom.PhotoUrl == value)
                {
                    return;
                }
                _chatRoom.PhotoUrl = value;
                OnPropertyChanged("PhotoUrl");
            }
        }

        public bool BSearchMsg
        {
            get { return _chatRoom.BSearchMsg; }
            set { _chatRoom.BSearchMsg = value; OnPropertyChanged("BSearchMsg"); }
        }
        public string FirstMsgSeq
        {
            get { return _chatRoom.FirstMsgSeq; }
            set { _chatRoom.FirstMsgSeq = value; OnPropertyChanged("FirstMsgSeq"); }
        }

        /// <summary>
        /// The setter raises no change notification, so bindings do not see a new RoomType until
        /// something else refreshes them.
        /// </summary>
        public string RoomType
        {
            get { return _chatRoom.RoomType; }
            set { _chatRoom.RoomType = value; }
        }

        /// <summary>
        /// Sends the flag as "1" when IsAlarmRoom is true and "0" otherwise, together with the
        /// room's RoomSeq. Call it after IsAlarmRoom holds the new value.
        /// </summary>
        public void REQSetAlarmRoom()
        {
            JObject o = new JObject();
            o.Add("is_notifyroom", (IsAlarmRoom) ? "1" : "0");
            o.Add("roomSeq", RoomSeq);
            o.Add("dummy", "");

            Networks.Transport.Instance().Send("REQSetAlarmRoom", o);
        }

        /// <summary>
        /// Copies IsAlarmRoom onto the Chat that ChatList finds by RoomSeq, and does nothing when
        /// no such Chat exists.
        /// </summary>
        public void ChangeChatAlarmRoom()
        {
            Chat c = ChatList.Instance().Find(RoomSeq);
            if (c != null)
            {
                c.IsAlarmRoom = IsAlarmRoom;
            }
        }
    }
}
