/*
 * Keeps the signed-in user's favorites and buddy groups and sends group and buddy change requests.
 * GetData runs DoWork on a BackgroundWorker, which posts the user sequence and access token to a
 * configured REST endpoint and passes the returned JSON array to GetFavoritesList; the caller's
 * handler then reads a NetResult from the worker's Result. GetFavoritesList rebuilds the favorites
 * tree, fills _userFavoritesMap and _friendUserMap, and raises ReqBuddyAlarmEvent for pending
 * buddy requests. The REQ methods send JSON commands through the shared Transport, each tagged
 * with a counter value; some also keep their JSON in _reqParameMap so that GetReqData can fetch it
 * later by that tag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using Messenger.Commons;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Messenger.Models
{
    /// <summary>
    /// Obtained through Instance(). The constructor is private, so all callers of Instance share
    /// one set of maps and one request counter.
    /// </summary>
    public class OrgFavoritesList
    {
        /// <summary>
        /// _dummy is the running tag sent as "dummy" with outgoing requests; it only ever grows and
        /// InitOrgFavorites does not reset it.
        /// </summary>
        private int _dummy;
        /// <summary>
        /// Maps a request tag to the JSON sent with it, but only for the requests that call
        /// SetReqData.
        /// </summary>
        private Dictionary<int, JObject> _reqParameMap;

        public event EventHandler ReqBuddyAlarmEvent;

        /// <summary>
        /// _userFavoritesMap holds every user seen in any favorites group, keyed by user sequence,
        /// while _friendUserMap holds only users from the DEFAULT group. Both keep the first User
        /// added for a given key.
        /// </summary>
        private Dictionary<string, User> _userFavoritesMap;
        private Dictionary<string, User> _friendUserMap;

        private Transport _transport;

        private OrgFavoritesList()
        {
            _dummy = 0;
            _transport = Transport.Instance();
            _reqParameMap = new Dictionary<int, JObject>();
            _userFavoritesMap = new Dictionary<string, User>();
            _friendUserMap = new Dictionary<string, User>();
        }

        /// <summary>
        /// Clears all three maps but leaves _dummy as it is, so tags keep counting up across a
        /// reset.
        /// </summary>
        public void InitOrgFavorites()
        {
            _reqParameMap.Clear();
            _userFavoritesMap.Clear();
            _friendUserMap.Clear();
        }

        public Dictionary<string, User> UserFavoritesMap
        {
            get { return _userFavoritesMap; }
            set { _userFavoritesMap = value; }
        }

        public int Dummy
        {
            get { return _dummy; }
            set { _dummy = value; }
        }

        public Dictionary<string, User> FriendUserMap
        {
            get { return _friendUserMap; }
            set { _friendUserMap = value; }
        }

        /// <summary>
        /// Each call creates a new BackgroundWorker, and handler runs when it completes, reading
        /// the NetResult from the event's Result.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker task = new BackgroundWorker();
            task.DoWork += DoWork;
            task.RunWorkerCompleted += handler;
            task.RunWorkerAsync();
        }

        void DoWork(object sender, DoWorkEventArgs e)
        {
            string rootUrl = Prefix.Instance().GetData("msgrpclink");
            string url = Prefix.Instance().GetData("favoriteslist");
            JObject postData = new JObject();
            postData.Add("userSeq", Auth.Instance().UserSeq);
            postData.Add("access_token", Auth.Instance().Authkey);
            RestClient restClient = new RestClient(rootUrl);
            RestRequest restRequest = new RestRequest(url, Method.POST);
            restRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            restRequest.AddParameter("params", postData);
            try
            {
                IRestResponse response = restClient.Execute(restRequest);
                // A transport failure, a non-200 status or an attached exception all end here. The
                // ApplicationException carries the RestSharp exception as its inner exception.
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    string errorMessage = ("[RestStatus] ResponseStatus : " + response.ResponseStatus + ", StatusCode : " + response.StatusCode);
                    throw new ApplicationException(errorMessage, response.ErrorException);
                }
                string jsonResult = response.Content;
                // The body must be a JSON object holding code, mesg and result. If a key is
                // missing, the indexer returns null and ToString throws, which the general catch
                // below turns into an ERROR result.
                JObject rjsonObj = JObject.Parse(jsonResult);
                string code = rjsonObj["code"].ToString();
                string mesg = rjsonObj["mesg"].ToString();
                string result = rjsonObj["result"].ToString();

                // This runs on the worker thread. If it throws partway through, the maps keep
                // whatever was added before the error and the result is still ERROR.
                GetFavoritesList(result);

                e.Result = new NetResult(Protocol.FAVORITES, NetStatus.NO_ERROR, null);
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
                e.Result = new NetResult(Protocol.FAVORITES, NetStatus.ERROR, null);
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                e.Result = new NetResult(Protocol.FAVORITES, NetStatus.ERROR, null);
            }
        }

        /// <summary>
        /// result is a JSON array of groups, each with group_no, group_type, group_name and a
        /// user_list array of members.
        /// </summary>
        public void GetFavoritesList(string result)
        {
            Organization favoriteList = new Organization();
            favoriteList.Type = "ALLMYLIST";
            favoriteList.Name = Application.Current.FindResource("STR_ORGANIZTION_MENU_MYLIST").ToString();

            JArray jsonObj = JArray.Parse(result);
            ObservableCollection<Member> groups = new ObservableCollection<Member>();
            Group DefaultGroup = null;
            foreach (JObject json in jsonObj)
            {

                List<User> reqBuddyList = new List<User>();
                Group group = new Group();
                string groupNo = json["group_no"].ToString();
                string groupType = json["group_type"].ToString();
                string groupName = json["group_name"].ToString();
                group.Name = groupName;
                group.Type = groupType;
                group.GroupNo = groupNo;
                int count = 0;
                JArray members = JArray.Parse(json["user_list"].ToString());
                // Members are visited in name order; for example, members named Lee, Kim and Park
                // are added as Kim, Lee, Park.
                foreach (JObject member in members.OrderBy(item => item["name"].ToString()))
                {
                    User user = null;
                    string userseq = member["user_no"].ToString();

                    // Lookup order: first the office user map (skipped for BUDDY entries), then
                    // users already in favorites, then a new User built from the JSON. Reusing
                    // found instances means one person who appears in several groups is a single
                    // shared User object.
                    if (!member["add_type"].ToString().Equals("BUDDY"))
                    {
                        //GROUP or MEMBER
                        Office.Instance().UserMap.TryGetValue(userseq, out user);
                    }

                    if(user == null)
                    {
                        //즐겨찾기에 추가된 유저
                        _userFavoritesMap.TryGetValue(userseq, out user);
                    }

                    if (user == null)
                    {
                        //새 유저입니다....
                        user = new User();
                        user.UserSeq = userseq;
                        user.Name = member["name"].ToString();
                        user.Talk = member["today"].ToString();
                        user.PhotoUrl = member["profile_image"].ToString();
                        user.OrginTyep = "MEMBER";
                    }

                    // Anyone in the DEFAULT group gets BUDDY as origin type, even a user taken
                    // from the office map, because the lookup hands back the shared object and
                    // this line changes it.
                    if (groupType.Equals("DEFAULT"))
                    {
                        user.OrginTyep = "BUDDY";
                    }

                    // AddType becomes MEMBER for every user, whatever the JSON's add_type says.
                    user.AddType = "MEMBER";
                    group.Members.Add(user);
                    count++;

                    if (!_userFavoritesMap.ContainsKey(user.UserSeq))
                    {
                        _userFavoritesMap.Add(user.UserSeq, user);
                    }
                    if (groupType.Equals("DEFAULT") && !_friendUserMap.ContainsKey(user.UserSeq))
                    {
                        _friendUserMap.Add(user.UserSeq, user);
                    }

                    if (groupType == "REQUEST_BUDDY")
                    {
                        reqBuddyList.Add(user);
                    }
                }
                
                // 버디요청 처리
                if (groupType != "REQUEST_BUDDY")
                {
                    // The DEFAULT group is held aside so that it is placed last, while other
                    // groups go into groups. Seeing a DEFAULT group also sets Auth's
                    // IsEnclosedType to false.
                    if (groupType == "DEFAULT")
                    {
                        DefaultGroup = group;
                        Auth.Instance().IsEnclosedType = false;
                    }
                    else
                    {
                        groups.Insert(0, group);
                    }
                }
                else
                {
                    // The REQUEST_BUDDY group is never added to the list; its users only go out
                    // through ReqBuddyAlarmEvent, and only when there is at least one of them.
                    if (reqBuddyList.Count > 0)
                    {
                        ReqBuddyAlarmArgs args = new ReqBuddyAlarmArgs();
                        args.ReqBuddyList = reqBuddyList;
                        
                        ReqBuddyAlarmEvent(this, args);
                    }
                }
            }

            // Named groups are added sorted by name, and the DEFAULT group is added after them.
            foreach (Group g in groups.OrderBy(group => group.Name))
            {
                favoriteList.Members.Add(g);
            }
            favoriteList.Members.Add(DefaultGroup);
            // The new list goes in front of Office's organizations; calling this again adds
            // another list in front.
            Office.Instance().Organizations.Insert(0, favoriteList);
        }

        public bool IsFriendUser(string userSeq)
        {
            return _friendUserMap.ContainsKey(userSeq);
        }

        /// <summary>
        /// Dictionary.Add throws if the tag is already stored, so each tag can be stored only once.
        /// </summary>
        public void SetReqData(int dummy, JObject param)
        {
            _reqParameMap.Add(dummy, param);
        }

        /// <summary>
        /// One-shot lookup: after REQAddMembers stores tag 5, GetReqData("5") returns that JSON and
        /// removes it, so a second call returns null. A non-numeric string makes Convert.ToInt32
        /// throw.
        /// </summary>
        public JObject GetReqData(string sDummy)
        {
            int dummy = Convert.ToInt32(sDummy);
            JObject param = null;

            _reqParameMap.TryGetValue(dummy, out param);

            if (param != null)
            {
                _reqParameMap.Remove(dummy);
            }

            return param;
        }

        /// <summary>
        /// Sends the caller's dummy as the tag. The ++ only changes the local parameter, and _dummy
        /// does not advance.
        /// </summary>
        public void REQAddGroup(string groupName, int dummy)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_name", groupName);
            obj.Add("dummy", dummy++);
            _transport.Send("REQAddGroup", obj);
        }

        /// <summary>
        /// Sends with the current _dummy and then advances it; nothing is stored in _reqParameMap
        /// for this request.
        /// </summary>
        public void REQRenameGroup(string groupNo, string groupName)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("group_name", groupName);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQRenameGroup", obj);
        }

        /// <summary>
        /// This request and the three member requests are the REQ methods that also send
        /// access_token.
        /// </summary>
        public void REQDeleteGroup(string groupNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("access_token", Auth.Instance().Authkey);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQDeleteGroup", obj);
        }

        /// <summary>
        /// Stores the request under the current _dummy before advancing it. With _dummy at 5, it
        /// sends tag 5, keeps the JSON under 5 and leaves _dummy at 6.
        /// </summary>
        public void REQAddMembers(string groupNo, JArray members)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("members", members);
            obj.Add("access_token", Auth.Instance().Authkey);
            obj.Add("dummy", _dummy);
            SetReqData(_dummy++, obj);
            _transport.Send("REQAddMembers", obj);
        }

        public void REQDeleteMembers(string groupNo, JArray members)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("members", members);
            obj.Add("access_token", Auth.Instance().Authkey);
            obj.Add("dummy", _dummy);
            SetReqData(_dummy++, obj);
            _transport.Send("REQDeleteMembers", obj);
        }

        public void REQMoveMembers(string groupNo, string targetNo, JArray members)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("target_no", targetNo);
            obj.Add("members", members);
            obj.Add("access_token", Auth.Instance().Authkey);
            obj.Add("dummy", _dummy);
            SetReqData(_dummy++, obj);
            _transport.Send("REQMoveMembers", obj);
        }

        /// <summary>
        /// Like the other plain sends, this tags the request and advances _dummy without keeping
        /// the JSON.
        /// </summary>
        public void REQFindUser(string userId)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("user_id", userId);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQFindUser", obj);
        }

        public void REQAddBuddy(string groupNo, string buddyNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("buddy_no", buddyNo);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQAddBuddy", obj);
        }

        public void REQAcceptBuddy(string buddyNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("buddy_no", buddyNo);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQAcceptBuddy", obj);
        }

        public void REQRefuseBuddy(string buddyNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("buddy_no", buddyNo);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQRefuseBuddy", obj);
        }

        public void REQCancelBuddy(string buddyNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("buddy_no", buddyNo);
            obj.Add("dummy", _dummy++);
            _transport.Send("REQCancelBuddy", obj);
        }

        /// <summary>
        /// Unlike the other buddy requests, this one keeps its JSON in _reqParameMap under its tag.
        /// </summary>
        public void REQDeleteBuddy(string groupNo, string buddyNo)
        {
            JObject obj = new JObject();
            obj.Add("userSeq", Auth.Instance().UserSeq);
            obj.Add("group_no", groupNo);
            obj.Add("buddy_no", buddyNo);
            obj.Add("dummy", _dummy);
            SetReqData(_dummy++, obj);
            _transport.Send("REQDeleteBuddy", obj);
        }

        /// <summary>
        /// Returns the shared instance held by Singleton&lt;OrgFavoritesList&gt;.
        /// </summary>
        public static OrgFavoritesList Instance()
        {
            return Singleton<OrgFavoritesList>.Instance;
        }

    }
}
