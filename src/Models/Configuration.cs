/*
 * Exchanges admin settings for the logged-in user with the server in two ways. REQSetAdminBuddy
 * pushes a buddy flag as a JSON message over the shared Transport. GetData runs DoWork on a
 * BackgroundWorker that posts an encrypted form to a web endpoint and reports through the caller's
 * completion handler. The AdminInfo passed to GetData decides both the endpoint and the result: a
 * read yields a GETADMININFO result carrying a bool admin flag, and a write yields a SETADMININFO
 * result carrying the same AdminInfo back.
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
    public class Configuration
    {

        /// <summary>
        /// Per-instance counter sent as dummy. It is read and then incremented, so the first
        /// message of a new Configuration sends 0 and the next sends 1.
        /// </summary>
        private int _dummy;

        public Configuration()
        {
            _dummy = 0;
        }

        #region Socket

        public void REQSetAdminBuddy(string buddyFlag)
        {
            JObject jo = new JObject();
            jo.Add("dummy", _dummy++);
            jo.Add("userSeq", Auth.Instance().UserSeq); // 로그인 유저
            jo.Add("buddyFlag", buddyFlag);

            Transport.Instance().Send("REQSetAdminBuddy", jo);
        }

        #endregion

        /// <summary>
        /// Creates a new worker per call. adminInfo reaches DoWork as e.Argument, and handler
        /// receives DoWork's NetResult as e.Result.
        /// </summary>
        public void GetData(AdminInfo adminInfo, RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(adminInfo);
        }


        private void DoWork(object sender, DoWorkEventArgs e)
        {
            var ws = Prefix.Instance().wpfUri;
            var resource = "/wpf/main/member_info";


            var tempE = e.Argument as AdminInfo;
            // IsGet false switches the endpoint from member_info to setting and, further down,
            // adds the capture and buddy flags.
            if(!tempE.IsGet) resource = "/wpf/main/setting";

            var client = new RestClient(ws);
            var request = new RestRequest(resource, Method.POST);

            Cryptor cryptor = new Cryptor();
            var key = cryptor.CreateIV(32);
            request.AddParameter("key", key);
            request.AddParameter("auth_key", cryptor.Encrypt256(Auth.Instance().Authkey));
            request.AddParameter("user_id", cryptor.Encrypt256(Auth.Instance().OnlyId));

            var group = cryptor.Encrypt256(Auth.Instance().Domain);
            // When Ishid is set, the selected group id replaces the login domain as domain.
            if (Auth.Instance().Ishid)
            {
                group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
            }
            request.AddParameter("domain", group);

            if (!tempE.IsGet)
            {
                request.AddParameter("capture_flag", cryptor.Encrypt256(tempE.Capture));
                request.AddParameter("buddy_flag", cryptor.Encrypt256(tempE.Buddy));
            }

            request.AddParameter("key_type", "v2");

            // A reply without a "data" list is a failure too; the handler reads e.Result.
            e.Result = new Messenger.Networks.NetResult(tempE.IsGet ? Protocol.GETADMININFO : Protocol.SETADMININFO, NetStatus.ERROR, null);

            try
            {
                IRestResponse response = client.Execute(request);

                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != System.Net.HttpStatusCode.OK || response.ErrorException != null)
                {
                    string restError = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(restError, response.ErrorException);
                }

                bool adminFlag = false;
                JObject json = JObject.Parse(response.Content);
                var tokResult = json["data"];
                // When "data" is missing or not an array, the ERROR result set above stays. Only
                // the first element is examined.
                if (tokResult != null && tokResult is JArray)
                {

                    // An empty data array throws here and ends in the catch block with an ERROR
                    // result.
                    var result = tokResult[0];
                    if (result["result"].ToString().Equals("TRUE"))
                    {
                        if (tempE.IsGet)
                        {
                            var detail = result["detail"];
                            // Only an exact "Y" counts as admin; any other admin_flag value gives
                            // false. A missing detail or admin_flag throws and ends as ERROR.
                            adminFlag = detail["admin_flag"].ToString().Equals("Y") ? true : false;
                            e.Result = new Messenger.Networks.NetResult(
                                Protocol.GETADMININFO,
                                NetStatus.NO_ERROR,
                                adminFlag
                            );
                        }
                        else
                        {
                            // A successful write returns the AdminInfo that was sent, so the
                            // handler gets back the flags it asked to store.
                            e.Result = new Messenger.Networks.NetResult(
                                Protocol.SETADMININFO,
                                NetStatus.NO_ERROR,
                                tempE
                            );
                        }
                    }
                    else
                    {
                        // Any result other than exactly "TRUE" is a failure for both the read and
                        // the write.
                        if (tempE.IsGet)
                        {
                            e.Result = new Messenger.Networks.NetResult(
                                Protocol.GETADMININFO,
                                NetStatus.ERROR,
                                null
                                );
                        }
                        else
                        {
                            e.Result = new Messenger.Networks.NetResult(
                            Protocol.SETADMININFO,
                            NetStatus.ERROR,
                            null
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Transport errors, non-200 replies, JSON parse errors and missing fields all end
                // here with an ERROR result of the matching protocol.
                Logger.Error(ex);
                if (tempE.IsGet)
                {
                    e.Result = new Messenger.Networks.NetResult(
                       Protocol.GETADMININFO,
                       NetStatus.ERROR,
                       null
                   );
                }
                else
                {
                    e.Result = new Messenger.Networks.NetResult(
                    Protocol.SETADMININFO,
                    NetStatus.ERROR,
                    null
                );
                }
            }
        }
    }
}
