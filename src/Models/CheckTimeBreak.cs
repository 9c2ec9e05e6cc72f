/*
 * Sends a commute check (work on or work off) to a time-check web service and keeps the parsed
 * reply in one shared instance reached through Instance(). Callers either call GetDataSync on
 * their own thread or call GetData, which runs GetDataSync on a BackgroundWorker and passes the
 * NetResult to the caller's completion handler as e.Result. The reply fields live in instance
 * state, not in the NetResult, so a handler reads them from Instance() after completion.
 * InitCheckTimeBreak clears them between calls. The auth key, group, user, type and time values
 * are encrypted by a fresh Cryptor per call, and its generated IV is sent as key.
 */
using System;
using System.ComponentModel;
using RestSharp;
using Messenger.Networks;
using Messenger.ViewModels;
using Messenger.Commons;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;


namespace Messenger.Models
{
    public class CheckTimeBreak
    {
        private string _result;
        private string _resultCode;
        private string _message;

        private string _firstCheck;
        private string _logoutCheck;
        private string _time;
        private string _date;

        /// <summary>
        /// Starts as WorkOff. GetData overwrites it unless bRepeat is set, and DoWork always sends
        /// whatever value is stored here.
        /// </summary>
        private CommuteStatus _commuteStatus = Messenger.Models.CommuteStatus.WorkOff;

        /// <summary>
        /// Private, so outside code goes through Instance().
        /// </summary>
        private CheckTimeBreak() { }

        /// <summary>
        /// Clears the reply fields to null, so any field a later reply does not set reads null
        /// instead of an earlier reply's value. CommuteStatus is left as it is.
        /// </summary>
        public void InitCheckTimeBreak()
        {
            Result = null;
            ResultCode = null;
            Message = null;

            FirstCheck = null;
            LogoutCheck = null;
            Time = null;
            Date = null;
        }
        public CommuteStatus CommuteStatus
        {
            get { return _commuteStatus; }
            set { _commuteStatus = value; }
        }
        public string Result
        {
            get { return _result; }
            set { _result = value; }
        }
        public string ResultCode
        {
            get { return _resultCode; }
            set { _resultCode = value; }
        }
        public string Message 
        {
            get { return _message; }
            set { _message = value; }
        }
        public string FirstCheck
        {
            get { return _firstCheck; }
            set { _firstCheck = value; }
        }
        public string LogoutCheck
        {
            get { return _logoutCheck; }
            set { _logoutCheck = value; }
        }
        public string Time
        {
            get { return _time; }
            set { _time = value; }
        }
        public string Date
        {
            get { return _date; }
            set { _date = value; }
        }

        #region Socket

