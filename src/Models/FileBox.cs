/*
 * Searches files sent in chat rooms in the background and downloads the ones a user picks. GetData
 * packs its arguments into SearchArgs and starts a BackgroundWorker whose DoWork posts them to the
 * FileSearch endpoint. MakeFileBoxResult then rebuilds FileList and ExpireFileList from the reply
 * and raises Loaded; failures go to SearchError. FileTransfer registers each download in
 * _msgFileTransferList under transferLock and starts it on the thread pool. FileTransCallback
 * marks entries complete under the same lock; when nothing is pending it opens the result, raises
 * CompleateEvent and clears finished entries.
 */
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Networks;
using Messenger.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using static Messenger.Models.Chat;

namespace Messenger.Models
{
    #region FileBox
    public class FileBox : BaseModel
    {
        /// <summary>
        /// Download state keyed by MsgSeq, shared by pool threads and download callbacks and
        /// touched only under transferLock. A second request for a MsgSeq that is still present
        /// keeps the first entry, and its callback updates that entry.
        /// </summary>
        private Dictionary<string, MsgFileTransfer> _msgFileTransferList;

        /// <summary>
        /// Backing field of FileList; MakeFileBoxResult replaces it with a new list on each parsed
        /// reply.
        /// </summary>
        public List<FileItem> _fileList;
        /// <summary>
        /// In a plain file search, this receives the items sent seven or more days ago instead of
        /// FileList.
        /// </summary>
        public List<FileItem> _expireFileList;

        /// <summary>
        /// Raised by SearchError only when the search was made with an empty roomSeq.
        /// </summary>
        public EventHandler FileSearchEvent; //파일 검색 완료 이벤트
        /// <summary>
        /// Raised once per finished batch, with FileBoxCompleateArgs, from inside FileTransCallback
        /// while transferLock is held.
        /// </summary>
        public EventHandler CompleateEvent; //파일 transfer 완료 이벤트

        public List<FileItem> FileList
        {
            get => _fileList;
            set
            {
                _fileList = value;
                // Assigning a new list raises the change notice; adding items to the current list
                // does not.
                ViewModelPropertyChange("FileList");
            }
        }

        /// <summary>
        /// This setter sends no change notice, unlike FileList.
        /// </summary>
        public List<FileItem> ExpireFileList{ get => _expireFileList; set => _expireFileList = value; }


        /// <summary>
        /// Raised on the worker thread after a successful reply is parsed. It carries plain
        /// EventArgs for a file search and a SearchArgs that holds only Message for a message
        /// search.
        /// </summary>
        public event EventHandler Loaded;

        public FileBox()
        {
            // The dictionary lives as long as this FileBox, so entries stay across calls until
            // FileTransCallback removes them.
            _msgFileTransferList = new Dictionary<string, MsgFileTransfer>();
        }

        /// <summary>
        /// 파일검색
        /// </summary>
        /// <param name="roomSeq"></param>
        /// <param name="attachTyep"></param>
        /// <param name="fileType"></param>
        /// <param name="msgSeq"></param>
        /// <param name="firstMsgSeq"></param>
        /// <param name="message"></param>
        public void GetData(string roomSeq, string attachTyep, string fileType, string msgSeq = null, string firstMsgSeq = null, string message = null)
        {
            // A null AttachType, FileType or Message decides which fields DoWork sends and how
            // MakeFileBoxResult sorts the items.
            SearchArgs args = new SearchArgs();
            args.RoomSeq = roomSeq;
            args.AttachType = attachTyep;
            args.FileType = fileType;
            args.MsgSeq = msgSeq;
            args.FirstMsgSeq = firstMsgSeq;
            args.Message = message;

            // Each call gets its own worker with no completion handler, so results return only
            // through Loaded, FileSearchEvent or a chat's SearchError, all on the worker thread.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerAsync(args);
        }

