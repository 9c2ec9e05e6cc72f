using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Messenger.Commons;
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
        /// <summary>
        /// The file server; files are fetched from its transfer/download (ImagePreviewWindow).
        /// </summary>
        private const string FileServerUrl = "https://fileserver.example/transfer/";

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

        /// <summary>
        /// Sends the client's log file to the file server when the server asks for it (RESLog).
        /// The file is read shared, since the logger keeps writing to it.
        /// </summary>
        public void UploadLog()
        {
            try
            {
                byte[] log;
                using (FileStream stream = new FileStream(Logger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    log = copy.ToArray();
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("userSeq", Auth.Instance().UserSeq);
                parameters.Add("access_token", Auth.Instance().Authkey);
                parameters.Add("file", new FileParameter(log, Path.GetFileName(Logger.LogFilePath)));

                using (HttpWebResponse response = FormUpload.MultipartFormDataPost(FileServerUrl + "log", "Messenger", parameters))
                {
                    Logger.Info("Log upload : {0}", response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion
    }
}
