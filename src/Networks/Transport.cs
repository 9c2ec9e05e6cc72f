/*
 * Keeps one WebSocket connection to the messaging server and turns each incoming frame into model
 * updates or events for the UI. Connect opens the socket, and OnOpened then sends REQConnUserSeq.
 * The success replies chain into status and room-list requests until RESRoomList raises MsgOpen on
 * the first load. OnReceived decodes every frame with DecodePacket, handles the login-cancel flag
 * and the E0002 code first, then dispatches on the packet name to Chat, ChatRoomList, Office,
 * AlarmList or one of the public events. Unexpected drops go through OnClosed and Reconnect, which
 * schedule timer ticks, and Send and OnReceived read _reconnectTime to tell whether a reconnect is
 * already pending.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
using System.Threading;

namespace Messenger.Networks
{
    /// <summary>
    /// The constructor is private, so outside code gets the object through Instance, and every such
    /// caller shares the socket, the reconnect timer and the counters below.
    /// </summary>
    class Transport
    {
		#region Define
		/// <summary>
		/// Number of reconnects scheduled since the last successful open. Reconnect gives up once
		/// it passes 3, and OnOpened resets it.
		/// </summary>
		private int _retryCount = 0;
		/// <summary>
		/// Set by WebSocketClose and cleared by Connect and InitTransport. While it is true,
		/// OnClosed does nothing, so a deliberate close does not start reconnecting.
		/// </summary>
		private bool _isLogout = false;
		/// <summary>
		/// Delay in seconds of the pending reconnect. Zero doubles as "no reconnect in progress":
		/// Send and the E0002 branch of OnReceived test it, and OnOpened and the give-up path of
		/// Reconnect set it back to 0.
		/// </summary>
		private int _reconnectTime = 0;

        /// <summary>
        /// Replaced on every Connect and set to null by Disconnect and WebSocketClose, which is why
        /// IsConnect checks for null before reading State.
        /// </summary>
        private WebSocket webSocketClient = null;

		/// <summary>
		/// A DispatcherTimer repeats its Tick until stopped. Each tick here only raises
		/// MsgReconnectEvent, so opening the next connection is left to whoever handles that event.
		/// </summary>
		public DispatcherTimer _reconnectTimer;

		/// <summary>
		/// MsgOpen fires on the first successful RESRoomList after FirstReq is set, and MsgError
		/// fires when Reconnect gives up after three scheduled attempts.
		/// </summary>
		public EventHandler MsgOpen;
		public EventHandler MsgError;
		/// <summary>
		/// LogoutEvent carries LogoutArgs whose Method is false for RESDuplicatedUser and true for
		/// RESForceLogout.
		/// </summary>
		public EventHandler LogoutEvent;

		/// <summary>
		/// Raised on a successful RESForceExit.
		/// </summary>
		public EventHandler ExitEvent;

		/// <summary>
		/// MsgReconnectEvent is raised on every timer tick. MsgReconnectInitEvent is raised once
		/// per unexpected close, before Reconnect schedules the timer or gives up.
		/// </summary>
		public EventHandler MsgReconnectEvent;
		public EventHandler MsgReconnectInitEvent;

		/// <summary>
		/// Raised by Send when a packet cannot go out while a reconnect is already pending. It
		/// carries a CallConfirmBoxArgs with a title and message taken from application resources.
		/// </summary>
		public EventHandler ReconnectMsgBoxEvent;

		/// <summary>
		/// These events are declared as plain EventHandler but are raised with typed arguments
		/// (CallConfirmBoxArgs, LoginUserNotiArgs, RoomSeqArgs, NotifyArgs, OrgGroupArgs,
		/// OrgFavoritesArgs, ErrorArgs, MemberOptionArgs, ReadCountArgs), so a handler must cast
		/// the argument to read its fields.
		/// </summary>
		public EventHandler UserSeqAuthFailedEvent;
		public EventHandler LoginUserNotiEvent;
		public EventHandler CreateRoomEvent;
		public EventHandler NotifyEvent;
		public EventHandler OrgFavoritesEvent;
		public EventHandler OrgGroupTreeEvent;
		public EventHandler OrgGroupRoomEvent;
		public EventHandler ErrorEvent;
		public EventHandler LoginCancelEvent;
		public EventHandler GetMemberOptionEvent;
		public EventHandler MobileReadEvent;
		#endregion

		/// <summary>
		/// The Tick handler is attached only here, so repeated Reconnect calls just change Interval
		/// and restart the same timer. The timer belongs to the dispatcher of the thread that
		/// creates the instance.
		/// </summary>
		private Transport()
		{
            _reconnectTimer = new DispatcherTimer();
            _reconnectTimer.Tick += new EventHandler(Reconnect_Tick);
            _isLogout = false;
		}

        /// <summary>
        /// Prepares for a new sign-in by clearing the logout flag, so later drops reconnect again,
        /// and stopping any pending reconnect tick. The retry counters are left as they are.
        /// </summary>
        public void InitTransport()
        {
            _isLogout = false;
            _reconnectTimer.Stop();
        }

        /// <summary>
        /// Used for logout, after which the sign-in is no longer complete. Setting _isLogout keeps
        /// OnClosed from starting a reconnect.
        /// </summary>
        public void WebSocketClose()
        {
            // Cleared even when there is no socket to close.
            GlobalFunc.IsLoginComplete = false;
            if (webSocketClient != null)
            {
                _isLogout = true;
                _reconnectTimer.Stop();
                webSocketClient.Close();
                webSocketClient = null;
            }
        }

        /// <summary>
        /// Always returns true. The real outcome arrives later through Opened, Error or Closed.
        /// A new connection clears the logout flag, so that its drop starts a reconnect.
        /// </summary>
        public bool Connect()
        {
            _isLogout = false;
            // The host is read from Zookeeper on every call, so a changed host takes effect on the
            // next connection.
            string uri = "wss://" + Zookeeper.Instance().Host;    

            Logger.Info(uri);
            string subProtocols = "";
            
            webSocketClient = new WebSocket4Net.WebSocket(uri, subProtocols, WebSocketVersion.Rfc6455);
            

            // All handlers are attached before Open, so the Opened, Error and Closed events of
            // this attempt cannot be missed.
            webSocketClient.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(OnError);
            // Server certificates that fail validation are rejected.
            webSocketClient.Security.AllowUnstrustedCertificate = false;
            webSocketClient.Opened += new EventHandler(OnOpened);
            webSocketClient.Closed += new EventHandler(OnClosed);
            webSocketClient.MessageReceived += new EventHandler<MessageReceivedEventArgs>(OnReceived);

            
            // Open returns without waiting for the handshake.
            webSocketClient.Open();


            return true;
        }

        /// <summary>
        /// Unlike WebSocketClose, this leaves _isLogout as it is. The old socket's Closed is
        /// detached first: closing a dropped socket raises Closed again, which would start another
        /// reconnect from inside this one.
        /// </summary>
        public void Disconnect()
        {
            if (webSocketClient != null)
            {
                webSocketClient.Closed -= OnClosed;
                webSocketClient.Close();
                webSocketClient = null;
            }
        }

		public bool IsConnect()
		{
            // Returns true only when a client exists and its state is Open. A socket that is still
            // connecting or already closing counts as disconnected, and Send then takes its
            // not-connected branch.
            if (webSocketClient != null && webSocketClient.State == WebSocketState.Open)
                return true;

			return false;
		}

        /// <summary>
        /// WebSocketClose sets _isLogout before it closes, and Disconnect detaches this handler
        /// first. Neither path reaches the reconnect below, so only closes made some other way,
        /// such as a network drop, do.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            if (!_isLogout)
            {
                // Sign-in is marked incomplete before listeners hear MsgReconnectInitEvent.
                GlobalFunc.IsLoginComplete = false;
                Logger.Error(e.ToString());

                // Listeners hear this before Reconnect runs, so they learn of the drop before the
                // timer is scheduled or MsgError is raised.
                MsgReconnectInitEvent(this, new EventArgs());
                Reconnect();
            }
        }

		/// <summary>
		/// A successful open ends any reconnect cycle. The counters go to zero and the timer stops,
		/// so the next drop starts again with a random delay and the full three tries.
		/// </summary>
		private void OnOpened(object sender, EventArgs e)
		{
			GlobalFunc.IsLoginComplete = true;
			Logger.Info("Connected Server");
			_reconnectTime = 0;
            _retryCount = 0;
			_reconnectTimer.Stop();
			ReqConnUserSeq();	//재연결 성공 시 사용자 권한 체크
		}

		/// <summary>
		/// Errors are only logged. Reconnecting is driven by Closed, not by Error.
		/// </summary>
		private void OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
		{
            Logger.Error(e.Exception.ToString());
        }

		/// <summary>
		/// Worked example: on the first drop _reconnectTime is 0, so a random value from
		/// GlobalFunc.Random(10, 180) is picked, say 45; the count becomes 1 and a tick follows
		/// after 45 s. If Reconnect runs again before any open, the delay is 60 and the count 2,
		/// then 60 and 3. On the fourth call the count is 4, so both values reset to 0 and MsgError
		/// is raised instead of starting the timer.
		/// </summary>
		public void Reconnect()
		{
            _reconnectTimer.Stop();

            // Tearing down the old client means IsConnect reports false until a new Connect, so
            // Send during the wait takes its reconnect-pending branch.
            Disconnect();

            
            if (_reconnectTime == 0)
            {
				// Only the first attempt of a cycle gets a random delay; later attempts in the
				// same cycle use a fixed 60 s.
				_reconnectTime = GlobalFunc.Random(10, 180);
            }
            else
                _reconnectTime = 60;


            _retryCount++;

			if (_retryCount <= 3)
			{
				Logger.Info("reconnectTime : {0}", _reconnectTime);
                _reconnectTimer.Interval = TimeSpan.FromSeconds(_reconnectTime);
                _reconnectTimer.Start();
			}
			else
			{
				// Because _reconnectTime is back to 0 after giving up, a later Send or a later
				// E0002 reply calls Reconnect itself and starts a fresh cycle.
				_reconnectTime = 0;
                _retryCount = 0;
                MsgError(this, new EventArgs());
			}
		}

        /// <summary>
        /// The timer is not stopped here. With the same interval it keeps ticking until OnOpened,
        /// Reconnect, InitTransport or WebSocketClose stops it.
        /// </summary>
        private void Reconnect_Tick(object sender, EventArgs e)
        {
            MsgReconnectEvent(this, new EventArgs());
        }


        /// <summary>
        /// Method and ErrorCode are always set; the other fields are filled only when the code is
        /// "0000". Missing keys become null, except RoomType, which becomes "". A success reply
        /// without groupInfo changes ErrorCode to "ERROR" but still keeps the RoomSeq and UserSeq
        /// already read.
        /// </summary>
        private OrgGroupArgs CreateOrgGroupArgs(WebSocketPacket packet, JToken code, JToken result)
        {
            OrgGroupArgs args = new OrgGroupArgs();
            args.Method = packet.name;
            args.ErrorCode = code.ToString();

            if (code.ToString().Equals("0000"))
            {
                args.RoomSeq = result["roomSeq"] != null ? result["roomSeq"].ToString() : null;
                args.UserSeq = result["userSeq"] != null ? result["userSeq"].ToString() : null;

                if (result["groupInfo"] != null)
                {
                    args.GroupInfoNo = result["groupInfo"]["group_info_no"] != null ? result["groupInfo"]["group_info_no"].ToString() : null;
                    args.GroupName = result["groupInfo"]["group_name"] != null ? result["groupInfo"]["group_name"].ToString() : null;
                    args.MainImage = result["groupInfo"]["main_img"] != null ? result["groupInfo"]["main_img"].ToString() : null;
                    args.OwnerSeq = result["groupInfo"]["ownerSeq"] != null ? result["groupInfo"]["ownerSeq"].ToString() : null;
                    args.Users = result["groupInfo"]["users"] != null ? result["groupInfo"]["users"] : null;
                    args.RoomType = result["groupInfo"]["room_type"] != null ? result["groupInfo"]["room_type"].ToString() : "";
               }
                else
                    args.ErrorCode = "ERROR";
            }

            return args;
        }

        private void OnReceived(object sender, MessageReceivedEventArgs e)
        {
            // While the login-cancel flag is set, the next frame is consumed without being
            // decoded. Handlers get LoginCancelEvent, the flag is cleared, and the frame itself is
            // dropped.
            if (GlobalFunc.IsLoginCancel == true)
            {
                LoginCancelEvent(this, new EventArgs());
                GlobalFunc.IsLoginCancel = false;
                return;
            }

            Logger.Debug("{0}", e.Message);
            WebSocketPacket receivePacket = DecodePacket(e.Message);

            // Frames without the ":::" separator come back from DecodePacket with data unset and
            // are ignored.
            if (receivePacket.data == null)
                return;

            // code is used unconditionally below, so every decoded args object is expected to
            // carry it; result and dummy may be absent. dummyMsg defaults to "0" and is passed on
            // to Chat.Parser and to several event arguments.
            JToken code = receivePacket.data["code"];
            JToken result = receivePacket.data["result"];
            JToken dummy = receivePacket.data["dummy"];
            string dummyMsg = "0";

            if (dummy != null)
            {
                dummyMsg = dummy.ToString();
            }

            // On RESConnUserSeq the failure is reported and handling stops. For any other packet
            // with E0002, a Reconnect is started and the packet dropped when no reconnect is
            // pending. While one is pending (_reconnectTime not 0), the packet falls through to
            // the switch, so the E0002 branch of RESGroupRoomCreate is reached only then.
            if (code.ToString().Equals("E0002"))
            {
                if (receivePacket.name.Equals("RESConnUserSeq"))
                {
                    RaiseUserSeqAuthFailed();
                    return;
                }
                else
                {
                    if (_reconnectTime == 0)
                    {
                        Reconnect();
                        return;
                    }
                }
            }

            // Names not listed here, and the listed cases with an empty body, are ignored.
            switch (receivePacket.name)
            {
                case "GroupCreateWebNotify":
                case "GroupCloseWebNotify":
                case "GroupSettingWebNotify":
                    OrgGroupArgs cArgs = CreateOrgGroupArgs(receivePacket, code, result);
                    // The tree event is always raised; the room event only when the notification
                    // names a room, meaning RoomSeq is non-null and not "0".
                    OrgGroupTreeEvent(this, cArgs);

                    if (cArgs.RoomSeq != null && !cArgs.RoomSeq.Equals("0"))
                        OrgGroupRoomEvent(this, cArgs);

                    break;
                case "GroupAddMemberWebNotify":
                    OrgGroupArgs aArgs = CreateOrgGroupArgs(receivePacket, code, result);
                    OrgGroupTreeEvent(this, aArgs);

                    // If a chat for this room is open in ChatList, it also parses the
                    // notification.
                    string aRoomSeq = result["roomSeq"].ToString();
                    Chat achat = ChatList.Instance().Find(aRoomSeq);

                    if (achat != null)
                        achat.Parser(receivePacket.name, result, dummyMsg);
                    break;
                case "GroupDeleteMemberWebNotify":
                    string dRoomSeq = result["roomSeq"].ToString();
                    OrgGroupArgs dArgs = CreateOrgGroupArgs(receivePacket, code, result);

                    // Removing the current user from a group that has a room goes to both the tree
                    // and room listeners. Any other removal goes only to the open chat for the
                    // room, without the tree event.
                    if (dArgs.RoomSeq != null && !dArgs.RoomSeq.Equals("0") && dArgs.UserSeq != null && dArgs.UserSeq.Equals(Auth.Instance().UserSeq))
                    {
                        OrgGroupTreeEvent(this, dArgs);
                        OrgGroupRoomEvent(this, dArgs);
                    }
                    else
                    {
                        Chat dchat = ChatList.Instance().Find(dRoomSeq);
                        if (dchat != null)
                            dchat.Parser(receivePacket.name, result, dummyMsg);
                    }
                    break;
                // The first reply after OnOpened, answering ReqConnUserSeq.
                case "RESConnUserSeq":
                    if (code.ToString().Equals("0000"))
                    {
                        // socket_id is stored only when present; otherwise the earlier SocketId
                        // stays.
                        if (result["socket_id"] != null)
                            Auth.Instance().SocketId = result["socket_id"].ToString();
                        Office.Instance().MakeMyInfo(result);
                        // Starts the chain in which the RESGetUserStatus handler below requests
                        // the room list, whose reply raises MsgOpen on the first load.
                        Office.Instance().ReqGetUserStatus();

                        // The alarm count is fetched only when the LogoutTime setting is
                        // non-empty.
                        if (Setting.Instance().LogoutTime != null && Setting.Instance().LogoutTime != "")
                            AlarmList.Instance().GetData("count", false, null, null, "office");
                    }
                    break;
                case "RESSetUserStatus":
                    if (code.ToString().Equals("0000"))
                    {
                        // Only the LoginUserNotiEvent depends on the NoticeUser setting; the
                        // status updates below run either way.
                        if (Setting.Instance().NoticeUser)
                        {
                            LoginUserNotiArgs lArgs = new LoginUserNotiArgs();
                            lArgs.UserSeq = result["userSeq"].ToString();
                            lArgs.Status = result["status"].ToString();
                            LoginUserNotiEvent(this, lArgs);
                        }

                        Office.Instance().SetUserStatus(receivePacket.name, result);
                        ChatList.Instance().ChatUserStatusChange(result["userSeq"].ToString());
                    }
                    break;
                case "RESGetUserStatus":
                    if (code.ToString().Equals("0000"))
                    {
                        Office.Instance().SetUserStatus(receivePacket.name, result);
                        ChatRoomList.Instance().ReqRoomList();
                    }
                    break;
                case "RESRoomList":
                    if (code.ToString().Equals("0000"))
                    {
                        ChatRoomList.Instance().MakeRoomList(result);

                        // FirstReq makes MsgOpen fire once. It is cleared here, so later
                        // RESRoomList replies, such as those requested after RESRoomFavorites,
                        // only rebuild the list unless FirstReq is set again.
                        if (ChatRoomList.Instance().FirstReq)
                        {
                            MsgOpen(this, new EventArgs());
                            ChatRoomList.Instance().FirstReq = false;
                        }
                    }
                    break;
                case "RESRoomCreate":

                    // On success, CreateRoomEvent gets the new room seq and the echoed dummy.
                    // E0005 is reported through ErrorEvent, and any other code raises nothing.
                    if (code.ToString().Equals("0000"))
                    {
                        string roomSeq = result["roomSeq"].ToString();
                        RoomSeqArgs args = new RoomSeqArgs();
                        args.RoomSeq = roomSeq;
                        args.Dummy = dummyMsg;
                        CreateRoomEvent(this, args);
                    }
                    else if (code.ToString().Equals("E0005"))
                    {
                        ErrorArgs errorArgs = new ErrorArgs();
                        errorArgs.ErrorCode = code.ToString();
                        errorArgs.ErrorTypeName = receivePacket.name;
                        ErrorEvent(this, errorArgs);
                    }
                    break;
                case "RESGroupRoomCreate":

                    // Same as RESRoomCreate, with an extra E0002 branch that is reached only while
                    // a reconnect is pending, as noted at the E0002 check above.
                    if (code.ToString().Equals("0000"))
                    {
                        string roomSeq = result["roomSeq"].ToString();
                        RoomSeqArgs args = new RoomSeqArgs();
                        args.RoomSeq = roomSeq;
                        args.Dummy = dummyMsg;
                        CreateRoomEvent(this, args);
                    }
                    else if (code.ToString().Equals("E0002"))
                    {
                        ErrorArgs errorArgs = new ErrorArgs();
                        errorArgs.ErrorCode = code.ToString();
                        errorArgs.ErrorTypeName = receivePacket.name;
                        ErrorEvent(this, errorArgs);
                    }
                    else if (code.ToString().Equals("E0005"))
                    {
                        ErrorArgs errorArgs = new ErrorArgs();
                        errorArgs.ErrorCode = code.ToString();
                        errorArgs.ErrorTypeName = receivePacket.name;
                        ErrorEvent(this, errorArgs);
                    }
                    break;
                case "Notify":

                    if (code.ToString().Equals("0000"))
                    {
                        string roomSeq = result["roomSeq"].ToString();
                        // An open chat gets the whole notification. Otherwise the message is
                        // treated as one for a room without a chat, and a desktop notification is
                        // built from it.
                        Chat chat = ChatList.Instance().Find(roomSeq);

                        if (chat != null)
                        {
                            chat.Parser(receivePacket.name, result, dummyMsg);
                        }
                        else
                        {
                            string systemMsg = result["system_msg"].ToString();
                            string userSeq = result["userSeq"].ToString();
                            // Value<string> yields null for a missing or null key, so an absent
                            // is_notifyroom counts as "1": the room becomes an alarm room and
                            // flash is on.
                            string alarmRoom = result.Value<string>("is_notifyroom") ?? "1";

                            if (systemMsg != "1") //시스템 메세지는 제외
                            {
                                // A Chat is registered only for messages from other users. After
                                // this Add, later Notify packets for the room take the chat.Parser
                                // path above. A message of the user's own still raises NotifyEvent
                                // below but adds no chat.
                                if (!userSeq.Equals(Auth.Instance().UserSeq))
                                {
                                    Chat addChat = new Chat(roomSeq, true);
                                    addChat.IsAlarmRoom = (alarmRoom == "1") ? true : false;
                                    ChatList.Instance().Add(roomSeq, addChat);
                                }

                                NotifyArgs args = new NotifyArgs();
                                args.RoomSeq = roomSeq;
                                args.MsgSeq = result["msgSeq"].ToString();
                                args.Message = result["message"].ToString();
                                args.SenderName = result["sender_name"].ToString();
                                args.RoomType = result.Value<string>("room_type") ?? "";
                                args.UseFlash = (alarmRoom == "1") ? true : false;
                                args.AttachType = result["attach_type"].ToString();
                                // For webhook messages ("W") that carry webhook_info, an empty
                                // setting name or photo url is replaced by a default from
                                // application resources. Without webhook_info, both fields stay
                                // unset.
                                if(args.AttachType.Equals("W"))
                                {
                                    if (result["webhook_info"] != null)
                                    {
                                        args.WSettingName = result["webhook_info"]["setting_name"] != null ? result["webhook_info"]["setting_name"].ToString() : "";
                                        args.WPhotoUrl = result["webhook_info"]["photo_url"] != null ? result["webhook_info"]["photo_url"].ToString() : "";
                                        if(args.WPhotoUrl.Equals(""))
                                        {
                                           args.WPhotoUrl = Application.Current.FindResource("IMAGE_WEBHOOK_ICON1_L").ToString();
                                        }

                                        if(args.WSettingName.Equals(""))
                                        {
                                            args.WSettingName = Application.Current.FindResource("STR_WEBHOOK_SETTING_DEFAULT_NAME").ToString();
                                        }
                                    }
                                }
                                args.UserSeq = userSeq;
                                NotifyEvent(this, args);
                            }
                        }
                    }
                    break;
                case "RESRoomInfo":
                case "RESRoomRead":
                case "RESRoomWrite":
                case "RESGetToken":
                case "RESGetFileServer":
                case "RESRoomUploadFile":
                case "RESStatus":

                    // roomSeq is read from every one of these responses, error replies included.
                    string chatRoomSeq = result["roomSeq"].ToString();
                    Chat profileChat = ChatList.Instance().Find(chatRoomSeq);

                    if (profileChat != null)
                    {
                        // An open chat gets successful replies through Parser and failed ones
                        // through ErrorPaser, along with the code.
                        if (code.ToString().Equals("0000"))
                            profileChat.Parser(receivePacket.name, result, dummyMsg);
                        else
                            profileChat.ErrorPaser(receivePacket.name, result, code.ToString(), dummyMsg);
                    }
                    else
                    {
                        if (receivePacket.name.Equals("RESStatus"))
                        {
                            Logger.Debug("[{0}] {1}", receivePacket.name, "Not Find ChatList or Mobile Send Msg");
                        }
                        else if (receivePacket.name.Equals("RESRoomInfo"))
                        {
                            // Without an open chat, RESRoomInfo updates the room list only for
                            // rooms the list already holds.
                            if (ChatRoomList.Instance().FindRoom(chatRoomSeq) != null)
                                ChatRoomList.Instance().MakeRoomInfo(result);
                        }
                        else
                            Logger.Error("[{0}] {1}", receivePacket.name, "Not Find ChatList");
                    }

                    // RESStatus raises MobileReadEvent after the handling above, whether or not a
                    // chat was found and whatever the code. memberinfo_uid becomes the UserSeq of
                    // the read-count arguments.
                    if (receivePacket.name.Equals("RESStatus"))
                    {
                        string memberinfo_uid = result["memberinfo_uid"].ToString();
                        ReadCountArgs rArgs = new ReadCountArgs();
                        rArgs.RoomSeq = chatRoomSeq;
                        rArgs.UserSeq = memberinfo_uid;
                        if (MobileReadEvent != null)
                            MobileReadEvent(this, rArgs);
                    }
                    break;
                case "RESRoomDownloadFile":
                    break;
                case "RESSetToday":
                    if (code.ToString().Equals("0000"))
                    {
                        Office.Instance().SetUserTalk(result);
                    }
                    break;
                case "RESRoomAddUser":
                    if (code.ToString().Equals("0000"))
                    {
                        string newRoomSeq = result["roomSeq"].ToString();
                        string oldRoomSeq = result["oldRoomSeq"].ToString();
                        // The open chat is looked up by oldRoomSeq, not by the new roomSeq, and is
                        // given an empty dummy.
                        Chat chat = ChatList.Instance().Find(oldRoomSeq);

                        if (chat != null)
                            chat.Parser(receivePacket.name, result, "");

                    }
                    else if (code.ToString().Equals("E0005"))
                    {
                        ErrorArgs errorArgs = new ErrorArgs();
                        errorArgs.ErrorCode = code.ToString();
                        errorArgs.ErrorTypeName = receivePacket.name;
                        ErrorEvent(this, errorArgs);
                    }
                    break;
                case "RESRoomModifySubject":
                    if (code.ToString().Equals("0000"))
                    {
                        string roomseq = result["roomSeq"].ToString();
                        string subject = result["subject"].ToString();
                        Chat chat = ChatList.Instance().Find(roomseq);

                        // An open chat updates its own subject; otherwise the room list gets the
                        // new subject directly.
                        if (chat != null)
                            chat.Parser(receivePacket.name, result, "");
                        else
                            ChatRoomList.Instance().RoomModifySubject(roomseq, subject);
                    }
                    break;
                case "RESRoomEscapeUser":
                    break;
                case "RESRoomFavorites":
                    // Reloads the room list. Since FirstReq is already cleared after the first
                    // load, the reply does not raise MsgOpen again.
                    if (code.ToString().Equals("0000"))
                        ChatRoomList.Instance().ReqRoomList();
                    break;
                case "NotifyAlarm":
                    if (code.ToString().Equals("0000"))
                    {
                        AlarmList.Instance().AddAlarmList(result);
                    }
                    break;
                case "RESSetProfile":
                    if (code.ToString().Equals("0000"))
                    {
                        Office.Instance().SetUserProfile(result);
                    }
                    break;
                case "RESAddGroup":
                case "RESRenameGroup":
                case "RESDeleteGroup":
                case "RESAddMembers":
                case "RESDeleteMembers":
                case "RESMoveMembers":
                case "RESAcceptBuddy":
                case "RESRefuseBuddy":
                case "RESCancelBuddy":
                case "RESDeleteBuddy":
                case "RESFindUser":
                case "RESAddBuddy":
                case "RESSetAdminBuddy":
                    // Method, Dummy and errorCode are set for every response in this group,
                    // whatever the code.
                    OrgFavoritesArgs arg = new OrgFavoritesArgs();
                    arg.Method = receivePacket.name;
                    arg.Dummy = dummyMsg;
                    arg.errorCode = code.ToString();
                    if (code.ToString().Equals("0000"))
                    {
                        // Methods without a case here (RESRenameGroup, RESAddMembers,
                        // RESDeleteMembers, RESMoveMembers, RESRefuseBuddy) carry only the common
                        // fields.
                        switch (arg.Method)
                        {
                            case "RESAddGroup":
                            case "RESDeleteGroup":
                                arg.GroupNo = result["group_no"].ToString();
                                break;
                            case "RESFindUser":
                                arg.UserNo = result["user_no"].ToString();
                                arg.Name = result["name"].ToString();
                                arg.Today = result["today"].ToString();
                                arg.ProfileImage = result["profile_image"].ToString();
                                arg.BuddyFlag = result["buddy_flag"].ToString();
                                break;
                            case "RESAcceptBuddy":
                                // The state decides the fields. "added" reads buddy_no and an
                                // optional buddy_status, "accepted" reads the profile fields and
                                // an optional user_status, and any other state reads nothing more.
                                arg.State = result["state"].ToString();
                                if (arg.State == "added")
                                {
                                    arg.BuddyNo = result["buddy_no"].ToString();
                                    if (result["buddy_status"] != null)
                                    {
                                        arg.BuddyStatus = result["buddy_status"].ToString();
                                    }
                                }
                                else if (arg.State == "accepted")
                                {
                                    arg.GroupNo = result["group_no"].ToString();
                                    arg.UserNo = result["user_no"].ToString();
                                    arg.Name = result["name"].ToString();
                                    arg.Today = result["today"].ToString();
                                    arg.ProfileImage = result["profile_image"].ToString();
                                    if (result["user_status"] != null)
                                    {
                                        arg.UserStatus = result["user_status"].ToString();
                                    }
                                }

                                if (arg.State != "accepted")
                                {
                                    arg.Dummy = dummyMsg;
                                }
                                break;
                            case "RESCancelBuddy":
                                arg.BuddyNo = result["buddy_no"].ToString();
                                break;
                            case "RESDeleteBuddy":
                                // "deleted" keeps the dummy, "broke" reads buddy_no, and other
                                // states set only State.
                                arg.State = result["state"].ToString();
                                if (arg.State == "deleted")
                                {
                                    arg.Dummy = dummyMsg;
                                }
                                else if (arg.State == "broke")
                                {
                                    arg.BuddyNo = result["buddy_no"].ToString();
                                }
                                break;
                            case "RESAddBuddy":
                                arg.State = result["state"].ToString();
                                // Only the "received" state carries the sender's profile; other
                                // states set only State.
                                if (arg.State.Equals("received"))
                                {
                                    arg.UserNo = result["user_no"].ToString();
                                    arg.Name = result["name"].ToString();
                                    arg.Today = result["today"].ToString();
                                    arg.ProfileImage = result["profile_image"].ToString();
                                }
                                break;
                            case "RESSetAdminBuddy":
                                // This reply uses the key buddyFlag, unlike buddy_flag in
                                // RESFindUser, and defaults to "" when it is absent.
                                arg.BuddyFlag = result["buddyFlag"] != null ? result["buddyFlag"].ToString() : "";
                                break;
                        }
                    }
                    else
                    {
                        // On failure, State is "error", so handlers can tell from State alone. The
                        // empty-string check guards the indexer, because reading a key from a
                        // string JValue such as "" throws.
                        arg.State = "error";
                        if (!result.ToString().Equals("") && result["buddy_no"] != null)
                        {
                            arg.BuddyNo = result["buddy_no"].ToString();
                        }
                    }
                    // Raised for every response in this group, success or failure.
                    OrgFavoritesEvent(this, arg);
                    break;
                case "RESDuplicatedUser":
                    if (code.ToString().Equals("0000"))
                    {
                        Logger.Info("Call RESDuplicatedUser Logout");
                        LogoutArgs args = new LogoutArgs();
                        // false marks a duplicate login; RESForceLogout below passes true.
                        args.Method = false;
                        LogoutEvent(this, args);
                    }
                    break;
                case "RESForceExit":
                    if (code.ToString().Equals("0000"))
                    {
                        ExitEvent(this, new EventArgs());
                    }
                    break;
                case "RESForceLogout":
                    if (code.ToString().Equals("0000"))
                    {
                        LogoutArgs args = new LogoutArgs();
                        args.Method = true;
                        LogoutEvent(this, args);
                    }
                    break;
                case "RESGetMemberOption":
                    if (code.ToString().Equals("0000"))
                    {
                        MemberOptionArgs args = new MemberOptionArgs();
                        args.Receive = result["receive"].ToString();
                        GetMemberOptionEvent(this, args);
                    }
                    break;
                case "RESMobileAppReceive":
                    break;
                case "RESLog":
                    {
                        // The log upload runs on the thread pool, so this handler returns without
                        // waiting for it.
                        ThreadPool.QueueUserWorkItem(oArgument =>
                        {
                            MsgFileTransfer uploadFile = new MsgFileTransfer();
                            uploadFile.UploadLog();
                        });

                        break;
                    }
            }
        }

        /// <summary>
        /// "as string" gives null when a resource is not a string.
        /// </summary>
        private void RaiseUserSeqAuthFailed()
        {
            CallConfirmBoxArgs cArg = new CallConfirmBoxArgs();
            cArg.Title = Application.Current.FindResource("STR_ERROR_ALARM") as string;
            cArg.Message = Application.Current.FindResource("STR_USERSEQ_ERROR") as string;
            UserSeqAuthFailedEvent(this, cArg);
        }

		/// <summary>
		/// Sent by OnOpened on every open, reconnects included, so each new socket is authenticated
		/// again. The reply is handled under RESConnUserSeq.
		/// </summary>
		public void ReqConnUserSeq()
		{
			JObject args = new JObject();
			args.Add("userSeq", Auth.Instance().UserSeq);
			args.Add("authkey", Auth.Instance().Authkey);

			Send("REQConnUserSeq", args);
		}

		/// <summary>
		/// The frame is {"name": eventName, "args": args} serialized and prefixed with "5:::", the
		/// same separator DecodePacket splits on. When the socket is not open, the packet is
		/// dropped. If a reconnect is pending, the user gets a message box; otherwise the failure
		/// is logged and a reconnect cycle starts.
		/// </summary>
		public void Send(string eventName, JObject args)
		{
            if (IsConnect())
            {
                JObject json = new JObject();
                json.Add(new JProperty("name", eventName));
                json.Add(new JProperty("args", args));


                string data = "5:::" + JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
                webSocketClient.Send(data);
                // The copy constructor builds a separate object, so removing authkey changes only
                // the logged text.
                JObject logArgs = new JObject(args);
                logArgs.Remove("authkey");
                Logger.Debug("[{0}] {1}", eventName, logArgs.ToString().JsonToSimpleString());
            }
            else
            {
                // A nonzero _reconnectTime means a reconnect is already scheduled, so the user is
                // told instead of the cycle being restarted.
                if (_reconnectTime != 0)
                {
                    CallConfirmBoxArgs fileArg = new CallConfirmBoxArgs();
                    fileArg.Title = Application.Current.FindResource("STR_ERROR_ALARM") as string;
                    fileArg.Message = Application.Current.FindResource("STR_ERROR_RECONNECTING") as string;
                    ReconnectMsgBoxEvent(this, fileArg);
                }
                else
                {
                    Logger.Error("Not Connected");
                    Reconnect();
                }
            }
		}

        /// <summary>
        /// Example: "5:::{\"name\":\"Notify\",\"args\":[{\"code\":\"0000\"}]}" gives type 5, name
        /// "Notify" and data as the first element of args. The split is capped at two parts, so any
        /// ":::" inside the JSON stays in tokens[1]. A message without ":::" returns a packet whose
        /// name and data are unset.
        /// </summary>
        public WebSocketPacket DecodePacket(String message)
        {
            WebSocketPacket packet = new WebSocketPacket();
            string[] tokens = message.Split(new[] { ":::" }, 2, StringSplitOptions.None);

            if (tokens.Length == 2)
            {
                packet.type = Convert.ToInt32(tokens[0]);
                JObject jObject = JObject.Parse(tokens[1]);
                packet.name = jObject["name"].ToString();
                packet.data = jObject["args"][0];
            }
            return packet;
        }

		/// <summary>
		/// Returns the shared instance held by Singleton&lt;Transport&gt;.
		/// </summary>
		public static Transport Instance()
		{
			return Singleton<Transport>.Instance;
		}
	}
}
