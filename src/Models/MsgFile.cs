/*
 * Holds chat data as plain mutable objects. ChatMessage carries one message's text, sender, room,
 * timing and attachment fields, and ChatUser carries one member's identity and display fields.
 * MsgFile extends ChatMessage with transfer bookkeeping such as a total, status, error code,
 * repeat counters and a Protocol reference, while Organization is a Group whose constructor marks
 * it as root. Every property is a get/set pair over a private field, with no validation,
 * conversion or change notification, so whatever a caller assigns, including null or out-of-range
 * numbers, is returned unchanged. No call order is required beyond constructing the object.
 */
using System.IO;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// One chat message record. Until set, string fields read null, bools false and the count 0,
    /// except FileMethod, so code reading a fresh instance must allow for null strings.
    /// </summary>
    public class ChatMessage
    {
        /// <summary>
        /// Like the other flags here, this starts false on a new instance and only changes when a
        /// caller assigns it.
        /// </summary>
        private bool _bImagePreview;
        public bool BImagePreview
        {
            get { return this._bImagePreview; }
            set { this._bImagePreview = value; }
        }

        private bool _downloadComplete;
        public bool DownloadComplete
        {
            get { return this._downloadComplete; }
            set { this._downloadComplete = value; }
        }

        private bool _isNotify;
        public bool IsNotify
        {
            get { return this._isNotify; }
            set { this._isNotify = value; }
        }

        private bool _isAlarmRoom;
        public bool IsAlarmRoom
        {
            get { return this._isAlarmRoom; }
            set { this._isAlarmRoom = value; }
        }

        private string _token;
        public string Token
        {
            get { return this._token; }
            set { this._token = value; }
        }

        private string _service;
        public string Service
        {
            get { return this._service; }
            set { this._service = value; }
        }

        /// <summary>
        /// The only field in this class with a non-default initializer, so a new message reports
        /// true here even though every other flag starts false.
        /// </summary>
        private bool _fileMethod = true;
        public bool FileMethod
        {
            get { return this._fileMethod; }
            set { this._fileMethod = value; }
        }

        private string _fileSeq;
        public string FileSeq
        {
            get { return this._fileSeq; }
            set { this._fileSeq = value; }
        }

        /// <summary>
        /// Stored as text rather than a number, so any arithmetic on the size needs the caller to
        /// parse it, and nothing checks that the text is numeric.
        /// </summary>
        private string _fileSize;
        public string FileSize
        {
            get { return this._fileSize; }
            set { this._fileSize = value; }
        }

        /// <summary>
        /// Arrays are reference types, so the getter hands back the same array that was assigned. A
        /// change to its bytes made through one reference shows through every other holder.
        /// </summary>
        private byte[] _screenShotData;
        public byte[] ScreenShotData
        {
            get { return this._screenShotData; }
            set { this._screenShotData = value; }
        }

        private string _path;
        public string Path
        {
            get { return this._path; }
            set { this._path = value; }
        }

        private string _senderName;
        public string SenderName
        {
            get { return this._senderName; }
            set { this._senderName = value; }
        }

        private string _roomSeq;
        public string RoomSeq
        {
            get { return this._roomSeq; }
            set { this._roomSeq = value; }
        }

        private string _fontColor;
        public string FontColor
        {
            get { return this._fontColor; }
            set { this._fontColor = value; }
        }

        private string _msgSeq;
        public string MsgSeq
        {
            get { return this._msgSeq; }
            set { this._msgSeq = value; }
        }

        private string _userSeq;
        public string UserSeq
        {
            get { return this._userSeq; }
            set { this._userSeq = value; }
        }

        private string _subject;
        public string Subject
        {
            get { return this._subject; }
            set { this._subject = value; }
        }

        private string _message;
        public string Message
        {
            get { return this._message; }
            set { this._message = value; }
        }

        private string _systemMsg;
        public string SystemMsg
        {
            get { return this._systemMsg; }
            set { this._systemMsg = value; }
        }

        private string _attachType;
        public string AttachType
        {
            get { return this._attachType; }
            set { this._attachType = value; }
        }

        private string _fileType;
        public string FileType
        {
            get { return this._fileType; }
            set { this._fileType = value; }
        }

        private string _thumbExist;
        public string ThumbExist
        {
            get { return this._thumbExist; }
            set { this._thumbExist = value; }
        }

        /// <summary>
        /// Date and time are kept as two separate strings with no parsing, so any ordering or
        /// comparison depends on how callers format them.
        /// </summary>
        private string _sentDate;
        public string SentDate
        {
            get { return this._sentDate; }
            set { this._sentDate = value; }
        }

        private string _sentTime;
        public string SentTime
        {
            get { return this._sentTime; }
            set { this._sentTime = value; }
        }

        private string _msgOwner;
        public string MsgOwner
        {
            get { return this._msgOwner; }
            set { this._msgOwner = value; }
        }

        private string _dummy;
        public string Dummy
        {
            get { return this._dummy; }
            set { this._dummy = value; }
        }

        /// <summary>
        /// A plain int with no lower bound, so a decrement past zero gives -1 rather than being
        /// clamped.
        /// </summary>
        private int _unReadCount;
        public int UnReadCount
        {
            get { return this._unReadCount; }
            set { this._unReadCount = value; }
        }

        /// <summary>
        /// WSettingName and WPhotoUrl are independent strings; assigning one never changes the
        /// other.
        /// </summary>
        private string _wSettingName;
        public string WSettingName
        {
            get { return this._wSettingName; }
            set { this._wSettingName = value; }
        }
        private string _wPhotoUrl;
        public string WPhotoUrl
        {
            get { return this._wPhotoUrl; }
            set { this._wPhotoUrl = value; }
        }
    }
    /// <summary>
    /// One member of a chat. It keeps its own UserSeq, name and photo fields next to an optional
    /// User object, and neither side is copied from or synchronized with the other.
    /// </summary>
    public class ChatUser
    {
        private string _buddyFlag;
        public string BuddyFlag
        {
            get { return this._buddyFlag; }
            set { this._buddyFlag = value; }
        }

        /// <summary>
        /// Holds whatever User reference is assigned, so edits made to that object elsewhere are
        /// seen here too, and the field stays null until set.
        /// </summary>
        private User _user;
        public User User
        {
            get { return this._user; }
            set { this._user = value; }
        }

        /// <summary>
        /// Set by the caller. Nothing here compares UserSeq or UserID against anything to derive
        /// it.
        /// </summary>
        private bool _isMe;
        public bool IsMe
        {
            get { return this._isMe; }
            set { this._isMe = value; }
        }

        private string _userSeq;
        public string UserSeq
        {
            get { return this._userSeq; }
            set { this._userSeq = value; }
        }

        private string _userId;
        public string UserID
        {
            get { return this._userId; }
            set { this._userId = value; }
        }

        private string _userName;
        public string UserName
        {
            get { return this._userName; }
            set { this._userName = value; }
        }

        private string _userType;
        public string UserType
        {
            get { return this._userType; }
            set { this._userType = value; }
        }

        private string _blockedUser;
        public string BlockedUser
        {
            get { return this._blockedUser; }
            set { this._blockedUser = value; }
        }

        /// <summary>
        /// The property name differs in case from PhotoUrl's pattern ("Photourl"), so reflection or
        /// name-based binding must use this exact spelling.
        /// </summary>
        private string _defaultPhotoUrl;
        public string DefaultPhotourl
        {
            get { return this._defaultPhotoUrl; }
            set { this._defaultPhotoUrl = value; }
        }

        private string _photoUrl;
        public string PhotoUrl
        {
            get { return this._photoUrl; }
            set { this._photoUrl = value; }
        }

        private string _readSeq;
        public string ReadSeq
        {
            get { return this._readSeq; }
            set { this._readSeq = value; }
        }

        private string _breakAway;
        public string BreakAway
        {
            get { return this._breakAway; }
            set { this._breakAway = value; }
        }

        private string _fontColor;
        public string FontColor
        {
            get { return this._fontColor; }
            set { this._fontColor = value; }
        }

        private string _withdrawal;
        public string Withdrawal
        {
            get { return this._withdrawal; }
            set { this._withdrawal = value; }
        }
    }

    /// <summary>
    /// A ChatMessage plus transfer state, so it can stand wherever a ChatMessage is expected. It
    /// also inherits FileMethod starting true.
    /// </summary>
    public class MsgFile : ChatMessage
    {
        private string _name;
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        private string _method;
        public string Method
        {
            get { return this._method; }
            set { this._method = value; }
        }

        /// <summary>
        /// Total, Status and ErrorCode all start at 0. A freshly built instance therefore reads
        /// status 0 and error code 0 until a caller assigns them.
        /// </summary>
        private int _nTotal;
        public int Total
        {
            get { return this._nTotal; }
            set { this._nTotal = value; }
        }

        private int _nStatus;
        public int Status
        {
            get { return this._nStatus; }
            set { this._nStatus = value; }
        }

        private int _nErrorCode;
        public int ErrorCode
        {
            get { return this._nErrorCode; }
            set { this._nErrorCode = value; }
        }

        /// <summary>
        /// RepeatCount and RepeatNow are not tied together. Setting RepeatCount to 3 and RepeatNow
        /// to 5 keeps both values as given, and Repeat is a separate flag that neither of them
        /// updates.
        /// </summary>
        private int _nRepeatCount;
        public int RepeatCount
        {
            get { return this._nRepeatCount; }
            set { this._nRepeatCount = value; }
        }

        private int _nRepeatNow;
        public int RepeatNow
        {
            get { return this._nRepeatNow; }
            set { this._nRepeatNow = value; }
        }

        private bool _bRepeat;
        public bool Repeat
        {
            get { return this._bRepeat; }
            set { this._bRepeat = value; }
        }
        private string _buddyMsg;
        public string BuddyMsg
        {
            get { return this._buddyMsg; }
            set { this._buddyMsg = value; }
        }

        /// <summary>
        /// Starts false and is only changed by assignment.
        /// </summary>
        private bool _bOpen;
        public bool BOpen
        {
            get { return this._bOpen; }
            set { this._bOpen = value; }
        }

        /// <summary>
        /// Stores the assigned Protocol reference as-is, so several MsgFile instances may point at
        /// one Protocol object if callers give them the same one.
        /// </summary>
        private Protocol _protocol;
        public Protocol Protocol
        {
            get { return this._protocol; }
            set { this._protocol = value; }
        }

        /// <summary>
        /// Sets nothing itself. Apart from FileMethod, every field keeps its type default until a
        /// caller fills it in.
        /// </summary>
        public MsgFile() { }

    }

    /// <summary>
    /// A Group that is a root from construction onward.
    /// </summary>
    public class Organization : Group
    {
        public Organization()
        {
            // Assigns the IsRoot member inherited from Group, so every new Organization starts
            // with it set to true.
            IsRoot = true;
        }
    }
}
