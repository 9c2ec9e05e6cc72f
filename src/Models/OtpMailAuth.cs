using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using Messenger.Commons;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton that asks the server to mail a new one-time sign-in code. It runs while the
    /// sign-in waits for the code, so there is no userSeq or access token yet: the user is named
    /// by the ID and domain that Auth stored for the OTP sign-in.
    /// </summary>
    public class OtpMailAuth
    {
        private const string OtpMailPath = "/message/msgrpc/OtpMail";

        private OtpMailAuth() { }

        public static OtpMailAuth Instance()
        {
            return Singleton<OtpMailAuth>.Instance;
        }

        /// <summary>
        /// The server's message for the last request, shown to the user. Without one, a local
        /// text for success or failure.
        /// </summary>
        public string ResponseMessage { get; private set; }

        /// <summary>
        /// Sends the request on a BackgroundWorker; the handler gets a NetResult with
        /// Protocol.OTPMAILAUTH in e.Result.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync();
        }

        #region thread

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            string server = Prefix.Instance().GetData("msgrpclink");

            RestClient client = new RestClient(server);
            RestRequest request = new RestRequest(OtpMailPath, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            JObject body = new JObject();
            body.Add(new JProperty("user_id", Auth.Instance().OnlyId));
            body.Add(new JProperty("domain", Auth.Instance().Domain));
            request.AddParameter("params", body);

            try
            {
                IRestResponse response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    string message = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                JObject jObject = JObject.Parse(response.Content);
                string code = jObject["code"].ToString();
                string mesg = jObject.Value<string>("mesg");

                if (code.Equals("0000"))
                {
                    ResponseMessage = String.IsNullOrEmpty(mesg) ? ResourceText("STR_OTP_MAILSENT") : mesg;
                    e.Result = new NetResult(Protocol.OTPMAILAUTH, NetStatus.SUCCESS, null);
                }
                else
                {
                    Logger.Error("OtpMailAuth ErrorCode : " + code);
                    ResponseMessage = String.IsNullOrEmpty(mesg) ? ResourceText("STR_OTP_MAILFAIL") : mesg;
                    e.Result = new NetResult(Protocol.OTPMAILAUTH, NetStatus.ERROR, null);
                }
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
                ResponseMessage = ResourceText("STR_OTP_MAILFAIL");
                e.Result = new NetResult(Protocol.OTPMAILAUTH, NetStatus.ERROR, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                ResponseMessage = ResourceText("STR_OTP_MAILFAIL");
                e.Result = new NetResult(Protocol.OTPMAILAUTH, NetStatus.ERROR, null);
            }
        }

        #endregion thread

        private static string ResourceText(string key)
        {
            return Application.Current.FindResource(key).ToString();
        }
    }
}
