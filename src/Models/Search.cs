/*
 * Runs chat message searches against the server on a background thread and routes each answer to
 * the room list, to one chat, or back to the caller. Each GetData overload packs its arguments
 * into a SearchArgs, starts a BackgroundWorker on DoWork and attaches the caller's handler to its
 * completion. DoWork posts the search and either stores a file-share result in e.Result or passes
 * the body to MakeSearchResult, which updates ChatRoomList or the Chat found by room sequence. The
 * other paths report failures through SearchError, and the single instance from Instance() shares
 * _searchMsg across calls.
 */
using System.ComponentModel;
using System.Net;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;

using Messenger.Networks;
using Messenger.Commons;

namespace Messenger.Models
{
    public class Search
    {
        /// <summary>
        /// Holds the text from the latest call to the message overload, so it reflects whichever
        /// such call came last. MakeSearchResult reads it on the worker thread when no room
        /// sequence was given.
        /// </summary>
        private string _searchMsg;

        /// <summary>
        /// Declared without an access modifier, so it is private and instances come from
        /// Instance().
        /// </summary>
        Search()
        {
        }

        /// <summary>
        /// Searches by attachment. If either attachType or fileType is null, DoWork sends the
        /// Message instead, which is null here.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler, string roomSeq, string attachTyep, string fileType,  string msgSeq = null, string firstMsgSeq = null)
        {
            SearchArgs args = new SearchArgs();
            args.RoomSeq = roomSeq;
            args.AttachType = attachTyep;
            args.FileType = fileType;
            args.MsgSeq = msgSeq;
            args.FirstMsgSeq = firstMsgSeq;
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(DoWork);
            work.RunWorkerCompleted += handler;
            work.RunWorkerAsync(args);
        }

        /// <summary>
        /// Searches by text. A null roomSeq searches across rooms and feeds the room list;
        /// otherwise the result goes to that room's chat.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler, string message, string roomSeq = null, string msgSeq = null, string firstMsgSeq = null)
        {
            _searchMsg = message;

            SearchArgs args = new SearchArgs();
            args.Message = message;
            args.RoomSeq = roomSeq;
            args.MsgSeq = msgSeq;
            args.FirstMsgSeq = firstMsgSeq;
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(DoWork);
            work.RunWorkerCompleted += handler;
            work.RunWorkerAsync(args);
        }

        // 파일 공유
        public void GetData(RunWorkerCompletedEventHandler handler, string message)
        {
            SearchArgs args = new SearchArgs();

            // Only a non-null handler marks the request as a file share. With a null handler,
            // DoWork takes the ordinary path and, since RoomSeq is null, feeds the room list.
            if (handler != null)
            {
                args.isFileShare = true;
            }

            args.Message = message;
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(DoWork);
            work.RunWorkerCompleted += handler;
            work.RunWorkerAsync(args);
        }


        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Both the server base address and the search path come from Prefix settings, which
            // are read again on every run.
            string endpoint = Prefix.Instance().GetData("msgrpclink");
            string url = Prefix.Instance().GetData("serachlink");

