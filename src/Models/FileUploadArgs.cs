/*
 * Passes a single Path string as an EventArgs payload; it is null until set.
 */
using System;

namespace Messenger.Models
{
    public class FileUploadArgs : EventArgs
    {
        private string _path;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