        #region thread
        /// <summary>
        /// Builds the request from the SearchArgs passed to RunWorkerAsync, sends it synchronously
        /// on the worker thread and hands the body to MakeFileBoxResult.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // The base address comes from the Prefix setting "msgrpclink"; the endpoint path is
            // appended by the request.
            string uri = Prefix.Instance().GetData("msgrpclink");
            string url = "/message/msgrpc/FileSearch";
            RestClient client = new RestClient(uri);
            var request = new RestRequest(url, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            SearchArgs args = e.Argument as SearchArgs;
            JObject jsonParams = new JObject();
            jsonParams.Add(new JProperty("userSeq", Auth.Instance().UserSeq));
            jsonParams.Add(new JProperty("access_token", Auth.Instance().Authkey));
            // firstMsgSeq is sent on every call, even when it is null.
            jsonParams.Add(new JProperty("firstMsgSeq", args.FirstMsgSeq));//하위호환성 유지

            //메시지 최초 검색시
            if (args.AttachType != null && args.FileType != null)
            {
                // Both AttachType and FileType must be non-null before either is sent.
                jsonParams.Add(new JProperty("attachType", args.AttachType));
                jsonParams.Add(new JProperty("fileType", args.FileType));
            }

            //파일이 없는 경우 메시지를 검색
            if (args.Message != null)
            {
                // A non-null Message makes this a message search, which changes how
                // MakeFileBoxResult sorts expired items.
                jsonParams.Add(new JProperty("message", args.Message));
            }

            // The whole JSON object travels as one form field named params.
            request.AddParameter("params", jsonParams);
            try
            {
                IRestResponse response = client.Execute(request);
                // A transport failure, a non-200 status or any exception counts as failure.
                // SearchError runs before the throw so the view hears of it, because the catch
                // below only logs.
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != System.Net.HttpStatusCode.OK || response.ErrorException != null)
                {
                    String message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    SearchError(args.RoomSeq);
                    throw new ApplicationException(message, response.ErrorException);
                }

                String responseData = response.Content;
                MakeFileBoxResult(responseData, args);
            }
            catch(Exception exc)
            {
                // Exceptions, including parse errors thrown from MakeFileBoxResult, are logged
                // here and not rethrown.
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Turns the JSON reply into FileItem lists. It keeps only rooms present in ChatRoomList
        /// and marks items already saved on disk or older than seven days.
        /// </summary>
        private void MakeFileBoxResult(string data, SearchArgs args)
        {
            SaveFileInfo saveFileInfo = new SaveFileInfo();
            // Fresh lists on every reply, so results of an earlier search are dropped.
            FileList = new List<FileItem>();
            ExpireFileList = new List<FileItem>();
            JObject jsonData = JObject.Parse(data);
            // "0000" is the success code; any other code goes to SearchError.
            String code = jsonData["code"].ToString();
            if (code.Equals("0000"))
            {
                String mesg = jsonData["mesg"].ToString();
                int total = Convert.ToInt32(jsonData["total"]);
                JToken jsonToken = jsonData["result"];

                foreach(JObject fileChatData in jsonToken)
                {
                    string roomSeq = fileChatData["roomSeq"].ToString();
                    // An item whose room is not in ChatRoomList is skipped.
                    ChatRoom chatRoom = ChatRoomList.Instance().Rooms.Find(room => room.RoomSeq.Equals(roomSeq));
                    if (chatRoom != null)
                    {
                        FileItem fileItem = new FileItem();
                        fileItem.MsgSeq = fileChatData["msgSeq"].ToString();
                        fileItem.RoomSeq = fileChatData["roomSeq"].ToString();
                        fileItem.SentDate = fileChatData["sent_date"].ToString();
                        fileItem.SentTime = fileChatData["sent_time"].ToString();
                        fileItem.FileType = fileChatData["file_type"].ToString();

                        // sender_name may be absent; SenderName then stays unset.
                        if (fileChatData["sender_name"] != null)
                        {
                            fileItem.SenderName = fileChatData["sender_name"].ToString();
                        }

                        // Without file_info, FileName, FileSeq, FileSize and Service stay unset.
                        if (fileChatData["file_info"] != null)
                        {
                            fileItem.FileName = fileChatData["file_info"]["fileName"].ToString();
                            fileItem.FileSeq = fileChatData["file_info"]["fileSeq"].ToString();
                            fileItem.FileSize = fileChatData["file_info"]["fileSize"].ToString();
                            fileItem.Service = fileChatData["file_info"]["service"].ToString();
                        }

                        // CheckFileInfoData returns the stored local path for this room and
                        // message, or null when the file was never saved.
                        var savedPath = saveFileInfo.CheckFileInfoData(roomSeq, fileItem.MsgSeq);
                        if (savedPath != null)
                        {
                            fileItem.BSavedFile = true;
                            fileItem.Path = savedPath;
                        }
                        else
                        {
                            fileItem.BSavedFile = false;
                        }

                        // Formatting now to "yyyy-MM-dd HH:mm" and parsing it back drops seconds,
                        // matching the minute precision of sent_date plus sent_time.
                        DateTime nowDate = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                        DateTime sendDate = Convert.ToDateTime(fileItem.SentDate + " " + fileItem.SentTime);
                        // Only whole days count: an item sent 6 days 23 hours ago has Days 6 and
                        // is kept as current, while one sent exactly 7 days ago has Days 7 and
                        // expires.
                        TimeSpan date = nowDate.Subtract(sendDate);
                        // A file search splits items between the two lists. A message search puts
                        // every item in FileList and only sets the expiry flag.
                        if (args.Message == null)
                        {
                            if (date.Days < 7)
                            {
                                fileItem.BExpireFile = false;
                                // Repeats the saved-path lookup, so an unsaved file keeps a null
                                // Path.
                                fileItem.Path = saveFileInfo.CheckFileInfoData(fileItem.RoomSeq, fileItem.MsgSeq);
                                FileList.Add(fileItem);
                            }
                            else
                            {
                                fileItem.BExpireFile = true;
                                ExpireFileList.Add(fileItem);
                            }
                        }
                        else
                        {
                            if (date.Days < 7)
                            {
                                fileItem.BExpireFile = false;
                            }
                            else
                            {
                                fileItem.BExpireFile = true;
                            }
                            fileItem.Path = saveFileInfo.CheckFileInfoData(fileItem.RoomSeq, fileItem.MsgSeq);
                            FileList.Add(fileItem);
                        }
                    }
                }

                // The EventArgs type tells the Loaded subscriber which kind of search finished.
                if (args.Message == null)
                {
                    Loaded.Invoke(this, new EventArgs());
                }
                else
                {
                    SearchArgs convertArgs = new SearchArgs();
                    convertArgs.Message = args.Message;
                    Loaded.Invoke(this, convertArgs);
                }
            }
            else
            {
                SearchError(args.RoomSeq);
            }
        }

        /// <summary>
        /// Routes a failure by the roomSeq given to GetData: null goes to the room list, the empty
        /// string goes to FileSearchEvent, and any other value goes to the chat of that room.
        /// </summary>
        private void SearchError(string roomSeq)
        {
            if(roomSeq == null)
            {
                ChatRoomList.Instance().SearchError();
            }
            else if (roomSeq.Equals(""))
            {
                // The file box searches all rooms at once; its own view shows the error.
                FileSearchEvent(this, new EventArgs());
            }
            else
            {
                // Looks up the open chat for the room so the error is shown in that chat.
                Chat chat = ChatList.Instance().Find(roomSeq);
                chat.SearchError();
            }
        }

        /// <summary>
        /// Transfer 요청
        /// </summary>
        /// <param name="msgFile"></param>
        public void FileTransfer(MsgFile msgFile)
        {
            // Each file gets its own pool work item, so the downloads of a batch run in parallel.
            ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(
                oArgument =>
                {
                    MsgFileTransfer msgFileTransfer = new MsgFileTransfer();
                    // A new entry starts incomplete, so the batch is not counted as done while
                    // this download is still running.
                    msgFileTransfer.BCompleate = false;
                    // Checked files are queued together: the look-up must not run while another thread adds.
                    lock (transferLock)
                    {
                        if (!_msgFileTransferList.ContainsKey(msgFile.MsgSeq))
                            _msgFileTransferList.Add(msgFile.MsgSeq, msgFileTransfer);
                    }
                    // The download starts outside the lock so transfers don't block each other;
                    // its result arrives in FileTransCallback.
                    msgFileTransfer.DownloadFileTransfer(FileTransCallback, msgFile, "");
                }
            ));
        }

