/*
 * Holds the fields of one file entry: its room, message and file numbers, name, size, type,
 * service, sender, send date and time, a local path, and saved and expired flags.
 */
using Messenger.Commons;
using Messenger.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;

namespace Messenger.Models
{
    /// <summary>
    /// Only BSavedFile raises a change notification. Setting any other property updates the value
    /// without notifying bound views.
    /// </summary>
    public class FileItem : BaseModel
    {
        /// <summary>
        /// Plain flag with no notification; nothing here ties it to the send date.
        /// </summary>
        private bool _bExpireFile;
        private bool _bSavedFile;

        /// <summary>
        /// All text fields start as null. Sizes, numbers and dates are kept as unparsed strings.
        /// </summary>
        private string _roomSeq = null;
        private string _msgSeq = null;
        private string _fileSeq = null;
        private string _fileName = null;
        private string _fileSize = null;
        private string _service = null;
        private string _sentDate = null;
        private string _sentTime = null;
        private string _senderName = null;
        private string _fileType = null;
        /// <summary>
        /// Set independently of BSavedFile; nothing in this class keeps the two in step.
        /// </summary>
        private string _path = null;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Raises the BSavedFile change through ViewModelPropertyChange on every set, even when the
        /// value is unchanged.
        /// </summary>
        public bool BSavedFile
        {
            get { return _bSavedFile; }
            set
            {
                _bSavedFile = value;
                ViewModelPropertyChange("BSavedFile");
            }
        }

        public bool BExpireFile
        {
            get { return _bExpireFile; }
            set { _bExpireFile = value; }
        }

        public string RoomSeq
        {
            get { return _roomSeq; }
            set { _roomSeq = value; }
        }

        public string MsgSeq
        {
            get { return _msgSeq; }
            set { _msgSeq = value; }
        }

        public string FileSeq
        {
            get { return _fileSeq; }
            set { _fileSeq = value; }
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        public string SentDate
        {
            get { return _sentDate; }
            set { _sentDate = value; }
        }

        public string SentTime
        {
            get { return _sentTime; }
            set { _sentTime = value; }
        }

        public string SenderName
        {
            get { return _senderName; }
            set { _senderName = value; }
        }

        public string FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        public FileItem()
        {
        }
    }
}
