using System;
using System.ComponentModel;
using System.Net;
using Messenger.Commons;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton holding the unread paper and mail counts as decimal text. Both start at "0"
    /// until the first GetData reply; CompleateEvent is raised after each reply that updated them.
    /// </summary>
    public class Count
    {
        private const string CountPath = "/message/msgrpc/Count";

        private Count()
        {
            PaperCnt = "0";
            MailCnt = "0";
        }

        public static Count Instance()
        {
            return Singleton<Count>.Instance;
        }

        public string PaperCnt { get; set; }
        public string MailCnt { get; set; }

        public event EventHandler CompleateEvent;

        /// <summary>
        /// Reads both counts from the server, then raises CompleateEvent.
        /// </summary>
        public void GetData()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        #region thread

        /// <summary>
        /// e.Result is true when both counts were stored. On failure the counts keep their
        /// previous values.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            string server = Prefix.Instance().GetData("msgrpclink");

            RestClient client = new RestClient(server);
            RestRequest request = new RestRequest(CountPath, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            JObject body = new JObject();
            body.Add(new JProperty("userSeq", Auth.Instance().UserSeq));
            body.Add(new JProperty("access_token", Auth.Instance().Authkey));
            request.AddParameter("params", body);

            e.Result = false;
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
                if (code.Equals("0000"))
                {
                    // Both are read as integers first, so the stored text is always a decimal
                    // number that the badge code can parse.
                    JToken result = jObject["result"];
                    int paperCnt = (int)result["paper_cnt"];
                    int mailCnt = (int)result["mail_cnt"];

                    PaperCnt = paperCnt.ToString();
                    MailCnt = mailCnt.ToString();
                    e.Result = true;
                }
                else
                {
                    Logger.Error("Count ErrorCode : " + code);
                }
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Runs on the thread that called GetData (the UI thread for the main window's callers).
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if ((bool)e.Result && CompleateEvent != null)
            {
                CompleateEvent(this, EventArgs.Empty);
            }
        }

        #endregion thread
    }
}