            var client = new RestClient(endpoint);
            var request = new RestRequest(url, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            SearchArgs arg = e.Argument as SearchArgs;
            JObject reqObj = new JObject
            {
                new JProperty("userSeq", Auth.Instance().UserSeq),
                new JProperty("access_token", Auth.Instance().Authkey)
            };

            if (arg != null)
            {
                if (arg.RoomSeq != null)
                {
                    reqObj.Add(new JProperty("roomSeq", arg.RoomSeq));

                    // A first message sequence of "0" counts as none and is left out. Any first
                    // message sequence is sent only together with a room sequence.
                    if (arg.FirstMsgSeq != null && !arg.FirstMsgSeq.Equals("0"))
                    {
                        reqObj.Add(new JProperty("firstMsgSeq", arg.FirstMsgSeq));
                    }
                }

                // The attachment filter needs both values; otherwise the text is sent, even when
                // it is null.
                if (arg.AttachType != null && arg.FileType != null)
                {
                    reqObj.Add(new JProperty("attachType", arg.AttachType));
                    reqObj.Add(new JProperty("fileType", arg.FileType));
                }
                else
                {
                    reqObj.Add(new JProperty("message", arg.Message));
                }

                if (arg.MsgSeq != null)
                {
                    reqObj.Add(new JProperty("msgSeq", arg.MsgSeq));
                }
            }

            // The whole JSON object travels as one form field named params, with the user sequence
            // and access token included in every request.
            request.AddParameter("params", reqObj);
            try
            {
                var restResponse = client.Execute(request);
                // A transport failure, a non-200 status or a captured exception all count as
                // failure. The thrown exception is caught below and only logged, so the completion
                // handler sees no Error, and a file share gets a null Result.
                if (restResponse.ResponseStatus != ResponseStatus.Completed ||
                    restResponse.StatusCode != HttpStatusCode.OK ||
                    restResponse.ErrorException != null)
                {
                    string message = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}",
                                                   restResponse.ResponseStatus, restResponse.StatusCode);
                    // The file-share window learns of its failure from e.Result.
                    if (!arg.isFileShare)
                        SearchError(arg.RoomSeq);
                    throw new System.ApplicationException(message, restResponse.ErrorException);
                }

                string resContent = restResponse.Content;

                if (arg.isFileShare)
                {
                    JObject resObj = JObject.Parse(resContent);
                    // Code "0000" means success; any other code yields an ERROR NetResult that
                    // carries no data.
                    if ((resObj["code"]).ToString().Equals("0000"))
                    {
                        JToken result = (resObj["result"]);
                        e.Result = new NetResult(Protocol.ROOMSEARCH, NetStatus.NO_ERROR, result);
                    }
                    else
                    {
                        e.Result = new NetResult(Protocol.ROOMSEARCH, NetStatus.ERROR, null);
                    }
                }
                else
                {
                    MakeSearchResult(resContent, arg);
                }
            }
            catch (System.ApplicationException wfe)
            {
                Logger.Error(wfe.Message);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        private void SearchError(string roomSeq)
        {
            // A null room sequence means the search ran across rooms, so the room list is told;
            // otherwise the chat that ChatList finds for that room is told.
            if (roomSeq == null)
            {
                ChatRoomList.Instance().SearchError();
            }
            else
            {
                Chat chat = ChatList.Instance().Find(roomSeq);
                chat.SearchError();
            }          
        }

        private void MakeSearchResult(string data, SearchArgs args)
        {
            JObject _objJsonData = JObject.Parse(data);
            string code = (_objJsonData["code"]).ToString();
            if (code.Equals("0000"))
            {
                string mesg = (_objJsonData["mesg"]).ToString();
                // The server's own count is converted to int and passed along with the result
                // rows, whether they go to the image list or to the text search data.
                int total = System.Convert.ToInt32(_objJsonData["total"]);
                JToken result = _objJsonData["result"];

                if (args.RoomSeq == null)
                {
                    ChatRoomList.Instance().SearchMakeRoomList(result, _searchMsg);
                }
                else
                {
                    Chat chat = ChatList.Instance().Find(args.RoomSeq);
                    // 이미지 모아보기
                    if (args.AttachType != null && args.FileType != null)
                    {
                        chat.SetImageFileMsgSeqList(result, total);
                    }
                    else
                    {
                        chat.SetSearchData(result, total, args.MsgSeq);
                    }
                }
            }
            else
            {
                SearchError(args.RoomSeq);
            }
        }

        /// <summary>
        /// Returns the shared instance held by Singleton&lt;Search&gt;, so every caller works with
        /// the same _searchMsg.
        /// </summary>
        public static Search Instance()
        {
            return Singleton<Search>.Instance;
        }
    }
}
