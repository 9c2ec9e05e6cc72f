/*
 * Bundles an error count, message and file sequence strings, and a path into one EventArgs
 * payload, with no checks on any value.
 */
using System;

namespace Messenger.Models
{
    public class FileBoxCompleateArgs : EventArgs
    {
        /// <summary>
        /// NErrorCount is an int, so it starts at 0 when never set, while the string fields start
        /// null.
        /// </summary>
        private int _nErrorCount;
        private string _msgSeq;
        private string _fileSeq;
        private string _path;

        public int NErrorCount
        {
            get { return _nErrorCount; }
            set { _nErrorCount = value; }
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

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
