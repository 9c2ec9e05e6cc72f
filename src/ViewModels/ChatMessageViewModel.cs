/*
 * Exposes one ChatMessage to the chat view through pass-through properties: every getter reads the
 * wrapped model and every setter writes straight into it, so the view model keeps no copy of the
 * message's state. Because the model object is shared, edits made here and edits made through
 * GetChatMessage or any other holder of the same ChatMessage are the same edits. Only UnReadCount
 * raises a property-change notification. All other setters change the model without telling
 * bindings, so a view shows those new values only when it rereads them.
 */
using Messenger.Commands;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System.IO;
using System.Windows;
using System.Windows.Shapes;

namespace Messenger.ViewModels
{
    public class ChatMessageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The single backing model; it is set once in the constructor, and no member assigns it
        /// again.
        /// </summary>
        private ChatMessage _message;

        #endregion

        #region Properties

        public string Token
        {
            get
            {
                return _message.Token;
            }
            set
            {
                _message.Token = value;
            }
        }
        public string Service
        {
            get
            {
                return _message.Service;
            }
            set
            {
                _message.Service = value;
            }
        }
        /// <summary>
        /// FileSeq and FileSize are strings on the model, and the size is not converted to a number
        /// here.
        /// </summary>
        public string FileSeq
        {
            get
            {
                return _message.FileSeq;
            }
            set
            {
                _message.FileSeq = value;
            }
        }
        public string FileSize
        {
            get
            {
                return _message.FileSize;
            }
            set
            {
                _message.FileSize = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The message is stored as given, without a null check; with a null message the object is
        /// created, but every property access throws NullReferenceException.
        /// </summary>
        public ChatMessageViewModel(ChatMessage message)
        {
            _message = message;
        }

        #endregion

        #region Opreations

        /// <summary>
        /// Hands back the same ChatMessage instance the constructor received, not a copy, so
        /// callers that change it also change what this view model's properties return.
        /// </summary>
        public ChatMessage GetChatMessage
        {
            get
            {
                return _message;
            }
        }

        public string MsgOwner
        {
            get
            {
                return _message.MsgOwner;
            }
            set
            {
                _message.MsgOwner = value;
            }
        }

        public string Message
        {
            get
            {
                return _message.Message;
            }
            set
            {
                _message.Message = value;
            }
        }

        /// <summary>
        /// Date and time are kept as two separate strings and passed through unparsed; no format is
        /// checked here.
        /// </summary>
        public string SentDate
        {
            get
            {
                return _message.SentDate;
            }
            set
            {
                _message.SentDate = value;
            }
        }

        public string SentTime
        {
            get
            {
                return _message.SentTime;
            }
            set
            {
                _message.SentTime = value;
            }
        }

        public string UserSeq
        {
            get
            {
                return _message.UserSeq;
            }
            set
            {
                _message.UserSeq = value;
            }
        }

        public string MsgSeq
        {
            get
            {
                return _message.MsgSeq;
            }
            set
            {
                _message.MsgSeq = value;
            }
        }

        public string SenderName
        {
            get
            {
                return _message.SenderName;
            }
            set
            {
                _message.SenderName = value;
            }
        }

        public string SystemMsg
        {
            get
            {
                return _message.SystemMsg;
            }
            set
            {
                _message.SystemMsg = value;
            }
        }

        public string AttachType
        {
            get
            {
                return _message.AttachType;
            }
            set
            {
                _message.AttachType = value;
            }
        }

        public string FileType
        {
            get
            {
                return _message.FileType;
            }
            set
            {
                _message.FileType = value;
            }
        }

        public string FontColor
        {
            get
            {
                return _message.FontColor;
            }
            set
            {
                _message.FontColor = value;
            }
        }

        public bool DownloadComplete
        {
            get
            {
                return _message.DownloadComplete;
            }
            set
            {
                _message.DownloadComplete = value;
            }
        }

        public string Path
        {
            get { return _message.Path; }
            set { _message.Path = value; }
        }

        public string Dummy 
        {
            get { return _message.Dummy; }
            set { _message.Dummy = value; }
        }

        public bool FileMethod 
        {
            get { return _message.FileMethod; }
            set { _message.FileMethod = value; }
        }

        /// <summary>
        /// The one setter that calls OnPropertyChanged, so an unread counter bound to it updates as
        /// soon as the count is assigned; the notification fires even when the new value equals the
        /// old one.
        /// </summary>
        public int UnReadCount
        {
            get { return _message.UnReadCount; }
            set { _message.UnReadCount = value; OnPropertyChanged("UnReadCount"); }
        }

        public string WSettingName
        {
            get { return _message.WSettingName; }
            set { _message.WSettingName = value; }
        }

        public string WPhotoUrl
        {
            get { return _message.WPhotoUrl; }
            set { _message.WPhotoUrl = value; }
        }

        #endregion
    }


}