        /// <summary>
        /// Guards _msgFileTransferList for both FileTransfer and FileTransCallback.
        /// </summary>
        private Object transferLock = new Object();

        /// <summary>
        /// Transfer 결과
        /// </summary>
        /// <param name="command"></param>
        /// <param name="status"></param>
        /// <param name="msgFile"></param>
        /// <param name="callbackIntData"></param>
        /// <param name="imageFormat"></param>
        public void FileTransCallback(Protocol command, NetStatus status, MsgFile msgFile, int callbackIntData, string imageFormat)
        {
            // Several downloads complete on their own threads; the batch is counted under the lock.
            lock (transferLock)
            {
                MsgFileTransfer msgFileTransfer = null;
                // An unknown MsgSeq gives null, and the call is then ignored, as is any command
                // other than DOWNLOAD_COMPLEATE.
                _msgFileTransferList.TryGetValue(msgFile.MsgSeq, out msgFileTransfer);

                if (msgFileTransfer != null && command == Protocol.DOWNLOAD_COMPLEATE)
                {
                    if (status == NetStatus.NO_ERROR)
                    {
                        msgFileTransfer.BError = false;
                        SaveFileInfo saveFileInfo = new SaveFileInfo();
                        // Only successful downloads are recorded, so a later search marks them as
                        // saved through CheckFileInfoData.
                        saveFileInfo.WriteFileInfoData(msgFile.RoomSeq, msgFile);
                    }
                    else
                    {
                        msgFileTransfer.BError = true;
                        Logger.Error("status ERROR");
                    }

                    // Marked complete before the pending count below, so the last callback of a
                    // batch sees zero pending.
                    msgFileTransfer.BCompleate = true;

                    //모든 파일전송이 완료된 경우 dictionary제거
                    if (_msgFileTransferList.Count(item => item.Value.BCompleate == false) == 0)
                    {
                        //복수의 파일 transfer가 끝나면 destkop에 시스템 명령으로 저장된 폴더 위치를 열어줌
                        if (_msgFileTransferList.Count > 1)
                        {
                            // A batch of two or more entries opens the save folder, but only when
                            // FileSavePath is set and the directory exists; starting a process on
                            // a directory path makes the shell open it.
                            if (Setting.Instance().FileSavePath != null && !Setting.Instance().FileSavePath.Equals(""))
                            {
                                string dirString = Setting.Instance().FileSavePath;
                                DirectoryInfo directoryInfo = new DirectoryInfo(dirString);
                                if (directoryInfo.Exists == true)
                                {
                                    ProcessStartInfo procInfo = new ProcessStartInfo();
                                    procInfo.FileName = dirString;
                                    Process.Start(procInfo);
                                }
                            }
                        }
                        else
                        {
                            //단건 파일 실행
                            FileInfo file = new FileInfo(msgFile.Path);
                            // A single download is opened with its associated program if the file
                            // exists at msgFile.Path.
                            if (file.Exists == true)
                            {
                                ProcessStartInfo procInfo = new ProcessStartInfo();
                                procInfo.FileName = msgFile.Path;
                                Process.Start(procInfo);
                            }
                        }

                        //완료된 파일 msgSeq 전달
                        FileBoxCompleateArgs completeargs = new FileBoxCompleateArgs();
                        completeargs.MsgSeq = msgFile.MsgSeq;
                        completeargs.FileSeq = msgFile.FileSeq;
                        completeargs.Path = msgFile.Path;
                        // Failures are counted over the whole batch before any removal; for
                        // example, three files with one failed give NErrorCount 1.
                        completeargs.NErrorCount = _msgFileTransferList.Count(item => item.Value.BError == true);//transfer error 갯수

                        // Only this entry is removed by key; the loop below removes the other
                        // completed ones.
                        _msgFileTransferList.Remove(msgFile.MsgSeq);

                        // Iterates over a ToList copy so that entries can be removed from the
                        // dictionary during the loop.
                        _msgFileTransferList.ToList().ForEach(msgFileTran =>
                        {
                            if (msgFileTran.Value.BCompleate == true)
                            {
                                _msgFileTransferList.Remove(msgFileTran.Key);//에러등으로 인해 complete의 플래그 값이지만 dictionary에 있는 경우
                            }
                        });

                        // Carries the MsgSeq, FileSeq and Path of the file whose callback finished
                        // the batch, and runs on that callback's thread while the lock is held.
                        CompleateEvent.Invoke(this, completeargs);

                    }
                }
            }
        }
        #endregion thread
    }
    #endregion FileBox
}
