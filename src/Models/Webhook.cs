/*
 * Client for the server's incoming-webhook endpoints, reached through one shared instance. Each
 * public request method fills WebhookArgs with a Method string and the user sequence and starts a
 * BackgroundWorker on the shared DoWork. DoWork maps the Method string to an endpoint path and
 * HTTP verb, sends the arguments as one form field and reads the reply. A get fills WebhookInfos
 * through MakeWebhookInfo and may raise GetIncommingWebhookEvent; a set raises
 * SetIncommingWebhookEvent when the server rejects it. GetKey builds a hook address locally from
 * random bytes.
 */
using HtmlAgilityPack;
using Messenger.Commons;
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Networks;
using Messenger.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Controls;

namespace Messenger.Models
{
    #region Webhook
    public class Webhook
    {
        /// <summary>
        /// Raised on the worker thread after MakeWebhookInfo has appended a reply, unless the
        /// request was marked First.
        /// </summary>
        public EventHandler GetIncommingWebhookEvent;
        /// <summary>
        /// Raised only when a set reply carries a code other than "0000", with the WebhookArgs of
        /// that request.
        /// </summary>
        public EventHandler SetIncommingWebhookEvent;
        /// <summary>
        /// MakeWebhookInfo only appends to this list, so it must be cleared through
        /// InitEmoticonList before a fetch to avoid duplicate entries.
        /// </summary>
        private List<WebhookInfo> _webhookInfos;
        
        public List<WebhookInfo> WebhookInfos { get => _webhookInfos; set => _webhookInfos = value;}

        /// <summary>
        /// Private; callers reach the shared object through Instance().
        /// </summary>
        private Webhook()
        {
            _webhookInfos = new List<WebhookInfo>();
        }

        public void InitEmoticonList()
        {
            // Empties the webhook list, despite the method's name.
            _webhookInfos.Clear();
        }

        /// <summary>
        /// Webhook key 생성
        /// </summary>
        /// <param name="roomSeq"></param>
        /// <returns></returns>
        public string GetKey(string roomSeq)
        {
            // 16 random bytes from the cryptographic generator become 32 hex digits once
            // BitConverter's dashes are removed.
            string key;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[16];
                rng.GetBytes(bytes);
                key = BitConverter.ToString(bytes).Replace("-", "");
            }
            // The key is upper-cased here and lower-cased again in the returned address, so the
            // address holds 32 lower-case hex digits.
            key = key.ToUpper();

            return $"https://hooks.webhook-host.example/messenger/chat/{key.ToLower()}";
        }

        public static Webhook Instance()
        {
            return Singleton<Webhook>.Instance;
        }

        /// <summary>
        /// 웹훅 리스트 가져옴
        /// </summary>
        /// <param name="roomSeq"></param>
        /// <param name="bFirst"></param>
        public void GetIncommingWebhookInfo(string roomSeq, bool bFirst = false)
        {
            // With bFirst true the list is filled without raising GetIncommingWebhookEvent.
            WebhookArgs params1 = new WebhookArgs();
            params1.Method = "getincomming";
            params1.UserSeq = Auth.Instance().UserSeq;
            params1.RoomSeq = roomSeq;
            params1.First = bFirst;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerAsync(params1);
        }

        public void SetIncommingWebHook(string roomSeq, string url, string name, string image)
        {
            WebhookArgs params1 = new WebhookArgs();
            params1.Method = "setincomming";
            params1.UserSeq = Auth.Instance().UserSeq;
            params1.RoomSeq = roomSeq;
            params1.Url = url;
            params1.Name = name;
            params1.Image = image;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerAsync(params1);
        }

        /// <summary>
        /// Sends no room sequence; DoWork passes only url, name and image with the user sequence.
        /// </summary>
        public void UpdateIncommingWebHook( string url, string name, string image)
        {
            WebhookArgs params1 = new WebhookArgs();
            params1.Method = "updateincomming";
            params1.UserSeq = Auth.Instance().UserSeq;
            params1.Url = url;
            params1.Name = name;
            params1.Image = image;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerAsync(params1);
        }

        /// <summary>
        /// The key selects which webhook the server deletes.
        /// </summary>
        public void DeleteIncommingWebHook(string key)
        {
            WebhookArgs params1 = new WebhookArgs();
            params1.Method = "deleteincomming";
            params1.UserSeq = Auth.Instance().UserSeq;
            params1.Key= key;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerAsync(params1);
        }

