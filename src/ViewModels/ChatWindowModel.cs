using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System.Collections.Generic;

namespace Messenger.ViewModels
{
    public class ChatWindowModel : ViewModelBase
    {
        private ChatWindow _chatWindow;
        private Chat _chat;
        private ObservableCollection<UserViewModel> _chatUsersInfo;
        private ObservableCollection<ChatUserViewModel> _chatUsers;
        private ObservableCollection<ChatMessageViewModel> _chatMessages;
        private List<MsgFile> _tempImageList;
        private SaveFileInfo _saveFileInfo;
        private FileItemViewModel _fileItemViewModel;
        private bool bFirstDate;

        #region Notification Property

        public string HoverMessage
        {
            get
            {
                return _chat.HoverMessage;
            }
            set
            {
                _chat.HoverMessage = value;
                OnPropertyChanged("HoverMessage");
            }
        }

        public bool IsAlarmRoom
        {
            get
            {
                return _chat.IsAlarmRoom;
            }
            set
            {
                _chat.IsAlarmRoom = value;
                OnPropertyChanged("IsAlarmRoom");
            }
        }

        public string PopupTime
        {
            get
            {
                return _chat.FirstMessageDateTime;
            }
            set
            {
                _chat.FirstMessageDateTime = value;
                OnPropertyChanged("PopupTime");
            }
        }
        #endregion Notification Property

        #region CS Property

        public bool IsCSRoom
        {
            get
            {
                return _chat.IsCSRoom;
            }
            set
            {
                _chat.IsCSRoom = value;
                OnPropertyChanged("IsCSRoom");
            }
        }
        private bool _needInformation = false;
        public bool NeedInformation
        {
            get
            {
                return _needInformation;
            }
            set
            {
                _needInformation = value;
                OnPropertyChanged("NeedInformation");
            }
        }
        #endregion CS Property

        #region MyRoom Property

        public bool IsMyRoom
        {
            get
            {
                return _chat.IsMyRoom;
            }
            set
            {
                _chat.IsMyRoom = value;
            }
        }
        #endregion MyRoom Property

        #region DisableBuddy Property

        public bool IsDisableBuddy
        {
            get
            {
                return _chat.IsDisableBuddy;
            }
            set
            {
                _chat.IsDisableBuddy = value;
            }
        }
        #endregion DisableBuddy Proerty

        #region Room Property

        public string RoomType
        {
            get
            {
                return _chat.RoomType;
            }
            set
            {
                _chat.RoomType = value;
            }
        }

        public string GroupInfoNo
        {
            get
            {
                return _chat.GroupInfoNo;
            }
            set
            {
                _chat.GroupInfoNo = value;
            }
        }
        #endregion

        #region Search & FileBox Property

        public string FileBoxMsgSeq
        {
            get
            {
                return _chat.FileBoxMsgSeq;
            }
            set
            {
                _chat.FileBoxMsgSeq = value;
            }
        }
        public List<MsgFile> ImageMsgFileList
        {
            get
            {
                return _chat.ImageMsgFileList;
            }
            set
            {
                _chat.ImageMsgFileList = value;
            }
        }

        public void SearchFileList()
        {
            Search.Instance().GetData(null, _chat.RoomSeq, "F", "I", null, _chat.FirstMsgSeq);
        }

        public void InsertImageMsgFile(MsgFile msgFile)
        {
            // Entries are kept unique by MsgSeq, so an image met both by search and by loading is
            // listed once.
            MsgFile exsitMsgFile = _chat.ImageMsgFileList.Find(item => item.MsgSeq == msgFile.MsgSeq);
            if (exsitMsgFile == null)
                _chat.ImageMsgFileList.Add(msgFile);
        }

        public void OnSetImageFileMsgSeqListEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatWindow.ImagePreviewBtnEnable();
            });
        }


        public void SearchMessageGetData(string searchText)
        {
            Search.Instance().GetData(null, searchText, _chat.RoomSeq, null, _chat.FirstMsgSeq);
        }

        public void OnSearchEvent(object sender, System.EventArgs e)
        {
            Search.Instance().GetData(null, _chatWindow.SearchText, _chat.RoomSeq, null, _chat.FirstMsgSeq);
        }

        public void OnSearchInitEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatWindow.SearchModeInit();
            });
        }

        public void OnSearchEmptyEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatWindow.SearchCountStack.Visibility = Visibility.Collapsed;
                _chatWindow.ButtonGrid.Visibility = Visibility.Collapsed;
                _chatWindow.SearchEmptyBorder.Visibility = Visibility.Visible;
                _chatWindow.SearchCompleate();
            });
        }

        public void OnSearchErrorEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatWindow.SearchCountStack.Visibility = Visibility.Collapsed;
                _chatWindow.ButtonGrid.Visibility = Visibility.Collapsed;
                _chatWindow.SearchEmptyBorder.Visibility = Visibility.Visible;
                _chatWindow.SearchError();
            });
        }

        public ChatMessage GetSearchMessage()
        {
            // Returns null unless a search target with a MsgSeq was set.
            if(_chat.SearchMsg != null && _chat.SearchMsg.MsgSeq != null)
                return _chat.SearchMsg;

            return null;
        }

        /// <summary>
        /// Requests up to 20 newer messages ("N") after the last cached entry.
        /// </summary>
        public void AfterREQRoomRead()
        {
            var IsLastRead = _chat.ChatMessage.LastOrDefault();

            if (IsLastRead.Value == null)
                return;

            _chat.ReqRoomRead(IsLastRead.Value, "N", 20);                        
        }
        #endregion

        #region UserView

        public ObservableCollection<UserViewModel> ChatUsersInfoViewModels
        {
            get 
            {
                return _chatUsersInfo;
            }
        }

        public ObservableCollection<ChatUserViewModel> ChatUserViewModels
        {
            get
            {
                return _chatUsers;
            }
        }
        #endregion User View

        #region MessageView

        public ObservableCollection<ChatMessageViewModel> ChatMessageViewModels
        {
            get
            {
                return _chatMessages;
            }
        }
        #endregion Message View

        public string TitleChatUser
        {
            get
            {
                return _chat.TitleChatUser;
            }
            set
            {
                _chat.TitleChatUser = value;
                this.OnPropertyChanged("TitleChatUser");
            }
        }

        public string WarrningUsers
        {
            get
            {
                return _chat.WarrningUsers;
            }
            set
            {
                _chat.WarrningUsers = value;
                this.OnPropertyChanged("WarrningUsers");
            }
        }
        
        public int TotalUserCount
        {
            get
            {
                return _chat.TotalUserCount;
            }
            set
            {
                _chat.TotalUserCount = value;
                this.OnPropertyChanged("TotalUserCount");
            }
        }

        public string IsMultiChat
        {
            get 
            { 
                return _chat.IsMultiChat;
            }
            set
            {
                _chat.IsMultiChat = value;
            }
        }

        public bool IsFavorites
        {
            get
            {
                return _chat.IsFavorites;
            }
            set
            {
                _chat.IsFavorites = value;
                this.OnPropertyChanged("IsFavorites");
            }
        }

        public bool BChatMode
        {
            get
            {
                return _chat.BChatMode;
            }
            set
            {
                _chat.BChatMode = value;
                this.OnPropertyChanged("BChatMode");
            }
        }

        private double _popupWindowOffset = 46;
        public double PopupWindowOffset
        {
            get
            {
                return _popupWindowOffset;
            }
            set
            {
                _popupWindowOffset = value;
                OnPropertyChanged("PopupWindowOffset");
            }
        }
        public ChatWindowModel(
            ChatWindow view,
            string roomSeq, bool search = false, string searchMsgSeq = "",
                string fileBoxMsgSeq = "", FileItemViewModel fileItemViewModel = null)
        {
            _tempImageList = new List<MsgFile>();
            _chatUsersInfo = new ObservableCollection<UserViewModel>();
            _chatUsers = new ObservableCollection<ChatUserViewModel>();
            _chatMessages = new ObservableCollection<ChatMessageViewModel>();
            _fileItemViewModel = fileItemViewModel;
            _saveFileInfo = new SaveFileInfo();
            // Expired saved-file records for this room are pruned before the window loads.
            _saveFileInfo.ExpireFileInfoData(roomSeq);

            _chatWindow = view;
            // An existing Chat is reused as it is. The search and file box arguments below take
            // effect only when the Chat is created here.
            _chat = ChatList.Instance().Find(roomSeq);
            if (_chat == null)
            {
                _chat = new Chat(roomSeq, false);
                if (search)
                {
                    _chat.IsSearchRead = search;
                    ChatMessage chatMessage = new ChatMessage();
                    chatMessage.MsgSeq = searchMsgSeq;
                    _chat.SearchMsg = chatMessage;
                }
                if (!fileBoxMsgSeq.Equals(""))
                {
                    _chat.FileBoxMsgSeq = fileBoxMsgSeq;
                }

                ChatList.Instance().Add(roomSeq, _chat);
            }
            _chat.AddViewModel(this);

            // Handlers are assigned with '=' rather than '+='. The Chat is shared through
            // ChatList, so the most recently built window model replaces the handlers of any
            // earlier one for the same room.
            _chat.MsgReadEvent = new EventHandler(OnMsgRead);
            _chat.RoomUserInfoEvent = new EventHandler(OnRoomUserInfoEvent);
            _chat.MsgNotifyEvent = new EventHandler(OnMsgNotify);
            _chat.UpdateCountEvent = new EventHandler(OnUpdateReadCount);
            _chat.UpdateAllReadCountEvent = new EventHandler(OnUpdateAllReadCountEvent);
            _chat.FileTransEvent = new EventHandler(OnFileTransEvent);
            _chat.ShowChatRoomEvent = new EventHandler(OnShowChatRoomEvent);
            _chat.CloseChatWindowEvent = new EventHandler(OnCloseChatWindowEvent);
            _chat.InvitationEvent = new EventHandler(OnInvitationEvent);
            _chat.ConfirmBoxEvent = new EventHandler(OnConfirmBoxEvent);
            _chat.ChangeUserStatusEvent = new EventHandler(OnChangeUserStatusEvent);
            _chat.SetNewEmoticonEvent = new EventHandler(OnSetNewEmoticonEvent);
            _chat.NewEmoticonClearEvent = new EventHandler(OnNewEmoticonClearEvent);
            _chat.SearchEvent = new EventHandler(OnSearchEvent);
            _chat.SearchInitEvent = new EventHandler(OnSearchInitEvent);
            _chat.SearchEmptyEvent = new EventHandler(OnSearchEmptyEvent);
            _chat.SearchErrorEvent = new EventHandler(OnSearchErrorEvent);
            _chat.SetImageFileMsgSeqListEvent = new EventHandler(OnSetImageFileMsgSeqListEvent);
            _chat.RoomWriteEvent = new EventHandler(OnRoomWriteEvent);
            _chat.FileUploadEvent = new EventHandler(OnFileUpload);

            // Sent only after every handler is wired, so the room info and the first message page
            // reach this model.
            _chat.ReqRoomInfo(roomSeq);
        }

        public void InitChatMessageUI()
        {
            _chatMessages.Clear();
            
            int i = 0;
            // Keeps the 20 entries with the highest keys for display and drops the rest from the
            // cached dictionary. ToList iterates a snapshot, so removing from _chat.ChatMessage
            // inside the loop does not disturb the enumeration.
            _chat.ChatMessage.OrderByDescending(msg => msg.Key).ToList().ForEach(item =>
            {
                if (i < 20)
                {
                    _chatMessages.Add(new ChatMessageViewModel(item.Value));
                }
                else
                {
                    _chat.ChatMessage.Remove(item.Key);
                }
                i++;
            });
        }

        public void ShowUserStatus()
        {
            int cnt = 0;
            string users = "";
            User offStatusUser = null;
            foreach(ChatUserViewModel chatUserViewModel in _chatUsers)
            {
                User user = null;
                Office.Instance().UserMap.TryGetValue(chatUserViewModel.UserSeq, out user);
                if (user == null)
                {
                    OrgFavoritesList.Instance().UserFavoritesMap.TryGetValue(chatUserViewModel.UserSeq, out user);
                }
                // Only other users who are still members (BreakAway and Withdrawal both "0")
                // count. A user missing from the office map is looked up in the favourites map.
                if (user != null && user.IsMe != true && chatUserViewModel.BreakAway.Equals("0") && chatUserViewModel.Withdrawal.Equals("0"))
                {
                    if (!(user.Status.Equals(Networks.UserStatus.ABSENT) ||
                        user.Status.Equals(Networks.UserStatus.OFFLINE) ||
                        user.Status.Equals(Networks.UserStatus.MOBILE)))
                        continue;

                    offStatusUser = user;
                    users = users + user.Name + ", ";
                    cnt++;
                }
            }

            if (cnt > 0)
            {
                // With more than 3 users, only the first name is shown plus the count of the
                // others. For example, five users give "A" and 4.
                if (cnt > 3)
                {
                    users = users.Substring(0, users.IndexOf(", "));
                    _chat.WarrningUsers = string.Format(Application.Current.FindResource("STR_AWAY_FRIENDS").ToString(), users, (cnt - 1).ToString());
                    _chatWindow.WarrningMsg1.Text = Application.Current.FindResource("STR_AWAY_MSG").ToString();
                }
                else
                {
                    // With 1 to 3 users, the trailing ", " is trimmed. The text is picked from the
                    // status of the last matching user in iteration order.
                    users = users.Substring(0, users.LastIndexOf(", "));
                    _chat.WarrningUsers = string.Format(Application.Current.FindResource("STR_AWAY_FRIEND").ToString(), users);
                    if (offStatusUser.Status.Equals(Networks.UserStatus.ABSENT))
                    {
                        _chatWindow.WarrningMsg1.Text = Application.Current.FindResource("STR_AWAY_MSG").ToString();
                    }
                    else if (offStatusUser.Status.Equals(Networks.UserStatus.OFFLINE) || offStatusUser.Status.Equals(Networks.UserStatus.MOBILE))
                    {
                        _chatWindow.WarrningMsg1.Text = Application.Current.FindResource("STR_OFFLINE_MSG").ToString();
                    }
                }
                Grid.SetRow(_chatWindow.WarrningMsg1, 0);
                Grid.SetColumn(_chatWindow.WarrningMsg1, 2);
                _chatWindow.WarrningMsg1.Margin = new Thickness(4, 0, 0, 0);
                _chatWindow.WarrningMsg2.Visibility = System.Windows.Visibility.Collapsed;
                _chatWindow.WarrningGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                _chatWindow.WarrningGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void OnChangeUserStatusEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                ShowUserStatus();
            });
        }
        private void OnRoomUserInfoEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatUsers.Clear();
                _chat.ChatUsers.ForEach(user =>
                {
                    _chatUsers.Add(new ChatUserViewModel(user));
                });
                _chatWindow.Title = _chat.TitleChatUser;

                // A warning already present from room info takes priority over the status line,
                // and the status check is skipped.
                if(_chat.WarrningUsers != null && !_chat.WarrningUsers.Equals(""))
                {
                    _chatWindow.WarrningGrid.Visibility = System.Windows.Visibility.Visible;
                    Grid.SetColumnSpan(_chatWindow.WarrningMsg1, 2);
                    Grid.SetColumnSpan(_chatWindow.WarrningMsg2, 2);
                    _chatWindow.WarrningMsg1.Text = Application.Current.FindResource("STR_WARRNING_MSG1").ToString();
                    _chatWindow.WarrningMsg2.Text = Application.Current.FindResource("STR_WARRNING_MSG2").ToString();
                }
                else
                {
                    ShowUserStatus();
                }

                var disableBuddy = _chat.ChatUsers.FindAll(user => user.BuddyFlag.Equals("N"));
                if(_chat.IsDisableBuddy && disableBuddy.Count > 0)
                {
                    _chatWindow.SetDisableBuddy(disableBuddy);
                }

                // The user list is shown for group rooms ("G") and for rooms with more than two
                // users. It is never collapsed here.
                if (RoomType != null && RoomType.Equals("G"))
                {
                    _chatWindow.UserStack.Visibility = System.Windows.Visibility.Visible;
                }
                else if(TotalUserCount > 2)
                {
                    _chatWindow.UserStack.Visibility = System.Windows.Visibility.Visible;
                }

                SetChatUI();
            });
        }

        private void SetChatUI()
        {
            // Only a one-to-one room (exactly two users) can switch into BChatMode, and only when
            // the other user is on mobile. This method never switches it back off.
            if(ChatUserViewModels.Count == 2)
            {
                int i = 0;
                foreach (ChatUserViewModel user in ChatUserViewModels)
                {
                    if (user.UserSeq != Auth.Instance().UserSeq)
                    {
                        User userInfo = null;
                        Office.Instance().UserMap.TryGetValue(user.UserSeq, out userInfo);
                        if(userInfo != null)
                        {
                            if (userInfo.IsMobile)
                            {
                                if (userInfo.Status.Equals(Networks.UserStatus.MOBILE))
                                {
                                    BChatMode = true;
                                    _chatWindow.BChatUI = true;
                                }
                            }
                        }
                    }
                    i++;
                }
            }
        }

        private void OnUpdateAllReadCountEvent(object sender, System.EventArgs e)
        {
            _chatWindow.UpdateAllReadCount();
        }

        #region Message Read
        /// <summary>
        /// Handles pages of older messages (Ascend "Y" or "M"). The batch is walked from the
        /// highest key down and appended to the end of _chatMessages, which holds the oldest shown
        /// message.
        /// </summary>
        private void BeforeMsgRead(MsgArgs msgArgs, bool bWheelMessage)
        {
            int newMsgCount = msgArgs.NewChatMessages.Count;
            KeyValuePair<string, ChatMessage> firstNewMessage = msgArgs.NewChatMessages.LastOrDefault();
            // _chatMessages keeps the newest message at index 0, so its last element is the oldest
            // one shown.
            ChatMessageViewModel oldFirstMessage = _chatMessages.LastOrDefault();

            // A date separator is inserted when the oldest shown message and the last entry of the
            // new batch fall on different days.
            if (oldFirstMessage != null && firstNewMessage.Value != null && !oldFirstMessage.SentDate.Equals(firstNewMessage.Value.SentDate))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.InsertDateLine(oldFirstMessage.SentDate, true);
                });
            }

            if ((msgArgs.IsSearch) && newMsgCount != 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The index passed is the position of the searched message among search hits
                    // sorted by key, highest first. It is -1 when the message is not among them.
                    _chatWindow.SearchUISetting(_chat.SearchMessageDic.OrderByDescending(item => item.Key)
                        .ToList().FindIndex(item => item.Key == _chat.SearchMsg.MsgSeq)
                        , _chat.TotalSearchMsg);
                    _chatWindow.ClearRichTextBox();
                    // Search results replace the whole view, so the text box and the collection
                    // are emptied before the batch is added.
                    _chatMessages.Clear();
                    _chatWindow.UpdateLayout();
                });
            }
            // afterMessage is shared by every queued lambda and is updated inside them. Because
            // the lambdas run in queue order, it always holds the message rendered just before,
            // which decides whether a date separator goes between two messages.
            ChatMessage afterMessage = null;
            // The loop body declares its own chatMessage and chatMessageViewModel, so each queued
            // lambda gets its own copy. Under the C# 4 compiler a lambda that captured the foreach
            // variable itself would see only the last message.
            foreach (var message in msgArgs.NewChatMessages.OrderByDescending(msg => msg.Key))
            {
                var chatMessage = message.Value;
                ChatMessageViewModel chatMessageViewModel = new ChatMessageViewModel(chatMessage);
                
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatMessages.Add(chatMessageViewModel);
                    _chatWindow.BReadMsging = true;
                    if (afterMessage != null && afterMessage.SentDate != chatMessage.SentDate)
                        _chatWindow.SetRichTextBox(chatMessageViewModel, true, true, afterMessage.SentDate, bWheelMessage, false, true);
                    else
                        _chatWindow.SetRichTextBox(chatMessageViewModel, true, false, "", bWheelMessage, false, true);
                    afterMessage = chatMessage;
                    _chatWindow.BReadMsging = false;

                    if (chatMessage.AttachType.Equals("F") && chatMessage.SystemMsg.Equals("0") && chatMessage.FileType.Equals("I"))
                    {
                        // The current time is cut to minutes to match SentTime's "HH:mm"
                        // resolution. Days counts whole days only, so an image sent 6 days 23
                        // hours ago gives Days = 6 and is still cached.
                        DateTime nowDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        DateTime sendDate = Convert.ToDateTime(chatMessage.SentDate + " " + chatMessage.SentTime);
                        TimeSpan IsExcessPeriod = nowDate.Subtract(sendDate);
                        if (IsExcessPeriod.Days < 7)
                        {
                            AddTempImageList(chatMessage);
                            _chat.ImageCache(chatMessage);
                        }
                    }
                });
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (newMsgCount != 0)
                {
                    _chatWindow.RemoveDateLine();

                    if (bWheelMessage)
                    {
                        _chatWindow.ScrollMove();
                    }
                }
            });

            // On the very first read with an empty batch, the separator for the oldest shown
            // message is drawn. On every later call, and on a first call with messages, the date
            // of the batch's first entry is used. bFirstDate is set afterwards, so the first
            // branch can fire only once per model.
            if (!bFirstDate && newMsgCount.Equals(0))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    if (oldFirstMessage != null)
                    {
                        _chatWindow.InsertDateLine(oldFirstMessage.SentDate, true);
                    }
                });
            }
            else
            {
                var message = msgArgs.NewChatMessages.FirstOrDefault();
                if (message.Key != null && message.Value != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        _chatWindow.InsertDateLine(message.Value.SentDate, true);
                    });
                }
            }

            bFirstDate = true;

            if ((msgArgs.IsSearch) && newMsgCount != 0)
            {
                _chatWindow.FocusText();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.SearchCompleate();
                });
            }

            if (FileBoxMsgSeq != null && !FileBoxMsgSeq.Equals("") && newMsgCount != 0)
            {
                _chatWindow.FocusText();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.SearchCompleate();
                });
            }
            
        }

        private void AfterMsgRead(MsgArgs msgArgs)
        {
            int newMsgCount = msgArgs.NewChatMessages.Count;

            KeyValuePair<string, ChatMessage> newFirstMessage = msgArgs.NewChatMessages.FirstOrDefault();
            ChatMessageViewModel firstMessage = _chatMessages.FirstOrDefault();

            if (firstMessage != null && newFirstMessage.Value != null && !firstMessage.SentDate.Equals(newFirstMessage.Value.SentDate))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.InsertDateLine(newFirstMessage.Value.SentDate, false);
                });
            }

            if ((msgArgs.IsSearch) && newMsgCount != 0)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.SearchUISetting(_chat.SearchMessageDic.OrderByDescending(item => item.Key)
                        .ToList().FindIndex(item => item.Key == _chat.SearchMsg.MsgSeq)
                        , _chat.TotalSearchMsg);
                    _chatWindow.ClearRichTextBox();
                });
            }

            ChatMessage afterMessage = null;
            foreach (var message in msgArgs.NewChatMessages)
            {
                var chatMessage = message.Value;
                ChatMessageViewModel chatMessageViewModel = new ChatMessageViewModel(chatMessage);

                // Each message is inserted at index 0, and index 0 is the newest. The batch
                // therefore has to be enumerated from oldest to newest so that its newest message
                // ends up first.
                _chatMessages.Insert(0, chatMessageViewModel);

                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.BReadMsging = true;
                    if (afterMessage != null && !afterMessage.SentDate.Equals(chatMessage.SentDate))
                        _chatWindow.SetRichTextBox(chatMessageViewModel, true, true, afterMessage.SentDate, false, false, false);
                    else
                        _chatWindow.SetRichTextBox(chatMessageViewModel, true, false, "", false, false, false);
                    afterMessage = chatMessage;

                    _chatWindow.BReadMsging = false;
                });

                if (chatMessage.AttachType.Equals("F") && chatMessage.SystemMsg.Equals("0") && chatMessage.FileType.Equals("I"))
                {
                    DateTime nowDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                    DateTime sendDate = Convert.ToDateTime(chatMessage.SentDate + " " + chatMessage.SentTime);
                    TimeSpan IsExcessPeriod = nowDate.Subtract(sendDate);
                    if (IsExcessPeriod.Days < 7)
                    {
                        AddTempImageList(chatMessage);
                        _chat.ImageCache(chatMessage);
                    }
                }
            }
        }

        public void AddTempImageList(ChatMessage chatMessage)
        {
            MsgFile msgFile = _chat.MakeMsgFile(chatMessage);
            _tempImageList.Add(msgFile);
            InsertImageMsgFile(msgFile);
        }
        #endregion

        #region Message Write/Upload/Download/Notify/Read/Emoticon/Web

        private void OnMsgRead(object sender, System.EventArgs e)
        {
            if (e is MsgArgs)
            {
                _chatWindow.RoomSeq = _chat.RoomSeq;
                MsgArgs msgArgs = e as MsgArgs;
                
                bool bWheelMessage = true;
                // While the cache holds 20 messages or fewer this is treated as the initial page,
                // and BeforeMsgRead skips ScrollMove.
                if (_chat.ChatMessage.Count <= 20)
                    bWheelMessage = false;

                if (msgArgs.Ascend.Equals("Y") || msgArgs.Ascend.Equals("M"))
                {
                    BeforeMsgRead(msgArgs, bWheelMessage);
                }
                else if (msgArgs.Ascend.Equals("N"))
                {
                    AfterMsgRead(msgArgs);
                }
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The server is told the room was read when no notification window exists yet.
                    // It is also told on the first read if the notice setting is on and this
                    // window is active.
                    if (!_chatWindow.BNotifyCreate || (msgArgs.FirstRead && Setting.Instance().NoticeChatViewRun && _chatWindow.IsActive == true))
                    {
                        ReqResNotify(_chat.RoomSeq);
                    }

                    // A file passed to the constructor is uploaded on the first read, once.
                    if (_fileItemViewModel != null)
                    {
                        UploadFileTransfer(Networks.Protocol.UPLOAD, _fileItemViewModel.Path);
                        _fileItemViewModel = null;
                    }

                    if (TotalUserCount > 2)
                    {
                        _chatWindow.UserStack.Visibility = System.Windows.Visibility.Visible;
                    }

                    // A CS room with no messages asks the user for information. Sending, uploading
                    // or receiving a message clears the flag again.
                    if (IsCSRoom == true && ChatMessageViewModels.Count < 1)
                        NeedInformation = true;
                    
                });
            }
        }

        public ChatMessageViewModel RoomWriteMessage(string message)
        {
            NeedInformation = false;
            ChatMessage chatMessage = new ChatMessage();
            chatMessage.Message = message;
            chatMessage.RoomSeq = _chat.RoomSeq;
            chatMessage.SentDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
            chatMessage.SentTime = DateTime.Now.ToString("HH:mm");
            chatMessage.FontColor = Setting.Instance().FontColor;
            chatMessage.UserSeq = Auth.Instance().UserSeq;

            ChatMessageViewModel chatMessageViewModel = new ChatMessageViewModel(chatMessage);
            // The message is shown immediately at index 0, stamped with the local date and time,
            // before the write request goes out. OnRoomWriteEvent later records its MsgSeq as this
            // user's read position.
            _chatMessages.Insert(0, chatMessageViewModel);
            _chat.ReqRoomWrite(chatMessage);

            return chatMessageViewModel;
        }

        private string CheckDuplicationFile(string fullPath)
        {
            if (System.IO.File.Exists(fullPath))
            {
                string extension = Path.GetExtension(fullPath);
                string name = Path.GetFileNameWithoutExtension(fullPath);
                int i = 1;
                string newFullPath = "";
                // Tries "name (1).ext", then "name (2).ext", and so on until no such file exists.
                // For example, with report.pdf and report (1).pdf both present the result is
                // report (2).pdf. The suffixed path is always built under FileSavePath, whatever
                // folder fullPath named.
                while (true)
                {
                    newFullPath = Setting.Instance().FileSavePath + "\\" + name + " (" + Convert.ToString(i) + ")" + extension;
                    if (System.IO.File.Exists(newFullPath) == false)
                    {
                        break;
                    }
                    ++i;
                }
                return newFullPath;
            }
            else
            {
                return fullPath;
            }
            
        }

        public void UploadFileTransfer(Networks.Protocol protocol, string path, byte[] screenShotData = null)
        {
            NeedInformation = false;
            MsgFile msgFile = new MsgFile();

            // The literal path "clipboard" means the data comes from screenShotData rather than
            // from disk. If no bytes were passed, nothing is sent and no message is shown.
            if (!path.Equals("clipboard"))
            {
                FileInfo fileInfo = new FileInfo(path);
                // 209715200 bytes is 200 × 1024 × 1024, a 200 MiB upload limit. Staying at or
                // below it also keeps the Convert.ToInt32 below within int range.
                if (fileInfo.Length <= 209715200)
                {
                    msgFile.Message = fileInfo.Name;
                    msgFile.Total = Convert.ToInt32(fileInfo.Length);
                    try
                    {
                        if (System.IO.Path.GetExtension(path).Equals(".ico"))
                        {
                            msgFile.FileType = "N";
                        }
                        else
                        {
                            // A file is sent as an image only if WPF can build a BitmapImage from
                            // it. Any exception from that attempt falls through to the catch and
                            // sends it as a plain file ("N").
                            Image image = new Image();
                            image.Source = new BitmapImage(new Uri(path));
                            // 10485760 bytes is 10 × 1024 × 1024. A decodable image larger than 10
                            // MiB is sent as a plain file.
                            if (fileInfo.Length > 10485760)
                            {
                                msgFile.FileType = "N";
                            }
                            else
                            {
                                msgFile.FileType = "I";
                            }
                        }
                    }
                    catch
                    {
                        msgFile.FileType = "N";
                    }
                }
                else
                {
                    ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                        Application.Current.FindResource("STR_FILEUPLOAD_FILESIZE").ToString(), true);
                    return;
                }

            }
            else
            {
                if (screenShotData == null)
                {
                    return;
                }
                
                Commons.ImageFormat imageFormat = screenShotData.GetImageFormat();
                // The file name is the prefix, today's date as yyyyMMdd, a random number from
                // GlobalFunc.Random(0, 10000), and an extension taken from the detected image
                // format.
                msgFile.Message = "zenvoza_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + GlobalFunc.Random(0, 10000).ToString() + string.Format(".{0}", imageFormat);
                msgFile.Total = screenShotData.Length;
                msgFile.ScreenShotData = screenShotData;
                msgFile.FileType = "I";
            }

            // Post-increment gives every upload from this Chat a distinct Dummy. Upload progress
            // and upload errors are matched by Dummy because the server has not yet assigned a
            // MsgSeq.
            msgFile.Dummy = (_chat.Dummy++).ToString();
            msgFile.Protocol = protocol;
            msgFile.FileMethod = false;
            msgFile.Path = path;
            msgFile.BuddyMsg = _chat.BuddyMsg;
            msgFile.AttachType = "F";
            msgFile.SentDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
            msgFile.SentTime = DateTime.Now.ToString("HH:mm");
            msgFile.UserSeq = Auth.Instance().UserSeq;
            msgFile.SystemMsg = "0";

            // Index 0 is the newest message. An empty list, or a newest message from another day,
            // means the upload row needs a date separator above it.
            bool bDateDifferent = false;
            ChatMessageViewModel chatMessage = _chatMessages.FirstOrDefault();
            if (chatMessage != null)
            {
                if (!chatMessage.SentDate.Equals(msgFile.SentDate))
                    bDateDifferent = true;
            }
            else
            {
                bDateDifferent = true;
            }

            ChatMessageViewModel chatMessageViewModel = new ChatMessageViewModel(msgFile);
            chatMessageViewModel.FileSize = msgFile.Total.ToString();
            // The model row is added before the UI insert is queued and before the transfer
            // starts, so progress events for this Dummy find a row to update.
            _chatMessages.Insert(0, chatMessageViewModel);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatWindow.UploadFileMsgInsert(chatMessageViewModel, bDateDifferent);
            });

            _chat.FileTransfer(msgFile);
        }

        public void DownloadFileTransfer(Networks.Protocol protocol, string msgSeq, string path, bool bOpen = false)
        {
            MsgFile msgFile = null;
            ChatMessage chatMessage;
            _chat.ChatMessage.TryGetValue(msgSeq, out chatMessage);
            if (chatMessage != null)
            {
                // An explicit path from the caller wins. Without one, the file goes under
                // FileSavePath using the message's file name, given a numbered suffix if that name
                // is already taken.
                chatMessage.Path = path;
                if (chatMessage.Path == null || chatMessage.Path == "")
                {
                    chatMessage.Path = CheckDuplicationFile(Setting.Instance().FileSavePath + "\\" + GetDownloadFileName(chatMessage.Message));
                }
                msgFile = _chat.MakeMsgFile(chatMessage);
            }
            else
            {
                // Messages that are not in the loaded cache are looked up among the image entries
                // collected from the file search and from loaded messages.
                msgFile = ImageMsgFileList.Find(imageFile => imageFile.MsgSeq == msgSeq);
                msgFile.Path = string.IsNullOrEmpty(path) ? CheckDuplicationFile(Setting.Instance().FileSavePath + "\\" + GetDownloadFileName(msgFile.Name)) : path;
            }

            msgFile.BOpen = bOpen;
            msgFile.Protocol = protocol;
            
            _chat.FileTransfer(msgFile);
        }

        private static string GetDownloadFileName(string name)
        {
            if (name == null)
                return name;
            // Everything up to the last '\\', '/' or ':' is dropped. For example, "C:\\tmp\\a.png"
            // becomes "a.png" and "x/y.txt" becomes "y.txt". The result therefore never contains
            // any of those three characters. A null name is returned as null.
            int index = name.LastIndexOfAny(new[] { '\\', '/', ':' });
            return index >= 0 ? name.Substring(index + 1) : name;
        }

        public void ImageCache(object obj)
        {
            _chat.ImageCache(obj);
        }
        
        public void OnMsgNotify(object sender, System.EventArgs e)
        {
            NeedInformation = false;
            if (e is NotifyArgs)
            {
                NotifyArgs notifyArgs = e as NotifyArgs;
                ChatMessage chatMessage = notifyArgs.ChatMessage;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The sender has read their own message, so that user's read position moves up
                    // to it before the row is drawn.
                    _chatWindow.UpdateReadCount(SetReadSeq(chatMessage.UserSeq, chatMessage.MsgSeq), chatMessage.MsgSeq);

                    ChatMessageViewModel chatMessageViewModel = new ChatMessageViewModel(chatMessage);
                    _chatMessages.Insert(0, chatMessageViewModel);
                    _chatWindow.SetRichTextBox(chatMessageViewModel, false, DataDifferentCheck(chatMessage.SentDate), chatMessage.SentDate, false, false, true);

                    // The window flashes only for non-system messages in alarm rooms. The message
                    // must also come from someone else or be of attach type "W".
                    if (chatMessage.UserSeq.Equals(Auth.Instance().UserSeq) == false || chatMessage.AttachType.Equals("W"))
                    {
                        if (!chatMessage.SystemMsg.Equals("1"))
                        {
                            if (IsAlarmRoom == true)
                                _chatWindow.FlashWindow();
                        }
                    }

                    if (_chatWindow.IsActive == true)
                        ReqResNotify(_chat.RoomSeq);
       
                    var chatRoom = ChatRoomList.Instance().FindRoom(chatMessage.RoomSeq);
                    // IsBlink lets the main window's unread count rise only once per room until
                    // IsBlink is cleared again.
                    if (chatRoom != null && !chatRoom.IsBlink)
                    {
                        if(!chatRoom.IsActivated && !chatMessage.SystemMsg.Equals("1"))
                        {
                            _chatWindow.MainWindow.IncreaseUnReadMsgCount();
                            chatRoom.IsBlink = true;
                        }
                    }
                });

                if (chatMessage.AttachType.Equals("F") && chatMessage.SystemMsg.Equals("0") && chatMessage.FileType.Equals("I"))
                {
                    AddTempImageList(chatMessage);
                    // Notified images are cached right away with the path set to "Image". Unlike
                    // loaded history, they have no 7-day age check.
                    chatMessage.Path = "Image";
                    _chat.ImageCache(chatMessage);
                }
            }
        }
        
        /// <summary>
        /// Returns the user's previous read position, whether or not it moved. Returns "" when the
        /// user is not in the room.
        /// </summary>
        public string SetReadSeq(string userSeq, string readSeq)
        {
            string oldMsgSeq = "";

            foreach (ChatUserViewModel chatUser in _chatUsers)
            {
                if (chatUser.UserSeq == userSeq)
                {
                    // A read position only moves forward. Both values are parsed as unsigned
                    // integers, so they must be numeric strings. A null ReadSeq converts to 0, and
                    // a non-numeric value throws FormatException.
                    if (Convert.ToUInt64(chatUser.ReadSeq) <= Convert.ToUInt64(readSeq))
                    {
                        oldMsgSeq = chatUser.ReadSeq;
                        chatUser.ReadSeq = readSeq;
                        break;
                    }
                    else
                    {
                        oldMsgSeq = chatUser.ReadSeq;
                        break;
                    }
                }
            }
            return oldMsgSeq;
        }

        public void OnUpdateReadCount(object sender, System.EventArgs e)
        {
            if (e is ReadCountArgs)
            {
                var readCountArgs = e as ReadCountArgs;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    _chatWindow.UpdateReadCount(SetReadSeq(readCountArgs.UserSeq, readCountArgs.ReadMsgSeq), readCountArgs.ReadMsgSeq);

                });
            }
        }

        public void OnFileTransEvent(object sender, System.EventArgs e)
        {
            if (e is FileTransArgs)
            {
                var fileProgressArgs = e as FileTransArgs;
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    switch (fileProgressArgs.Protocol)
                    {
                        case Networks.Protocol.UPLOAD_COMPLEATE:
                            _saveFileInfo.WriteFileInfoData(_chat.RoomSeq, fileProgressArgs.MsgFile);
                            _chatWindow.UploadFileCompleted(fileProgressArgs.MsgFile);
                            // After an upload completes, the user's own read position jumps to the
                            // new message, so it does not count as unread for them.
                            SetReadSeq(fileProgressArgs.MsgFile.MsgSeq);
                            ChatRoomList.Instance().ReplaceChatRoomInfo(fileProgressArgs.MsgFile);
                            _chat.ImageCache(fileProgressArgs.MsgFile);
                            break;
                        case Networks.Protocol.DOWNLOAD_COMPLEATE:
                            // A failed download (Chat has told the room) is not recorded; its row
                            // goes back to its buttons all the same.
                            if (fileProgressArgs.MsgFile.DownloadComplete)
                                _saveFileInfo.WriteFileInfoData(_chat.RoomSeq, fileProgressArgs.MsgFile);
                            _chatWindow.DownloadFileCompleted(fileProgressArgs.MsgFile);
                            break;
                        case Networks.Protocol.UPLOAD_PROGRESS:
                        case Networks.Protocol.DOWNLOAD_PROGRESS:
                            // Progress events at 0 percent are ignored. Uploads are keyed by Dummy
                            // because they have no MsgSeq yet, and downloads are keyed by MsgSeq.
                            if (fileProgressArgs.Percent > 0)
                            {
                                // 첨부파일 전송
                                if (fileProgressArgs.MsgFile.Method == "upload")
                                {
                                    _chatWindow.FileTransProgress(fileProgressArgs.MsgFile.Method, fileProgressArgs.MsgFile.Dummy, fileProgressArgs.Percent);
                                }
                                else
                                {
                                    _chatWindow.FileTransProgress(fileProgressArgs.MsgFile.Method, fileProgressArgs.MsgFile.MsgSeq, fileProgressArgs.Percent);
                                }
                            }

                            break;

                        case Networks.Protocol.UPLOAD_ERROR:
                            ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_TITLE_ALARM").ToString(),
                                Application.Current.FindResource("STR_UPLOAD_FILETRANS_ERROR").ToString(), true);
                            _chatWindow.RemoveUploadProgress(fileProgressArgs.MsgFile.Dummy);
                            break;
                            
                        case Networks.Protocol.IMAGE_CACHE:
                            _chatWindow.ChangeCacheImage(fileProgressArgs.MsgFile, fileProgressArgs.ImageFormat);
                            break;
                        case Networks.Protocol.IMAGEPREVIEW_CACHE:
                            _chatWindow.ChangeImagePreview(fileProgressArgs.MsgFile, fileProgressArgs.ImageFormat);
                            break;
                    }
                });
            }
        }

        public void OnShowChatRoomEvent(object sender, System.EventArgs e)
        {
            _chatWindow.ShowChatRoom();
        }
        public void OnSetNewEmoticonEvent(object sender, System.EventArgs e)
        {
            _chatWindow.SetNewEmoticon();
        }
        public void OnNewEmoticonClearEvent(object sender, System.EventArgs e)
        {
            _chatWindow.NewEmoticonClear();
        }
        public void OnCloseChatWindowEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_chatWindow != null)
                    _chatWindow.Close();
            });
        }

        public void OnInvitationEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _chatUsersInfo.Clear();
                _chatUsers.Clear();
                _chatWindow.ClearRichTextBox();
                _chatMessages.Clear();
                // An invitation can move this window to a different room seq. Every list and the
                // preview are reset, and room info is requested again under the current RoomSeq.
                _chatWindow.ChangeRoomSeq(_chat.RoomSeq);
                _chatWindow.InitImagePreview();
                _chat.ReqRoomInfo(_chat.RoomSeq);
            });
        }

        public void OnConfirmBoxEvent(object sender, System.EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                MsgSeqArgs msgSeqArgs = e as MsgSeqArgs;
                // A failed file server request removes the progress row in every case. An error
                // box is shown only when the path is not "image".
                if (msgSeqArgs.Name.Equals("RESGetFileServer"))
                {
                    MsgFile msgFile = null;
                    _chat.FileDictionary.TryGetValue(msgSeqArgs.Dummy, out msgFile);
                    if (!msgFile.Path.Equals("image"))
                    {
                        if (msgSeqArgs.Code.Equals("E0004"))
                        {
                            ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                            Application.Current.FindResource("STR_FILE_OVERDATE").ToString(), true);
                        }
                        else if (msgSeqArgs.Code.Equals("E0012"))
                        {
                            ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                            Application.Current.FindResource("STR_FILE_NOTFOUND").ToString(), true);
                        }
                    }
                    _chatWindow.RemoveUploadProgress(msgSeqArgs.MsgSeq);
                }
                else if (msgSeqArgs.Name.Equals("RESRoomWrite"))
                {
                    if (msgSeqArgs.Code.Equals("E0012"))
                    {
                        ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                               Application.Current.FindResource("STR_CHATROOM_NOTFOUND").ToString(), true);
                    }
                }
            });
        }

        public void CancelTransFile(string msgSeq)
        {
            _chat.CancelTransFile(msgSeq, false);
        }

        public bool OpenFile(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = path;
                Process.Start(info);

                return true;
            }
            else
            {
                ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                        Application.Current.FindResource("STR_NOFILE").ToString(), true);
                return false;
            }
        }

        public bool OpenFolder(string path)
        {
            // Both the folder and the file must exist. Explorer opens the folder with the file
            // selected.
            FileInfo fileInfo = new FileInfo(path);
            path = System.IO.Path.GetDirectoryName(path);
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            
            if (directoryInfo.Exists && fileInfo.Exists)
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = "explorer";
                info.Arguments = string.Format("/e, /select, \"{0}\"", fileInfo.FullName);
                Process.Start(info);

                return true;
            }
            else
            {
                ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                        Application.Current.FindResource("STR_NOFILE").ToString(), true);
                return false;
            }
        }
        public string GetFileName(string msgSeq)
        {
            string fileName = "";
            ChatMessage chatMessage = null;
            _chat.ChatMessage.TryGetValue(msgSeq, out chatMessage);
            if(chatMessage != null)
            {
                fileName = chatMessage.Message;
            }
            else
            {
                MsgFile imageMsgFile = ImageMsgFileList.Find(item => item.MsgSeq == msgSeq);
                fileName = imageMsgFile.Name;
            }
            return fileName;
        }

        public void ScrollMsgRead()
        {
            if (_chat.ChatMessage != null)
            {
                if (_chat.ChatMessage.Count != 0)
                {
                    // Requests older messages ("Y") starting from the first cached entry.
                    var isFirstRead = _chat.ChatMessage.FirstOrDefault();
                    if (isFirstRead.Value != null) {
                        _chat.ReqRoomRead(isFirstRead.Value, "Y", 0);
                    }
                }
            }
        }

        public void SetFontColor()
        {
            _chat.ReqSetFontColor();
        }

        public string GetLastMessageSeq()
        {
            ChatMessage chatMessage = _chat.ChatMessage.Last().Value;
            if (chatMessage != null)
            {
                return chatMessage.MsgSeq;
            }
            return "";
        }

        /// <summary>
        /// Returns true when the cache is empty or when the last cached entry has a different
        /// SentDate, meaning a date separator is needed.
        /// </summary>
        public bool DataDifferentCheck(string sentDate)
        {
            if (_chat.ChatMessage.Count != 0)
            {
                var fileMessages = _chat.ChatMessage.Last();
                if (sentDate != fileMessages.Value.SentDate)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        public void AddUserRequest(List<string> userList)
        {
            foreach(ChatUserViewModel userViewModel in ChatUserViewModels)
            {
                // Users who are already members (BreakAway "0") are removed from the caller's own
                // list. The request is sent only if anyone is left.
                if (userList.Find(user => userViewModel.UserSeq == user && userViewModel.BreakAway.Equals("0"))!=null)
                {
                    userList.Remove(userViewModel.UserSeq);
                }
            }

            if(userList.Count > 0)
            {
                _chat.ReqRoomAddUser(userList);
            }
        }

        public void RemoveChat(string roomSeq)
        {
            ChatList.Instance().Remove(roomSeq);
        }

        /// <summary>
        /// Leaves the room: the server is told, the room list is read again without it, and the
        /// window closes (RemoveChat).
        /// </summary>
        public void EscapeRoom()
        {
            _chat.ReqRoomEscapeUser(_chat.RoomSeq, Auth.Instance().UserSeq);
            ChatRoomList.Instance().ReqRoomList();
            RemoveChat(_chat.RoomSeq);
        }

        /// <summary>
        /// Returns true when transfers are still running. The window then closes only from the
        /// confirm callback, which first cancels every transfer. The cancel callback leaves the
        /// window open.
        /// </summary>
        public bool TransferFileMsgBox()
        {
            if (_chat.FileTransferDic.Count > 0)
            {
                ConfirmBoxWindow.Show(_chatWindow, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                            Application.Current.FindResource("STR_FILETRANS_CLOSE").ToString(),
                        (object click, RoutedEventArgs arg) =>
                        {
                            _chat.AllCancelTransFile();
                            _chatWindow.CloseChatWindow();
                        },
                        (object click, RoutedEventArgs arg) =>
                        {
                        }, true);
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ReqSetAlarmRoom()
        {
            // The server expects "1" for alarm on and "0" for off.
            string m_bIsAlarmRoom = IsAlarmRoom == true ? "1" : "0";
            _chat.ReqSetAlarmRoom(m_bIsAlarmRoom);
        }

        public void ChangeChatRoomIsAlarm()
        {
            foreach (ChatRoom chatRoom in ChatRoomList.Instance().Rooms)
            {
                if (chatRoom.RoomSeq == _chat.RoomSeq)
                {
                    chatRoom.IsAlarmRoom = IsAlarmRoom;
                }
            }
        }

        public void ReqRoomModifySubject(string roomSeq, string subject)
        {
            _chat.ReqRoomModifySubject(roomSeq, subject);
        }

        public void ReqRoomFavorites(string roomSeq, string favorite)
        {
            _chat.ReqRoomFavorites(roomSeq, favorite);
        }

        public void DownloadItems(string type, string code , string size = "s")
        {
            var emoticon = new Models.MsgFileTransfer();
            emoticon.DownloadEmoticon(EmoticonDownCallback, type, code, size);

        }

        public void EmoticonDownCallback(Networks.Protocol command, Networks.NetStatus status, string type, string code, string size)
        {
            if (status == Networks.NetStatus.SUCCESS && command == Networks.Protocol.EMOTICONDOWNLOAD_COMPLEATE)
            {
                _chatWindow.DownloadCompleateItem(code, size);
            }
        }

        public void SearchPosMove(bool bSearchUp, string searchMsgText = "")
        {
            ChatMessageViewModels.Clear();
            _chat.SearchPosMove(bSearchUp, searchMsgText);
        }

        public void InitSearchData()
        {
            ChatMessageViewModels.Clear();
            _chat.InitSearchData();
        }

        public void InitFileBoxData()
        {
            ChatMessageViewModels.Clear();
            _chat.InitFileBoxData();
        }

        /// <summary>
        /// Index 0 is the newest shown message. Nothing is sent while the list is empty or that
        /// message has no MsgSeq yet, as with a locally written message awaiting its server seq.
        /// </summary>
        public void ReqResNotify(string roomSeq)
        {
            ChatMessageViewModel messageInLast = ChatMessageViewModels.FirstOrDefault();
            if (messageInLast != null && messageInLast.MsgSeq != null)
            {
                CheckReqResNotify(roomSeq, messageInLast);
                CheckUnreadMsgCount(roomSeq);
            }
        }

        private void CheckReqResNotify(string roomSeq, ChatMessageViewModel lastMeesageInRoom)
        {
            // The local read position is updated before the request, so repeated calls for the
            // same newest message send nothing more.
            ChatUserViewModel currentUser = _chatUsers.FirstOrDefault(
                user => user.UserSeq.Equals(Auth.Instance().UserSeq));
            if (currentUser.ReadSeq != lastMeesageInRoom.MsgSeq)
            {
                _chatWindow.UpdateReadCount(currentUser.ReadSeq, lastMeesageInRoom.MsgSeq);
                currentUser.ReadSeq = lastMeesageInRoom.MsgSeq;
                _chat.ReqResNotify(roomSeq, lastMeesageInRoom.MsgSeq);
            }
        }

        private void CheckWebHookMessage(string roomSeq)
        {
            ChatMessageViewModel messageInLast = ChatMessageViewModels.FirstOrDefault();
            ChatRoom room = ChatRoomList.Instance().FindRoom(roomSeq);
            if (room != null && room.IsBlink && messageInLast.UserSeq == Auth.Instance().UserSeq &&
                messageInLast.AttachType == "W")
            {
                _chat.ReqUpdateNewMsg(roomSeq);
                room.New_Message = "0";
            }
        }

        private void CheckUnreadMsgCount(string roomSeq)
        {
            _chatWindow.MainWindow.MainWindowModel.CheckAndDecreaseUnReadMsgCount(roomSeq);
        }

        public void OnRoomWriteEvent(object sender, System.EventArgs e)
        {
            MsgSeqArgs msgSeqArgs = e as MsgSeqArgs;
            SetReadSeq(msgSeqArgs.MsgSeq);
        }

        public void SetReadSeq(string msgSeq)
        {
            ChatUserViewModel currentUser = _chatUsers.FirstOrDefault(
                user => user.UserSeq.Equals(Auth.Instance().UserSeq));

            if (currentUser != null)
            {
                currentUser.ReadSeq = msgSeq;
            }
        }

        public void OnFileUpload(object sender, System.EventArgs e)
        {
            FileUploadArgs fileUploadArgs = e as FileUploadArgs;
            UploadFileTransfer(Networks.Protocol.UPLOAD, fileUploadArgs.Path);
        }

        public void GetMetaData(bool isMe, ChatMessageViewModel message, string dummy, string url, int unReadCount)
        {
            // The page fetch runs on a pool thread so the UI is not blocked. The link box is built
            // on the UI thread, and only when metadata was found.
            ThreadPool.QueueUserWorkItem((oArgument) => {
                MetaInformation metaInformation = Commons.MetaScraper.GetMetaDataFromUrl(url);

                if (metaInformation != null)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        _chatWindow.CreateLInkBox(isMe, message, dummy, metaInformation, unReadCount);
                    });
                }
            });
        }

        public string SetGroupOwnerSeq(string groupInfoNo)
        {
            Organization org = Office.Instance().Organizations.Find(item => item.Type.Equals("ALLGROUPLIST"));
            if (org != null)
            {
                // Every member of the ALLGROUPLIST organization must be a Group, or the cast
                // throws InvalidCastException. Returns null when the list or the group is missing.
                Group group = org.Members.FirstOrDefault(mem => ((Group)mem).GroupNo.Equals(groupInfoNo)) as Group;
                if (group != null)
                {
                    return group.GroupOwnerSeq;
                }
            }
            return null;
        }

        public void RefreshPopupDateTime(string inputDateTimeString)
        {
            DateTime datetime;
            if (DateTime.TryParse(inputDateTimeString, out datetime))
            {
                DateTime now = DateTime.Now;
                RefreshMessage(datetime, now);
            }
        }

        private void RefreshMessage(DateTime datetime, DateTime now)
        {
            if (Equals(datetime, now))
            {
                PopupTime = ResourceUtils.FindResource("STR_TODAY");
            }
            else
            {
                // "ddd" is the abbreviated day name in the current culture.
                PopupTime = datetime.ToString("yyyy.MM.dd ddd");
            }
        }

        /// <summary>
        /// Compares only the calendar day and ignores the time. The call in RefreshMessage binds to
        /// this overload rather than to object.Equals(object, object), which would also compare the
        /// time of day.
        /// </summary>
        private bool Equals(DateTime date1, DateTime date2)
        {
            return date1.Year == date2.Year
                && date1.Month == date2.Month
                && date1.Day == date2.Day;
        }
        #endregion Message Write/Upload/Download/Notify/Read/Emoticon/Web
    }
}
