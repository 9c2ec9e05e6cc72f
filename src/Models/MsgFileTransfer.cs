using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Networks;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    /// <summary>
    /// One file transfer with the file server: a chat upload or download, an image cache fetch,
    /// an emoticon download or the log upload. Callers create one instance per transfer with
    /// `new MsgFileTransfer()`; results come back through the callback, on a worker thread.
    ///
    /// The file server speaks plain HTTP(S) under FileServerUrl; the websocket is not used for
    /// files (its RESGetToken, RESGetFileServer, RESRoomUploadFile and RESRoomDownloadFile replies
    /// are routed to Chat, where only RESGetFileServer's errors are shown):
    /// - upload: POST upload, multipart/form-data with the fields userSeq, access_token,
    ///   socket_id, roomSeq, dummy, fileType (I image, N other), buddy_msg and the part "file"
    ///   (the file's bytes, or the screenshot's for the path "clipboard"). The reply is
    ///   {code, mesg, result{msgSeq, fileSeq}}, "0000" = ok. The server then writes the file
    ///   message into the room; the other members get it as Notify (socket_id names the sending
    ///   connection, whose window shows the upload itself).
    /// - download: GET download?fileSeq=n (the address ImagePreviewWindow loads pictures from)
    ///   into msgFile.Path.
    /// - image cache: GET download?fileSeq=n&amp;thumbnail=Y; the picture's bytes are handed over
    ///   in msgFile.ScreenShotData with their format (PNG, JPG, GIF, BMP) as the string argument.
    /// - emoticon: GET emoticon?type=t&amp;code=c&amp;size=s into the user's Images folder as
    ///   "code", or "code_t" for size t.
    /// - log: POST log (UploadLog).
    /// Callbacks: UPLOAD_PROGRESS / DOWNLOAD_PROGRESS (percent), UPLOAD_COMPLEATE, UPLOAD_ERROR,
    /// DOWNLOAD_COMPLEATE (NO_ERROR, or ERROR when the download failed), IMAGE_CACHE /
    /// IMAGEPREVIEW_CACHE (for msgFile.BImagePreview) and IMAGE_CACHE_ERROR. UPLOAD_ERROR and
    /// IMAGE_CACHE_ERROR come with NO_ERROR, since Chat passes on only status 0 (and a failed
    /// download); a failed preview fetch reports IMAGEPREVIEW_CACHE with the format "unknown",
    /// which the preview shows as an error. A cancelled transfer reports nothing: its canceller
    /// has already cleaned up.
    /// </summary>
    public class MsgFileTransfer
    {
        /// <summary>
        /// The file server; files are fetched from its transfer/download (ImagePreviewWindow).
        /// </summary>
        private const string FileServerUrl = "https://fileserver.example/transfer/";

        /// <summary>
        /// The running chat transfer, so that CancelFileTrans can stop it; _canceled also stops
        /// one that has not started yet (Chat starts it on the thread pool).
        /// </summary>
        private readonly object _clientLock = new object();
        private WebClient _client;
        private bool _canceled;
        private int _lastPercent = -1;

        #region FileBox state

        // Set by FileBox while a batch of downloads runs.
        public bool BCompleate { get; set; }
        public bool BError { get; set; }

        #endregion

        #region Chat files

        public void UploadFileTransfer(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string roomSeq)
        {
            FileTransferArgs args = new FileTransferArgs();
            args.Callback = callback;
            args.MsgFile = msgFile;

            try
            {
                string fileName = msgFile.Message;
                byte[] data = msgFile.Path.Equals("clipboard") ? msgFile.ScreenShotData : File.ReadAllBytes(msgFile.Path);
                msgFile.Name = fileName;

                Dictionary<string, object> fields = new Dictionary<string, object>();
                fields.Add("userSeq", Auth.Instance().UserSeq);
                fields.Add("access_token", Auth.Instance().Authkey);
                fields.Add("socket_id", Auth.Instance().SocketId);
                fields.Add("roomSeq", roomSeq);
                fields.Add("dummy", msgFile.Dummy);
                fields.Add("fileType", msgFile.FileType);
                fields.Add("buddy_msg", msgFile.BuddyMsg);
                fields.Add("file", new FileParameter(data, fileName));

                string boundary = string.Format("----------{0:N}", Guid.NewGuid());
                byte[] body = MultipartBody(fields, boundary);

                lock (_clientLock)
                {
                    if (_canceled)
                        return;

                    _client = new WebClient();
                    _client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                    _client.UploadProgressChanged += OnUploadProgressChanged;
                    _client.UploadDataCompleted += OnUploadDataCompleted;
                    args.Client = _client;
                    _client.UploadDataAsync(new Uri(FileServerUrl + "upload"), "POST", body, args);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                callback(Protocol.UPLOAD_ERROR, NetStatus.NO_ERROR, msgFile, 0, null);
            }
        }

        private void OnUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            FileTransferArgs args = (FileTransferArgs)e.UserState;
            if (e.TotalBytesToSend > 0)
                ReportProgress(args, Protocol.UPLOAD_PROGRESS, (int)(e.BytesSent * 100 / e.TotalBytesToSend));
        }

        /// <summary>
        /// The server's reply gives the message and file numbers the upload now has.
        /// </summary>
        private void OnUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            FileTransferArgs args = (FileTransferArgs)e.UserState;
            args.Client.Dispose();
            if (e.Cancelled)
            {
                Logger.Info("Upload canceled : {0}", args.MsgFile.Name);
                return;
            }

            try
            {
                if (e.Error != null)
                    throw e.Error;

                JObject reply = JObject.Parse(Encoding.UTF8.GetString(e.Result));
                if (!reply["code"].ToString().Equals("0000"))
                    throw new WebException("Upload refused : " + reply["code"] + " " + reply["mesg"]);

                args.MsgFile.MsgSeq = reply["result"]["msgSeq"].ToString();
                args.MsgFile.FileSeq = reply["result"]["fileSeq"].ToString();
                args.MsgFile.FileSize = args.MsgFile.Total.ToString();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                args.Callback(Protocol.UPLOAD_ERROR, NetStatus.NO_ERROR, args.MsgFile, 0, null);
                return;
            }

            args.Callback(Protocol.UPLOAD_COMPLEATE, NetStatus.NO_ERROR, args.MsgFile, 100, null);
        }

        /// <summary>
        /// Saves the file to msgFile.Path. A failed or cancelled download leaves no partial file
        /// behind.
        /// </summary>
        public void DownloadFileTransfer(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string roomSeq)
        {
            FileTransferArgs args = new FileTransferArgs();
            args.Callback = callback;
            args.MsgFile = msgFile;

            try
            {
                lock (_clientLock)
                {
                    if (_canceled)
                        return;

                    _client = new WebClient();
                    _client.DownloadProgressChanged += OnDownloadProgressChanged;
                    _client.DownloadFileCompleted += OnDownloadFileCompleted;
                    args.Client = _client;
                    _client.DownloadFileAsync(new Uri(FileServerUrl + "download?fileSeq=" + Uri.EscapeDataString(msgFile.FileSeq)), msgFile.Path, args);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                callback(Protocol.DOWNLOAD_COMPLEATE, NetStatus.ERROR, msgFile, 0, null);
            }
        }

        /// <summary>
        /// Without a Content-Length the file's known size gives the percentage.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            FileTransferArgs args = (FileTransferArgs)e.UserState;
            long total = e.TotalBytesToReceive > 0 ? e.TotalBytesToReceive : args.MsgFile.Total;
            if (total > 0)
                ReportProgress(args, Protocol.DOWNLOAD_PROGRESS, (int)(e.BytesReceived * 100 / total));
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            FileTransferArgs args = (FileTransferArgs)e.UserState;
            args.Client.Dispose();
            if (e.Cancelled || e.Error != null)
            {
                if (e.Error != null)
                    Logger.Error(e.Error);
                try
                {
                    if (File.Exists(args.MsgFile.Path))
                        File.Delete(args.MsgFile.Path);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                if (!e.Cancelled)
                    args.Callback(Protocol.DOWNLOAD_COMPLEATE, NetStatus.ERROR, args.MsgFile, 0, null);
                return;
            }

            args.MsgFile.DownloadComplete = true;
            args.Callback(Protocol.DOWNLOAD_COMPLEATE, NetStatus.NO_ERROR, args.MsgFile, 100, null);
        }

        /// <summary>
        /// Fetches a chat picture's thumbnail (flag "Y") or the picture itself into memory.
        /// </summary>
        public void NewImageCache(Action<Protocol, NetStatus, MsgFile, int, string> callback, MsgFile msgFile, string flag)
        {
            ImageCacheArgs args = new ImageCacheArgs();
            args.Callback = callback;
            args.MsgFile = msgFile;

            try
            {
                lock (_clientLock)
                {
                    if (_canceled)
                        return;

                    _client = new WebClient();
                    _client.DownloadDataCompleted += OnImageCacheCompleted;
                    args.Client = _client;
                    _client.DownloadDataAsync(new Uri(FileServerUrl + "download?fileSeq=" + Uri.EscapeDataString(msgFile.FileSeq)
                        + "&thumbnail=" + Uri.EscapeDataString(flag)), args);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ImageCacheError(args);
            }
        }

        private void OnImageCacheCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ImageCacheArgs args = (ImageCacheArgs)e.UserState;
            args.Client.Dispose();
            if (e.Cancelled)
                return;

            ImageFormat format;
            try
            {
                if (e.Error != null)
                    throw e.Error;

                format = e.Result.GetImageFormat();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                ImageCacheError(args);
                return;
            }

            args.MsgFile.ScreenShotData = e.Result;
            args.Callback(args.MsgFile.BImagePreview ? Protocol.IMAGEPREVIEW_CACHE : Protocol.IMAGE_CACHE,
                NetStatus.NO_ERROR, args.MsgFile, e.Result.Length, format.ToString());
        }

        private static void ImageCacheError(ImageCacheArgs args)
        {
            if (args.MsgFile.BImagePreview)
                args.Callback(Protocol.IMAGEPREVIEW_CACHE, NetStatus.NO_ERROR, args.MsgFile, 0, "unknown");
            else
                args.Callback(Protocol.IMAGE_CACHE_ERROR, NetStatus.NO_ERROR, args.MsgFile, 0, null);
        }

        /// <summary>
        /// Stops the running upload, download or image fetch; the transfer's completion then
        /// reports nothing. A transfer not yet started will not start.
        /// </summary>
        public void CancelFileTrans()
        {
            lock (_clientLock)
            {
                _canceled = true;
                if (_client != null)
                    _client.CancelAsync();
            }
        }

        /// <summary>
        /// Progress is reported only when the percentage changes, not for every buffer.
        /// </summary>
        private void ReportProgress(FileTransferArgs args, Protocol protocol, int percent)
        {
            if (percent == _lastPercent)
                return;

            _lastPercent = percent;
            args.Callback(protocol, NetStatus.NO_ERROR, args.MsgFile, percent, null);
        }

        private static byte[] MultipartBody(Dictionary<string, object> fields, string boundary)
        {
            using (MemoryStream body = new MemoryStream())
            {
                foreach (KeyValuePair<string, object> field in fields)
                {
                    FileParameter file = field.Value as FileParameter;
                    if (file != null)
                    {
                        Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n",
                            boundary, field.Key, file.FileName));
                        body.Write(file.File, 0, file.File.Length);
                        Write(body, "\r\n");
                    }
                    else
                    {
                        Write(body, string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, field.Key, field.Value));
                    }
                }

                Write(body, "--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Emoticons

        /// <summary>
        /// One instance may fetch several emoticons at once (EmoticonList, the emoticon windows),
        /// so each call has its own client and none is cancelled. The callback may be null.
        /// </summary>
        public void DownloadEmoticon(Action<Protocol, NetStatus, string, string, string> callback, string type, string code, string size)
        {
            string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                String.Format("Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq));
            string fileName = code + (size.Equals("t") ? "_t" : "");

            // The code comes from the server and becomes a file name: it may not name a folder.
            if (Path.GetFileName(fileName) != fileName)
            {
                Logger.Error(String.Format("Invalid emoticon code : {0}", code));
                if (callback != null)
                    callback(Protocol.EMOTICONDOWNLOAD_COMPLEATE, NetStatus.ERROR, type, code, size);
                return;
            }

            WebClient client = new WebClient();
            client.DownloadDataCompleted += (sender, e) =>
            {
                client.Dispose();
                NetStatus status = NetStatus.NO_ERROR;
                try
                {
                    if (e.Error != null)
                        throw e.Error;

                    Directory.CreateDirectory(localPath);
                    File.WriteAllBytes(Path.Combine(localPath, fileName), e.Result);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    status = NetStatus.ERROR;
                }

                if (callback != null)
                    callback(Protocol.EMOTICONDOWNLOAD_COMPLEATE, status, type, code, size);
            };
            client.DownloadDataAsync(new Uri(FileServerUrl + "emoticon?type=" + Uri.EscapeDataString(type)
                + "&code=" + Uri.EscapeDataString(code) + "&size=" + Uri.EscapeDataString(size)));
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