        #region thread
        /// <summary>
        /// Runs on the worker thread. It picks endpoint and verb from param.Method, sends userSeq
        /// plus the fields for that method, and reads only get and set replies.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            WebhookArgs param = e.Argument as WebhookArgs;
            RestClient client = new RestClient(Prefix.Instance().GetData("msgrpclink"));

            RestRequest request;

            JObject jsonData = new JObject();
            jsonData.Add("userSeq", param.UserSeq);
            // These Method strings must match the ones the public methods set; any other value
            // falls to the empty request at the end.
            if (param.Method.Equals("setincomming"))
            {
                request = new RestRequest("/webhook/SetIncommingWebHook", Method.POST);
                jsonData.Add("roomSeq", param.RoomSeq);
                jsonData.Add("url", param.Url);
                jsonData.Add("name", param.Name);
                jsonData.Add("image", param.Image);
            }
            else if (param.Method.Equals("updateincomming"))
            {
                request = new RestRequest("/webhook/UpdateIncommingWebHook", Method.POST);
                jsonData.Add("url", param.Url);
                jsonData.Add("name", param.Name);
                jsonData.Add("image", param.Image);
            }
            else if (param.Method.Equals("getincomming"))
            {
                jsonData.Add("roomSeq", param.RoomSeq);
                // Fetches use GET, while the set and update calls use POST and delete uses DELETE.
                request = new RestRequest("/webhook/GetIncommingWebHook", Method.GET);
            }
            else if (param.Method.Equals("deleteincomming"))
            {
                request = new RestRequest("/webhook/DeleteIncommingWebHook", Method.DELETE);
                jsonData.Add("key", param.Key);
            }
            else
            {
                // An unknown Method builds a request with no resource path.
                request = new RestRequest();
            }

            // All fields travel as one form field named params.
            request.AddParameter("params", jsonData);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            try
            {
                IRestResponse response = client.Execute(request);
                // A transport failure, a non-200 status or an exception is turned into an
                // ApplicationException and logged below.
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    String message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                String responseData = response.Content;
                if(param.Method.Equals("getincomming"))
                {
                    MakeWebhookInfo(responseData, param);
                }
                else if(param.Method.Equals("setincomming"))
                {
                    // Only the code of a set reply is checked; its other content is not read.
                    JObject jsonData2 = JObject.Parse(responseData);
                    JToken jsonToken = jsonData2["code"];
                    String code = jsonToken.ToString();
                    if (!code.Equals("0000") && (SetIncommingWebhookEvent != null))
                    {
                        SetIncommingWebhookEvent(this, param);
                    }
                }
            }
            catch (ApplicationException exc)
            {
                Logger.Error(exc.Message);
                e.Result = NetStatus.ERROR;
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message);
                e.Result = NetStatus.ERROR;
            }

            e.Result = NetStatus.NO_ERROR;
        }

        /// <summary>
        /// Appends one WebhookInfo per element of result and passes the image value through
        /// GlobalFunc.WebhookImageUrl.
        /// </summary>
        private void MakeWebhookInfo(string data, WebhookArgs args)
        {
            JObject jsonData = JObject.Parse(data);

            JToken jsonToken = jsonData["result"];
            
            foreach (JToken item in jsonToken)
            {
                WebhookInfo webhookInfo = new WebhookInfo();
                webhookInfo.Uid = item["uid"].ToString();
                webhookInfo.RoominfoUid = item["roominfo_uid"].ToString();
                webhookInfo.Key = item["key"].ToString();
                webhookInfo.Name = item["name"].ToString();
                webhookInfo.Image = GlobalFunc.WebhookImageUrl(item["image"].ToString());
                webhookInfo.CreateDate = item["create_date"].ToString();
                webhookInfo.CreateTime = item["create_time"].ToString();

                _webhookInfos.Add(webhookInfo);
            }

            // A first load fills the list silently; any other fetch notifies
            // GetIncommingWebhookEvent on the worker thread.
            if (args.First == false)
            {
                GetIncommingWebhookEvent(this, args);
            }
        }
        #endregion thread
    }
    #endregion Webhook
}
