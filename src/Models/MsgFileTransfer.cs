using System;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// One file transfer with the file server: a chat upload or download, an image cache fetch,
    /// an emoticon download or the log upload. Callers create one instance per transfer with
    /// `new MsgFileTransfer()`; results come back through the callback.
    /// </summary>
    public class MsgFileTransfer
    {
        #region FileBox state

        // Set by FileBox while a batch of downloads runs.
        public bool BCompleate { get; set; }
        public bool BError { get; set; }

        #endregion

        #region Chat files

        public void UploadFileTransfer(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string roomSeq)
        {
            throw new NotImplementedException();
        }

        public void DownloadFileTransfer(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string roomSeq)
        {
            throw new NotImplementedException();
        }

        public void NewImageCache(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string flag)
        {
            throw new NotImplementedException();
        }

        public void CancelFileTrans()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Emoticons

        public void DownloadEmoticon(Action<Protocol, NetStatus, string, string, string> callback, string type, string code, string size)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Log

        public void UploadLog()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
