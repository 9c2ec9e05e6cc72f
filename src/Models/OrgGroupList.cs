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
    /// Singleton that loads the organization groups the user belongs to during sign-in.
    /// The groups go to Office.Organizations under one "ALLGROUPLIST" root, built the same way
    /// as the live GroupCreateWebNotify notice builds it in OrganizationTreeViewModel.
    /// </summary>
    public class OrgGroupList
    {
        private const string OrgGroupListPath = "/message/msgrpc/OrgGroupList";

        /// <summary>
        /// The ALLGROUPLIST root this class put into Office.Organizations; null when none.
        /// </summary>
        private Organization _orgGroup;

        private OrgGroupList() { }

        public static OrgGroupList Instance()
        {
            return Singleton<OrgGroupList>.Instance;
        }

        /// <summary>
        /// Forgets the loaded groups (sign-out).
        /// </summary>
        public void InitOrgGroupList()
        {
            if (_orgGroup != null)
            {
                Office.Instance().Organizations.Remove(_orgGroup);
                _orgGroup = null;
            }
        }

        /// <summary>
        /// Loads the groups on a BackgroundWorker; the handler gets a NetResult with
        /// Protocol.ORGGROUP in e.Result.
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
            RestRequest request = new RestRequest(OrgGroupListPath, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            JObject body = new JObject();
            body.Add(new JProperty("userSeq", Auth.Instance().UserSeq));
            body.Add(new JProperty("access_token", Auth.Instance().Authkey));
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
                if (code.Equals("0000"))
                {
                    MakeOrgGroupList(jObject["result"]);
                    e.Result = new NetResult(Protocol.ORGGROUP, NetStatus.SUCCESS, null);
                }
                else
                {
                    Logger.Error("OrgGroupList ErrorCode : " + code);
                    e.Result = new NetResult(Protocol.ORGGROUP, NetStatus.ERROR, null);
                }
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
                e.Result = new NetResult(Protocol.ORGGROUP, NetStatus.ERROR, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                e.Result = new NetResult(Protocol.ORGGROUP, NetStatus.ERROR, null);
            }
        }

        #endregion thread

        /// <summary>
        /// result is an array of groups, each shaped like the "groupInfo" of the group notices:
        /// group_info_no, group_name, main_img, ownerSeq, room_type and users
        /// (user_no, user_id, name, no). With no group no root is added; the live notices add it
        /// when the first group arrives.
        /// </summary>
        private void MakeOrgGroupList(JToken result)
        {
            Organization orgGroup = new Organization();
            orgGroup.Type = "ALLGROUPLIST";
            orgGroup.Name = Application.Current.FindResource("STR_ORGANIZTION_MENU_GROUP").ToString();

            foreach (JToken groupInfo in (JArray)result)
            {
                Group group = new Group();
                group.Name = groupInfo["group_name"].ToString();
                group.Type = "ORGGROUP";
                group.IsCSGroup = (groupInfo.Value<string>("room_type") ?? "").ToUpper().Equals("C");
                group.GroupNo = groupInfo["group_info_no"].ToString();
                group.PhotoUrl = groupInfo.Value<string>("main_img");
                group.GroupOwnerSeq = groupInfo.Value<string>("ownerSeq");

                JToken users = groupInfo["users"];
                if (users != null)
                {
                    foreach (JToken user in users)
                    {
                        // Users without user_no are skipped, as in the notices.
                        if (user["user_no"] == null) continue;

                        string user_no = user["user_no"].ToString();
                        group.GroupUserSeqList.Add(user_no);

                        User channelUser = new User();
                        channelUser.UserSeq = user_no;
                        channelUser.Id = user["user_id"].ToString();
                        channelUser.Name = user["name"].ToString();
                        channelUser.No = user["no"].ToString();

                        group.GroupUserList.Add(channelUser);
                    }
                }

                orgGroup.Members.Add(group);
            }

            if (orgGroup.Members.Count > 0)
            {
                // Index 1: after the "my list" root that OrgFavoritesList put first, as the
                // notices insert it.
                Office.Instance().Organizations.Insert(1, orgGroup);
                _orgGroup = orgGroup;
            }
        }
    }
}
