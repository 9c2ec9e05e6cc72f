/*
 * Fetches the current user's mobile user list over HTTP on a BackgroundWorker and stores it in
 * Office through SetMobileUser. GetData starts the worker. DoWork posts userSeq and the access
 * token to a server address and method name read from Prefix, and turns every transport, HTTP or
 * parsing failure into an error result. The caller's handler receives a MOBILELIST NetResult in
 * e.Result, with NO_ERROR or ERROR.
 */
namespace Messenger.Models
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using Messenger.Networks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using Messenger.Commons;

    public class MobileList
    {
        private MobileList() { }

        /// <summary>
        /// Each call starts a new worker. The handler is attached to RunWorkerCompleted, which
        /// BackgroundWorker raises on the caller's synchronization context when it has one, such as
        /// the UI thread.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(this.DoWork);
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so SetMobileUser is called off the UI thread.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            string server = Prefix.Instance().GetData("msgrpclink");
            string method = Prefix.Instance().GetData("mobilelist");

            RestClient client = new RestClient(server);
            RestRequest request = new RestRequest(method, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            JObject body = new JObject();
            body.Add(new JProperty("userSeq", Auth.Instance().UserSeq));
            body.Add(new JProperty("access_token", Auth.Instance().Authkey));
            // The JSON object is sent as a single form parameter named params.
            request.AddParameter("params", body);

            try
            {
                IRestResponse response = client.Execute(request);
                // RestSharp에서 내부 http error 처리시 exception을 error 내부 throw하게 되면서 에러 처리가 struct 하게 변경
                if (response.ResponseStatus == ResponseStatus.Completed)
                {
                    // Success means a completed request with status 200 and no ErrorException.
                    // Every other case throws an ApplicationException carrying both statuses,
                    // which is caught below.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        if (response.ErrorException != null)
                        {
                            string exMessage = 
                                string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}",
                                    response.ResponseStatus, response.StatusCode);
                            throw new ApplicationException(exMessage, response.ErrorException);
                        }
                    }
                    else
                    {
                        string exMessage =
                            string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}",
                                response.ResponseStatus, response.StatusCode);
                        throw new ApplicationException(exMessage, response.ErrorException);
                    }
                }
                else
                {
                    string exMessage =
                        string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}",
                            response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(exMessage, response.ErrorException);
                }

                string Con = response.Content;
                // Content must be a JSON object; a parse error falls into the general catch and
                // yields ERROR.
                JObject jObject = JObject.Parse(Con);

                string code = jObject["code"].ToString();
                string mesg = jObject["mesg"].ToString();

                Office.Instance().SetMobileUser(jObject["result"]);

                e.Result = new NetResult(Protocol.MOBILELIST, NetStatus.NO_ERROR, null);
            }
            catch (ApplicationException ae)
            {
                // Only the message is logged; the inner exception and its details are not.
                Logger.Error(ae.Message);

                e.Result = new NetResult(Protocol.MOBILELIST, NetStatus.ERROR, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);

                e.Result = new NetResult(Protocol.MOBILELIST, NetStatus.ERROR, null);
            }
        }

        public static MobileList Instance()
        {
            return Singleton<MobileList>.Instance;
        }
    }
}
