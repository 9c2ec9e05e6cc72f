/*
 * Fetches a host address from the server in the background and keeps it in Host on the shared
 * instance. GetData attaches the caller's handler to RunWorkerCompleted and starts the worker.
 * DoWork posts the user, token and domain to the path named by the "zookeeperlink" setting on the
 * "msgrpclink" base. MakeResult stores result.host and sets e.Result to a ZOOKEEPER NetResult that
 * the handler reads. Host holds a fetched value only after the handler sees NO_ERROR.
 */
using HtmlAgilityPack;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Networks;
using Messenger.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.ComponentModel;
using System.Net;

namespace Messenger.Models
{
    #region Zookeeper
    public class Zookeeper
    {
        private string _host;
        /// <summary>
        /// Written on the worker thread by MakeResult before the handler runs.
        /// </summary>
        public String Host { get => _host; set => _host = value; }

        private Zookeeper()
        {
        }

        /// <summary>
        /// The handler gets the NetResult in e.Result after DoWork ends, whether the call succeeded
        /// or failed.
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
            string zookeeperUrl = Prefix.Instance().GetData("zookeeperlink");
            string uri = Prefix.Instance().GetData("msgrpclink");
            RestClient client = new RestClient(uri);
            var request = new RestRequest(zookeeperUrl, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            SearchArgs args = e.Argument as SearchArgs;
            JObject jsonParams = new JObject();
            jsonParams.Add(new JProperty("userSeq", Auth.Instance().UserSeq));
            jsonParams.Add(new JProperty("access_token", Auth.Instance().Authkey));
            // The plain domain is sent when there are no root groups or the selected group equals
            // the domain; otherwise it is joined with the selected group, so domain "a" and group
            // "b" send "a/b".
            if(Office.Instance().RootGroupIdDic.Count == 0 || Auth.Instance().Domain.Equals(Office.Instance().SelectedGroupId()))
            {
                jsonParams.Add(new JProperty("domain", Auth.Instance().Domain));
            }
            else
            {
                jsonParams.Add(new JProperty("domain", String.Format("{0}/{1}", Auth.Instance().Domain, Office.Instance().SelectedGroupId())));
            }
            request.AddParameter("params", jsonParams);

            try
            {
                IRestResponse response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != System.Net.HttpStatusCode.OK || response.ErrorException != null)
                {
                    String message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                MakeResult(e, response.Content);
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
                // Any failure, including a JSON parse error in MakeResult, becomes an ERROR
                // result, so the handler always receives a NetResult.
                e.Result = new NetResult(Protocol.ZOOKEEPER, NetStatus.ERROR, null);
            }
        }

        private void MakeResult(DoWorkEventArgs e, String data)
        {
            JObject jsonData = JObject.Parse(data);
            String code = jsonData["code"].ToString();
            if (code.Equals("0000"))
            {
                JToken jsonToken = jsonData["result"];
                // Host is only overwritten on code "0000"; a failed call leaves the earlier value.
                _host = jsonToken["host"].ToString();

                e.Result = new NetResult(Protocol.ZOOKEEPER, NetStatus.NO_ERROR, null);
            }
            else
            {
                Logger.Error("Zookeeper ErrorCode : " + code);
                e.Result = new NetResult(Protocol.ZOOKEEPER, NetStatus.ERROR, null);
            }
        }


        public static Zookeeper Instance()
        {
            return Singleton<Zookeeper>.Instance;
        }
        #endregion thread
    }
    #endregion Zookeeper
}
