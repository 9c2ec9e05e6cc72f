/*
 * Drives the main messenger window's session from the network side. Connect asks Zookeeper for
 * server data; on success the Transport connects. OnMsgOpen then starts five periodic timers
 * (unread counts, status report, session refresh, idle check, update check) and completes the
 * login, and InitMainwWindowModel stops them when a reconnect begins. Transport events for
 * notices, errors, room creation and reads become main-window calls, chat windows and unread-count
 * changes, with UI work sent through DispatcherHelper. A file-sharing room request stores its file
 * in _fileShareDic under the key it sends as "dummy", until the room-created event returns that
 * key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;

using Messenger.Views;
using Messenger.Commons.Utils;
using Timer = System.Timers.Timer;


namespace Messenger.ViewModels
{
    public class MainWindowModel : ViewModelBase
    {
        private MainWindow _mainWindow;
        private Transport _transport;

        private AlarmList _alarmList;
        
        /// <summary>
        /// True only while the idle check itself switched the user to ABSENT, so new input restores
        /// ONLINE without undoing an absence the user chose.
        /// </summary>
        private bool _timeAbsent;
        /// <summary>
        /// Set by OnMsgReconnectInitEvent and cleared in OnMsgOpen, so it is true from the start of
        /// a reconnect until the connection opens again.
        /// </summary>
        private bool _bReconnect;

        public bool TimeAbsent
        {
            get { return _timeAbsent; }
            set { _timeAbsent = value; }
        }

        public bool BReconnect
        {
            get { return _bReconnect; }
            set { _bReconnect = value; }
        }


        /// <summary>
        /// All timers are created stopped in the constructor; OnMsgOpen starts them and
        /// InitMainwWindowModel stops them.
        /// </summary>
        public DispatcherTimer _countTimer;
        public DispatcherTimer _setUserStatusTimer;
        public DispatcherTimer _sessionUpdateTimer;
        public Timer _AutoAbsentTimer;
        public DispatcherTimer _UpdateTimer;

         /// <summary>
         /// Maps the key sent as "dummy" in a file-sharing room request to the file to upload once
         /// the room exists. OnREQRoomCreate removes the entry when it uses it. Dictionary.Add
         /// throws if the same key is added twice.
         /// </summary>
         Dictionary<string, FileItemViewModel> _fileShareDic = new Dictionary<string, FileItemViewModel>();

        public MainWindowModel(MainWindow window)
        {
            _mainWindow = window;

            _transport = Transport.Instance();
            _transport.MsgOpen += OnMsgOpen;
            _transport.MsgError += OnMsgError;
            _transport.LogoutEvent += OnLogoutEvent;
            _transport.ExitEvent += OnExitEvent;

            _transport.MsgReconnectEvent += OnMsgReconnectEvent;
            _transport.MsgReconnectInitEvent += OnMsgReconnectInitEvent;

            _transport.ReconnectMsgBoxEvent += OnReconnectMsgBoxEvent;


            _transport.UserSeqAuthFailedEvent += OnUserSeqAuthFailedEvent;
            
            _transport.LoginUserNotiEvent += OnLoginUserNotiEvent;

            _transport.CreateRoomEvent += OnREQRoomCreate;
            _transport.ErrorEvent += OnErrorEvent;

            _transport.MobileReadEvent += OnMobileReadEvent;

            _transport.NotifyEvent += OnNotifyEvent;
            _transport.OrgGroupRoomEvent += OnOrgGroupRoomEvent;

            Count.Instance().CompleateEvent += OnCompleateEvent;

            
            _countTimer = new DispatcherTimer();
            _countTimer.Interval = TimeSpan.FromMinutes(3);
            _countTimer.Tick += CountTimer_Tick;

            _setUserStatusTimer = new DispatcherTimer();
            _setUserStatusTimer.Interval = TimeSpan.FromMinutes(3);
            _setUserStatusTimer.Tick += SetUserStatusTimer_Tick;

            _sessionUpdateTimer = new DispatcherTimer();
            _sessionUpdateTimer.Interval = TimeSpan.FromMinutes(5);            
            _sessionUpdateTimer.Tick += SessionUpdateTimer_Tick;

            // System.Timers.Timer raises Elapsed every 3000 ms on a thread-pool thread, not on the
            // UI thread like the DispatcherTimers above.
            _AutoAbsentTimer = new Timer(1000 * 3);
            _AutoAbsentTimer.Elapsed += AutoAbsentTimer_Tick;

            _UpdateTimer = new DispatcherTimer();
            // Every three hours the connection view checks for an update.
            _UpdateTimer.Interval = TimeSpan.FromHours(3);
            _UpdateTimer.Tick += UpdateTimer_Tick;
        }

        private void OnUserSeqAuthFailedEvent(object sender, EventArgs e)
        {
            // Only CallConfirmBoxArgs carry a title and message; any other event args are ignored.
            if(e is CallConfirmBoxArgs)
            {
                CallConfirmBoxArgs confirmBoxArgs = e as CallConfirmBoxArgs;

                _mainWindow.CallConfirmBox(confirmBoxArgs.Title, confirmBoxArgs.Message, true);
                _mainWindow.LoginCancel();
            }
        }

        /// <summary>
        /// Stops every timer and changes no other state; OnMsgReconnectInitEvent calls it when a
        /// reconnect begins.
        /// </summary>
        public void InitMainwWindowModel()
        {
            _countTimer.Stop();
            _setUserStatusTimer.Stop();
            _sessionUpdateTimer.Stop();

            _AutoAbsentTimer.Stop();
            _UpdateTimer.Stop();
        }

        void UpdateTimer_Tick(object sender, EventArgs e)
        {
            _mainWindow.ConnectionView.ConnectionViewModel.CheckUpdate();

        }

        void CountTimer_Tick(object sender, EventArgs e)
        {
            Count.Instance().GetData();
        }

        void SetUserStatusTimer_Tick(object sender, EventArgs e)
        {
            User user;

            Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out user);

            // Status codes sent to the server are ONLINE "1", ABSENT "2" and "0" for any other
            // status. AutoAbsentTimer_Tick passes the same codes to ChangeUserStatus.
            String status = "0";

            if(user.Status == UserStatus.ONLINE)
            {
                status = "1";
            }
            else if(user.Status == UserStatus.ABSENT)
            {
                status = "2";
            }
            else
            {
                status = "0";
            }
            
            
            JObject jObject = new JObject();
            jObject.Add("status", status);

            _transport.Send("REQSetUserStatus", jObject);

        }

        void SessionUpdateTimer_Tick(object sender, EventArgs e)
        {
            // The session is refreshed only while connected; a null or empty Authkey triggers a
            // reconnect instead of a request.
            if(Transport.Instance().IsConnect())
            {
                if(Auth.Instance().Authkey == null || Auth.Instance().Authkey == "")
                {
                    Logger.Info(String.Format("[MainWindowModel] [SessionUpdateTimer_Tick] AuthKey = null || empty"));

                    Transport.Instance().Reconnect();

                    return;
                }
                
                JObject jObject = new JObject();
                jObject.Add("access_token", Auth.Instance().Authkey);
                // "dummy" is always "0" here, unlike the room requests below, where it carries a
                // key from ChatList.GetKey.
                jObject.Add("dummy", "0");

                _transport.Send("REQUpdateSession", jObject);
            }
        }


        //자동 부재
        void AutoAbsentTimer_Tick(object sender, EventArgs e)
        {
            NativeMethods.LastInputInfo lastInputInfo = new NativeMethods.LastInputInfo();
            NativeMethods.GetLastInputInfo(lastInputInfo);
            // GetLastInputInfo fills dwTime with the tick count of the last input, so the
            // difference is the idle time in milliseconds. Because the subtraction is done in
            // uint, it stays correct when the tick count wraps.
            uint sleepTime = ((uint)Environment.TickCount - lastInputInfo.dwTime);

            // AUTOABSENTTIME is read from the registry on every tick, in minutes. For example, 10
            // gives 10 × 1000 × 60 = 600000 ms, so after ten minutes without input an ONLINE user
            // turns ABSENT.
            int autoAbsentTime = Convert.ToInt32(Setting.Instance().LoadRegistry("GENERAL", "AUTOABSENTTIME"));
            if(sleepTime > (int)(autoAbsentTime * 1000 * 60))
            {
                object o = Office.Instance().GetUserStatus(Auth.Instance().UserSeq);
                
                // Only an ONLINE user is switched; a user already ABSENT or in any other status is
                // left alone, and TimeAbsent stays false.
                if(o != null && o is UserStatus)
                {
                    UserStatus userStatus = (UserStatus)o;
                    if (userStatus == UserStatus.ONLINE)
                    {
                        Office.Instance().ChangeUserStatus(Auth.Instance().UserSeq, "2");

                        _mainWindow.ChangeTrayIconUserStatus(UserStatus.ABSENT);

                        TimeAbsent = true;
                    }                
                }

            }
            else
            {
                // When input resumes, the absence is undone only if this check caused it: it sends
                // "1" and restores the ONLINE tray icon.
                if (TimeAbsent)
                {
                    TimeAbsent = false;

                    Office.Instance().ChangeUserStatus(Auth.Instance().UserSeq, "1");
                    _mainWindow.ChangeTrayIconUserStatus(UserStatus.ONLINE);
                }
            }
        }
        
        

        void OnCompleateEvent(object sender, EventArgs e)
        {
            // Count's data has arrived (after CountTimer_Tick or after connecting), so the window
            // redraws its unread count.
            _mainWindow.SetUnReadCount();
        }


        #region Connect

        public void Connect()
        {
            // Asynchronous: the result arrives in OnZookeeperWorkerCompletedEvent.
            // OnMsgReconnectEvent also calls this on reconnect.
            Zookeeper.Instance().GetData(OnZookeeperWorkerCompletedEvent);
        }

        /// <summary>
        /// Runs when the Zookeeper lookup finishes; a sign-in cancelled meanwhile ends here without a
        /// socket, else the transport connects only on success, otherwise the user is logged out
        /// with a message-server error.
        /// </summary>
        public void OnZookeeperWorkerCompletedEvent(object sender, RunWorkerCompletedEventArgs e)
        {
            if (GlobalFunc.IsLoginCancel == true)
            {
                _mainWindow.ConnectionView.LoginCancelCompleate();
                GlobalFunc.IsLoginCancel = false;
                return;
            }

            // Count data is requested in the same call that starts the connection, without waiting
            // for OnMsgOpen.
            NetResult result = (NetResult)e.Result;
            if (result.Status.Equals(NetStatus.NO_ERROR))
            {
                _transport.Connect();

                _alarmList = AlarmList.Instance();

                Count.Instance().GetData();
            }
            else
            {
                _mainWindow.LogoutMessenger();
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_ERROR_MESSAGESERVER"), false);
            }
        }
        #endregion



        #region Transport
        void OnMsgOpen(object sender, EventArgs e)
        {
             // Timers start only when the socket opens, so none run during sign-in or while a
             // reconnect is pending.
             _countTimer.Start();
             _sessionUpdateTimer.Start();

            _setUserStatusTimer.Start();

            _AutoAbsentTimer.Start();
            _UpdateTimer.Start();
  

            _mainWindow.LoginComplete();

            //Restart에 적용
            _mainWindow.RedrawMsgCount();

            // The first room list is built silently (FirstReq), so it is shown here, as is the
            // list after a reconnect; the floating rooms kept at the last sign-out reopen.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (!_mainWindow.RoomListView.bSearchModel)
                    _mainWindow.RoomListView.ViewModel.RefreshRoomList();
                ChatRoomList.Instance().LoadFloatingRoomsInfo();
            });

            // Ends the reconnect period begun by OnMsgReconnectInitEvent.
            BReconnect = false;
        }

        void OnMsgError(object sender, EventArgs e)
        {
            // Logs out first, then shows the message-server error.
            _mainWindow.LogoutMessenger();
            _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_ERROR_MESSAGESERVER"), true);
        }

        void OnLogoutEvent(object sender, EventArgs e)
        {
            _mainWindow.LogoutMessenger();

            LogoutArgs logoutArgs = e as LogoutArgs;

            if (!logoutArgs.Method)//동시 로그인
            {
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_ERROR_DIFFERENTUSERCONNECT"), true);
            }
            else //관리자에 의한 로그아웃
            {
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_FORCE_LOGOUT"), true);
            }

        }

        void OnExitEvent(object sender, EventArgs e)
        {
            _mainWindow.CloseMiviMex();
        }

        void OnMsgReconnectInitEvent(object sender, EventArgs e)
        {
            // Puts the room list back into its first-request state and stops all timers. The
            // timers stay stopped until OnMsgOpen runs again.
            ChatRoomList.Instance().FirstReq = true;
            InitMainwWindowModel();

            BReconnect = true;
        }

        void OnMsgReconnectEvent(object sender, EventArgs e)
        {
            Connect();
        }

        void OnReconnectMsgBoxEvent(object sender, EventArgs e)
        {
            if (e is CallConfirmBoxArgs)
            {
                CallConfirmBoxArgs confirmBoxArgs = e as CallConfirmBoxArgs;

                _mainWindow.CallConfirmBox(confirmBoxArgs.Title, confirmBoxArgs.Message, true);

                // After the message is shown, every open chat window is closed.
                _mainWindow.RoomListView.AllCloseChatWindow();
            }
        }

        void OnLoginUserNotiEvent(object sender, EventArgs e)
        {
            if(e is LoginUserNotiArgs)
            {
                LoginUserNotiArgs loginUserNotiArgs = e as LoginUserNotiArgs;

                // Status "0" is ignored. Otherwise a taskbar notice appears only if the user is
                // known and was not already ONLINE or ABSENT, so a user already signed in raises
                // no notice.
                if (loginUserNotiArgs.Status == "0")
                {
                    return;
                }
                
                User user;

                Office.Instance().UserMap.TryGetValue(loginUserNotiArgs.UserSeq, out user);

                if (user != null && user.Status != UserStatus.ONLINE && user.Status != UserStatus.ABSENT)
                {
                    _mainWindow.CallTaskBar("User", user.Name + (string)Application.Current.FindResource("STR_LOGINUSERNOTI_MESSAGE"), "", "", user.UserSeq);
                }
            }
        }

        /// <summary>
        /// A message came for a room with no open chat window (Transport's Notify). The room list
        /// shows it; a room not listed yet is added with its type. A message of the user's own,
        /// sent from another device, ends there. Any other message marks the room unread and
        /// builds the room's chat window on the Chat that Transport has just made: shown when
        /// NoticeChatViewRun is on, else minimized, flashing only in a room with notifications on.
        /// In such a room the taskbar button flashes (FlashStatusBar) and, with chat notices on
        /// (NoticeChat), a popup comes: ChatAlarm shows sender and text and opens the room on a
        /// click, while the window waits minimized; NewMessage only says that a message came, as
        /// the window has come up itself.
        /// </summary>
        private void OnNotifyEvent(object sender, EventArgs e)
        {
            NotifyArgs args = e as NotifyArgs;

            ChatMessage message = new ChatMessage();
            message.RoomSeq = args.RoomSeq;
            message.MsgSeq = args.MsgSeq;
            message.Message = args.Message;
            message.UserSeq = args.UserSeq;
            // The notice carries no send time, so the room list entry gets today's local date and
            // the current time.
            message.SentDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
            message.SentTime = DateTime.Now.ToString("HH:mm");
            ChatRoomList.Instance().ReplaceChatRoomInfo(message, args.RoomType);

            if (args.UserSeq.Equals(Auth.Instance().UserSeq))
                return;

            ChatRoom chatRoom = ChatRoomList.Instance().FindRoom(args.RoomSeq);
            // IsBlink guards the unread counter: a room already marked adds nothing, so the
            // counter counts rooms, not messages. DecreaseUnreadCount undoes the mark once.
            if (chatRoom != null && !chatRoom.IsBlink)
            {
                chatRoom.IsBlink = true;
                _mainWindow.IncreaseUnReadMsgCount();
            }

            bool viewRun = Setting.Instance().NoticeChatViewRun;
            // A new ChatWindow is always built through CreateNotifiedWindow, without the ChatList
            // lookup that CreateChatWindow does.
            CreateNotifiedWindow(args.RoomSeq, false, viewRun, false, false, false, "", "", "", null, args.UseFlash);

            if (args.UseFlash)
            {
                if (Setting.Instance().FlashStatusBar)
                    _mainWindow.FlashMainWindow();

                if (Setting.Instance().NoticeChat)
                    _mainWindow.CallChatTaskBar(viewRun ? "NewMessage" : "ChatAlarm", args);
            }
        }

        /// <summary>
        /// A group's room changed (Transport's group notices, after OrgGroupTreeEvent has updated
        /// the tree). The room of a closed group, or of one the user was taken out of, is gone:
        /// its chat and floating windows close. The room list is then asked for again, so it
        /// shows a new room, a new name or picture, or no longer the room.
        /// </summary>
        private void OnOrgGroupRoomEvent(object sender, EventArgs e)
        {
            OrgGroupArgs args = e as OrgGroupArgs;

            // Only these two methods close windows; every group notice ends with a new room-list
            // request.
            if (args.Method.Equals("GroupCloseWebNotify") || args.Method.Equals("GroupDeleteMemberWebNotify"))
            {
                ChatList.Instance().Remove(args.RoomSeq);
                DispatcherHelper.CheckBeginInvokeOnUI(() => ChatRoomList.Instance().EscapeFloatingRoom(args.RoomSeq));
            }

            ChatRoomList.Instance().ReqRoomList();
        }

        #endregion

        /// <summary>
        /// Public entry point that does exactly what DecreaseUnreadCount does.
        /// </summary>
        public void CheckAndDecreaseUnReadMsgCount(string roomSeq)
        {
            DecreaseUnreadCount(roomSeq);
        }

        private void OnMobileReadEvent(object sender, EventArgs e)
        {
            ReadCountArgs args = e as ReadCountArgs;
            if (args == null)
            {
                return;
            }

            // Only reads by the signed-in user, such as from a phone, clear the room's unread
            // mark; reads by others are ignored.
            bool isMine = args.UserSeq.Equals(Auth.Instance().UserSeq);

            if (isMine)
            {
                DecreaseUnreadCount(args.RoomSeq);
            }
        }


        private void DecreaseUnreadCount(string roomSeq)
        {
            ChatRoom chatRoom = ChatRoomList.Instance().FindRoom(roomSeq);

            // The count drops only if the room was marked, so repeated reads of the same room
            // decrease it once.
            if (chatRoom != null && chatRoom.IsBlink)
            {
                chatRoom.IsBlink = false;

                _mainWindow.DecreaseUnReadMsgCount();
            }
        }


        public void REQRoomCreate(List<string> userList, FileItemViewModel fileItemViewModel)
        {
            // RoomSeqArgs.Dummy brings this key back in OnREQRoomCreate, which uses it to find the
            // file to send into the new room.
            String key = ChatList.Instance().GetKey();

            JObject jObject = new JObject();

            jObject.Add("userlist", new JArray(userList.ToArray()));
            jObject.Add("dummy", key);

            _fileShareDic.Add(key, fileItemViewModel);

            Transport.Instance().Send("REQRoomCreate", jObject);
        }

        /// <summary>
        /// Same request without a file: isMyRoom defaults to "0" and the key is not stored, so the
        /// room opens without an upload.
        /// </summary>
        public void REQRoomCreate(List<string> userList, string isMyRoom = "0")
        {
            String key = ChatList.Instance().GetKey();
            
            JObject jObject = new JObject();

            jObject.Add("isMyRoom", isMyRoom);
            jObject.Add("userlist", new JArray(userList.ToArray()));
            jObject.Add("dummy", key);

            Transport.Instance().Send("REQRoomCreate", jObject);
        }

        /// <summary>
        /// Group rooms send REQGroupRoomCreate with groupInfoNo, and isMyRoom is always "0".
        /// OnErrorEvent shows an E0015 error for this request.
        /// </summary>
        public void REQGroupRoomCreate(List<string> userList, string groupInfoNo)
        {

            String key = ChatList.Instance().GetKey();

            JObject jObject = new JObject();

            jObject.Add("isMyRoom", "0");
            jObject.Add("groupInfoNo", groupInfoNo);
            jObject.Add("userlist", new JArray(userList.ToArray()));
            jObject.Add("dummy", key);


            Transport.Instance().Send("REQGroupRoomCreate", jObject);
        }


        private void OnErrorEvent(object sender, EventArgs e)
        {
            ErrorArgs errorArgs = e as ErrorArgs;

            // Room creation and adding users share one message; a group-room failure is shown only
            // for code E0015, and any other error type is ignored here.
            if (errorArgs.ErrorTypeName.Equals("RESRoomCreate") || errorArgs.ErrorTypeName.Equals("RESRoomAddUser"))
            {
                //방생성 실패, 방초대 실패 << userseq에 대한 정소보가 없을 경우
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_ERROR_NOTFOUNDUSER"), true);
            }
            else if (errorArgs.ErrorTypeName.Equals("RESGroupRoomCreate") && errorArgs.ErrorCode.Equals("E0015"))
            {
                _mainWindow.CallConfirmBox((string)Application.Current.FindResource("STR_ERROR_ALARM"), (string)Application.Current.FindResource("STR_ERROR_GROUPNOTFOUNDUSER"), true);
            }
            
        }

        private void OnREQRoomCreate(object sender, EventArgs e)
        {
            RoomSeqArgs roomSeqArgs = e as RoomSeqArgs;

            FileItemViewModel fileItemViewModel = null;

            // TryGetValue leaves fileItemViewModel null when no file was stored under this key, as
            // for rooms requested by the other REQRoomCreate overload.
            _fileShareDic.TryGetValue(roomSeqArgs.Dummy, out fileItemViewModel);

            if (fileItemViewModel != null)
            {
                _fileShareDic.Remove(roomSeqArgs.Dummy);
                // The room opens in front (noticeChatViewRun true), and the file is passed on to
                // the new window.
                CreateChatWindow(roomSeqArgs.RoomSeq, false, true, false, false, false, "", "", "", fileItemViewModel, true);
            }
            else
            {
                CreateChatWindow(roomSeqArgs.RoomSeq, false, true, false, false, false, "", "", "", null, true);
            }


           
        }

        public void CreateChatWindow(string roomSeq, bool absoluteCreate = false, bool noticeChatViewRun = true, bool flash = false, bool favorites = false, bool isSearch = false, string searchMsgSeq = "", string searchText = "", string fileBoxMsgSeq = "", FileItemViewModel fileItemViewModel = null, bool isShow = true)
        {
            // An existing Chat for the room is reused unless absoluteCreate forces a new window.
            Chat chat = ChatList.Instance().Find(roomSeq);
            
            if (chat == null || absoluteCreate)
            {

                // The window is built on the UI thread at Background priority, so it appears after
                // pending higher-priority UI work.
                DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    ChatWindow chatWindow = new ChatWindow(_mainWindow, roomSeq, favorites, absoluteCreate, isSearch, searchMsgSeq, fileBoxMsgSeq, fileItemViewModel);

                    // Without a connection, the ChatWindow is constructed but never shown.
                    if (Transport.Instance().IsConnect())
                    {
                        //채팅으로 돌아가기를 선태하면 그 채팅방이 화면에 보입니다.
                        if (noticeChatViewRun)
                        {
                            chatWindow.WindowState = System.Windows.WindowState.Normal;
                           
                        }
                        else //그렇지 않으면 화면 뒤로 보냅니다.
                        {
                            chatWindow.WindowState = System.Windows.WindowState.Minimized;
                        }

                        if (isSearch)
                        {
                            chatWindow.searchTextBox.Visibility = Visibility.Visible;
                            chatWindow.searchTextBox.Text = searchText;
                            chatWindow.SearchText = searchText;
                        }

                        chatWindow.Show();

                        if (flash)
                        {
                            chatWindow.Flash();
                        }
                    }
                }, DispatcherPriority.Background);
            }
            else
            {
                // An open room is brought up, and a given file is uploaded into it directly
                // instead of through the window constructor.
                chat.ShowChatRoom();
                
                if (fileItemViewModel != null)
                {
                    chat.FileUpload(fileItemViewModel.Path);
                }
                
            }
        }


        /// <summary>
        /// Unlike CreateChatWindow, this makes no check for an existing room and sets
        /// BNotifyCreate. The window is shown only when both noticeChatViewRun and useFlash are
        /// true; otherwise it stays minimized. For example, noticeChatViewRun false with useFlash
        /// true gives a minimized, flashing window, and useFlash false gives a minimized window
        /// with no flash.
        /// </summary>
        public void CreateNotifiedWindow(string roomSeq, bool absoluteCreate = false, bool noticeChatViewRun = true, bool flash = false, bool favorites = false, bool isSearch = false, string searchMsgSeq = "", string searchText = "", string fileBoxMsgSeq = "", FileItemViewModel fileItemViewModel = null, bool useFlash = true )
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
          
                    ChatWindow chatWindow = new ChatWindow(_mainWindow, roomSeq, favorites, absoluteCreate, isSearch, searchMsgSeq, fileBoxMsgSeq, fileItemViewModel); 
                    // Opened by a new message: the room is told read only as ChatWindowModel's first read says.
                    chatWindow.BNotifyCreate = true;

                    if (Transport.Instance().IsConnect())
                    {
                        //채팅으로 돌아가기를 선태하면 그 채팅방이 화면에 보입니다.
                        if (noticeChatViewRun && useFlash)
                        {
                            chatWindow.WindowState = System.Windows.WindowState.Normal;
                            chatWindow.Show();

                        }
                        else if(!noticeChatViewRun && useFlash) //그렇지 않으면 화면 뒤로 보냅니다.
                        {
                            chatWindow.WindowState = System.Windows.WindowState.Minimized;
                            chatWindow.FlashWindow();
                        }
                        else
                        {
                            chatWindow.WindowState = System.Windows.WindowState.Minimized;
                        }

                        if (isSearch)
                        {
                            chatWindow.searchTextBox.Visibility = Visibility.Visible;
                            chatWindow.searchTextBox.Text = searchText;
                            chatWindow.SearchText = searchText;
                        }

                       
                    }

                }, DispatcherPriority.Background);
        }

        public void ShowChatWindow(string roomSeq)
        {
            // Does nothing if the room has no Chat.
            Chat chat = ChatList.Instance().Find(roomSeq);
            if (chat != null)
            {
                chat.ShowChatRoom();
                
            }
        }

        #region EmoticonEvent

        public void SetNewEmoticon()
        {
            // The assignment replaces any earlier handler rather than adding one.
            EmoticonList.Instance().NewEmoticonEvent = OnNewEmoticonEvent;
        }

        void OnNewEmoticonEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
            {
                // Every open Chat gets the new emoticons, then the main window's new-emoticon
                // marker appears; NewEmoticonClear reverses both.
                foreach (KeyValuePair<string, Chat> chats in ChatList.Instance().DicChat)
                {
                    Chat chat = chats.Value;

                    if(chat != null)
                        chat.SetNewEmoticon();
                }

                _mainWindow.BesidesView.NewEmoticon.Visibility = Visibility.Visible;
            }, DispatcherPriority.Normal
            );
        }

        public void NewEmoticonClear()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
            {
                foreach (KeyValuePair<string, Chat> chats in ChatList.Instance().DicChat)
                {
                    Chat chat = chats.Value;
                    chat.NewEmoticonClear();
                }

                _mainWindow.BesidesView.NewEmoticon.Visibility = Visibility.Collapsed;
            }, DispatcherPriority.Normal
            );
        }

        #endregion

        #region ROOM INFO

        public void ReqRoomModifySubject(string roomSeq, string subject)
        {
            JObject jObject = new JObject();

            jObject.Add("roomSeq", roomSeq);
            jObject.Add("subject", subject);
            // This "dummy" key is not stored, and nothing in this class reads it back.
            jObject.Add("dummy", ChatList.Instance().GetKey());

            _transport.Send("REQRoomModifySubject", jObject);

            
        }

        public void ReqRoomFavorites(string roomSeq, string favorites)
        {
            JObject jObject = new JObject();

            jObject.Add("roomSeq", roomSeq);
            jObject.Add("favorites", favorites);
            jObject.Add("dummy", ChatList.Instance().GetKey());

            _transport.Send("REQRoomFavorites", jObject);

        }

        #endregion

    }
}
