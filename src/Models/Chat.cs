/*
 * Holds one chat room's client state (members, loaded messages keyed by msgSeq, search hits,
 * recent images and running file transfers) and turns user actions into named JSON requests sent
 * through the shared Transport. Server replies reach Parser by name, update that state and raise
 * the public EventHandler fields the views subscribe to. RESRoomInfo rebuilds members and title
 * and then asks for messages; RESRoomRead merges them and clears the loading flag, after which
 * live Notify messages are taken in. The _dummy counter tags requests and keys messages that lack
 * a server msgSeq. File transfers run on pool threads and report back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Messenger.Networks;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.ViewModels;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    /// <summary>
    /// 채팅방 정보
    /// - 참여자 정보 
    /// - 메세지 정보 
    /// - 채팅 방 정보
    ///  </summary>
    public class Chat : BaseModel
    {
        #region 이벤트

        //메세지 읽어옴 ( 처음 방문시, 새로운 단어 검색시 )
        public EventHandler MsgReadEvent;
        /// <summary>
        /// RoomUserInfoEvent is raised at the end of every RESRoomInfo pass, after members, title
        /// and warning text are set. It and most other events here are invoked without a null
        /// check, so a view must subscribe before the matching call or server reply arrives.
        /// </summary>
        public EventHandler RoomUserInfoEvent;
        public EventHandler UpdateAllReadCountEvent;
        public EventHandler MsgNotifyEvent;
        public EventHandler UpdateCountEvent;
        public EventHandler FileTransEvent;
        public EventHandler ShowChatRoomEvent;
        public EventHandler CloseChatWindowEvent;
        public EventHandler InvitationEvent;
        public EventHandler ConfirmBoxEvent;
        public EventHandler ChangeUserStatusEvent;
        public EventHandler SetNewEmoticonEvent;
        public EventHandler NewEmoticonClearEvent;
        public EventHandler SearchErrorEvent;
        public EventHandler SearchEvent;
        public EventHandler SearchInitEvent;
        public EventHandler SearchEmptyEvent;
        public EventHandler SetImageFileMsgSeqListEvent;
        /// <summary>
        /// Carries a MsgSeqArgs holding the server msgSeq that replaced the local dummy key of a
        /// sent message.
        /// </summary>
        public EventHandler RoomWriteEvent;
        public EventHandler FileUploadEvent;
        #endregion

        #region 속성

        #region 상쇄 (상쇄시 새로운 방을 여는게 아니라 기존 방을 열르통해 어느 시점을 참조함)
        //from 이전 시점을 의미
        private string _fileBoxMsgSeq;
        /// <summary>
        /// When non-empty, RESRoomInfo reads around this msgSeq with ascend "M" instead of reading
        /// the latest messages; InitFileBoxData resets it to "".
        /// </summary>
        public string FileBoxMsgSeq
        {
            get { return _fileBoxMsgSeq; }
            set { _fileBoxMsgSeq = value; }
        }

        //대화방 생성일자
        private string _firstMessageDateTime;
        public string FirstMessageDateTime
        {
            get { return _firstMessageDateTime; }
            set { _firstMessageDateTime = value; }
        }
        #endregion
        //상대방이 친구목록에 없는지 유무
        private bool _isDisableBuddy;
        /// <summary>
        /// Turned on in RESRoomInfo when another member has buddy_flag "N" and is not in the
        /// organisation map, or when _buddyMsg is "1" and my own buddy_flag is "N"; nothing in this
        /// class turns it back off.
        /// </summary>
        public bool IsDisableBuddy
        {
            get { return _isDisableBuddy; }
            set { _isDisableBuddy = value; }
        }

        //주의사항 문구
        private string _warrningUsers;

        //방에 있는 전체 Count
        private int _totalUserCount;
        //즐겨찾기 설정 유무
        private bool _isFavorites;

        //Chat Mode 유무
        private bool _bChatMode;

        //MultiChat 여부
        private string _isMultiChat;

        // 메세지 정보 읽고 있는지 유무
        private bool _isLoding;

        //친구유무
        private string _buddyMsg;

        /// <summary>
        /// First msgSeq of the room from firstmsg_uid, or null when the server omits it; passed to
        /// ChatRoomList and to Search.GetData when an upward search runs out of hits.
        /// </summary>
        private string _firstMsgSeq;

        //내 방 설정
        private bool _isMyRoom;

        //알림방 설정 유무
        private bool _isAlarmRoom;

        //CS방 설정 유무
        private bool _isCSRoom;

        //나가기 메시지
        private string _hoverMeesage;

        //roomSeq 추가
        private string _roomType;
        private string _groupInfoNo;

        /// <summary>
        /// "0" or "1", sent as buddy_msg with every ReqRoomWrite. It starts at "0" in the
        /// constructor and RESRoomInfo sets it to "1" once any member is found only in the friend
        /// list; nothing in this class sets it back to "0".
        /// </summary>
        public string BuddyMsg
        {
            get { return _buddyMsg; }
            set { _buddyMsg = value; }
        }

        #region 검색 관련
        //검색단어의 메세지 객체
        private ChatMessage _searchMsg;
        /// <summary>
        /// Current search hit. SearchPosMove measures up and down from its MsgSeq, RESRoomRead
        /// passes it to views in MsgArgs, and InitSearchData sets it to null.
        /// </summary>
        public ChatMessage SearchMsg
        {
            get { return _searchMsg; }
            set { _searchMsg = value; }
        }
        //검색 단어 리스트
        private Dictionary<string, ChatMessage> _searchMessageDic;
        /// <summary>
        /// Search hits keyed by msgSeq string; SetSearchData fills it without duplicates and
        /// SearchPosMove walks it in numeric key order.
        /// </summary>
        public Dictionary<string, ChatMessage> SearchMessageDic
        {
            get { return _searchMessageDic; }
            set { _searchMessageDic = value; }
        }
        #endregion

        public string IsMultiChat
        {
            get { return _isMultiChat; }
            set { _isMultiChat = value; }
        }

        ////내 방 설정
        public bool IsMyRoom
        {
            get { return _isMyRoom; }
            set
            {
                _isMyRoom = value;
                ViewModelPropertyChange("IsMyRoom");
            }
        }

        /// <summary>
        /// The resource lookups run when the object is built, so Application.Current and these
        /// resources must exist by then.
        /// </summary>
        private readonly String _alarmHoverMessageOff = Application.Current.FindResource("STR_CHANGEUI_MENU3_OFF").ToString(); //"알림방 해제";
        private readonly String _alarmHoverMessageOn = Application.Current.FindResource("STR_CHANGEUI_MENU3_ON").ToString();//"알림방 설정";
        private readonly String _downloadErrorMessage = Application.Current.FindResource("STR_DOWNLOADFAIL").ToString();
        ////알림방 설정 우무
        public bool IsAlarmRoom
        {
            get { return _isAlarmRoom; }
            set
            {
                _isAlarmRoom = value;
                SetHoverMessage();
                ViewModelPropertyChange("IsAlarmRoom");
            }
        }

        private void SetHoverMessage()
        {
            // Alarm on picks the _alarmHoverMessageOff text and alarm off picks
            // _alarmHoverMessageOn; the HoverMessage setter raises the change notice.
            HoverMessage = IsAlarmRoom ? _alarmHoverMessageOff : _alarmHoverMessageOn;
        }

        //CS방 설정
        public bool IsCSRoom
        {
            get { return _isCSRoom; }
            set
            {
                _isCSRoom = value;
                ViewModelPropertyChange("IsCSRoom");
            }
        }

        public String HoverMessage
        {
            get { return _hoverMeesage; }
            set
            {
                _hoverMeesage = value;
                ViewModelPropertyChange("HoverMessage");
            }
        }

        //---------채팅방 멤버 타입 구하기 위한 변수 선언
        public string RoomType
        {
            get { return _roomType; }
            set { _roomType = value; }
        }
        public string GroupInfoNo
        {
            get { return _groupInfoNo; }
            set { _groupInfoNo = value; }
        }



        //사진URL 주소
        private string _photoUrl;
        public string PhotoUrl
        {
            get { return _photoUrl; }
            set { _photoUrl = value; }
        }

        public string FirstMsgSeq
        {
            get { return _firstMsgSeq; }
            set { _firstMsgSeq = value; }
        }

        //검색 유무
        private bool _isSearchRead;
        /// <summary>
        /// True while a search-driven read is pending: set by SetSearchData and SearchPosMove,
        /// checked by RESRoomInfo to raise SearchEvent instead of a plain read, passed in MsgArgs
        /// and reset to false at the end of every RESRoomRead.
        /// </summary>
        public bool IsSearchRead
        {
            get { return _isSearchRead; }
            set { _isSearchRead = value; }
        }

        //총 검색건수
        private int _totalSearchMsg;
        public int TotalSearchMsg
        {
            get { return _totalSearchMsg; }
            set { _totalSearchMsg = value; }
        }

        //아이디 타이틀
        private string _titleChatUser;

        //파일전송 파일정보
        Dictionary<string, MsgFile> _fileTransferDic;
        /// <summary>
        /// Files being transferred, keyed like _msgFileTransferList (Dummy for uploads, MsgSeq for
        /// downloads); entries leave on completion, error or cancel.
        /// </summary>
        public Dictionary<string, MsgFile> FileTransferDic
        {
            get { return _fileTransferDic; }
            set { _fileTransferDic = value; }
        }

        //최근 불러올 글 정렬 옵션
        private string _ascend;

        //Dummy 변수
        private int _dummy;
        /// <summary>
        /// Counter behind every request's dummy field and every local message key. Each use
        /// post-increments it, so each value serves one request or one local message (a written
        /// message and its request share one).
        /// </summary>
        public int Dummy
        {
            get { return _dummy; }
            set { _dummy = value; }
        }

        #endregion

        //참조 방번호
        private string _roomSeq;

        /// <summary>
        /// Members from the last RESRoomInfo; rebuilt on each reply and used to fill sender names
        /// in RESRoomRead.
        /// </summary>
        private List<ChatUser> _chatUsers;
        /// <summary>
        /// Snapshot of members taken before a system Notify triggers ReqRoomInfo; RESRoomInfo
        /// compares each member's break_away against it to choose between reading messages and
        /// raising UpdateAllReadCountEvent.
        /// </summary>
        private List<ChatUser> _tempChatUsers;

        /// <summary>
        /// Loaded messages keyed by msgSeq, or by a dummy counter string for a sent message
        /// awaiting RESRoomWrite and for local file notices. RESRoomRead replaces the instance with
        /// a new merged dictionary, so outside code should read it through the ChatMessage property
        /// rather than hold the old object.
        /// </summary>
        private Dictionary<string, ChatMessage> _chatMessages;

        private Dictionary<string, MsgFile> _fileDictionary;

        // 토큰 정보 from string / to file(name, downloadfile ) name = filename(확장자포함)
        private Dictionary<string, MsgFileTransfer> _msgFileTransferList;

        //[___ Init]
        private Transport _transport;

        #region 채팅 이미지 
        private List<MsgFile> _imageMsgFileList;
        /// <summary>
        /// Images of the last seven days for the preview, sorted by numeric MsgSeq; rebuilt by
        /// SetImageFileMsgSeqList and also searched by ImageCache when a msgSeq is not among the
        /// loaded messages.
        /// </summary>
        public List<MsgFile> ImageMsgFileList
        {
            get { return _imageMsgFileList; }
            set { _imageMsgFileList = value; }
        }
        #endregion

        public Chat(string roomSeq, bool notify = false)
        {
            _roomSeq = roomSeq;
            _dummy = 0;
            // Starts in loading state so Notify messages are ignored until the first RESRoomRead
            // has been handled.
            _isLoding = true;
            _buddyMsg = "0";
            _ascend = null;

            // Every Chat object sends through the one Transport instance.
            _transport = Transport.Instance();

            //READRoomInfo 에사용
            _chatUsers = new List<ChatUser>();

            //READRoomRead 에사용
            _chatMessages = new Dictionary<string, ChatMessage>();

            //FileTransfer
            _msgFileTransferList = new Dictionary<string, MsgFileTransfer>();

            // File Transfer Information
            _fileDictionary = new Dictionary<string, MsgFile>();

            //TalkUser Copy
            _tempChatUsers = new List<ChatUser>();

            //Search를 위한 List
            _searchMessageDic = new Dictionary<string, ChatMessage>();

            SearchMsg = new ChatMessage();

            _fileTransferDic = new Dictionary<string, MsgFile>();
            _imageMsgFileList = new List<MsgFile>();
            _isMyRoom = false;
            _isDisableBuddy = false;
        }

        //파일 MSG만 가져와서 리스트에 셋팅
        public void SetImageFileMsgSeqList(JToken result,int total)
        {
            // A copy of the current list is kept so entries the server does not return again can
            // be merged back after the rebuild.
            List<MsgFile> ExistmsgSeqList = new List<MsgFile>(_imageMsgFileList);
            _imageMsgFileList.Clear();
            // With total 0 the list stays empty and SetImageFileMsgSeqListEvent is not raised.
            if (total == 0)
            {
                return;
            }
            // Results are walked in numeric msgSeq order; a msgSeq that does not parse as UInt64
            // throws here.
            foreach (JObject data in result.OrderBy(item => Convert.ToUInt64(item["msgSeq"].ToString())))
            {
                string sent_Date = data["sent_date"].ToString();
                string sent_Time = data["sent_time"].ToString();
                DateTime sentDate = Convert.ToDateTime(sent_Date+" "+ sent_Time);// 메시지 보낸 시간
                // Now is cut to whole minutes by formatting and reparsing it.
                DateTime currentDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm")); // 현재 시간
                // TimeSpan.Days counts whole days, so an image sent 6 days 23 hours ago (Days 6)
                // is kept and one sent exactly 7 days ago (Days 7) is skipped.
                if (currentDate.Subtract(sentDate).Days < 7)
                {
                    MsgFile msgFile = new MsgFile();
                    //ChatMessage 에 온 정보 셋팅
                    msgFile.MsgSeq = data["msgSeq"].ToString();
                    msgFile.RoomSeq = data["roomSeq"].ToString();
                    msgFile.Message = data["message"].ToString();
                    msgFile.AttachType = data["attach_type"].ToString();
                    msgFile.FileType = data["file_type"].ToString();
                    msgFile.SentDate = data["sent_date"].ToString();
                    msgFile.SentTime = data["sent_time"].ToString();
                    // File fields may come nested under file_info or flat on the message; missing
                    // values fall back to "" for the sequence and "0" for size and service. With
                    // neither shape, name, sequence, size and service stay unset.
                    if (data["file_info"] != null)
                    {
                        msgFile.Name = data["file_info"]["fileName"] != null ? data["file_info"]["fileName"].ToString() : "";
                        msgFile.FileSeq = data["file_info"]["fileSeq"] != null ? data["file_info"]["fileSeq"].ToString() : "";
                        msgFile.FileSize = data["file_info"]["fileSize"] != null ? data["file_info"]["fileSize"].ToString() : "0";
                        msgFile.Service = data["file_info"]["service"] != null ? data["file_info"]["service"].ToString() : "0";
                    }
                    else if (data["fileName"] != null)
                    {
                        msgFile.Name = data["fileName"].ToString();
                        msgFile.FileSeq = data["fileSeq"] != null ? data["fileSeq"].ToString() : "";
                        msgFile.FileSize = data["fileSize"] != null ? data["fileSize"].ToString() : "0";
                        msgFile.Service = data["service"] != null ? data["service"].ToString() : "0";
                    }
                    // Every entry is marked for download with Path "ImagePreview"; MakeMsgFile
                    // later copies that Path when ImageCache picks the entry.
                    msgFile.Path = "ImagePreview";
                    msgFile.Method = "download";
                    _imageMsgFileList.Add(msgFile);
                }
            }

            // Old entries whose MsgSeq did not come back are added again whatever their age, so
            // entries from earlier calls survive a later call.
            ExistmsgSeqList.ForEach(item=> {
                if (_imageMsgFileList.Find(origin => origin.MsgSeq == item.MsgSeq) == null)
                {
                    _imageMsgFileList.Add(item);
                }
                       });


            // MsgSeq is sorted as a number, so 995 comes before 1003.
            _imageMsgFileList = _imageMsgFileList.OrderBy(msgFile => Convert.ToUInt64(msgFile.MsgSeq)).ToList(); // 오름차순으로 변경
            // Raised only after the merged list has been re-sorted.
            SetImageFileMsgSeqListEvent.Invoke(this, new EventArgs());
            
        }

        public void SearchError()
        {
            SearchErrorEvent.Invoke(this, new EventArgs());
        }

        //검색, 파일 안됬을 시 강제 초기화
        public void InitSearchData()
        {
            // Drops the search state and reloads the latest messages: msgSeq "0" with ascend "Y".
            _searchMessageDic.Clear();
            IsSearchRead = false;
            SearchMsg = null;
            // ChatMessage here is the message dictionary property, not the type of the same name.
            ChatMessage.Clear();
            ReqRoomRead(null, "Y", 0);
        }

        //파일 박스 초기화
        public void InitFileBoxData()
        {
            // Clears the file-box anchor so the next RESRoomInfo reads the latest messages, then
            // reloads them now the same way InitSearchData does.
            FileBoxMsgSeq = "";
            ChatMessage.Clear();
            ReqRoomRead(null, "Y", 0);
        }

        //검색 데이터 셋팅
        public void SetSearchData(JToken result, int total, string msgSeq)
        {
            // A null msgSeq marks the first page of a new search: the total is taken and older
            // hits are dropped. With a msgSeq (a further page), hits are merged into the existing
            // ones.
            if (msgSeq == null)
            {
                _totalSearchMsg = total;
                _searchMessageDic.Clear();
            }
            // Hits are added in ascending numeric msgSeq order, so within one call the largest is
            // added last.
            foreach (JObject data in result.OrderBy(item => Convert.ToUInt64(item["msgSeq"].ToString())))
            {
                ChatMessage message = new ChatMessage();
                message.RoomSeq = data["roomSeq"].ToString();
                message.MsgSeq = data["msgSeq"].ToString();
                message.Message = data["message"].ToString();
                message.SentDate = data["sent_date"].ToString();
                message.SentTime = data["sent_time"].ToString();
                message.AttachType = data["attach_type"].ToString();
                message.FileType = data["file_type"].ToString();

                //Search Word의 MsgSeq가 없을때만 추가함
                if (!_searchMessageDic.ContainsKey(message.MsgSeq))
                {
                    _searchMessageDic.Add(message.MsgSeq, message);
                }
            }

            if (_searchMessageDic.Count != 0)
            {
                //Search Word가 맨아래에 있음으로 MsgSeq가 제일 큰놈을 선택함
                SearchMsg = _searchMessageDic.LastOrDefault().Value;
                // Tells the next RESRoomInfo and the coming RESRoomRead that this read belongs to
                // a search.
                IsSearchRead = true;
                // Loaded messages are dropped so the view is rebuilt around the hit; the read asks
                // with ascend "M" at the hit's msgSeq.
                _chatMessages.Clear();
                ReqRoomRead(SearchMsg, "M");
            }
            else
            {
                //검색결과가 없을경우
                SearchEmptyEvent.Invoke(this, new EventArgs());
            }
        }

        //상,하 검색 이동
        public void SearchPosMove(bool bSearchUp,string searchMsgText = "")
        {
            // Loaded messages are cleared before moving, even when no next hit is found.
            ChatMessage.Clear();
            KeyValuePair<string, ChatMessage> searchMessage;
            // Example: hits 120, 250 and 400 with SearchMsg 250 go to 120 when moving up and to
            // 400 when moving down.
            if (bSearchUp)
            {
                // Hits are ordered and filtered by numeric value. The first match is the nearest
                // hit above or below SearchMsg. SearchMsg must be set here, so this
                // cannot run right after InitSearchData.
                searchMessage = _searchMessageDic.OrderByDescending(p => Convert.ToInt64(p.Key))
                    .FirstOrDefault(item => Convert.ToInt64(item.Key) < Convert.ToInt64(SearchMsg.MsgSeq));

                //상위검색을 했을때 데이터가 없을 경우 무한스크롤.. 무한스크롤의 message seq는 0 = roomx 
                if(searchMessage.Value == null)
                {
                    // With no smaller hit loaded, asks Search for more hits older than SearchMsg,
                    // passing FirstMsgSeq; SearchMsg and the read position stay as they are.
                    Search.Instance().GetData(null, searchMsgText, RoomSeq, SearchMsg.MsgSeq,FirstMsgSeq);
                }
            }
                
            else
                searchMessage =
                    _searchMessageDic.OrderBy(p => Convert.ToInt64(p.Key))
                        .FirstOrDefault(item => Convert.ToInt64(item.Key) > Convert.ToInt64(SearchMsg.MsgSeq));

            // Moving down past the last hit also ends here with nothing read.
            if (searchMessage.Value != null)
            {
                IsSearchRead = true;
                // IsSearchRead is set before the read so RESRoomRead reports it as a search read
                // in MsgArgs.
                ReqRoomRead(searchMessage.Value, "M");
                SearchMsg = searchMessage.Value;
            }
        }

        public void ShowChatRoom()
        {
            if (ShowChatRoomEvent != null)
            {
                ShowChatRoomEvent(this, new EventArgs());
            }
        }

        public void SetNewEmoticon()
        {
            if (SetNewEmoticonEvent != null)
            {
                SetNewEmoticonEvent(this, new EventArgs());
            }
        }

        public void NewEmoticonClear()
        {
            if (NewEmoticonClearEvent != null)
            {
                NewEmoticonClearEvent(this, new EventArgs());
            }
        }

        public void AllCancelTransFile()
        {
            // Cancels every running transfer with bAll true, which posts no per-file notice, and
            // then empties the dictionary.
            if (_fileTransferDic.Count > 0)
            {
                // ToList takes a snapshot because CancelTransFile removes entries from
                // _fileTransferDic while it is walked.
                _fileTransferDic.ToList().ForEach(fileMsg =>
                {
                    if (fileMsg.Key != null && fileMsg.Value != null)
                    {
                        // Uploads are keyed by Dummy, so the key itself is passed; downloads pass
                        // MsgSeq, which is their key. FileTransCallback sets Method to "upload" on
                        // each UPLOAD_PROGRESS.
                        if (fileMsg.Value.Method.Equals("upload"))
                        {
                            CancelTransFile(fileMsg.Key, true);
                        }
                        else
                        {
                            CancelTransFile(fileMsg.Value.MsgSeq, true);
                        }
                    }
                });
        
                // Removes whatever CancelTransFile did not.
                _fileTransferDic.Clear();
            }

        }

        public void CloseChatWindow()
        {
            CloseChatWindowEvent(this, new EventArgs());
        }


        #region 채팅방의 인원 및 참조방번호 Get, Set
        public string RoomSeq
        {
            get { return _roomSeq; }
            set { _roomSeq = value; }
        }

        public List<ChatUser> ChatUsers
        {
            get { return _chatUsers; }
            set { _chatUsers = value; }
        }

        // 추가되는 대화 정보
        public Dictionary<string, ChatMessage> ChatMessage
        {
            get { return _chatMessages; }
            set { _chatMessages = value; }
        }

        // 파일 전송 바
        public Dictionary<string, MsgFile> FileDictionary
        {
            get { return _fileDictionary; }
            set { _fileDictionary = value; }
        }

        // 방에 제목,서명 변경
        public string TitleChatUser
        {
            get { return _titleChatUser; }
            set
            {
                _titleChatUser = value;
                ViewModelPropertyChange("TitleChatUser");
            }
        }

        //방에 Count변경
        public int TotalUserCount
        {
            get { return _totalUserCount; }
            set
            {
                _totalUserCount = value;
                ViewModelPropertyChange("TotalUserCount");
            }
        }
        //로그인한 유저 즐겨찾기 표시
        public bool IsFavorites
        {
            get { return _isFavorites; }
            set
            {
                _isFavorites = value;
                ViewModelPropertyChange("IsFavorites");
            }
        }

        //ChatMode 상태변경
        public bool BChatMode
        {
            get { return _bChatMode; }
            set
            {
                _bChatMode = value;
                ViewModelPropertyChange("BChatMode");
            }
        }

        //방에 주의사항 변경
        public string WarrningUsers
        {
            get { return _warrningUsers; }
            set
            {
                _warrningUsers = value;
                ViewModelPropertyChange("WarrningUsers");
            }
        }

        #endregion

        #region 채팅 RequestJson 생성
        //알림설정.
        public void ReqSetAlarmRoom(string OnOrOff = "1")
        {
            // OnOrOff is sent as given; RESRoomInfo reads "1" in is_notifyroom as alarm on.
            JObject Json = new JObject();
            Json.Add("is_notifyroom", OnOrOff);
            Json.Add("roomSeq", _roomSeq);
            // Post-increment: the request carries the current counter value and the next request
            // gets the next one.
            Json.Add("dummy", _dummy++);
            _transport.Send("REQSetAlarmRoom", Json);
        }

        //READRoomInfo
        public void ReqRoomInfo(string RoomSeq)
        {
            // Marks the room as loading so Notify messages are ignored until the next RESRoomRead,
            // or the Notify branch, clears the flag.
            _isLoding = true;

            //Toke을 만들기 위한 Json 생성
            JObject Json = new JObject();
            Json.Add("roomSeq", RoomSeq);
            Json.Add("dummy", _dummy++);

            _transport.Send("REQRoomInfo", Json);
        }

        //READRoomRead
        public void ReqRoomRead(ChatMessage chatMessage, string ascend = "Y", int count = 0)
        {
            //case of newaddmessage or notify 
            _ascend = ascend;

            // The ascend value stays in _ascend until RESRoomRead hands it to the view and resets
            // it to ""; "Y" is used for plain reads and "M" for reads around a search hit or a
            // file-box message.
            JObject Json = new JObject();
            Json.Add("roomSeq", _roomSeq);
            // Without an anchor message the read starts from msgSeq "0"; with one, from that
            // message's msgSeq.
            if (chatMessage == null)
            {
                Json.Add("msgSeq", "0");
            }
            else
            {
                Json.Add("msgSeq", chatMessage.MsgSeq);
            }
            
            Json.Add("ascend", ascend);
            Json.Add("type", "messenger");
            Json.Add("dummy", _dummy++);
            Json.Add("emoji", "1");

            // count가 0이 아닌 경우 추가한다
            if (count != 0)
            {
                // Sent only when non-zero, so the default 0 sends no count field.
                Json.Add("count", count);
            }

            _transport.Send("REQRoomRead", Json);
        }

        //REQRoomWrite
        public void ReqRoomWrite(ChatMessage message)
        {
            //Json에 대화내용 
            JObject Json = new JObject();
            Json.Add("message", message.Message);
            Json.Add("roomSeq", RoomSeq);
           Json.Add("fontColor", Setting.Instance().FontColor);
            Json.Add("buddy_msg", _buddyMsg);
            // Example: with _dummy 5 the request carries dummy 5, the message gets MsgSeq "5" and
            // key "5", and _dummy becomes 6. RESRoomWrite later finds the message under "5" and
            // re-keys it with the server msgSeq.
            Json.Add("dummy", _dummy);

            //보낸메세지를 추가시킴
            message.MsgSeq = _dummy.ToString();
            _dummy++;
            _chatMessages.Add(message.MsgSeq, message);

            _transport.Send("REQRoomWrite", Json);

        }

        // 클라이언트에서 발생하는 메세지에 대한 갱신 요청
        public void ReqResNotify(string roomSeq, string msgSeq)
        {
            // Sent without a dummy field, unlike most requests here.
            JObject Json = new JObject();

            Json.Add("roomSeq", roomSeq);
            Json.Add("msgSeq", msgSeq);


            _transport.Send("RESNotify", Json);


        }

        // 클라이언트가 폰트를 변경함에 따라 갱신 요청
        public void ReqUpdateNewMsg(string roomSeq)
        {
            JObject Json = new JObject();

            Json.Add("roomSeq", roomSeq);

            _transport.Send("REQUpdateNewMsg", Json);
        }

        //폰트변경시
        public void ReqSetFontColor()
        {
            JObject Json = new JObject();
            // Sends the color held in Setting; RESRoomInfo later overwrites Setting.FontColor with
            // the server's value for me.
            Json.Add("fontColor", Setting.Instance().FontColor);

            _transport.Send("REQSetFontColor", Json);
        }

        //초대하기..
        public void ReqRoomAddUser(List<string> userList)
        {
            // Each user becomes an object with one userSeq property; the array is then sent as a
            // JSON string in userlist, not as a nested array.
            JArray userArr = new JArray();
            foreach (string userSeq in userList)
            {
                var Json = new JObject(new JProperty("userSeq", userSeq));
                userArr.Add(Json);
            }

            JObject roomAddUserJson = new JObject();
            roomAddUserJson.Add("roomSeq", _roomSeq);
            roomAddUserJson.Add("userlist", userArr.ToString());
            // isMyRoom is always "0" for an invitation; the answer comes back as RESRoomAddUser.
            roomAddUserJson.Add("isMyRoom", "0");
            roomAddUserJson.Add("dummy", _dummy++);

            _transport.Send("REQRoomAddUser", roomAddUserJson);
        }

        //방나가기
        public void ReqRoomEscapeUser(string roomSeq, string userSeq)
        {
            JObject Json = new JObject();

            Json.Add("dummy",_dummy++);
            Json.Add("roomSeq", roomSeq);
            Json.Add("userSeq", userSeq);

            _transport.Send("REQRoomEscapeUser", Json);
        }

        //타이틀 변경시
        public void ReqRoomModifySubject(string roomSeq, string subject)
        {
            // The new title takes effect locally only when RESRoomModifySubject arrives.
            JObject Json = new JObject();
            Json.Add("roomSeq", roomSeq);
            Json.Add("subject", subject);
            Json.Add("dummy", _dummy++);

            _transport.Send("REQRoomModifySubject", Json);
        }

        //즐겨찾기 설정
        public void ReqRoomFavorites(string roomSeq, string favorites)
        {
            // The local flag is set before the request is sent, so the view changes without
            // waiting for an answer; "0" means off and any other value means on.
            if (favorites.Equals("0"))
            {
                IsFavorites = false;
            }
            else
            {
                IsFavorites = true;
            }

            JObject Json = new JObject();
            Json.Add("roomSeq", roomSeq);
            Json.Add("favorites", favorites);
            Json.Add("dummy", _dummy++);
            _transport.Send("REQRoomFavorites", Json);
        }


        #endregion

        /// <summary>
        /// Dispatches one server message by name; names not listed are ignored. dummy is used only
        /// by RESRoomWrite, to find the pending message.
        /// </summary>
        public void Parser(string name, JToken result, string dummy = "")
        {

            if (name == "RESRoomCreate")
            {
                // The server's room number replaces the local one before member info is requested
                // for it.
                _roomSeq = result["roomSeq"].ToString();

                ReqRoomInfo(_roomSeq);
            }
            else if (name == "RESRoomInfo")
            {
                //참조하는 14방번호
                if (_chatUsers != null)
                {
                    // Members are rebuilt from scratch; _tempChatUsers keeps any snapshot taken
                    // before the request.
                    _chatUsers.Clear();
                }

                string roomSeq = result["roomSeq"].ToString();

                //알림방 설정 유무
                string is_notifyroom = result.Value<string>("is_notifyroom") ?? "1";
                // A missing is_notifyroom counts as "1", so the alarm is on by default.
                IsAlarmRoom = (is_notifyroom == "1");
                HoverMessage = IsAlarmRoom ? _alarmHoverMessageOff : _alarmHoverMessageOn;

                //roomSeq 받을 값 추가 (group info)
                RoomType = result.Value<string>("room_type") ?? "";
                GroupInfoNo = result.Value<string>("group_info_no") ?? "";
                // Only room_type "C" makes a CS room, which changes how member user info is filled
                // and turns off the warning count below.
                IsCSRoom = (RoomType.Equals("C"));
                string SubJect = result["subject"].ToString();

                string Favorites = result["favorites"].ToString();

                _firstMsgSeq = result["firstmsg_uid"] != null ? result["firstmsg_uid"].ToString() : null;
                // The backing field is set directly, so no IsFavorites change notice is raised
                // here.
                if (Favorites.Equals("0"))
                {
                    _isFavorites = false;
                }
                else
                {
                    _isFavorites = true;
                }

                //다자대화방 유무
                IsMultiChat = result["is_multichat"].ToString();

                //나간사람들이 있는지 정보에 대한 리턴 ex) 퇴사, 탈퇴
                bool bChangeBreakAway = false;
                // The title is cleared through the property (notice raised) and the count through
                // its field (no notice); both are rebuilt per member below, and each
                // TotalUserCount++ raises a notice.
                TitleChatUser = "";
                _totalUserCount = 0;
                // Every member entry needs userSeq, user_id, user_name, user_type, blockeduser,
                // break_away, default_photourl, readSeq and font_color; a missing one throws on
                // ToString.
                JToken users = result["users"];

                foreach (JObject user in users)
                {
                    ChatUser chatUser = new ChatUser();
                    chatUser.UserSeq = user["userSeq"].ToString();
                    // IsMe compares against the logged-in user's UserSeq from Auth.
                    if (chatUser.UserSeq == Auth.Instance().UserSeq)
                    {
                        chatUser.IsMe = true;
                    }

                    chatUser.UserID = user["user_id"].ToString();
                    chatUser.UserName = user["user_name"].ToString();
                    chatUser.UserType = user["user_type"].ToString();
                    chatUser.BlockedUser = user["blockeduser"].ToString();
                    chatUser.BreakAway = user["break_away"].ToString();
                    chatUser.DefaultPhotourl = user["default_photourl"].ToString();
                    chatUser.ReadSeq = user["readSeq"].ToString(); //서버가 아래꺼로줌
                    chatUser.FontColor = user["font_color"].ToString();
					chatUser.Withdrawal = user.Value<string>("withdrawal") ?? "0";

                    // uinfo ends as the organisation entry, else the friend entry, else null;
                    // finding someone only in the friend list sets _buddyMsg to "1".
                    User uinfo = null;
                    //조직도에 없을 경우 친구확인
                    if (!Office.Instance().UserMap.TryGetValue(chatUser.UserSeq, out uinfo))
                    {
                        //친구등록만으로 thread 검색을 활성화 하는지 확인
                        if (OrgFavoritesList.Instance().FriendUserMap.TryGetValue(chatUser.UserSeq, out uinfo))
                        {
                            //채팅방에서 검색을 허용한다
                            _buddyMsg = "1";
                        }
                    }

                    // In a CS room every other active member (not left, not withdrawn) gets a user
                    // built from the raw entry by User.CreateCSUser, replacing any lookup result.
                    if (chatUser.BreakAway == "0" && chatUser.Withdrawal == "0" && !chatUser.IsMe)
                    {
                        //if already chatuser is isMe, do not anything
                        if(IsCSRoom)
                            uinfo = User.CreateCSUser(user);
                    }

                    if (uinfo != null)
                    {
                        // 조직도에 있는 유저라면 정보를 갱신함
                        chatUser.User = uinfo;
                    }

                    //Buddy 가능 유무설정
                    if (user["buddy_flag"] != null)
                    {
                        // A member without buddy_flag counts as "Y".
                        chatUser.BuddyFlag = user["buddy_flag"].ToString();
                    }
                    else
                    {
                        chatUser.BuddyFlag = "Y";
                    }

                    //검색 가능 유무
                    if (!chatUser.IsMe && chatUser.BuddyFlag.Equals("N"))
                    {
                        // The organisation map is checked again because uinfo may hold a
                        // friend-list or CS user instead.
                        User user2;
                        Office.Instance().UserMap.TryGetValue(chatUser.UserSeq, out user2);
                        if (user2 == null)
                        {
                            _isDisableBuddy = true;
                        }
                    }
                    

                    if (chatUser.IsMe)
                    {
                        // My font color from the server is saved to the registry, and
                        // Setting.FontColor takes SaveRegistry's return value.
                        Setting.Instance().FontColor = Setting.Instance().SaveRegistry("MESSAGECHAT", "Color", chatUser.FontColor) as string;
                    }

                    // default_photourl "1" means photourl is used; anything else gets the
                    // STR_NOIMAGE resource.
                    if (chatUser.DefaultPhotourl == "1")
                    {
                        chatUser.PhotoUrl = user["photourl"].ToString();

                    }
                    else
                    {
                        chatUser.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                    }

                    // Withdrawn members never count and never appear in the title.
                    if (chatUser.Withdrawal.Equals("0"))
                    {
                        //default
                        if (IsMultiChat == "0")
                        {
                        	// One-to-one rooms count every non-withdrawn member, including me and
                        	// those who left; the photo ends as the last other member's.
                        	TotalUserCount++;
                            if (!chatUser.IsMe)
                            {
                                _titleChatUser += chatUser.UserName + ", ";
                                PhotoUrl = chatUser.PhotoUrl;
                            }
                        }
                        else//다자대화방
                        {

                            // Group chats count and name only members with break_away "0".
                            // Example: me, A active and B left give count 2 and title "A, ".
                            if (!chatUser.IsMe && chatUser.BreakAway == "0")
                            {
                                _titleChatUser += chatUser.UserName + ", ";
                            }
                            if (chatUser.BreakAway == "0")
                            {
                            	TotalUserCount++;
                            }
                        }
                    }

                    // A member whose break_away differs from the snapshot taken before this
                    // request flags a change; with no snapshot nothing is flagged.
                    _tempChatUsers.ForEach(tempUser =>
                    {
                        if (tempUser.UserSeq == chatUser.UserSeq)
                        {
                            if (tempUser.BreakAway != chatUser.BreakAway)
                            {
                                bChangeBreakAway = true;
                            }
                        }
                    });
                    _chatUsers.Add(chatUser);
                }

                // Title order: a non-empty subject wins, then STR_CHATUSER_EMPTY when no other
                // name was gathered, else the gathered names.
                if (SubJect != null && !SubJect.Equals(""))
                {
                    TitleChatUser = SubJect;
                }
                else if (_titleChatUser.Equals(""))
                {
                    TitleChatUser = (string)Application.Current.FindResource("STR_CHATUSER_EMPTY");
                }
                else
                {
                    // Cuts the trailing separator: "A, B, " becomes "A, B".
                    TitleChatUser = _titleChatUser.Substring(0, _titleChatUser.LastIndexOf(", "));
                }

                if (result["is_myroom"] != null)
                {
                    // In my own room the title becomes my name with a fixed suffix and the photo
                    // is mine or STR_NOIMAGE; this overrides the subject.
                    IsMyRoom = result["is_myroom"].ToString().Equals("1") ? true : false;
                    if (IsMyRoom)
                    {
                        TitleChatUser = Auth.Instance().Name + "(나와의 채팅방)";

                        ChatUser me = _chatUsers.Find(user => user.IsMe);
                        if (me.DefaultPhotourl == "1")
                        {
                            PhotoUrl = me.PhotoUrl;
                        }
                        else
                        {
                            PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                        }
                    }
                }

                //그룹룸정보 받아옴
				bool setGroupRoomThumAndLabel = false;
				// Group rooms need both room_type and group_info_no; the group is looked up in the
				// ALLGROUPLIST organisation by GroupNo. A match overrides every title set above
				// and gives the list entry the group's photo.
				if (!String.IsNullOrWhiteSpace(RoomType) && !String.IsNullOrWhiteSpace(GroupInfoNo))
				{
					//그룹룸 정보 찾기위함
					var grouplists = Office.Instance().Organizations.Find(org => org.Type.Equals("ALLGROUPLIST"));
					//field로 room type ('G'), group no
					if (grouplists != null)
					{
						// Every member of that list is cast to Group, so a member of another type
						// throws here.
						Group matchGroupInfo = grouplists.Members.FirstOrDefault(mem => ((Group)mem).GroupNo.Equals(GroupInfoNo)) as Group;
						if (matchGroupInfo != null)
						{
							TitleChatUser = matchGroupInfo.Name;
							ChatRoomList.Instance().SetTitleUserInfo(roomSeq, TitleChatUser, TotalUserCount, matchGroupInfo.PhotoUrl,_firstMsgSeq);
							setGroupRoomThumAndLabel = true;
						}
					}
				}



                // Without a matching group, the list entry gets the member-based title, with
                // PhotoUrl for one-to-one rooms and STR_NOGROUPIMAGE for group chats.
                if (!setGroupRoomThumAndLabel)
                {


                    if (IsMultiChat == "0")
                    {
                        ChatRoomList.Instance().SetTitleUserInfo(roomSeq, TitleChatUser, TotalUserCount, PhotoUrl, _firstMsgSeq);
                    }
                    else
                    {
                        ChatRoomList.Instance().SetTitleUserInfo(roomSeq, TitleChatUser, TotalUserCount, Application.Current.FindResource("STR_NOGROUPIMAGE").ToString(), _firstMsgSeq);
                    }

                }
                //확인 단어

                int warrCount = 0;
                // warrComma ends as the name of the last such member only, and warrCount as their
                // number.
                string warrComma = "";
                foreach (ChatUser chatUser in _chatUsers)
                {
                    // Counted: in non-CS rooms, other members who are active and found in neither
                    // the organisation map nor the friend list.
                    if (!IsCSRoom && !chatUser.IsMe && chatUser.BreakAway.Equals("0") && chatUser.Withdrawal.Equals("0") && !Office.Instance().UserMap.ContainsKey(chatUser.UserSeq) && !OrgFavoritesList.Instance().FriendUserMap.ContainsKey(chatUser.UserSeq))
                    {
                        warrComma = chatUser.UserName;
                        warrCount++;
                    }
                }

                if (_buddyMsg.Equals("1"))
                {
                    var me = _chatUsers.Find(user => user.IsMe);
                    if (me != null && me.BuddyFlag.Equals("N"))
                    {
                        _isDisableBuddy = true;
                    }
                }

                // Reset first so a room whose unknown members are gone shows no warning.
                WarrningUsers = "";

                if (warrCount > 0)
                {
                    if (warrCount > 1)
                    {
                        string strWarrMsg = Application.Current.FindResource("STR_WARRNING_FRIENDS").ToString();
                        // Example: unknown members X then Y give warrCount 2 and warrComma "Y",
                        // passed as arguments {0} and {1} of STR_WARRNING_FRIENDS; a single one
                        // uses STR_WARRNING_FRIEND with the name only.
                        WarrningUsers = string.Format(strWarrMsg, warrComma, warrCount.ToString());
                    }
                    else
                    {
                        string strWarrMsg = Application.Current.FindResource("STR_WARRNING_FRIEND").ToString();
                        WarrningUsers = string.Format(strWarrMsg, warrComma);
                    }
                }

                // Raised before any messages are requested, so views see the new members and title
                // first.
                RoomUserInfoEvent(this, new EventArgs());

                //모든사람이 안나갔을 경우
                if (!bChangeBreakAway)
                {
                    // Messages are read only when no member's break_away changed: a pending search
                    // raises SearchEvent, a file-box anchor reads around it with "M", and
                    // otherwise the latest messages are read.
                    if (IsSearchRead)
                    {
                        SearchEvent(this, new EventArgs());
                    }
                    else if (FileBoxMsgSeq != null && !FileBoxMsgSeq.Equals(""))
                    {
                        ChatMessage chatMessage = new ChatMessage();
                        chatMessage.MsgSeq = FileBoxMsgSeq;
                        ReqRoomRead(chatMessage, "M");
                    }
                    else
                    {
                        ReqRoomRead(null);
                    }
                }

                //누군가 나갔을경우
                else
                {
                    // When someone left or came back, only read counts are refreshed and no
                    // ReqRoomRead is sent, so _isLoding is not cleared here; the Notify branch
                    // clears it itself.
                    UpdateAllReadCountEvent(this, new EventArgs());
                }
            }

            //처음 로그인시 요청 메세지
            else if (name == "RESRoomRead")
            {
                bool isFirstRead = false;
                List<string> fileList = new List<string>();
                DateTime currentDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm")); // 현재 시간
                // Holds only msgSeqs not yet loaded; this is what the view receives.
                Dictionary<string, ChatMessage> newChatMessages = new Dictionary<string, ChatMessage>();

                //소속된 참조방번호
                string roomSeq = result["roomSeq"].ToString();

                JToken messages = result["messages"];

                // Each message entry needs msgSeq, userSeq, subject, message, system_msg,
                // attach_type, file_type, thumb_exist, sent_date, sent_time and msg_owner; a
                // missing one throws on ToString.
                foreach (JObject data in messages)
                {
                    //방에 보여줄 메세지 객체
                    ChatMessage Message = new ChatMessage();

                    //ChatMessage 에 온 정보 셋팅
                    Message.MsgSeq = data["msgSeq"].ToString();
                    Message.UserSeq = data["userSeq"].ToString();
                    Message.Subject = data["subject"].ToString();
                    Message.Message = data["message"].ToString();
                    Message.SystemMsg = data["system_msg"].ToString();
                    Message.AttachType = data["attach_type"].ToString();
                    Message.FileType = data["file_type"].ToString();
                    Message.ThumbExist = data["thumb_exist"].ToString();
                    Message.SentDate = data["sent_date"].ToString();
                    Message.SentTime = data["sent_time"].ToString();
                    Message.MsgOwner = data["msg_owner"].ToString();

                    if (data["file_info"] != null)
                    {
                        Message.Service = data["file_info"]["service"] != null ? data["file_info"]["service"].ToString() : "";
                        Message.FileSeq = data["file_info"]["fileSeq"] != null ? data["file_info"]["fileSeq"].ToString() : "";
                        Message.FileSize = data["file_info"]["fileSize"] != null ? data["file_info"]["fileSize"].ToString() : "0";
                        // An empty fileSize becomes "0" so MakeMsgFile can parse it.
                        if (Message.FileSize == "")
                        {
                            Message.FileSize = "0";
                        }

                        if (Message.FileType.Equals("I"))
                        {
                            DateTime sentDate = Convert.ToDateTime(Message.SentDate + " " + Message.SentTime); // 메시지 보낸 시간
                            if ((currentDate.Subtract(sentDate).Days) < 7)
                            {
                                fileList.Add(Message.Service);
                            }
                        }
                    }

                    //Webhook에서 온 메시지 이면 웹훅 프로필로 변경
                    if (data["webhook_info"] != null)
                    {
                        // Webhook messages use the webhook's name and photo, falling back to
                        // default resources when either is empty.
                        Message.WSettingName = data["webhook_info"]["setting_name"] != null ? data["webhook_info"]["setting_name"].ToString() : "";
                        Message.WPhotoUrl = data["webhook_info"]["photo_url"] != null ? data["webhook_info"]["photo_url"].ToString() : "";
                        if (Message.WPhotoUrl.Equals(""))
                        {
                            Message.WPhotoUrl = Application.Current.FindResource("IMAGE_WEBHOOK_ICON1_L").ToString();
                        }

                        if (Message.WSettingName.Equals(""))
                        {
                            Message.WSettingName = Application.Current.FindResource("STR_WEBHOOK_SETTING_DEFAULT_NAME").ToString();
                        }
                    }

                    //이름정보 셋팅
                    _chatUsers.ForEach(user =>
                    {
                        // Sender names come from the current member list; a sender not in it gets
                        // no name.
                        if (Message.UserSeq == user.UserSeq)
                        {
                             Message.SenderName = user.UserName;                           
                        }
                    });

                    // Messages already loaded, by an earlier read or a Notify, are skipped and
                    // keep their existing object.
                    if (!_chatMessages.ContainsKey(Message.MsgSeq))
                    {
                        newChatMessages.Add(Message.MsgSeq, Message);
                    }
                }

                int count = _chatMessages.Count;
                // Taken before the merge: true only when the room had no messages at all.
                if (count.Equals(0))
                {
                    isFirstRead = true;
                }

                //기존 msgSeq를 내림 차순으로 재배열한뒤에 Dictionary로 담음
                _chatMessages =
                    _chatMessages.Concat(newChatMessages)
                                    .OrderBy(msg => msg.Key)
                                    .ToDictionary(key => key.Key, value => value.Value);

                // _chatMessages is now a new dictionary ordered by the msgSeq string; the view
                // gets only the new messages plus the search state, ascend mode and first-read
                // flag.
                MsgArgs arg = new MsgArgs();
                arg.NewChatMessages = newChatMessages;
                arg.IsSearch = IsSearchRead;
                arg.SearchMsg = SearchMsg;
                arg.Ascend = _ascend;
                arg.FirstRead = isFirstRead;

                MsgReadEvent(this, arg);
                // Cleared after the event, so a handler that needs the new messages later must
                // copy them while handling MsgReadEvent.
                newChatMessages.Clear();

                //다시 초기화
                _ascend = "";
                // The search flag and ascend mode are single-use, and clearing _isLoding lets
                // Notify messages in from now on.
                IsSearchRead = false;
                _isLoding = false;
            }
            else if (name == "RESRoomWrite")
            {
                //최초 보낸 waitMsg를 찾음
                ChatMessage waitMessage;
                // dummy is the key the message got in ReqRoomWrite; an unknown dummy leaves
                // everything unchanged.
                _chatMessages.TryGetValue(dummy, out waitMessage);

                if (waitMessage != null)
                {
                    //서버에서 내려온 MsgSeq로 변경
                    string msgSeq = result["msgSeq"].ToString();
                    waitMessage.MsgSeq = msgSeq;

                    //waitMessage의 dummy를 값을 유지함 추후 MSGSEQ 변경에서 딕션너리 3번 검색을 방지하기 위해서.
                    waitMessage.Dummy = dummy;

                    // The pending message is stored under the server msgSeq before the dummy key is
                    // removed. It takes the place of the same message if a Notify for it arrived
                    // first.
                    _chatMessages[msgSeq] = waitMessage;

                    //dummy로 값을 제거함
                    _chatMessages.Remove(dummy);

                    MsgSeqArgs arg = new MsgSeqArgs();
                    arg.MsgSeq = msgSeq;
                    RoomWriteEvent.Invoke(this, arg);

                    // The room list gets the sent message, which now carries its server msgSeq.
                    ChatRoomList.Instance().ReplaceChatRoomInfo(waitMessage);
                }
            }
            else if (name.Equals("Notify"))
            {
                //로딩이 끝나지 않았는데 뷰에 리로드를 방지
                if (!_isLoding)
                {
                    // Every field read here must be present in the Notify payload; a missing one
                    // throws on ToString.
                    string roomSeq = result["roomSeq"].ToString();
                    ChatMessage chatMessage = new ChatMessage();

                    chatMessage.AttachType = result["attach_type"].ToString();

                    chatMessage.FileType = result["file_type"].ToString();

                    chatMessage.Message = result["message"].ToString();

                    chatMessage.MsgSeq = result["msgSeq"].ToString();

                    chatMessage.RoomSeq = result["roomSeq"].ToString();

                    chatMessage.SenderName = result["sender_name"].ToString();

                    chatMessage.SentDate = result["sent_date"].ToString();

                    chatMessage.SentTime = result["sent_time"].ToString();

                    chatMessage.SystemMsg = result["system_msg"].ToString();

                    chatMessage.ThumbExist = result["thumb_exist"].ToString();

                    chatMessage.UserSeq = result["userSeq"].ToString();

                    //알림방 설정 유무
                    string is_notifyroom = result.Value<string>("is_notifyroom") ?? "1";
                    // A missing is_notifyroom counts as alarm on; the value becomes UseFlash in
                    // the event args.
                    chatMessage.IsAlarmRoom = (is_notifyroom == "1");

                    //Notify message 내려온 message의 색깔로 변경
                    if (chatMessage.SystemMsg != "1" && chatMessage.AttachType != "F" && result["font_color"] != null)
                    {
                        // The sender's font color is taken only for plain user messages: not
                        // system messages and not attach_type "F".
                        chatMessage.FontColor = result["font_color"].ToString();
                    }

                    if (chatMessage.SystemMsg != "1" && result["file_info"] != null)
                    {
                        chatMessage.Service = result["file_info"]["service"] != null ? result["file_info"]["service"].ToString() : "";
                        chatMessage.FileSeq = result["file_info"]["fileSeq"] != null ? result["file_info"]["fileSeq"].ToString() : "";
                        // For files, Message is replaced by the file name, which MakeMsgFile later
                        // uses as the MsgFile Name.
                        chatMessage.Message = result["file_info"]["fileName"] != null ? result["file_info"]["fileName"].ToString() : "";
                        chatMessage.FileSize = result["file_info"]["fileSize"] != null ? result["file_info"]["fileSize"].ToString() : "0";
                    }

                    //Webhook에서 온 메시지 이면 웹훅 프로필로 변경
                    if (result["webhook_info"] != null)
                    {
                        chatMessage.WSettingName = result["webhook_info"]["setting_name"] != null ? result["webhook_info"]["setting_name"].ToString() : "";
                        chatMessage.WPhotoUrl = result["webhook_info"]["photo_url"] != null ? result["webhook_info"]["photo_url"].ToString() : "";

                        if (chatMessage.WPhotoUrl.Equals(""))
                        {
                            chatMessage.WPhotoUrl = Application.Current.FindResource("IMAGE_WEBHOOK_ICON1_L").ToString();
                        }

                        if (chatMessage.WSettingName.Equals(""))
                        {
                            chatMessage.WSettingName = Application.Current.FindResource("STR_WEBHOOK_SETTING_DEFAULT_NAME").ToString();
                        }
                    }

                    // An existing entry with this msgSeq, say one already re-keyed by
                    // RESRoomWrite, is kept, but the event below is raised either way.
                    if (!_chatMessages.ContainsKey(chatMessage.MsgSeq))
                    {
                        _chatMessages.Add(chatMessage.MsgSeq, chatMessage);
                    }
                    NotifyArgs arg = new NotifyArgs();
                    arg.UseFlash = chatMessage.IsAlarmRoom;
                    arg.ChatMessage = chatMessage;
                    MsgNotifyEvent(this, arg);

                    //chatmessage 를 던짐
                    ChatRoomList chatListInstance = ChatRoomList.Instance();
                    chatListInstance.ReplaceChatRoomInfo(chatMessage);

                    //로고가 있을때 userinfo 다시불러옴
                    if (chatMessage.SystemMsg == "1" && chatMessage.AttachType == "N")
                    {
                        //상대방이 나갔는지유무를 판단하기 위한부분
                        _chatUsers.ForEach(user => _tempChatUsers.Add(user));

                        // Runs after the member list was copied into _tempChatUsers, which
                        // RESRoomInfo compares against to detect a change in break_away.
                        ReqRoomInfo(RoomSeq);
                        // ReqRoomInfo has just set _isLoding; clearing it keeps later Notify
                        // messages coming in, since a reply that finds a change sends no room read
                        // to clear it.
                        _isLoding = false;
                    }
                }

            }
            else if (name.Equals("GroupAddMemberWebNotify") || name.Equals("GroupDeleteMemberWebNotify"))
            {
                // Group membership changes re-read the room named in the message, which also sets
                // the loading flag.
                string roomSeq = result["roomSeq"].ToString();
                ReqRoomInfo(roomSeq);
            }
            else if (name == "RESStatus")
            {
                string userSeq = result["memberinfo_uid"].ToString();//유저번호
                string readMsgSeq = result["readMsgSeq"].ToString();//읽은 메세지번호
                string roomSeq = result["roomSeq"].ToString();
                

                // The user, read position and room are passed to UpdateCountEvent handlers as the
                // strings the server sent.
                if (_chatMessages != null)
                {
                    ReadCountArgs arg = new ReadCountArgs();
                    arg.RoomSeq = roomSeq;
                    arg.UserSeq = userSeq;
                    arg.ReadMsgSeq = readMsgSeq;
                    //MessageObject에 사람수 
                    if (UpdateCountEvent != null)
                    {
                        UpdateCountEvent(this, arg);
                    }
                }
            }
            else if (name == "RESRoomAddUser")
            {
                //초대방이 생성됨
                string roomSeq = result["roomSeq"].ToString();

                //아직 초대방이 생성되지 않음!!!
                string oldRoomSeq = result["oldRoomSeq"].ToString();

                // A different roomSeq means the invitation produced another room: list entries are
                // renamed, local messages dropped and this object moves to the new room before
                // InvitationEvent.
                if (roomSeq.CompareTo(oldRoomSeq) != 0)
                {
                    //ChatList나 ChatRoomList 에서 찾아서 roomSeq를 변경함
                    ChatList.Instance().FindReplace(oldRoomSeq, roomSeq);

                    //현재방의 모든 메세지를 삭제
                    _chatMessages.Clear();
                    _roomSeq = roomSeq;
                    InvitationEvent.Invoke(this, new EventArgs());
                }
            }
            //방제목을 변경하였을 때
            else if (name == "RESRoomModifySubject")
            {
                string roomSeq = result["roomSeq"].ToString();
                string subject = result["subject"].ToString();
                // The title comes from the server's answer, not from what ReqRoomModifySubject
                // sent.
                TitleChatUser = subject;
                ChatRoomList.Instance().RoomModifySubject(roomSeq, subject);
            }
        }

        public void ErrorPaser(string name, JToken result, string code, string dummy = "")
        {
            //파일업로드시업로드시 발생하는 오류코드, dummy로 추후 캔슬 시킴, msgseq는 현재 방에 보여주기 위해 추가함
            if (name.Equals("RESGetFileServer") || name.Equals("RESRoomWrite"))
            {
                // Only file-server and write errors reach the view, as a ConfirmBoxEvent with
                // name, dummy, code and msgSeq ("" when absent); other error names are ignored.
                string msgSeq = "";

                if (result["msgSeq"] != null)
                {
                    msgSeq = result["msgSeq"].ToString();
                }

                MsgSeqArgs arg = new MsgSeqArgs();

                arg.Name = name;
                arg.Dummy = dummy;
                arg.Code = code;
                arg.MsgSeq = msgSeq;
                ConfirmBoxEvent.Invoke(this, arg);
            }
        }
        
        //파일 중복이 존재하는지 확인
        private string CheckDuplicationFile(string fullPath)
        {
            // Example: with "a.txt" and "a (1).txt" taken, the loop returns "a (2).txt". The
            // numbered name is always built under Setting's FileSavePath, whatever folder fullPath
            // was in; a free fullPath is returned unchanged.
            if (File.Exists(fullPath))
            {
                string ext = Path.GetExtension(fullPath);//확장자 추출
                string FileNameOnly = Path.GetFileNameWithoutExtension(fullPath);//파일 이름(확장자제외)
                int duplicateCount = 1;
                string strTempFile = "";
                do
                {
                    strTempFile = Setting.Instance().FileSavePath + @"\" + FileNameOnly + " (" + Convert.ToString(duplicateCount) + ")" + ext;
                    duplicateCount = duplicateCount + 1;
                    
                } while (File.Exists(strTempFile) == true);
                
                return strTempFile;
            }
            else
            {
                return fullPath;
            }
        }

        public void ChatUserStatusChange(string userSeq)
        {
            // Raises ChangeUserStatusEvent once when userSeq is a member of this room; otherwise
            // does nothing.
            bool bResult = false;
            ChatUsers.ForEach(user =>
                {
                    if (user.UserSeq.Equals(userSeq))
                    {
                        bResult = true;
                    }
                });

            if (bResult)
            {
                ChangeUserStatusEvent(this, new EventArgs());
            }
        }

        //파일 전송함에 대한 Thread
        //유저 Seq를 받아서 Token을 요청함 방번호 , 유저번호
        public void FileTransfer(MsgFile msgFile)
        {
            // The dictionaries are filled on the caller's (UI) thread, where the transfer's
            // callbacks reach them too; the transfer itself starts on a thread-pool thread.
            // Uploads are keyed by Dummy because they have no server msgSeq yet; downloads are
            // keyed by MsgSeq. FileTransCallback and CancelTransFile must use the same key.
            MsgFileTransfer MsgFileTransfer = new MsgFileTransfer();
            if (msgFile.Protocol.Equals(Protocol.UPLOAD))
            {
               //id로 파일 트랜스퍼를 관리한다
               if (!_msgFileTransferList.ContainsKey(msgFile.Dummy))
               {
                    _msgFileTransferList.Add(msgFile.Dummy, MsgFileTransfer);
               }
               if (!_fileTransferDic.ContainsKey(msgFile.Dummy))
               {
                   _fileTransferDic.Add(msgFile.Dummy, msgFile);
               }

                // RoomSeq is read when the pool thread runs, not when the item is queued.
                System.Threading.ThreadPool.QueueUserWorkItem(oArgument => MsgFileTransfer.UploadFileTransfer(UIFileTransCallback, msgFile, RoomSeq));
            }
            else//Protocol.Download
            {
                //파일업로드시 걸어준 dummy값을 사용변경
                if (!_msgFileTransferList.ContainsKey(msgFile.MsgSeq))
                {
                    _msgFileTransferList.Add(msgFile.MsgSeq, MsgFileTransfer);
                }

                if (!_fileTransferDic.ContainsKey(msgFile.MsgSeq))
                {
                    _fileTransferDic.Add(msgFile.MsgSeq, msgFile);
                }

                System.Threading.ThreadPool.QueueUserWorkItem(oArgument => MsgFileTransfer.DownloadFileTransfer(UIFileTransCallback, msgFile, RoomSeq));
            }
        }

        /// <summary>
        /// MsgFileTransfer calls back on worker threads; the call reaches FileTransCallback one at
        /// a time on the UI thread, as BackgroundWorker completions do.
        /// </summary>
        private void UIFileTransCallback(Protocol command, NetStatus status, MsgFile msgFile, int callbackIntData, String imageFormat)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => FileTransCallback(command, status, msgFile, callbackIntData, imageFormat));
        }

        public void FileTransCallback(Protocol command, NetStatus status, MsgFile msgFile, int callbackIntData, String imageFormat)
        {
            // A status other than NORMAL is only logged, except for a failed download (an expired
            // file, say), which ends as a finished one does; the room is told of it as of a cancel.
            if ((int)status == (int)NetStatus.NORMAL || command.Equals(Protocol.DOWNLOAD_COMPLEATE))
            {
                FileTransArgs arg = new FileTransArgs();
                switch (command)
                {
                    case Protocol.UPLOAD_PROGRESS:
                        arg.Protocol = Protocol.UPLOAD_PROGRESS;
                        // Method "upload" selects the Dummy key in AllCancelTransFile and the
                        // upload notice text in CancelTransFile.
                        msgFile.Method = "upload";
                        arg.Percent = callbackIntData;
                        break;
                    case Protocol.UPLOAD_COMPLEATE:
                        arg.Protocol = Protocol.UPLOAD_COMPLEATE;
                        // A finished upload is stored as a loaded message under its MsgSeq; the
                        // MsgFile is stored as a ChatMessage.
                        _chatMessages.Add(msgFile.MsgSeq, msgFile);
                        break;
                    case Protocol.DOWNLOAD_PROGRESS:
                        arg.Protocol = Protocol.DOWNLOAD_PROGRESS;
                        msgFile.Method = "download";
                        arg.Percent = callbackIntData;
                        break;
                    case Protocol.DOWNLOAD_COMPLEATE:
                        arg.Protocol = Protocol.DOWNLOAD_COMPLEATE;
                        // A failed download only adds a notice; its entry is removed below as for
                        // a success.
                        if ((int)status != (int)NetStatus.NORMAL)
                            PostFileNotice(msgFile.Name + _downloadErrorMessage);
                        break;
                    case Protocol.IMAGE_CACHE:
                        arg.Protocol = Protocol.IMAGE_CACHE;
                        arg.ImageFormat = imageFormat;
                        break;
                    case Protocol.IMAGEPREVIEW_CACHE:
                        arg.Protocol = Protocol.IMAGEPREVIEW_CACHE;
                        arg.ImageFormat = imageFormat;
                        break;
                    case Protocol.UPLOAD_ERROR:
                        arg.Protocol = Protocol.UPLOAD_ERROR;
                        // An upload error cancels by Dummy, which posts the cancel notice and
                        // stops the transfer; the removals below then find nothing left.
                        CancelTransFile(msgFile.Dummy);
                        break;
                    case Protocol.IMAGE_CACHE_ERROR:
                        arg.Protocol = Protocol.IMAGE_CACHE_ERROR;
                        break;
                }

                //보여줄 진행률 화면을 딕셔너리에서 종료함
                if (!command.Equals(Protocol.UPLOAD_PROGRESS) && !command.Equals(Protocol.DOWNLOAD_PROGRESS))
                {
                    // Upload completion and error use the Dummy key, and every other final command
                    // uses MsgSeq. Image-cache results were never added to these dictionaries, so
                    // their removals do nothing.
                    if(command.Equals(Protocol.UPLOAD_COMPLEATE) || command.Equals(Protocol.UPLOAD_ERROR))
                    {
                        _fileTransferDic.Remove(msgFile.Dummy);
                        _msgFileTransferList.Remove(msgFile.Dummy);
                    }
                    else
                    {
                        _fileTransferDic.Remove(msgFile.MsgSeq);
                        _msgFileTransferList.Remove(msgFile.MsgSeq);
                    }

                }

                arg.MsgFile = msgFile;
                FileTransEvent(this, arg);
            }
            else
            {
                // Other failures are only logged; no event reaches the view and the entries stay.
                Logger.Error("status ERROR");
            }
        }

        // readSeq 세팅
        public string SetReadSeq(string userSeq, string readSeq)
        {
            // Returns the member's previous readSeq, or "" when userSeq is not in the room.
            string beforeReadSeq = "";

            foreach (ChatUser user in _chatUsers) {
                if (user.UserSeq == userSeq)
                {
                    // 새로 들어오는 readSeq가 기존 readSeq보다 클 때만 업데이트
                    if (Convert.ToUInt64(user.ReadSeq) <= Convert.ToUInt64(readSeq))
                    {
                        // Updates only move forward: old "120" with new "125" becomes "125"; old
                        // "120" with new "118" stays; both return "120". A value that does not
                        // parse as UInt64 throws.
                        beforeReadSeq = user.ReadSeq;
                        user.ReadSeq = readSeq;
                        break;
                    }
                    else
                    {
                        beforeReadSeq = user.ReadSeq;
                        break;
                    }
                }
            }

            return beforeReadSeq;
        }

        //파일 취소
        public void CancelTransFile(string msgSeq, bool bAll = false)
        {
            // fileTransferDic에서 파일 정보 가져옴
            MsgFile file = null;
            // msgSeq must be the transfer's key, Dummy for uploads and MsgSeq for downloads; an
            // unknown key does nothing.
            _fileTransferDic.TryGetValue(msgSeq, out file);

            if (file != null)
            {
                // bAll, passed by AllCancelTransFile, skips the per-file notice.
                if(!bAll)
                { 
                    //Canceled message
                    if (file.Method == "upload")
                    {
                        PostFileNotice(file.Name + Application.Current.FindResource("STR_UPLOADCANCEL").ToString());
                    }
                    else
                    {
                        PostFileNotice(file.Name + Application.Current.FindResource("STR_DOWNLOADCANCEL").ToString());
                    }
                }

                //기존 Dic을 삭제
                MsgFileTransfer msgFileTransfer = null;
                _msgFileTransferList.TryGetValue(msgSeq, out msgFileTransfer);
                if (msgFileTransfer != null)
                {
                    // The running transfer is told to stop before both entries are removed.
                    msgFileTransfer.CancelFileTrans();

                    // fileTransferList에서 삭제
                    _msgFileTransferList.Remove(msgSeq);
                }

                // fileTransferDic에서 삭제
                _fileTransferDic.Remove(msgSeq);
            }
        }

        /// <summary>
        /// Posts a file's notice (a cancelled or failed transfer) into the room as a system message.
        /// </summary>
        private void PostFileNotice(string text)
        {
            //파일업로드 캔슬시 파일정보를 chat message 로 변경
            ChatMessage message = new ChatMessage();
            message.Message = text;
            message.SystemMsg = "1";
            message.AttachType = "F";
            message.MsgSeq = "N";
            // Shown as a system file message from me in this room, dated now.
            message.UserSeq = Auth.Instance().UserSeq;
            message.RoomSeq = _roomSeq;
            // No server msgSeq: the view's read positions pass over it.
            message.MsgSeq = null;
            message.SentDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
            message.SentTime = DateTime.Now.ToString("HH:mm");

            // The local notice is keyed by a fresh dummy, so it cannot collide with
            // other local keys taken from the same counter.
            _chatMessages.Add((_dummy++).ToString(), message);
            // UseFlash is left at its default in these args.
            NotifyArgs notifyArgs = new NotifyArgs();
            notifyArgs.ChatMessage = message;
            MsgNotifyEvent(this, notifyArgs);
        }

        public ChatMessage SystemMessage(MsgFile msgFile)
        {
            // Builds a local system message for a finished file without storing it or raising an
            // event; a null file gives null.
            if (msgFile != null)
            {
                //파일업로드 캔슬시 파일정보를 chat message 로 변경
                ChatMessage message = new ChatMessage();

                //Canceled message
                message.Message = msgFile.Name;
                message.SentDate = DateTime.Today.Date.ToString("yyyy-MM-dd");
                message.SentTime = DateTime.Now.ToString("HH:mm");
                message.UserSeq = Auth.Instance().UserSeq;
                message.SystemMsg = "1";
                message.AttachType = "F";
                message.MsgSeq = msgFile.MsgSeq;
                message.FileType = msgFile.FileType;
                message.DownloadComplete = true;
                message.Path = msgFile.Path;
                // Takes one dummy value even though the message is only returned.
                message.Dummy = (_dummy++).ToString();
                return message;
            }
            else
            {
                return null;
            }

        }

        public MsgFile MakeMsgFile(ChatMessage chatMessage)
        {
            // Copies a loaded message into a download request for the same file; RoomSeq is this
            // room's, not the message's.
            MsgFile msgfile = new MsgFile();
            msgfile.Method = "download";
            msgfile.MsgSeq = chatMessage.MsgSeq;
            msgfile.FileType = chatMessage.FileType;
            msgfile.Status = 2;
            msgfile.Path = chatMessage.Path;
            msgfile.UserSeq = chatMessage.UserSeq;
            msgfile.IsNotify = false;
            msgfile.Service = chatMessage.Service;
            msgfile.RoomSeq = RoomSeq;
            msgfile.FileSeq = chatMessage.FileSeq;
            msgfile.Token = chatMessage.Token;
            // Name is taken from Message, which holds the file name for file messages (see the
            // Notify branch).
            msgfile.Name = chatMessage.Message;
            // FileSize must be digits within Int32: a size above 2147483647 throws
            // OverflowException and non-numeric text throws FormatException; RESRoomRead turns an
            // empty size into "0".
            msgfile.Total = Convert.ToInt32(chatMessage.FileSize);
            msgfile.RoomSeq = RoomSeq;
            msgfile.SentDate = chatMessage.SentDate;
            msgfile.SentTime = chatMessage.SentTime;
            msgfile.BImagePreview = chatMessage.BImagePreview;
            return msgfile;
        }

        public void ImageCache(Object obj)
        {
            MsgFile msgFile;

            // MsgFile is tested before ChatMessage because a MsgFile would also pass the
            // ChatMessage test and must not be converted again.
            if (obj is MsgFile)
            {
                msgFile = obj as MsgFile;
            }
            else if(obj is ChatMessage)
            {
                msgFile = MakeMsgFile(obj as ChatMessage);
            }
            else
            {                
                // Anything else is taken as a msgSeq string, looked up first in the loaded
                // messages and then in ImageMsgFileList.
                string msgSeq = obj as string;
        
                ChatMessage chatMessage = null;
                ChatMessage.TryGetValue(msgSeq, out chatMessage);

                //검색시에는 list에서 검색함
                if(chatMessage == null)//chat이 아닌 검색일 경우
                {
                    chatMessage = ImageMsgFileList.Find(item => item.MsgSeq == msgSeq); 
                }

                // The flag is set on the shared object itself, so it stays on that message after
                // this call.
                chatMessage.BImagePreview = true; //이미지 미리보기에서 썸네일 이미지를 다운 받는 경우를 표시
                msgFile = MakeMsgFile(chatMessage);

            }

            // Only file_type "I" is cached; other types return without work. The cache transfer
            // reports through UIFileTransCallback but is not added to the transfer dictionaries,
            // so CancelTransFile cannot reach it.
            if (msgFile.FileType.Equals("I"))
            {
                System.Threading.ThreadPool.QueueUserWorkItem(oArgument =>
                {
                    MsgFileTransfer MsgFileTransfer = new MsgFileTransfer();

                    MsgFileTransfer.NewImageCache(UIFileTransCallback, msgFile, "Y");
                });
            }
        }
        public void FileUpload(string path)
        {
            // Only hands the path to FileUploadEvent handlers; no transfer is started here.
            FileUploadArgs arg = new FileUploadArgs();
            arg.Path = path;
            FileUploadEvent(this, arg);
        }
    }
}