        /// <summary>
        /// With bRepeat true the stored CommuteStatus is kept and the commuteStatus argument is
        /// ignored, so a retry resends the previous status. The timestamp travels as the worker
        /// argument, and a new worker is created for each call.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler, CommuteStatus commuteStatus, bool bRepeat = false, DateTime? timeStamp = null)
        {
            if (!bRepeat)
            {
                this.CommuteStatus = commuteStatus;
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(timeStamp);
        }

        /// <summary>
        /// Returns NO_ERROR whenever a reply body was parsed, including 403 and 500 replies. It
        /// returns ERROR for transport failures, other status codes or parse errors. The reply data
        /// is written to the instance fields, not returned.
        /// </summary>
        public NetResult GetDataSync(CommuteStatus commuteStatus, int timeOut = Int32.MinValue, DateTime? timeStamp = null)
        {
            Logger.Info("Call CheckTimeBreak");
            var request = new RestRequest("/v2/messenger", Method.POST);
            request.AddHeader("X-APP-ID", "messenger");
            request.AddHeader("Content-Type", "application/json");

            var ws = "https://timecheck-api.example";

            // When Ishid is set, the selected group id is sent as domain; otherwise the login
            // domain is sent.
            var group = Auth.Instance().Ishid ? Office.Instance().SelectedGroupId() : Auth.Instance().Domain;
            var userId = Auth.Instance().OnlyId;

            var client = new RestClient(ws);

            #region new param
            Cryptor cryptor = new Cryptor();
            var IV = cryptor.CreateIV(32);
            var authKey = cryptor.Encrypt256(Auth.Instance().Authkey);
            var domain = cryptor.Encrypt256(group);
            var id = cryptor.Encrypt256(userId);
            // Only WorkOn maps to "1"; every other status, including WorkOff, is sent as "2".
            var type = commuteStatus == CommuteStatus.WorkOn ?
                        cryptor.Encrypt256("1") : cryptor.Encrypt256("2");
            var now = DateTime.Now;
            // wt and date come from the same instant: timeStamp when given, otherwise the current
            // local time, formatted as "yyyy-MM-dd HH:mm:ss" and "yyyy-MM-dd".
            var wt = timeStamp != null ? cryptor.Encrypt256(((DateTime)timeStamp).ToString("yyyy-MM-dd HH:mm:ss")) : cryptor.Encrypt256(now.ToString("yyyy-MM-dd HH:mm:ss"));
            var date = timeStamp != null ? cryptor.Encrypt256(((DateTime)timeStamp).ToString("yyyy-MM-dd")) : cryptor.Encrypt256(now.ToString("yyyy-MM-dd"));

            request.AddParameter("key", IV);
            request.AddParameter("auth_key", authKey);
            request.AddParameter("domain", domain);
            request.AddParameter("user_id", id);
            request.AddParameter("type", type);
            request.AddParameter("wt", wt);
            request.AddParameter("date", date);
            request.AddParameter("key_type", "v2");
            #endregion

            // Int32.MinValue is the "not given" marker, so any other value, even zero or negative,
            // is set as the timeout.
            if (timeOut != Int32.MinValue) request.Timeout = timeOut;

            try
            {
                IRestResponse response = client.Execute(request);

                // 403 and 500 replies are parsed for status and result.code, stored in Result and
                // ResultCode, and reported as NO_ERROR, so the caller must inspect ResultCode to
                // tell them apart. Message and the check fields keep their earlier values. A body
                // that is not JSON or lacks result.code throws and ends as ERROR.
                if (response.StatusCode == System.Net.HttpStatusCode.Forbidden ||
                    response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    JObject returnJson = JObject.Parse(response.Content);
                    int returnCode = (int)returnJson["result"]["code"];

                    _result = (string)returnJson["status"];
                    _resultCode = returnCode.ToString();

                    return new NetResult(Protocol.CHECKTIMEBREAK, NetStatus.NO_ERROR, null); ;
                }
                else
                {
                    // Any other non-200 reply or transport failure becomes an
                    // ApplicationException, so the catch blocks log it and return ERROR.
                    if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != System.Net.HttpStatusCode.OK || response.ErrorException != null)
                    {
                        string restError = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                        throw new ApplicationException(restError, response.ErrorException);
                    }

                    JObject root = JObject.Parse(response.Content);
                    Logger.Info("CheckTimeBreak Recieved");
                    // A missing message or status becomes an empty string, so Result is not null
                    // after a parsed 200 reply.
                    string message = root.Value<string>("message") ?? "";
                    string status = root.Value<string>("status") ?? "";
                    _result = status;
                    _message = message;

                    JObject resultJo = root.Value<JObject>("result");

                    // The check fields change only on a SUCCESS status that carries a result
                    // object. Otherwise they keep what an earlier reply or InitCheckTimeBreak
                    // left.
                    if (status.Equals("SUCCESS") && resultJo != null)
                    {
                        _firstCheck = resultJo.Value<string>("first_check") ?? "";
                        _logoutCheck = resultJo.Value<string>("logout_check") ?? "";
                        _time = resultJo.Value<string>("time") ?? "";
                        _date = resultJo.Value<string>("date") ?? "";
                    }

                    return new NetResult(Protocol.CHECKTIMEBREAK, NetStatus.NO_ERROR, null); ;
                }
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
                return new NetResult(Protocol.CHECKTIMEBREAK, NetStatus.ERROR, null); ;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                return new NetResult(Protocol.CHECKTIMEBREAK, NetStatus.ERROR, null); ;
            }
        }

        #endregion

        #region subMethod

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // This reads the stored CommuteStatus and takes the optional timestamp from
            // e.Argument.
            e.Result = GetDataSync(this.CommuteStatus, Int32.MinValue, (DateTime?)e.Argument);
        }

        #endregion
        #region InitInstance

        /// <summary>
        /// Returns the one shared instance, so every caller and worker reads and writes the same
        /// fields.
        /// </summary>
        public static CheckTimeBreak Instance()
        {
            return Singleton<CheckTimeBreak>.Instance;
        }
        #endregion
    }
}
