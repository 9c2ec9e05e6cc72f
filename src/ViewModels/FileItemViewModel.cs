/*
 * Exposes one FileItem model to data binding without keeping any copy of its values. Every
 * settable property reads straight from the wrapped model; on set it writes to the model and then
 * raises a change notification under its own name. FileSizeText is the only derived value. The
 * constructor also registers this view model with the model through AddViewModel.
 */
using Messenger.Commons.Utils;
using Messenger.Models;

namespace Messenger.ViewModels
{
    public class FileItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped model. It is assigned once in the constructor, and every property reads or
        /// writes through it.
        /// </summary>
        FileItem _fileItem;

        /// <summary>
        /// fileItem must not be null, because AddViewModel is called on it at once and a null
        /// argument throws NullReferenceException.
        /// </summary>
        public FileItemViewModel(FileItem fileItem)
        {
            _fileItem = fileItem;
            _fileItem.AddViewModel(this);
        }

        /// <summary>
        /// Each setter writes the model first and notifies second, so a binding that re-reads on
        /// the event sees the new value.
        /// </summary>
        public bool BSavedFile
        {
            get { return _fileItem.BSavedFile; }
            set
            {
                _fileItem.BSavedFile = value;
                OnPropertyChanged("BSavedFile");
            }
        }

        public bool BExpireFile
        {
            get { return _fileItem.BExpireFile; }
            set
            {
                _fileItem.BExpireFile = value;
                OnPropertyChanged("BExpireFile");
            }
        }

        public string RoomSeq
        {
            get { return _fileItem.RoomSeq; }
            set
            {
                _fileItem.RoomSeq = value;
                OnPropertyChanged("RoomSeq");
            }
        }

        public string MsgSeq
        {
            get { return _fileItem.MsgSeq; }
            set
            {
                _fileItem.MsgSeq = value;
                OnPropertyChanged("MsgSeq");
            }
        }

        public string FileSeq
        {
            get { return _fileItem.FileSeq; }
            set
            {
                _fileItem.FileSeq = value;
                OnPropertyChanged("FileSeq");
            }
        }

        public string FileName
        {
            get { return _fileItem.FileName; }
            set
            {
                _fileItem.FileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// This is kept as the raw string from the model. FileSizeText formats it for display.
        /// </summary>
        public string FileSize
        {
            get { return _fileItem.FileSize; }
            set
            {
                _fileItem.FileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// The size as the file box shows it ("1.5 KB").
        /// </summary>
        public string FileSizeText
        {
            // The value is recomputed from the model's raw FileSize string on every read. It has
            // no setter, and none of the setters here raises a change for FileSizeText, so a
            // binding re-reads it only when refreshed some other way.
            get { return StringUtils.GetFileSize(_fileItem.FileSize); }
        }

        public string Service
        {
            get { return _fileItem.Service; }
            set
            {
                _fileItem.Service = value;
                OnPropertyChanged("Service");
            }
        }

        public string SentDate
        {
            get { return _fileItem.SentDate; }
            set
            {
                _fileItem.SentDate = value;
                OnPropertyChanged("SentDate");
            }
        }

        public string SentTime
        {
            get { return _fileItem.SentTime; }
            set
            {
                _fileItem.SentTime = value;
                OnPropertyChanged("SentTime");
            }
        }

        public string SenderName
        {
            get { return _fileItem.SenderName; }
            set
            {
                _fileItem.SenderName = value;
                OnPropertyChanged("SenderName");
            }
        }

        public string FileType
        {
            get { return _fileItem.FileType; }
            set
            {
                _fileItem.FileType = value;
                OnPropertyChanged("FileType");
            }
        }

        public string Path
        {
            get { return _fileItem.Path; }
            set
            {
                _fileItem.Path = value;
                OnPropertyChanged("Path");
            }
        }

    }
}
