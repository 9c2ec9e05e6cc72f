/*
 * Maintains the shared list of chat rooms, a separate list of search results, and the view models
 * of rooms open as floating windows. Requests go to the server through Transport. MakeRoomList,
 * MakeRoomInfo and SearchMakeRoomList turn replies into ChatRoom rows and announce them through
 * Loaded. SetTitleUserInfo, RoomModifySubject and ReplaceChatRoomInfo patch single rooms in place,
 * and ReplaceChatRoomInfo signals RoomListReplaceEvent so a missing room can be created. Floating
 * windows are tracked by room sequence, at most one per room, and follow their room's title and
 * blink changes.
 */
namespace Messenger.Models
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Messenger.Networks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Messenger.ViewModels;
    using Messenger.Views;
    using Messenger.Commons.Utils;
    using System.Linq;

    internal class ChatRoomList
    {
        /// <summary>
        /// Raised by MakeRoomList once FirstReq is false, and by SearchMakeRoomList with
        /// SearchArgs, so handlers can tell a search from a refresh by the argument type. It is
        /// raised without a null check, so a handler must be attached first.
        /// </summary>
        public event EventHandler Loaded;
        /// <summary>
        /// Raised by ReplaceChatRoomInfo with RoomSeqArgs; BCreate tells the handler the room is
        /// not in Rooms yet.
        /// </summary>
        public event EventHandler RoomListReplaceEvent;
        /// <summary>
        /// Raised only through SearchError, without a null check.
        /// </summary>
        public event EventHandler SearchErrorEvent;
        /// <summary>
        /// Holds at most one view model per room sequence; AddFloatingRoom refuses a second.
        /// </summary>
        private List<FloatingChatRoomViewModel> _floatingChatRoomViewModels
            = new List<FloatingChatRoomViewModel>();
        /// <summary>
        /// While true, MakeRoomList fills Rooms without raising Loaded. The constructor and
        /// InitChatRoomList set it, and in the code shown only the FirstReq setter clears it.
        /// </summary>
        private bool _firstReq;
        /// <summary>
        /// Number of rooms whose new_message was "1" in the last MakeRoomList. It is reset there,
        /// and the other methods here leave it alone.
        /// </summary>
        private int _unReadMsg;
        private Transport _transport;
        private List<ChatRoom> _rooms;
        private List<ChatRoom> _searchRooms;

        public List<ChatRoom> Rooms
        {
            get { return _rooms; }
            set { _rooms = value; }
        }

        public List<ChatRoom> SearchRooms
        {
            get { return _searchRooms; }
            set { _searchRooms = value; }
        }

        public int UnReadMsg
        {
            get { return _unReadMsg; }
            set { _unReadMsg = value; }
        }

        public bool FirstReq
        {
            get { return _firstReq; }
            set { _firstReq = value; }
        }

        private ChatRoomList()
        {
            _firstReq = true;
            _rooms = new List<ChatRoom>();
            _searchRooms = new List<ChatRoom>();
            _transport = Transport.Instance();
        }

        /// <summary>
        /// Clears Rooms but not SearchRooms or the floating windows, and rearms the first-request
        /// state so the next MakeRoomList stays silent.
        /// </summary>
        public void InitChatRoomList()
        {
            _firstReq = true;
            _rooms.Clear();
        }

        /// <summary>
        /// The reply is not awaited here; Rooms changes only when MakeRoomList is given the result.
        /// </summary>
        public void ReqRoomList()
        {
            JObject jObject = new JObject();
            jObject.Add("dummy", 0);
            jObject.Add("emoji", "1");
            _transport.Send("REQRoomList", jObject);
        }

        public void ReqRoomInfo(string RoomSeq)
        {
            JObject jObject = new JObject();
            jObject.Add("roomSeq", RoomSeq);
            jObject.Add("dummy", 0);
            _transport.Send("REQRoomInfo", jObject);
        }

        /// <summary>
        /// Recomputes one room's title, member count and photo from its member list and writes them
        /// through SetTitleUserInfo, which does nothing if the room is not in Rooms. In a
        /// one-to-one room ("0") every member is counted and every other member is named. In a
        /// group room only members with break_away "0" are counted, and they are named unless they
        /// are the current user. A group with self and A present and B gone gives count 2 and title
        /// "A".
        /// </summary>
        public void MakeRoomInfo(JToken result)
        {            
            string multiTitle = "";
            string titleUserPhotoUrl = "";
            int totCount = 0;
            string roomSeq = result["roomSeq"].ToString();
            string subject = result["subject"].ToString(); 
            string is_multichat = result["is_multichat"].ToString();

            JToken allUser = result["users"];
            foreach (JObject item in allUser)
            {
                string photoUrl = "";
                string break_away = item["break_away"].ToString();
                string userSeq = item["userSeq"].ToString();
                string userName = item["user_name"].ToString();
                string default_photourl = item["default_photourl"].ToString();
                // "1" means the member has a photo of their own; any other value uses the
                // placeholder resource.
                if (default_photourl == "1")
                {
                    photoUrl = item["photourl"].ToString();
                }
                else
                {
                    photoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                }

                bool bMyuser = false;
                if (userSeq == Auth.Instance().UserSeq)
                {
                    bMyuser = true;
                }
                if (is_multichat == "0")
                {
                    totCount++;
                    if (!bMyuser)
                    {
                        multiTitle = multiTitle + userName + ", ";
                        // The last other member wins, so a one-to-one room shows its partner's
                        // photo.
                        titleUserPhotoUrl = photoUrl;
                    }
                }
                else
                {
                    if(!bMyuser)
                    {
                        if (break_away == "0")
                        {
                            multiTitle = multiTitle + userName + ", ";
                        }
                    }
                    if(break_away == "0")
                    {
                        totCount++;
                    }
                }
            }
            // A non-empty subject replaces the member list as title. Otherwise the trailing ", "
            // is cut off, so "A, B, " becomes "A, B".
            if (subject != null && !subject.Equals(""))
            {
                multiTitle = subject;
            }
            else
            {
                if(multiTitle == "")
                {
                    multiTitle = (string)Application.Current.FindResource("STR_CHATUSER_EMPTY");
                }
                else
                {
                    multiTitle = multiTitle.Substring(0, multiTitle.LastIndexOf(", "));
                }
            }
            
            if(is_multichat == "0")
            {
                this.SetTitleUserInfo(roomSeq, multiTitle, totCount, titleUserPhotoUrl);
            }
            else
            {
                this.SetTitleUserInfo(roomSeq, multiTitle, totCount, Application.Current.FindResource("STR_NOGROUPIMAGE").ToString());
            }
            
        }

        /// <summary>
        /// Rebuilds Rooms from scratch from the server's list and recounts unread rooms. Favorites
        /// are inserted at the front in arrival order and the rest appended, so items F1, N1, F2
        /// end up as F1, F2, N1.
        /// </summary>
        public void MakeRoomList(JToken result)
        {
            ChatRoom room;
            Rooms.Clear();
            _unReadMsg = 0;
            int favCnt = 0;
            foreach (JObject item in result)
            {
                room = new ChatRoom();
                room.MsgSeq = item["msgSeq"].ToString();
                room.RoomSeq = item["roomSeq"].ToString();
                // 단체방 방제 적용
                room.Subject = item["subject"].ToString();
                // Title precedence is subject, then joined_username, then the empty-room text. A
                // room of the user alone, or a room of type G or C, can override it further below.
                if (room.Subject != null && !room.Subject.Equals(""))
                {
                    room.Joined_UserName = room.Subject;
                }
                else
                {
                    room.Joined_UserName = item["joined_username"].ToString();
                }
                if (room.Joined_UserName == "")
                {
                    room.Joined_UserName = (string)Application.Current.FindResource("STR_CHATUSER_EMPTY");
                }
                room.Joined_Number = item["joined_number"].ToString();
                room.LastMsg_Message = item["lastmsg_message"].ToString();
                // The date is set before the time because the time setter builds Lastmsg_fulltime
                // from the stored date.
                room.LastMsg_Date = item["lastmsg_date"].ToString();
                room.LastMsg_Time = item["lastmsg_time"].ToString();
                room.Favorites = item["favorites"].ToString();
                room.Is_MultiCaht = item["is_multichat"].ToString();
                room.New_Message = item["new_message"].ToString();
                // Setting IsBlink also updates any floating window already open for this room.
                room.IsBlink = room.New_Message == "1" ? true : false;
                room.IsAlarmRoom = (item.Value<string>("is_notifyroom") == "1") ? true : false;
                room.Default_PhotoUrl = item["default_photourl"].ToString();
                // Left null when the server omits firstmsg_uid; SearchMakeRoomList then skips this
                // room.
                room.FirstMsgSeq = item["firstmsg_uid"] != null ? item["firstmsg_uid"].ToString() : null;
                room.BSearchMsg = false;
                

                if (room.Favorites.Equals("1"))
                {
                    room.RootGroup = Application.Current.FindResource("STR_FAVORITES_TEXT").ToString();
                }
                else
                {
                    room.RootGroup = Application.Current.FindResource("STR_CHATTING_TEXT").ToString();
                }
                // Target의 프로필사진(원본, 섬네일모두)를 roomList에 만들때 적용해줌

                if (room.Default_PhotoUrl == "0")
                {
                    if (room.Is_MultiCaht == "1")
                    {
                        room.PhotoUrl = Application.Current.FindResource("STR_NOGROUPIMAGE").ToString();
                    }
                    else
                    {
                        room.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                    }
                }
                else
                {
                    // Any default_photourl other than "0" takes the server's photourl; "0" picks
                    // the group or single placeholder above.
                    room.PhotoUrl = item["photourl"].ToString();
                }
                if (item["is_myroom"] != null)
                {
                    // Only "1" marks the room as the user's own. The current user must be in
                    // Office's UserMap, since its PhotoUrl is read right after, and an empty
                    // profile photo keeps the photo chosen above.
                    room.IsMyRoom = item["is_myroom"].ToString().Equals("1") ? true : false;
                    if(room.IsMyRoom)
                    {
                        room.Joined_UserName = Auth.Instance().Name + "(나와의 채팅방)";
                        User user;
                        Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out user);
                        if(!user.PhotoUrl.Equals(""))
                        {
                            room.PhotoUrl = user.PhotoUrl;
                        }
                    }
                }

                room.RoomType = item["room_type"] != null ? item["room_type"].ToString() : "N";
                room.GroupInfoNo = item["group_info_no"] != null ? item["group_info_no"].ToString() : "0`";
                // Rooms of type G or C take the group's name and photo when the ALLGROUPLIST
                // organization has a group with the same number; otherwise the values above stay.
                // The cast assumes every member of that organization is a Group.
                if (room.RoomType.Equals("G") || room.RoomType.Equals("C"))
                {

                    Organization Org = Office.Instance().Organizations.Find(org => org.Type.Equals("ALLGROUPLIST"));
                    if(Org != null)
                    {
                        Group group = Org.Members.FirstOrDefault(mem => ((Group)mem).GroupNo.Equals(room.GroupInfoNo)) as Group;
                        if(group != null)
                        {
                            room.Joined_UserName = group.Name;
                            room.PhotoUrl = group.PhotoUrl;
                        }
                    }

                   
                }

                // Counted as unread only when the value is exactly "1".
                if (room.New_Message.CompareTo("1") == 0)
                {
                    _unReadMsg ++;
                }
                if (room.Favorites.Equals("1"))
                {
                    Rooms.Insert(favCnt, room);
                    favCnt ++;
                }
                else
                {
                    Rooms.Add(room);
                }
            }
            if (!_firstReq)
                Loaded(this, new EventArgs());
        }
        public void SearchError()
        {
            SearchErrorEvent(this, new EventArgs());
        }
        /// <summary>
        /// Builds SearchRooms from message search hits, using Rooms for titles and photos, and
        /// skips hits whose room is not in Rooms or has a null FirstMsgSeq. Hits at or after the
        /// room's first visible message whose text contains the query (case-insensitive) are added
        /// in result order. Other hits whose room title or the user's own name contains the query
        /// go to a second list, which is appended afterwards. Loaded is raised with SearchArgs
        /// whatever FirstReq is.
        /// </summary>
        public void SearchMakeRoomList(JToken result, string searchMsg)
        {
            SearchRooms.Clear();
            List<ChatRoom> nameSearchRooms = new List<ChatRoom>();
            foreach (JObject itemObj in result)
            {
                string roomSeq = itemObj["roomSeq"].ToString();
                string msgSeq = itemObj["msgSeq"].ToString();
                string message = itemObj["message"].ToString();
                ChatRoom recentRoomInfo = Rooms.Find(item => item.RoomSeq.Equals(roomSeq));
                if (recentRoomInfo != null && recentRoomInfo.FirstMsgSeq != null)
                {
                    // Both sequences are compared as 64-bit numbers, so they must be numeric text.
                    // With a first sequence of 100 and a hit at 95 the check fails, and only the
                    // name test below applies.
                    if (Convert.ToInt64(recentRoomInfo.FirstMsgSeq) <= Convert.ToInt64(msgSeq))
                    {
                        //메시지검색
                        if (message.ToLower().Contains(searchMsg.ToLower()))
                        {
                            this.AddSearchRoom(itemObj, recentRoomInfo);
                        }
                        //이름에 포함되경우 SearchRoom의 마지막에 추가
                        else if (recentRoomInfo.Joined_UserName.ToLower().Contains(searchMsg.ToLower()) ||
                            Auth.Instance().Name.ToLower().Contains(searchMsg.ToLower()))
                        {
                            this.AddSearchRoom(itemObj, recentRoomInfo, nameSearchRooms);
                        }
                    }
                    else if (recentRoomInfo.Joined_UserName.ToLower().Contains(searchMsg.ToLower()) ||
                            Auth.Instance().Name.ToLower().Contains(searchMsg.ToLower()))
                    {
                        // For hits before the room's first visible message, the Rooms entry itself
                        // is listed rather than a search copy, so it keeps BSearchMsg false.
                        nameSearchRooms.Add(recentRoomInfo);
                    }
                }
            }
            if(nameSearchRooms.Count()!=0)     
            {
                // MsgSeq is compared as text, not as a number, so "9" sorts above "10". A room
                // appears once for each matching hit.
                foreach (ChatRoom room in nameSearchRooms.OrderByDescending((ChatRoom data) => data.MsgSeq).ToList())
                {
                    SearchRooms.Add(room);
                }
            }
            this.Loaded(this, new SearchArgs());
        }

        /// <summary>
        /// Closes the room's floating window, if one is found for its view model, and stops
        /// tracking it; RemoveFloatingRoom only stops tracking.
        /// </summary>
        internal void EscapeFloatingRoom(string roomSeq)
        {
            var floatingRoom = this.FindFloatingRoom(roomSeq);
            if (floatingRoom != null)
            {
                FloatingChatRoom FloatingChat = GlobalFunc.FindWindow(floatingRoom) as FloatingChatRoom;
                if (FloatingChat != null)
                    FloatingChat.CloseAndDeleteRegistry();
                _floatingChatRoomViewModels.Remove(floatingRoom);
            }
        }

        /// <summary>
        /// Copies a search hit into a new ChatRoom marked BSearchMsg. Message, sequence and sent
        /// date and time come from the hit; title, members, alarm flag and photo come from the
        /// matching Rooms entry. When nameSearchRooms is given, the copy goes there instead of
        /// straight into SearchRooms.
        /// </summary>
        public void AddSearchRoom(JObject itemObj, ChatRoom recentRoomInfo, List<ChatRoom> nameSearchRooms=null)
        {
            ChatRoom room = new ChatRoom();
            room.RoomSeq = itemObj["roomSeq"].ToString();
            room.MsgSeq = itemObj["msgSeq"].ToString();
            room.LastMsg_Message = itemObj["message"].ToString();
            room.LastMsg_Date = itemObj["sent_date"].ToString();
            room.LastMsg_Time = itemObj["sent_time"].ToString();
            room.Is_MultiCaht = recentRoomInfo.Is_MultiCaht;
            room.Joined_UserName = recentRoomInfo.Joined_UserName;
            room.Joined_Number = recentRoomInfo.Joined_Number;
            room.IsAlarmRoom = recentRoomInfo.IsAlarmRoom;

            room.Default_PhotoUrl = recentRoomInfo.Default_PhotoUrl;

            room.Subject = recentRoomInfo.Subject;

            room.BSearchMsg = true;
            // 단체방 방제 적용
            if (room.Subject != null && !room.Subject.Equals(""))
            {
                room.Joined_UserName = room.Subject;
            }
            // A null title stays null; only an empty one gets the empty-room text.
            if (room.Joined_UserName != null && room.Joined_UserName.Equals(""))
            {
                room.Joined_UserName = (string)Application.Current.FindResource("STR_CHATUSER_EMPTY");
            }
            // Target의 프로필사진(원본, 섬네일모두)를 roomList에 만들때 적용해줌


            if (room.Default_PhotoUrl.Equals("0"))
            {
                
                // Default_PhotoUrl and Is_MultiCaht must be non-null here, since Equals is called
                // on them.
                if (room.Is_MultiCaht.Equals("1"))
                {
                    room.PhotoUrl = Application.Current.FindResource("STR_NOGROUPIMAGE").ToString();
                }
                else
                {
                    room.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                }
            }
            else
            {
                room.PhotoUrl = recentRoomInfo.PhotoUrl;
            }
            
            room.Favorites = "0";
            room.New_Message = "0";
            // IsBlink starts false, so this assignment raises no change and does not touch
            // floating windows.
            room.IsBlink = false;
            
            if(nameSearchRooms != null)
            {
                nameSearchRooms.Add(room);
            }
            else
            {
                SearchRooms.Add(room);
            }
        }

        internal void AddFloatingRoom(FloatingChatRoomViewModel floatingChatRoom)
        {
            if (floatingChatRoom == null)
            {
                return;
            }

            // if exist, then do not add
            if (!_floatingChatRoomViewModels.Exists(x => x.RoomSeq == floatingChatRoom.RoomSeq))
            {
                _floatingChatRoomViewModels.Add(floatingChatRoom);
            }
        }

        /// <summary>
        /// Only stops tracking; the window itself is not closed here. Blank sequences are ignored.
        /// </summary>
        internal void RemoveFloatingRoom(string roomSeq)
        {
            if (string.IsNullOrWhiteSpace(roomSeq))
            {
                return;
            }

            FloatingChatRoomViewModel floatingChatRoom = this.FindFloatingRoom(roomSeq);
            if (floatingChatRoom != null)
            {
                _floatingChatRoomViewModels.Remove(floatingChatRoom);
            }
        }

        /// <summary>
        /// Called from ChatRoom.IsBlink; rooms without a floating window are ignored.
        /// </summary>
        internal void ModifyFloatingRoomBlink(string roomSeq, bool isBlink)
        {
            var floatingChatRoom = this.FindFloatingRoom(roomSeq);
            if (floatingChatRoom != null)
            {
                floatingChatRoom.IsBlink = isBlink;
            }
        }

        internal void ModifyFloatingRoomName(string roomSeq, string roomName)
        {
            if (string.IsNullOrWhiteSpace(roomSeq))
            {
                return;
            }
            var floatingChatRoom = this.FindFloatingRoom(roomSeq);
            if (floatingChatRoom != null)
            {
                floatingChatRoom.RoomName = roomName;
            }
        }

        /// <summary>
        /// Inserts a placeholder room at index 0, ahead of the favorites, with no title or photo.
        /// It is stamped with the local date as yyyy-MM-dd and the current time as HH:mm. Its
        /// title, member count and photo stay as set here until SetTitleUserInfo or MakeRoomList
        /// replaces them.
        /// </summary>
        public ChatRoom AddRoom(string roomSeq, string roomType, string msgSeq, string Message)
        {
            ChatRoom room = new ChatRoom();
            room.MsgSeq = msgSeq;
            room.RoomSeq = roomSeq;
            room.RoomType = roomType;
            room.Joined_UserName = "";
            room.Joined_Number = "0";
            room.LastMsg_Message = Message;
            room.New_Message = "0";
            room.IsBlink = false;
            room.Favorites = "0";
            room.RootGroup = Application.Current.FindResource("STR_CHATTING_TEXT").ToString();
            room.LastMsg_Date = DateTime.Today.Date.ToString("yyyy-MM-dd");
            room.LastMsg_Time = DateTime.Now.ToString("HH:mm");
            room.PhotoUrl = "";
            Rooms.Insert(0, room);

            return room;
        }

        /// <summary>
        /// Sends the leave request and drops the room locally at once, without waiting for a reply.
        /// An unknown roomSeq still sends the request and leaves Rooms unchanged.
        /// </summary>
        public void EscapeRoom(string roomSeq)
        {
            ChatRoom room = FindRoom(roomSeq);

            JObject jObject = new JObject();
            jObject.Add("dummy", 0);
            jObject.Add("roomSeq", roomSeq);
            _transport.Send("REQRoomEscapeUser", jObject);

            Rooms.Remove(room);
        }
        /// <summary>
        /// Scans the whole list, so with duplicate sequences the last match is returned; null when
        /// none matches.
        /// </summary>
        public ChatRoom FindRoom(string roomSeq)
        {
            ChatRoom chatRoom = null;
            Rooms.ForEach(room =>
            {
                if (room.RoomSeq == roomSeq)
                {
                    chatRoom = room;
                }
            });

            return chatRoom;
        }

        /// <summary>
        /// Uses the same scan as FindRoom over the floating view models.
        /// </summary>
        public FloatingChatRoomViewModel FindFloatingRoom(string roomSeq)
        {
            FloatingChatRoomViewModel floatingChatroom = null;
            _floatingChatRoomViewModels.ForEach(room =>
            {
                if (room.RoomSeq == roomSeq)
                {
                    floatingChatroom = room;
                }
            });

            return floatingChatroom;
        }

        /// <summary>
        /// Opens a floating window for a room in Rooms, titled by Subject when it is not blank and
        /// by Joined_UserName otherwise, and carrying the room's blink state. Left and top are
        /// passed on to the window. If the room already floats, its window is moved to the mouse
        /// position instead; a room that is neither in Rooms nor floating is ignored.
        /// </summary>
        public void CreateAndShowFloatingRoom(string inputRoomSeq, 
            double left = Double.MinValue, double top = Double.MinValue)
        {
            if (string.IsNullOrWhiteSpace(inputRoomSeq))
            {
                return;
            }

            ChatRoom room = FindRoom(inputRoomSeq);
            FloatingChatRoomViewModel floatingChatRoom = FindFloatingRoom(inputRoomSeq);

            if(floatingChatRoom == null && room != null)
            {
                string roomSeq = room.RoomSeq;
                string title = String.IsNullOrWhiteSpace(room.Subject) ? room.Joined_UserName : room.Subject;
                bool isBlink = room.IsBlink;

                FloatingChatRoomViewModel vmWindow = new FloatingChatRoomViewModel(roomSeq, title, isBlink);
                var window = new FloatingChatRoom(vmWindow, left, top);

                // Tracked so that later IsBlink and RoomModifySubject changes reach its view
                // model.
                AddFloatingRoom(vmWindow);
                window.Show();
            }
            else if (floatingChatRoom != null)
            {
                Window floatingWindow = GlobalFunc.FindWindow(floatingChatRoom);
                if (floatingWindow != null)
                {
                    Point point = GlobalFunc.GetMousePosition();
                    floatingWindow.Left = point.X;
                    floatingWindow.Top = point.Y;
                }
            }
        }

        /// <summary>
        /// A null photoUrl marks the room as having no photo and keeps the old PhotoUrl. Any other
        /// value, including "", is stored with Default_PhotoUrl "1". FirstMsgSeq changes only when
        /// firstmsg_uid is given.
        /// </summary>
        public void SetTitleUserInfo(string roomSeq, string titleUserName, int totalUserCount, string photoUrl, string firstmsg_uid = null)
        {
            ChatRoom room = FindRoom(roomSeq);
            if (room != null)
            {
                room.Joined_UserName = titleUserName;
                room.Joined_Number = totalUserCount.ToString();
                if(photoUrl != null)
                {
                    room.Default_PhotoUrl = "1";
                    room.PhotoUrl = photoUrl;
                }
                else
                {
                    room.Default_PhotoUrl = "0";
                }
                
                if(firstmsg_uid != null)
                {
                    room.FirstMsgSeq = firstmsg_uid;
                }
                

            }
        }

        /// <summary>
        /// Only the displayed title changes; Subject is left as is. An open floating window of
        /// the room takes the new title too.
        /// </summary>
        public void RoomModifySubject(string roomSeq, string subject)
        {
            ChatRoom room = FindRoom(roomSeq);
            if (room != null)
            {
                room.Joined_UserName = subject;
            }
            ModifyFloatingRoomName(roomSeq, subject);
        }

        /// <summary>
        /// Updates the last message of a known room in place without reordering Rooms. For an
        /// unknown room it only raises the event with BCreate true and the message details.
        /// RoomListReplaceEvent is raised in both cases; a null message does nothing. roomType,
        /// when known (a Notify for a room with no window), goes with a room to be created.
        /// </summary>
        public void ReplaceChatRoomInfo(ChatMessage Message, string roomType = null)
        {
            if (Message != null)
            {
                ChatRoom room = FindRoom(Message.RoomSeq);
                RoomSeqArgs arg = new RoomSeqArgs ();
                if(room != null)
                {
                    room.LastMsg_Message = Message.Message;
                    room.MsgSeq = Message.MsgSeq;
                    // The date is set before the time so Lastmsg_fulltime is built from the new
                    // date.
                    room.LastMsg_Date = Message.SentDate;
                    room.LastMsg_Time = Message.SentTime;
                    arg.BCreate = false;
                    arg.RoomSeq = Message.RoomSeq;
                }        
                else
                {
                    arg.BCreate = true;
                    arg.RoomSeq = Message.RoomSeq;
                    arg.MsgSeq = Message.MsgSeq;
                    arg.Message = Message.Message;
                    arg.RoomType = roomType;
                }
                // Raised without a null check, so a handler must be attached.
                this.RoomListReplaceEvent(this, arg);
            }
        }

        public static ChatRoomList Instance()
        {
            return Singleton<ChatRoomList>.Instance;
        }

        /// <summary>
        /// Unknown rooms are ignored; the flag raises no change notice.
        /// </summary>
        public void SetActivated(string roomSeq, bool activated)
        {
            ChatRoom room = this.FindRoom(roomSeq);
            if (room == null)
            {
                return;
            }

            room.IsActivated = activated;
        }

        /// <summary>
        /// Reopens the floating rooms kept in the registry (FloatingChatRoom keeps each open one
        /// with its "left;top") at their places, once the room list has arrived. A room already
        /// floating stays where it is.
        /// </summary>
        public void LoadFloatingRoomsInfo()
        {
            foreach (string roomSeq in Setting.Instance().LoadRegistryNames("FLOATINGROOM"))
            {
                string[] position = (Setting.Instance().LoadRegistry("FLOATINGROOM", roomSeq) as string).Split(';');
                if (FindFloatingRoom(roomSeq) == null)
                    CreateAndShowFloatingRoom(roomSeq, Convert.ToDouble(position[0]), Convert.ToDouble(position[1]));
            }
        }
    }
}
