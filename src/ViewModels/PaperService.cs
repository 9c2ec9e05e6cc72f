/*
 * Wraps the server's memo API: it lists, reads, opens, stars and deletes memos, sends them,
 * handles their attachments, manages memo backups and fetches read receipts, all against paths
 * under BaseUrl. It builds requests in two ways. Most methods use RestSharp requests that
 * Paper.FillDefaultParams fills and HttpUtils sends. The deletes and ExpireBackup instead write a
 * form body by hand with Cryptor-encrypted Auth fields and a fresh random key. Task-returning
 * methods run their blocking calls inside Task.Factory.StartNew, and many log exceptions and
 * return null or "" rather than throwing. An upload serial links the attachment calls:
 * GetSerialNumberForFileAsync obtains it, RequestAttachFileAsync uploads under it, and
 * SendPaperAsync passes it on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Messenger.ViewModels
{
    class PaperService : IPaperService
    {
        /// <summary>
        /// Read once when the service is built, from the Prefix singleton; every relative resource
        /// below, and every hand-built request URL, is appended to this value.
        /// </summary>
        readonly string BaseUrl = Prefix.Instance().wpfUri;
        /// <summary>
        /// Listing and sending share the same path; the HTTP verb (GET, PUT, POST) decides the
        /// operation, and ReadPapersAsync also uses this path with PUT.
        /// </summary>
        readonly string ListUpResource = "memo";
        readonly string SendResource = "memo";
        /// <summary>
        /// Returns a new upload serial, which the attachment upload and the send request then carry
        /// as upload_serial.
        /// </summary>
        readonly string GetSerialNumberResource = "memo/upload_serial";
        readonly string RequestAttachFileResource = "memo/file";
        /// <summary>
        /// Absolute URL used only by DownloadBackupFileUsingDialog, which appends a backup file
        /// serial to it; it does not go through BaseUrl or the default auth parameters.
        /// </summary>
        private const string BackupFileDownloadUrl = "http://download.zenvoza.co.kr/service/download/";

        #region Private Method

        /// <summary>
        /// PaperType 쿼리 문자열
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private string ParseTypeToParameterName(PaperType t)
        {
            // Gives the box code used as memo_box_name in list queries and as c_type in backup
            // calls; any value not listed falls back to "T", the same as All.
            switch (t)
            {
                case PaperType.All: return "T";
                case PaperType.Receive: return "R";
                case PaperType.Send: return "S";
                default: return "T";
            }
        }

        /// <summary>
        /// 전자쪽지 검색 구분 쿼리 문자열
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private string ParseTypeToParameterName(PaperSearchType t)
        {
            // Returns a query parameter name, not a value: the list builder puts the search text
            // under this name. All maps to "like_type", which GetPaperList uses as the key for the
            // "or"/"and" combinator. Any search type not listed (for example a content search)
            // falls through to "searchContent".
            switch(t)
            {
                case PaperSearchType.Sender : return "searchSender";
                case PaperSearchType.Receiver : return "searchReceiver";
                case PaperSearchType.Title : return "searchTitle";
                case PaperSearchType.All : return("like_type");
                case PaperSearchType.None: return "";
                default : return "searchContent";
            }
        }

        /// <summary>
        /// 전자쪽지 검색구분 쿼리 문자열
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private string ParseTypeToParameterName(PaperFilterType t)
        {
            // Gives the value of the "searchtype" filter parameter; GetPaperList never calls this
            // with None, so the empty string is only a fallback.
            switch(t)
            {
                case PaperFilterType.Important : return "important";
                case PaperFilterType.IsAttach : return "is_attach";
                case PaperFilterType.IsNew : return "is_new";
                case PaperFilterType.IsntNew : return "isnt_new"; 
                case PaperFilterType.SendMe : return "send_me";
                case PaperFilterType.None:
                default:return "";
            }
        }

        /// <summary>
        /// 전자쪽지 정렬조건 쿼리 문자열
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private string ParseTypeToParameterName(OrderColType t)
        {
            // Gives the column name sent as orderby_col; as with filters, GetPaperList skips None
            // before calling this.
            switch(t)
            {
                case OrderColType.MemoSize : return "memo_size";
                case OrderColType.ReceiverUserName : return "receiver_user_name";
                case OrderColType.SendDate : return "send_date";
                case OrderColType.SenderUserName : return "sender_user_name";
                case OrderColType.Subject : return "subject";
                case OrderColType.None:
                default : return "";
            }
        }

        #endregion

        #region IPaperService 메소드
        
        /// <summary>
        /// 전자 쪽지 삭제
        /// </summary>
        /// <param name="paperNoArray"></param>
        public void DeletePapersAsync(string[] paperNoArray)
        {
            // Sends a DELETE with a form body to BaseUrl + "memo". The memo numbers are joined
            // with commas, so {"12","15"} becomes memo_nos=12,15. Every exception is logged and
            // swallowed, including the WebException that GetResponse throws for an error status,
            // so the caller gets no signal of success or failure.
            try
            { 
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(BaseUrl + "memo");

                //인증키 생성을 위한 Random String
                Cryptor cryptor = new Cryptor();
                // A new random 32-character key is made for each request and sent unencrypted
                // alongside the encrypted fields.
                string key = cryptor.CreateIV(32);

                string wpfKey = cryptor.Encrypt256(Auth.Instance().Authkey);
                string wpfId = cryptor.Encrypt256(Auth.Instance().OnlyId);
                string wpfDomain = cryptor.Encrypt256(Auth.Instance().Domain);
                // The group field stays empty unless Auth.Ishid is set, and in that case it
                // carries the encrypted selected group id; it is sent either way.
                string group = "";
                if (Auth.Instance().Ishid) {
                    group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
                }

                StringBuilder postData = new StringBuilder();
                postData.Append("memo_nos=" + string.Join(",", paperNoArray) + "&");
                postData.Append("key_type=v2&");
                // The Base64 values are escaped: a form decoder reads a bare '+' as a space.
                postData.Append("user_id=" + Uri.EscapeDataString(wpfId) + "&");
                postData.Append("auth_key=" + Uri.EscapeDataString(wpfKey) + "&");
                postData.Append("domain=" + Uri.EscapeDataString(wpfDomain) + "&");
                postData.Append("group=" + Uri.EscapeDataString(group) + "&");
                postData.Append("key=" + key);

                //DELETE 요청을 위한 접속방식, 컨텐츠 타입, 데이터 설정
                req.Method = "DELETE";
                req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                // 30000 ms, so a stalled server fails this call after 30 seconds and lands in the
                // catch below.
                req.Timeout = 30000;
                byte[] sendData = UTF8Encoding.UTF8.GetBytes(postData.ToString());
                // The length must be the UTF-8 byte count, not the string length, and it must be
                // set before GetRequestStream opens the body.
                req.ContentLength = sendData.Length;

                //요청사항 Stream 추가
                using (Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sendData, 0, sendData.Length);
                }

                //보낸 결과 Stream 수집
                string webData = string.Empty;
                using (WebResponse res = req.GetResponse())
                {
                    Stream ReceiveStream = res.GetResponseStream();
                    using (StreamReader sr = new StreamReader(ReceiveStream))
                    {
                        webData = sr.ReadToEnd();
                    }
                }

                //수집된 데이터 파싱
                JObject o = JObject.Parse(webData);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// 페이퍼 리스트 불러오기(공통)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageSize"></param>
        /// <param name="searchType"></param>
        /// <param name="orderColType"></param>
        /// <param name="orderBy"></param>
        /// <param name="searchText"></param>
        /// <returns></returns>
        private PaperResult LoadPaperList(PaperType type, int pageNumber, int pageSize, PaperSearchType searchType, PaperFilterType paperFilterType , OrderColType orderColType = OrderColType.None, OrderBy orderBy = OrderBy.None, string searchText = "", Dictionary<PaperSearchType, string> combineOptions = null)
        {
            // GetPaperList returns "" on an HTTP error or an exception, so both cases end here as
            // a null result.
            string webData = GetPaperList(type, pageNumber, pageSize, searchType,  paperFilterType, orderColType, orderBy, searchText, combineOptions);

            if (String.IsNullOrWhiteSpace(webData))
            {
                return null;
            }
            else
            {
                try
                {
                    JObject jsonData = JObject.Parse(webData);
                    // If the reply has no resultCode key, the indexer yields null and ToString
                    // throws; the catch below turns that into a null result as well.
                    string resultCode = jsonData["resultCode"].ToString();
                    if (!resultCode.Equals("SUCCESS"))
                    {
                        Logger.Error(jsonData["message"].ToString());
                        return null;
                    }
                    // Only the "result" subtree is turned into the PaperResult; the envelope
                    // holding resultCode and message is dropped.
                    return JsonConvert.DeserializeObject<PaperResult>(jsonData["result"].ToString());
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the GET query for one page of a memo box and returns the raw response body, or ""
        /// on an HTTP error or an exception. Page, page_size and reset=Y are always sent. Filter,
        /// order column and direction are sent only when they are not None.
        /// </summary>
        private string GetPaperList(PaperType type, int pageNumber, int pageSize, PaperSearchType searchType,  PaperFilterType paperFilterType, OrderColType orderColType = OrderColType.None,OrderBy orderBy = OrderBy.None,string searchText = "", Dictionary<PaperSearchType, string> combineOptions = null) 
        {
            string webData = "";

            try
            {
                RestRequest request = new RestRequest(ListUpResource, Method.GET);
                Paper.FillDefaultParams(request);
                Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                request.AddParameter("memo_box_name", ParseTypeToParameterName(type));

                request.AddParameter("page", pageNumber);
                request.AddParameter("page_size", pageSize);
                request.AddParameter("reset", "Y");

                if (paperFilterType != PaperFilterType.None)
                {
                    request.AddParameter("searchtype",  ParseTypeToParameterName(paperFilterType));
                }

                if(orderColType != OrderColType.None)
                {
                    request.AddParameter("orderby_col", ParseTypeToParameterName(orderColType));
                }

                if(orderBy != OrderBy.None)
                {
                    // The direction is sent as the enum member's name in lower case.
                    request.AddParameter("orderby_type", orderBy.ToString().ToLower());
                }

                // Search parameters are added only when the text is not blank. All sends
                // like_type=or and repeats the text in all four search fields. Any other type
                // sends like_type=and plus that one field; for example, Title with "report" gives
                // like_type=and&searchTitle=report.
                if (!String.IsNullOrWhiteSpace(searchText))
                {
                    if(searchType == PaperSearchType.All)
                    {
                        request.AddParameter(ParseTypeToParameterName(searchType), "or");
                        request.AddParameter("searchSender", searchText);
                        request.AddParameter("searchReceiver", searchText);
                        request.AddParameter("searchTitle", searchText);
                        request.AddParameter("searchContent", searchText);
                    }
                    else
                    {
                        request.AddParameter(ParseTypeToParameterName(PaperSearchType.All), "and");
                        request.AddParameter(ParseTypeToParameterName(searchType), searchText);
                    }
                }

                // Combined options are appended even when searchText is blank. Each entry with a
                // non-blank value goes under the parameter name of its key, and entries with blank
                // values are skipped.
                if (combineOptions != null)
                {
                    foreach (KeyValuePair<PaperSearchType, string> searchOption in combineOptions)
                    {
                        if (!String.IsNullOrWhiteSpace(searchOption.Value))
                        {
                            request.AddParameter(ParseTypeToParameterName(searchOption.Key), searchOption.Value);
                        }
                    }
                }

                IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);
                if (!HttpUtils.IsHttpError(response))
                {
                    webData = response.Content;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return webData;

        }
        
        
        /// <summary>
        /// 전자쪽지 읽기
        /// </summary>
        /// <param name="paperNoArray"></param>
        public void ReadPapersAsync(string[] paperNoArray)
        {
            // Sends a PUT on the list path with the comma-joined memo numbers. The body is stored
            // but never inspected, and errors are only logged, so the caller cannot tell whether
            // the server accepted the change.
            string webData = "";
            try
            {
                RestRequest request = new RestRequest(ListUpResource, Method.PUT);
                Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                Paper.FillDefaultParams(request);

                request.AddParameter("memo_nos",string.Join(",", paperNoArray));
                IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);
                //응답데이터에 따른 결과 수행
                if (!HttpUtils.IsHttpError(response))
                {
                    webData = response.Content;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Copies the rest of a stream into a byte array in chunks of up to 1024 bytes, writing
        /// only the count each Read returns. A 2500-byte body might arrive as 1024, 1024 and 452
        /// bytes, and a Read returning 0 ends the loop. It returns null if reading throws.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            try
            {
                int bufferSize = 1024;
                byte[] buffer = new byte[bufferSize];
                using (MemoryStream ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();
                }
            }catch(Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }

        /// <summary>
        /// 전자쪽지 첨부파일 다운로드
        /// </summary>
        /// <param name="memoNo"></param>
        /// <param name="fileNo"></param>
        /// <param name="isAllFile"></param>
        /// <returns></returns>
        public Task<FileParameter> DownLoadAttachFileAsync(string memoNo, string fileNo, bool isAllFile)
        {
            // Runs on a task and posts a multipart form with encrypted credentials. It uses
            // "web/memo/filedown" for one file, or "web/memo/zip_filedown" for all of a memo's
            // files, in which case file_no is sent as a single space. The task result is null on
            // any exception.
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {

                    Cryptor cryptor = new Cryptor();
                    string key = cryptor.CreateIV(32);
                    string wpfKey = cryptor.Encrypt256(Auth.Instance().Authkey);
                    string wpfId = cryptor.Encrypt256(Auth.Instance().OnlyId);
                    string wpfDomain = cryptor.Encrypt256(Auth.Instance().Domain);
                    string group = "";
                    if (Auth.Instance().Ishid)
                    {
                        group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
                    }

                    string resourcePath = "web/memo/filedown";
                    if (isAllFile)
                    {
                        fileNo = " ";
                        resourcePath = "web/memo/zip_filedown";
                    }

                    Dictionary<string, object> _params = new Dictionary<string, object>();

                    _params.Add("is_utf8_filename", 1);
                    _params.Add("memo_no", memoNo);
                    _params.Add("file_no", fileNo);

                    _params.Add("key_type", "v2");
                    _params.Add("user_id", wpfId);
                    _params.Add("auth_key", wpfKey);
                    _params.Add("domain", wpfDomain);
                    _params.Add("group", group);
                    _params.Add("windowkey", " ");
                    _params.Add("key", key);

                    string contentType = "Someone";
                    HttpWebResponse response = FormUpload.MultipartFormDataPost(BaseUrl + resourcePath, contentType, _params);
                    string fileType = response.ContentEncoding;
                    string downloadHeader = response.Headers.Get("Content-Disposition");
                    downloadHeader = WebUtility.UrlDecode(downloadHeader);

                    // The name is the part after the first '=', with quotes removed. For example,
                    // attachment; filename="a%20b.txt" decodes to attachment; filename="a b.txt"
                    // and yields a b.txt. If the header is missing, Split is called on null,
                    // throws, and the task returns null.
                    string filename = downloadHeader.Split('=')[1].Replace("\"", "");
                    Stream dataStream = response.GetResponseStream();
                    // The whole body is buffered in memory; if ReadFully fails it returns null,
                    // and a FileParameter with null bytes is still returned.
                    byte[] bytes = ReadFully(dataStream);

                    return new FileParameter(bytes, filename);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                return null;

            });

        }

        /// <summary>
        /// 첨부파일 취소
        /// </summary>
        /// <param name="uploadSerial"></param>
        public void CancelFileAttachAsync(string uploadSerial, string attachNumber, long size) 
        {

            // Sends a DELETE to "memo/file/{attachNumber}" with upload_serial and the encrypted
            // credentials in a form body. Only JSON parsing is wrapped in try/catch, so network
            // errors and error statuses from GetResponse reach the caller as exceptions.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(BaseUrl + "memo/file/" + attachNumber);

            //인증키 생성을 위한 Random String
            Cryptor cryptor = new Cryptor();
            string key = cryptor.CreateIV(32);

            string wpfKey = cryptor.Encrypt256(Auth.Instance().Authkey);
            string wpfId = cryptor.Encrypt256(Auth.Instance().OnlyId);
            string wpfDomain = cryptor.Encrypt256(Auth.Instance().Domain);
            string group = "";
            if (Auth.Instance().Ishid)
            {
                group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
            }


            StringBuilder postData = new StringBuilder();
            postData.Append("upload_serial=" + uploadSerial + "&");
            postData.Append("key_type=v2&");
            // The Base64 values are escaped: a form decoder reads a bare '+' as a space.
            postData.Append("user_id=" + Uri.EscapeDataString(wpfId) + "&");
            postData.Append("auth_key=" + Uri.EscapeDataString(wpfKey) + "&");
            postData.Append("domain=" + Uri.EscapeDataString(wpfDomain) + "&");
            postData.Append("group=" + Uri.EscapeDataString(group) + "&");
            postData.Append("key=" + key);

            //DELETE 요청을 위한 접속방식, 컨텐츠 타입, 데이터 설정
            req.Method = "DELETE";
            req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
            req.Timeout = 30000;
            byte[] sendData = UTF8Encoding.UTF8.GetBytes(postData.ToString());
            req.ContentLength = sendData.Length;

            //요청사항 Stream 추가
            using (Stream sendStream = req.GetRequestStream())
            {
                sendStream.Write(sendData, 0, sendData.Length);
            }

            //보낸 결과 Stream 수집
            string webData = string.Empty;
            using (WebResponse res = req.GetResponse())
            {
                Stream ReceiveStream = res.GetResponseStream();
                using (StreamReader sr = new StreamReader(ReceiveStream))
                {
                    webData = sr.ReadToEnd();
                }
            }

            //수집된 데이터 파싱
            try
            {
                // The parsed result is discarded; a non-JSON reply is logged and the method
                // returns normally.
                JObject o = JObject.Parse(webData);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return;
            }
        }

        /// <summary>
        /// File 일련번호 요청 - 작성화면에서 작성시 한번만 호출
        /// </summary>
        /// <returns></returns>
        public Task<string> GetSerialNumberForFileAsync()
        {
            // Returns the raw response body unparsed, so the caller must extract the serial
            // itself. An HTTP error or an exception gives "".
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                string webData = "";

                try
                {
                    RestRequest request = new RestRequest(GetSerialNumberResource, Method.GET);
                    Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                    Paper.FillDefaultParams(request);
                    IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);
                    if (!HttpUtils.IsHttpError(response))
                    {
                        return webData = response.Content;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                return "";
            });
        }

        /// <summary>
        /// Runs LoadPaperList on a task with no combined search options; the task result is null
        /// whenever loading or parsing fails.
        /// </summary>
        public Task<PaperResult> GetPaperListAsync(PaperType paperType, int pageNumber, int pageSize, PaperSearchType searchType, PaperFilterType paperFilterType, OrderColType orderColType, OrderBy orderBy, string searchText)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                return LoadPaperList(paperType, pageNumber, pageSize, searchType, paperFilterType, orderColType, orderBy, searchText);
            });
        }

        //첨부파일 전송
        public Task<string> RequestAttachFileAsync(byte[] binary, string uploadSerial, string fileName)
        {
            // Rejects a null or empty byte array with "" before any request is built.
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (binary == null)
                {
                    return "";
                }
                if (binary.Length < 1)
                {
                    return "";
                }
                string webData = "";

                try
                {
                    RestRequest request = new RestRequest(RequestAttachFileResource, Method.POST);
                    request.AddHeader("Content-Type", "multipart/form-data");
                    request.AddHeader("Accept", "application/json");
                    Paper.FillDefaultParams(request);
                    // The bytes travel as a file part named "upload" with the MIME type
                    // application/x-gzip, whatever the file name says.
                    request.AddFileBytes("upload", binary, fileName, "application/x-gzip");
                    request.AddParameter("upload_serial", uploadSerial);

                    IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);

                    if (!HttpUtils.IsHttpError(response))
                    {
                        webData = response.Content;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                // Returns the raw server reply, or "" after an HTTP error or an exception; it is
                // not parsed here.
                return webData;
            });
        }

        /// <summary>
        /// 페이퍼 보내기
        /// </summary>
        public Task<JObject> SendPaperAsync(string subject, string content, string uploadSerial, string[] receiverNumbers)
        {
            // There is no try/catch here. A network error, a null receiverNumbers (string.Join
            // throws ArgumentNullException) or a non-JSON reply faults the returned task instead
            // of producing null; only an HTTP error status yields null.
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (string.IsNullOrEmpty(content)) content = "";

                RestRequest request = new RestRequest(SendResource, Method.POST);
                Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                Paper.FillDefaultParams(request);
                request.AddParameter("subject", subject);
                request.AddParameter("content", content);
                request.AddParameter("receiver_no", string.Join(",", receiverNumbers));

                // A blank serial is left out entirely, so a memo without attachments sends no
                // upload_serial parameter.
                if (!string.IsNullOrWhiteSpace(uploadSerial))
                {
                    request.AddParameter("upload_serial", uploadSerial);
                }               

                IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);
                if (!HttpUtils.IsHttpError(response))
                {
                    return JObject.Parse(response.Content);
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread with no try/catch, so exceptions propagate.
        /// Unlike CancelFileAttachAsync, the attach number is sent as a parameter on "memo/file"
        /// rather than in the path. The response is read but not inspected.
        /// </summary>
        public void DeleteTempAttachFileAsync(string uploadSerial, string attachNumber)
        {
            RestRequest request = new RestRequest(RequestAttachFileResource, Method.DELETE);
            Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
            Paper.FillDefaultParams(request);
            request.AddParameter("upload_serial", uploadSerial);
            request.AddParameter("attach_no", attachNumber);

            string webData = "";
            IRestResponse response = HttpUtils.HttpReqest(BaseUrl, request);
            if (!HttpUtils.IsHttpError(response))
            {
                webData = response.Content;
            }
        }

        /// <summary>
        /// A resultCode other than SUCCESS is logged, but deserialization of "result" is still
        /// attempted. If "result" is not a JSON object, the cast throws InvalidCastException and
        /// the task returns null. That is the only exception caught, so a parse failure of the body
        /// faults the task.
        /// </summary>
        public Task<Paper> DetailPaperAsync(string paperNo)
        {
            return Task<Paper>.Factory.StartNew(() =>
            {
                RestRequest request = new RestRequest("memo/" + paperNo, Method.GET);
                Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                Paper.FillDefaultParams(request);

                string webData = "";
                IRestResponse response = Messenger.Commons.HttpUtils.HttpReqest(BaseUrl, request);
                if (!Messenger.Commons.HttpUtils.IsHttpError(response))
                {
                    webData = response.Content;
                    JObject detailInfoJson = JObject.Parse(webData);
                    var resultCode = detailInfoJson.Value<string>("resultCode");
                    if (resultCode != null && !resultCode.Equals("SUCCESS"))
                    {
                        Logger.Error(detailInfoJson.Value<string>("message"));
                    }
                    try
                    {
                        JObject jsn = (JObject)detailInfoJson["result"];
                        return JsonConvert.DeserializeObject<Paper>(jsn.ToString());
                    }
                    catch(InvalidCastException)
                    {
                        Logger.Error(detailInfoJson.Value<string>("message"));
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Accepts yn only as Y or N in any case and upper-cases it, so "y" is sent as star=Y; any
        /// other value, or a blank one, returns without a request. Runs synchronously with no
        /// try/catch, and a non-SUCCESS resultCode is only logged.
        /// </summary>
        public void StampImportantPaperAsync(string paperNo, string yn)
        {
            if (String.IsNullOrWhiteSpace(yn))
            {
                return;
            }
            else
            {
                if (!yn.ToUpper().Equals("Y") && !yn.ToUpper().Equals("N"))
                {
                    return;
                }
                else
                {
                    RestRequest request = new RestRequest("memo/" + paperNo, Method.PUT);
                    Paper.SetContentType(request, "application/x-www-form-urlencoded; charset=UTF-8");
                    Paper.FillDefaultParams(request);
                    request.AddParameter("star", yn.ToUpper());

                    string webData = "";
                    IRestResponse response = Messenger.Commons.HttpUtils.HttpReqest(BaseUrl, request);
                    if (!Messenger.Commons.HttpUtils.IsHttpError(response))
                    {
                        webData = response.Content;
                        JObject jo = JObject.Parse(webData);
                        var resultCode = jo.Value<string>("resultCode");
                        if (!resultCode.Equals("SUCCESS"))
                        {
                            Logger.Error(jo.Value<string>("message"));
                        }
                    }
                }
            }
        }

        public Task<JObject> RequestBackup(string userEmailId, string userEmailDomain, PaperType ctype, bool modifyBasicEmail, BackupPeriodType period, string startDate, string endDate)
        {         
            // 문자열로 변환
            var modifyBasicEmailParameter = modifyBasicEmail ? "T" : "N";
            // The flags are sent as letters: modify_basic_email is "T" or "N", and all is "Y" only
            // for BackupPeriodType.All.
            var periodParameter = period == BackupPeriodType.All ? "Y" : "N";

            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    RestRequest request = new RestRequest("memo/backup", Method.POST);
                    Paper.FillDefaultParams(request);
                    request.AddParameter("user_email_id", userEmailId);
                    request.AddParameter("user_email_domain", userEmailDomain);
                    request.AddParameter("c_type", ParseTypeToParameterName(ctype));
                    request.AddParameter("modify_basic_email", modifyBasicEmailParameter);
                    request.AddParameter("all", periodParameter);

                    // Start and end dates are sent only for a selected period, passed on exactly
                    // as the caller formatted them.
                    if (period == BackupPeriodType.Select) // 기간 타입 : 기간 선택
                    {
                        request.AddParameter("start_date", startDate);
                        request.AddParameter("end_date", endDate);
                    }

                    // .Result blocks this task's worker thread until the async request finishes; a
                    // faulted request throws here and is logged by the catch below, which returns
                    // null.
                    IRestResponse response = HttpUtils.HttpRequestAsync(BaseUrl, request).Result;
                    if (!HttpUtils.IsHttpError(response))
                    {
                        return JObject.Parse(response.Content);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }                    
                    return null;
            });
        }

        /// <summary>
        /// Runs synchronously and blocks the caller's thread on .Result. It returns the list under
        /// result.data only when message is exactly "success"; any other message, an HTTP error or
        /// an exception gives null.
        /// </summary>
        public List<BackupFileInfo> GetBackupFileInfo(PaperType ctype)
        {
            try
            {
                RestRequest request = new RestRequest("memo/backup", Method.GET);
                Paper.FillDefaultParams(request);
                request.AddParameter("c_type", ParseTypeToParameterName(ctype));

                IRestResponse response = HttpUtils.HttpRequestAsync(BaseUrl, request).Result;
                if (!HttpUtils.IsHttpError(response))
                {
                    var jsonResult = JObject.Parse(response.Content);

                    // 리스트에 result > data 가 있을때 결과를 리스트를 반환한다.
                    if (jsonResult["message"].ToString() == "success")
                    {
                        return JsonConvert.DeserializeObject<List<BackupFileInfo>>(jsonResult["result"]["data"].ToString());
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }

            return null;
        }
        
        /// <summary>
        /// Downloads straight to the given file path using the fixed backup URL and a fixed
        /// User-Agent header, with no auth parameters. Nothing is caught, so network and file
        /// errors reach the caller.
        /// </summary>
        public void DownloadBackupFileUsingDialog(string bakcupFileSerial, string saveFileName)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 6.2; WOW64; Trident/7.0; .NET4.0C; .NET4.0E; .NET CLR 2.0.50727; .NET CLR 3.0.30729; .NET CLR 3.5.30729)");
                client.DownloadFile(BackupFileDownloadUrl + bakcupFileSerial, saveFileName);
            }
        }

        /// <summary>
        /// Sends a DELETE to "memo/backup/{backupInfoNumber}" with a hand-built form body. It
        /// returns the parsed reply, or null on a parse error or any other exception.
        /// </summary>
        public JObject ExpireBackup(string backupInfoNumber)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(BaseUrl + "memo/backup/" + backupInfoNumber);

                //인증키 생성을 위한 Random String
                Cryptor cryptor = new Cryptor();
                string key = cryptor.CreateIV(32);

                string wpfKey = cryptor.Encrypt256(Auth.Instance().Authkey);
                string wpfId = cryptor.Encrypt256(Auth.Instance().OnlyId);
                string wpfDomain = cryptor.Encrypt256(Auth.Instance().Domain);
                string group = "";
                if (Auth.Instance().Ishid)
                {
                    group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
                }                

                int id;
                // A number that is not an int, such as "17a", returns null before any request body
                // is written or sent; "17" passes. The parsed value itself is not used, and the
                // original string goes into the body.
                if (!int.TryParse(backupInfoNumber, out id))
                {
                    return null;
                }

                StringBuilder postData = new StringBuilder();
                postData.Append("backup_info_no=" + backupInfoNumber + "&");
                postData.Append("key_type=v2&");
                // The Base64 values are escaped: a form decoder reads a bare '+' as a space.
                postData.Append("user_id=" + Uri.EscapeDataString(wpfId) + "&");
                postData.Append("auth_key=" + Uri.EscapeDataString(wpfKey) + "&");
                postData.Append("domain=" + Uri.EscapeDataString(wpfDomain) + "&");
                postData.Append("group=" + Uri.EscapeDataString(group) + "&");
                postData.Append("key=" + key);

                //DELETE 요청을 위한 접속방식, 컨텐츠 타입, 데이터 설정
                req.Method = "DELETE";
                req.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                req.Timeout = 30000;
                byte[] sendData = UTF8Encoding.UTF8.GetBytes(postData.ToString());
                req.ContentLength = sendData.Length;

                //요청사항 Stream 추가
                using (Stream sendStream = req.GetRequestStream())
                {
                    sendStream.Write(sendData, 0, sendData.Length);
                }

                string webData = string.Empty;
                //보낸 결과 Stream 수집
                using (WebResponse res = req.GetResponse())
                {
                    Stream ReceiveStream = res.GetResponseStream();
                    using (StreamReader sr = new StreamReader(ReceiveStream))
                    {
                        webData = sr.ReadToEnd();
                    }
                }

                //수집된 데이터 파싱
                try
                {
                    return JObject.Parse(webData);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                
                return null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Toss로 전달받은 File 일련번호 요청 - 작성화면에서 작성시 한번만 호출
        /// </summary>
        /// <returns></returns>
        public Task<UploadInfo> GetSerialNumberForTossAsync(string mcNo)
        {
            // Sends a GET to "memo/{mcNo}/forward" and turns its "result" subtree into an
            // UploadInfo without checking resultCode. A reply with no "result" throws inside the
            // try and becomes a null task result.
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    RestRequest request = new RestRequest("memo/" + mcNo + "/forward", Method.GET);
                    Paper.FillDefaultParams(request);

                    IRestResponse response = HttpUtils.HttpRequestAsync(BaseUrl, request).Result;
                    if (!HttpUtils.IsHttpError(response))
                    {
                        var jsonResult = JObject.Parse(response.Content);
                        return JsonConvert.DeserializeObject<UploadInfo>(jsonResult["result"].ToString());
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                return null;
            });
        }

        /// <summary>
        /// Returns the whole parsed reply for one backup entry without checking resultCode or
        /// message, so the caller must inspect it. It is null on an HTTP error or an exception.
        /// </summary>
        public Task<JObject> CheckPaperBackup(string backupInfoNo, PaperType ctype)
        {
            return System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    RestRequest request = new RestRequest("memo/backup/" + backupInfoNo, Method.GET);
                    Paper.FillDefaultParams(request);
                    request.AddParameter("c_type", ParseTypeToParameterName(ctype));
                    IRestResponse response = HttpUtils.HttpRequestAsync(BaseUrl, request).Result;
                    if (!HttpUtils.IsHttpError(response))
                    {
                        return JObject.Parse(response.Content);
                    }
                }
                catch(Exception e)
                {
                    Logger.Error(e); 
                }


                return null;
            });
            
        }

        #endregion

        #region 2.2.0 추가 인터페이스
        /// <summary>
        /// 리스트 조회
        /// </summary>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public Task<PaperResult> GetPaperListAsync(SearchOption searchOption)
        {   
            // Unpacks the option object and, unlike the older overload, passes CombineSearch on; a
            // null searchOption throws inside the task and faults it.
            return Task<PaperResult>.Factory.StartNew(()=>
            {
                return LoadPaperList(searchOption.PaperType, searchOption.PageNumber, searchOption.PageSize, searchOption.PaperSearchType, searchOption.PaperFilterType, searchOption.OrderColType, searchOption.OrderBy, searchOption.SearchText , searchOption.CombineSearch);
            });

        }
        #endregion

        public Task<ReadReceiptsResponse> GetReadReceiptsAsync(string memoNo)
        {
           // Unlike the other readers, this deserializes the entire response body, envelope
           // included, into ReadReceiptsResponse rather than just its "result" subtree. It returns
           // null on an HTTP error or an exception.
           return Task<ReadReceiptsResponse>.Factory.StartNew(() =>
           {
               try
               {
                   RestRequest request = new RestRequest("memo/" + memoNo + "/read-receipts", Method.GET);
                   Paper.FillDefaultParams(request);                   

                   IRestResponse response = HttpUtils.HttpRequestAsync(BaseUrl, request).Result;
                   if (!HttpUtils.IsHttpError(response))
                   {
                       return JsonConvert.DeserializeObject<ReadReceiptsResponse>(response.Content);
                   }
               }
               catch (Exception e)
               {
                   Logger.Error(e);
               }

               return null;
           });
        }
    }

    /// <summary>
    /// Carries every list query setting for GetPaperListAsync(SearchOption). None values for
    /// filter, order column and direction are left out of the query, a null CombineSearch adds
    /// nothing, and SearchText applies only when it is not blank.
    /// </summary>
    public class SearchOption
    {
        /// <summary>
        /// 쪽지 리스트 타입 (받은쪽지 / 보낸쪽지)
        /// </summary>
        public PaperType PaperType { get; set; }
          
        /// <summary>
        /// 페이지번호
        /// </summary>
        public int PageNumber { get; set; }
          
        /// <summary>
        /// 페이지당 게시물 조회 개수
        /// </summary>
        public int PageSize { get; set; }
          
        /// <summary>
        /// 검색구분
        /// </summary>
        public PaperSearchType PaperSearchType { get; set; }

        /// <summary>
        /// 카테고리 선택
        /// </summary>
        public PaperFilterType PaperFilterType { get; set; }
           
        /// <summary>
        /// 정렬구분
        /// </summary>
        public OrderColType OrderColType { get; set; }
          
        /// <summary>
        /// 내림차/오름차
        /// </summary>
        public OrderBy OrderBy { get; set; }
          
        /// <summary>
        /// 검색어
        /// </summary>
        public string SearchText { get; set; }
          
        /// <summary>
        /// 복합검색 옵션
        /// </summary>
        public Dictionary<PaperSearchType, string> CombineSearch { get; set; }
    }
}
