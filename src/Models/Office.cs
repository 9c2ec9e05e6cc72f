/*
 * Keeps an in-memory organization tree of root organizations, nested groups and users, together
 * with lookup maps keyed by user sequence and user id, and keeps each user's status, talk text and
 * photo in step with server messages. GetData runs DoWork on a background thread, which reads the
 * tree JSON either from an encrypted per-user cache file or from the org_list server endpoint and
 * passes it to SetOrganization. SetOrganization builds the tree from scratch through
 * MakeOrganization until the first server fetch has succeeded, and after that diffs it in place
 * through ChangeCheckOrganization, CheckOffice, CheckChangeGroup and CheckChangeUser. Those diff
 * methods record every added, moved or deleted member in three public lists and raise events so
 * view models can follow. Status messages go through SetUserStatus and ChangeUserStatus, which
 * update group counts on the user's view models through ChangeUserCount. All state lives in one
 * shared instance that InitOffice resets.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Messenger.Networks;
using Messenger.Commons;
using Messenger.ViewModels;
using System.Windows;
using System.ComponentModel;
using Messenger.Commons.Utils;

namespace Messenger.Models
{
    /// <summary>
    /// Single shared instance: the constructor is private and callers reach it through Instance(),
    /// so every reader sees the same tree, maps and change lists.
    /// </summary>
    public class Office
    {
        /// <summary>
        /// Taken from Transport.Instance() in the constructor and used by ReqGetUserStatus to send
        /// requests.
        /// </summary>
        private Transport _transport;

        /// <summary>
        /// Starts true. MakeOrganization and ChangeCheckOrganization overwrite it from
        /// setting.capture_flag when Ishid is false: "Y" gives true, and any other text gives
        /// false.
        /// </summary>
        private bool _captureFlag;
        public bool CaptureFlag
        {
            get { return _captureFlag; }
            set { _captureFlag = value; }
        }

        /// <summary>
        /// Starts true. A setting block without buddy_flag also yields true, and a diff pass that
        /// changes the value raises SetOrgBuddyEvent.
        /// </summary>
        private bool _buddyFlag;
        public bool BuddyFlag
        {
            get { return _buddyFlag; }
            set { _buddyFlag = value; }
        }

        /// <summary>
        /// Raised by ChangeCheckOrganization only when the buddy flag from the server differs from
        /// the stored one. It is invoked directly, so a handler must be attached before such a
        /// change arrives, or a NullReferenceException is thrown.
        /// </summary>
        public EventHandler SetOrgBuddyEvent;

        /// <summary>
        /// Add records written by CheckChangeGroup and CheckChangeUser during a diff pass, each
        /// with Parent, Child and the Order index at which the child was inserted. This class
        /// empties the list only in InitOffice, and the getter hands out the live list.
        /// </summary>
        private List<StructMember> _addMemberList;
        public List<StructMember> AddMemberList
        {
            get { return _addMemberList; }
        }
        /// <summary>
        /// Move records from the diff pass: a child whose position in its parent's Members changed.
        /// Emptied here only by InitOffice.
        /// </summary>
        private List<StructMember> _moveMemberList;
        public List<StructMember> MoveMemberList
        {
            get { return _moveMemberList; }
        }
        /// <summary>
        /// Delete records from the diff pass: Parent is the group the Child was removed from.
        /// Emptied here only by InitOffice.
        /// </summary>
        private List<StructMember> _deleteMemberList;
        public List<StructMember> DeleteMemberList
        {
            get { return _deleteMemberList; }
        }

        /// <summary>
        /// Set to true and back to false within a single call of SetUserTalk or SetUserProfile, so
        /// it reads true only while that call is running.
        /// </summary>
        private bool _bMobileMsg;
        public bool BMobileMsg
        {
            get { return _bMobileMsg; }
        }

        /// <summary>
        /// Raw JSON text of the last org response, or the decrypted cache file. It must be set
        /// before SetOrganization runs, because MakeOrganization and ChangeCheckOrganization both
        /// parse it.
        /// </summary>
        private string _organizationData;
        /// <summary>
        /// Starts true and is set to false once the logged-in user's entry is placed, whether
        /// through MakeMyInfo, AddUser or CheckChangeUser.
        /// </summary>
        private bool _isLoginMyinfo;
        /// <summary>
        /// False until DoWork finishes its first server fetch. While it is true, SetOrganization
        /// diffs the existing tree instead of rebuilding it, and DoWork reports CHECK_ORG instead
        /// of NO_ERROR.
        /// </summary>
        public bool CallCheckOrg
        {
            get { return _callCheckOrg; }
            set { _callCheckOrg = value; }
        }

        /// <summary>
        /// Raised by ChangeCheckOrganization after it has had to build the tree from scratch
        /// because no DOMAIN root existed. It is invoked without a null check.
        /// </summary>
        public EventHandler CreateOrgViewModelEvent;

        /// <summary>
        /// Raised by ChangeCheckOrganization when CheckOffice has added or removed at least one
        /// root. It is invoked without a null check.
        /// </summary>
        public EventHandler RefreshOrgViewModelEvent;

        /// <summary>
        /// Both keys start empty and are sent encrypted with every org_list request. They are
        /// replaced from treeinfo_key and userinfo_key when a response carries a non-empty tree,
        /// and ChangeCheckOrganization compares the tree key to spot a tree that the server has
        /// emptied.
        /// </summary>
        private String _treeInfoKey = "";
        private String _userInfoKey = "";
        /// <summary>
        /// Set to true by ChangeCheckOrganization when a new tree key arrives with an empty
        /// treeinfo.
        /// </summary>
        private bool _bClearOrg = false;
        private bool _callCheckOrg = false;
        public bool BClearOrg
        {
            get { return _bClearOrg; }
            set { _bClearOrg = value; }
        }

        /// <summary>
        /// Root list. MakeOrganization and CheckOffice add roots of type "DOMAIN" here, while
        /// FindDefaultGroup expects this list to also contain a root of type "ALLMYLIST".
        /// </summary>
        private List<Organization> _organizations;
        /// <summary>
        /// Maps a user id to a user sequence, and the first entry for a key wins. MakeMyInfo keys
        /// its entry by the user's Name instead of the id.
        /// </summary>
        private Dictionary<String, String> _userdic;
        /// <summary>
        /// Maps a user sequence to its User object. AddUser and CheckChangeUser reuse an existing
        /// entry, so a person listed in several groups is one object shared by all those groups'
        /// Members.
        /// </summary>
        private Dictionary<string, User> _userMap;
        /// <summary>
        /// Read by AddUser and CheckChangeUser to set IsMobile. InitOffice does not clear it.
        /// </summary>
        private List<String> _mobileList;
        /// <summary>
        /// Snapshot from the last RESGetUserStatus message, mapping a user sequence to a status
        /// code string. It is rebuilt on each such message, and the first entry for a sequence
        /// wins.
        /// </summary>
        private Dictionary<string, string> _userStatusDic;
        /// <summary>
        /// Maps a root index to a root organization id. MakeOrganization numbers roots 0, 1, 2 in
        /// response order, and CheckOffice gives a new root the largest key plus one, so removals
        /// can leave gaps.
        /// </summary>
        private Dictionary<int, string> _rootGroupIdDic;

        public bool IsLoginMyinfo
        {
            get { return _isLoginMyinfo; }
            set { _isLoginMyinfo = value; }
        }

        public Dictionary<int, string> RootGroupIdDic
        {
            get { return _rootGroupIdDic; }
            set { _rootGroupIdDic = value; }
        }

        /// <summary>
        /// When Ishid is set, returns the registry default group if it is one of the roots,
        /// otherwise the root at the lowest key. Without Ishid, always returns the root at the
        /// lowest key. Returns "nogroup" when there are no roots.
        /// </summary>
        public string SelectedGroupId()
        {
            if (Auth.Instance().Ishid)
            {
                // LoadRegistry can return null when nothing is stored, and a stored id only counts
                // if it matches a current root.
                object selectedGroupId = Setting.Instance().LoadRegistry("GENERAL", "DEFAULTGROUP");
                if (selectedGroupId != null && _rootGroupIdDic.ContainsValue(selectedGroupId.ToString()))
                {
                    Logger.Info(selectedGroupId as string);
                    return selectedGroupId as string;
                }
                else if (_rootGroupIdDic.Count > 0)
                {
                    // Example: with entries {0:"a", 2:"b"}, Keys.Min() is 0 and the method returns
                    // "a".
                    Logger.Info(_rootGroupIdDic[_rootGroupIdDic.Keys.Min()]);
                    return _rootGroupIdDic[_rootGroupIdDic.Keys.Min()];
                }
            }
            else
            {
                if (_rootGroupIdDic.Count > 0)
                {
                    Logger.Info(_rootGroupIdDic[_rootGroupIdDic.Keys.Min()]);
                    return _rootGroupIdDic[_rootGroupIdDic.Keys.Min()];
                }
            }

            // Reached when no roots exist, for instance before any tree has loaded or after
            // InitOffice.
            Logger.Info("nogroup");
            return "nogroup";
        }

        public Dictionary<string, string> UserStatusDic
        {
            get { return _userStatusDic; }
            set { _userStatusDic = value; }
        }

        public Dictionary<string, string> UserDic
        {
            get { return _userdic; }
            set { _userdic = value; }
        }

        public Dictionary<string, User> UserMap
        {
            get { return _userMap; }
            set { _userMap = value; }
        }

        public List<Organization> Organizations
        {
            get { return _organizations; }
            set { _organizations = value; }
        }

        private Random _random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Private, so the only instance is the one returned by Instance().
        /// </summary>
        private Office()
        {
            _isLoginMyinfo = true;
            _organizations = new List<Organization>();
            _userdic = new Dictionary<string, string>();
            _userMap = new Dictionary<string, User>();
            _mobileList = new List<string>();
            _userStatusDic = new Dictionary<string, string>();
            _rootGroupIdDic = new Dictionary<int, string>();

            _addMemberList = new List<StructMember>();
            _moveMemberList = new List<StructMember>();
            _deleteMemberList = new List<StructMember>();

            _transport = Transport.Instance();
            _captureFlag = true;
            _buddyFlag = true;
        }

        /// <summary>
        /// Returns state to what the constructor leaves. It clears the existing collections in
        /// place rather than replacing them, so references already handed out through the
        /// properties see them emptied. _mobileList and _organizationData are left as they are.
        /// </summary>
        public void InitOffice()
        {
            _treeInfoKey = "";
            _userInfoKey = "";
            _bClearOrg = false;
            _callCheckOrg = false;

            _addMemberList.Clear();
            _moveMemberList.Clear();
            _deleteMemberList.Clear();

            _isLoginMyinfo = true;
            _organizations.Clear();
            _userdic.Clear();
            _userMap.Clear();
            _userStatusDic.Clear();
            _rootGroupIdDic.Clear();

            _captureFlag = true;
            _buddyFlag = true;
        }

        /// <summary>
        /// Builds a body holding the user sequence and a dummy field set to 0, then sends it over
        /// the shared Transport. No reply is awaited here.
        /// </summary>
        public void ReqGetUserStatus()
        {
            JObject orgQueryObject = new JObject();
            orgQueryObject.Add("userSeq", Auth.Instance().UserSeq);
            orgQueryObject.Add("dummy", 0);

            _transport.Send("REQGetUserStatus", orgQueryObject);
        }

        /// <summary>
        /// A new BackgroundWorker runs DoWork on a thread-pool thread, so all tree building happens
        /// off the caller's thread. The handler receives e.Result as a NetResult for ORGANIZATION
        /// with NO_ERROR, CHECK_ORG or ERROR, and DoWork sets a result on every path.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Chooses between the cache file and the server, loads _organizationData from it, and
        /// hands that data to SetOrganization.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Stays true only when the cache was read; once set to false, the server is asked
            // instead.
            bool NeedOffice = true;

            // Per-user folder under local application data, named by UserSeq. WriteData writes to
            // the same const.data path.
            string userSeqPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("Zenvoza/Messenger/{0}", Auth.Instance().UserSeq));
            string filePath = Path.Combine(userSeqPath, "const.data");
            // The cache is read only while IsLoginComplete is false. Every later call goes to the
            // server.
            if (File.Exists(filePath) && !GlobalFunc.IsLoginComplete)
            {
                // A cache written for a different login ID is ignored and the tree is fetched from
                // the server instead.
                if (Setting.Instance().LastLoginID.Equals(Auth.Instance().Id))
                {
                    Cryptor cryptor = new Cryptor();
                    _organizationData = cryptor.LocalFileDecrypt(File.ReadAllText(filePath));
                    // false means the data just read from disk is not written back. With
                    // CallCheckOrg still false, this builds the tree through MakeOrganization.
                    SetOrganization(false);

                    e.Result = new NetResult(Protocol.ORGANIZATION, NetStatus.NO_ERROR);
                }
                else
                {
                    NeedOffice = false;
                }
            }
            else
            {
                NeedOffice = false;
            }

            if (!NeedOffice)
            {
                // Builds the org_list POST. The base URL and resource path come from Prefix, each
                // credential and tree key is encrypted with Encrypt256, and key carries the value
                // from CreateIV(32).
                Cryptor cryptor = new Cryptor();
                string req_type = Prefix.Instance().GetTypeLink("org_list");
                string post_data = Prefix.Instance().GetData("org_list");
                RestSharp.RestClient client = new RestSharp.RestClient(req_type);
                RestSharp.RestRequest request = new RestSharp.RestRequest(post_data, RestSharp.Method.POST);
                string iv_key = cryptor.CreateIV(32);
                string s_auth_key = cryptor.Encrypt256(Auth.Instance().Authkey);
                request.AddParameter("treeinfo_key", cryptor.Encrypt256(_treeInfoKey));
                request.AddParameter("userinfo_key", cryptor.Encrypt256(_userInfoKey));
                request.AddParameter("key", iv_key);
                request.AddParameter("auth_key", s_auth_key);
                request.AddParameter("key_type", "v2");
                string id = cryptor.Encrypt256(Auth.Instance().OnlyId);
                string domain = cryptor.Encrypt256(Auth.Instance().Domain);
                request.AddParameter("user_id", id);
                request.AddParameter("domain", domain);

                try
                {
                    // Execute blocks this worker thread. Any transport failure, any status other
                    // than 200, or any attached exception is turned into an ApplicationException
                    // and handled by the catch below as ERROR.
                    RestSharp.IRestResponse response = client.Execute(request);
                    if (response.ResponseStatus != RestSharp.ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                    {
                        string err = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                        throw new ApplicationException(err, response.ErrorException);
                    }

                    _organizationData = response.Content;

                    // When rtn_type is not JSON, the content is stored but the tree is left
                    // untouched, and the result still reports success below.
                    if (Prefix.Instance().GetData("rtn_type") == "JSON")
                    {
                        SetOrganization(true);
                    }

                    // SetOrganization has already run before this flag flips. The first successful
                    // fetch therefore builds through MakeOrganization with a cache write and
                    // returns NO_ERROR, while later fetches diff through ChangeCheckOrganization
                    // and return CHECK_ORG.
                    if (_callCheckOrg)
                    {
                        e.Result = new NetResult(Protocol.ORGANIZATION, NetStatus.CHECK_ORG);
                    }
                    else
                    {
                        _callCheckOrg = true;
                        e.Result = new NetResult(Protocol.ORGANIZATION, NetStatus.NO_ERROR);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions thrown while parsing or applying the tree also land here. Any
                    // edits already made to the tree and the change lists stay in place.
                    Logger.Error(ex);
                    e.Result = new NetResult(Protocol.ORGANIZATION, NetStatus.ERROR);
                }
            }
        }

        /// <summary>
        /// Writes the encrypted cache. With no property, data replaces the whole file. With
        /// "treeinfo" or "userinfos", data is merged into the existing file: both keys are copied,
        /// and the named section is replaced only if it is non-empty or bForceSave is set. All
        /// errors are logged and never rethrown.
        /// </summary>
        private void WriteData(string data, string format, string property = "", bool bForceSave = false)
        {
            try
            {
                Cryptor cryptor = new Cryptor();
                bool writeFlag = false;
                string userSeqPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("Zenvoza/Messenger/{0}", Auth.Instance().UserSeq));
                string filePath = Path.Combine(userSeqPath, "const.data");

                // The merge path needs an existing cache file. If it is missing, ReadAllText
                // throws, the error is logged, and nothing is written.
                if (!property.Equals(""))
                {
                    string orgFileText = File.ReadAllText(filePath);
                    JObject orgFileJsonData = JObject.Parse(cryptor.LocalFileDecrypt(orgFileText));
                    var orgFileData = orgFileJsonData["data"];
                    var orgFileResult = orgFileData[0];
                    JObject resultJsonData = JObject.Parse(data);
                    var resultData = resultJsonData["data"];
                    var resultResult = resultData[0];

                    // Both keys are copied into the loaded file, but they reach disk only if
                    // writeFlag becomes true below.
                    orgFileResult["treeinfo_key"] = resultResult["treeinfo_key"];
                    orgFileResult["userinfo_key"] = resultResult["userinfo_key"];

                    if (property.Equals("treeinfo"))
                    {
                        // && binds tighter than ||, so bForceSave alone allows the write. For
                        // example, a treeinfo of "[]" with bForceSave true stores "[]" and marks
                        // the file for writing.
                        if (resultResult["treeinfo"] != null &&
                            !resultResult["treeinfo"].ToString().Equals("") &&
                            !resultResult["treeinfo"].ToString().Equals("[]") || bForceSave)
                        {
                            orgFileResult["treeinfo"] = resultResult["treeinfo"];
                            writeFlag = true;
                        }
                    }
                    else if (property.Equals("userinfos"))
                    {
                        if (resultResult["userinfos"] != null &&
                            !resultResult["userinfos"].ToString().Equals("") &&
                            !resultResult["userinfos"].ToString().Equals("[]") || bForceSave)
                        {
                            orgFileResult["userinfos"] = resultResult["userinfos"];
                            writeFlag = true;
                        }
                    }

                    // From here on, data holds the merged file content rather than the response.
                    data = orgFileJsonData.ToString();
                }
                else
                {
                    writeFlag = true;
                }

                if (writeFlag)
                {
                    // The per-user folder may not exist yet the first time a tree is saved.
                    DirectoryInfo dInfo = new DirectoryInfo(userSeqPath);
                    if (!dInfo.Exists)
                    {
                        dInfo.Create();
                    }

                    File.WriteAllText(filePath, cryptor.LocalFileEncrypt(data));
                }

                // Afterwards, a .json file named after UserSeq in a separate folder under local
                // application data is deleted if it exists.
                string removeFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), string.Format("MiviMex/const_{0}", Auth.Instance().UserSeq));
                FileInfo remove_info = new FileInfo(removeFileName + ".json");
                if (remove_info.Exists)
                {
                    File.Delete(removeFileName + ".json");
                    // The folder removal has its own try because DirectoryInfo.Delete() without
                    // recursion throws when the folder is not empty, and that failure is ignored.
                    try
                    {
                        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiviMex");
                        DirectoryInfo info = new DirectoryInfo(folder);
                        info.Delete();
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Rebuild or diff, depending on whether a server fetch has already completed. The choice
        /// is described on CallCheckOrg.
        /// </summary>
        private void SetOrganization(bool bSave)
        {
            if (CallCheckOrg)
            {
                ChangeCheckOrganization();
            }
            else
            {
                MakeOrganization(bSave);
            }
        }

        /// <summary>
        /// If the logged-in user is already in UserMap, only the Auth name, talk text and photo are
        /// updated, and the entry's own Name stays as it was. Otherwise a MyInfo marked ONLINE is
        /// created and registered. The result must carry userSeq, name, today and profile_image,
        /// because reading a missing one throws.
        /// </summary>
        public void MakeMyInfo(JToken result)
        {
            User myinfo = null;
            UserMap.TryGetValue(result["userSeq"].ToString(), out myinfo);

            if (myinfo != null)
            {
                Auth.Instance().Name = result["name"].ToString();
                myinfo.Talk = result["today"].ToString();
                myinfo.PhotoUrl = result["profile_image"].ToString();
                return;
            }
            else
            {
                myinfo = new MyInfo();
                myinfo.Id = Auth.Instance().Id;
                myinfo.UserSeq = result["userSeq"].ToString();
                myinfo.Name = result["name"].ToString();
                myinfo.Talk = result["today"].ToString();
                myinfo.PhotoUrl = result["profile_image"].ToString();
                myinfo.Status = UserStatus.ONLINE;
                myinfo.AddType = "MEMBER";

                // This entry is keyed by display name, whereas AddUser and CheckChangeUser key by
                // user id.
                if (!_userdic.ContainsKey(myinfo.Name))
                {
                    _userdic.Add(myinfo.Name, myinfo.UserSeq);
                }

                if (!_userMap.ContainsKey(myinfo.UserSeq))
                {
                    _userMap.Add(myinfo.UserSeq, myinfo);
                }

                _isLoginMyinfo = false;

                Auth.Instance().Name = result["name"].ToString();
            }
        }

        /// <summary>
        /// Full build from _organizationData. It reads settings when Ishid is false, takes the tree
        /// keys, saves the cache if bSave is set and the tree is non-empty, adds each root through
        /// AddOrganization, then fills talk text and photos from userinfos. Roots are appended, and
        /// _rootGroupIdDic.Add throws on a repeated index, so this expects empty root state, as
        /// after construction or InitOffice.
        /// </summary>
        public void MakeOrganization(bool bSave)
        {
            JObject root = JObject.Parse(_organizationData);
            JToken data = root["data"];
            if (data != null && data is JArray)
            {
                JToken result = data.ElementAt(0);
                // Value<Boolean>() requires result to hold a boolean or a value convertible to
                // one.
                if (result["result"].Value<Boolean>())
                {
                    if (!Auth.Instance().Ishid)
                    {
                        JToken settingInfo = result["setting"];
                        if (settingInfo != null)
                        {
                            // capture_flag must be present whenever setting is present; otherwise
                            // ToString on the missing token throws.
                            _captureFlag = settingInfo["capture_flag"].ToString().Equals("Y") ? true : false;

                            if (settingInfo["buddy_flag"] != null)
                            {
                                _buddyFlag = settingInfo["buddy_flag"].ToString().Equals("Y") ? true : false;
                            }
                            else
                            {
                                _buddyFlag = true;
                            }
                        }
                    }


                    JToken treeinfo = result["treeinfo"];
                    // The keys are taken before the emptiness check, so they update even when the
                    // tree is empty.
                    _treeInfoKey = result["treeinfo_key"].ToString();
                    _userInfoKey = result["userinfo_key"].ToString();

                    if (treeinfo != null &&
                        treeinfo.ToString().Length > 0 &&
                        !treeinfo.ToString().Equals("[]"))
                    {
                        // The response is cached before the tree is built, and only when it
                        // carries a non-empty tree.
                        if (bSave)
                        {
                            WriteData(root.ToString(), "json");
                        }

                        JToken groupinfos = treeinfo["groupinfos"];
                        if (groupinfos != null)
                        {
                            // Root indexes follow response order: an array of three roots gets 0,
                            // 1 and 2, and a single root object gets 0.
                            int groupIdx = 0;

                            if (groupinfos is JArray)
                            {
                                foreach (JToken groupinfo in groupinfos)
                                {
                                    AddOrganization(groupIdx++, groupinfo);
                                }
                            }
                            else
                            {
                                AddOrganization(groupIdx, groupinfos);
                            }
                        }
                        else
                        {
                            Auth.Instance().IsIncludeOffice = false;
                        }
                    }
                    else
                    {
                        Auth.Instance().IsIncludeOffice = false;
                    }


                    // Only users already placed by the tree get talk text and photo, and the
                    // logged-in user's own entry is skipped. For example, an entry whose user_no
                    // is not in _userMap is ignored.
                    JToken userinfos = result["userinfos"];

                    if (userinfos != null &&
                        userinfos.ToString().Length > 0 &&
                        !userinfos.ToString().Equals("[]"))
                    {
                        foreach (JToken userinfo in userinfos)
                        {
                            User user = null;
                            string userSeq = userinfo["user_no"].ToString();

                            if (_userMap.TryGetValue(userSeq, out user))
                            {
                                if (user.UserSeq != Auth.Instance().UserSeq)
                                {
                                    user.Talk = userinfo["talk"].ToString();
                                    user.PhotoUrl = userinfo["profile_image"].ToString();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one root organization with its users and nested groups, registers its index and
        /// id, and appends it to _organizations.
        /// </summary>
        private void AddOrganization(int index, JToken groupinfo)
        {
            Organization newOrg = new Organization();

            newOrg.Type = "DOMAIN";
            newOrg.Id = (groupinfo["id"] != null) ? groupinfo["id"].ToString() : "";
            newOrg.Name = (groupinfo["name"] != null) ? groupinfo["name"].ToString() : "";
            newOrg.BasicInfoNo = (groupinfo["basic_info_no"] != null) ? groupinfo["basic_info_no"].ToString() : "";

            // The index is recorded before SelectedGroupId is called, so the check below already
            // sees this root. When Ishid is false and root 0 is already present, adding root 1
            // leaves SelectedGroupId returning root 0's id, so root 1's users are not selected.
            _rootGroupIdDic.Add(index, newOrg.Id);

            // select decides whether users under this root get their No value.
            bool select = SelectedGroupId().Equals(newOrg.Id) ? true : false;
            JToken users = (groupinfo["users"] != null) ? groupinfo["users"].Value<JToken>() : null;
            if (users != null)
            {
                foreach (JToken user in users)
                {
                    AddUser(newOrg, user, select);
                }
            }

            JToken groups = (groupinfo["groups"] != null) ? groupinfo["groups"].Value<JToken>() : null;
            if (groups != null)
            {
                foreach (JToken group in groups)
                {
                    AddGroup(newOrg, group, select);
                }
            }

            _organizations.Add(newOrg);
        }

        /// <summary>
        /// Recursively copies one group and its subtree. Each child group is filled completely
        /// before it is attached to its parent, and every group gets Type "DOMAIN".
        /// </summary>
        private void AddGroup(Group parent, JToken group, bool bSelect)
        {
            Group newGroup = new Group();
            newGroup.Name = (group["name"] != null) ? group["name"].ToString() : "";
            newGroup.Type = "DOMAIN";

            JToken users = (group["users"] != null) ? group["users"].Value<JToken>() : null;
            if (users != null)
            {
                foreach (JToken user in users)
                {
                    AddUser(newGroup, user, bSelect);
                }
            }

            JToken groups = (group["groups"] != null) ? group["groups"].Value<JToken>() : null;
            if (groups != null)
            {
                foreach (JToken _group in groups)
                {
                    AddGroup(newGroup, _group, bSelect);
                }
            }

            parent.Members.Add(newGroup);
        }

        /// <summary>
        /// Places one user under group. The same UserMap entry is reused, so a repeated sequence
        /// becomes a shared object. The logged-in user is forced ONLINE and flagged IsMe. name, pos
        /// and adm must be present, and no only when bSelect is set; a missing one throws.
        /// </summary>
        private void AddUser(Group group,JToken userinfo, bool bSelect)
        {
            User user = null;
            string _userId = (userinfo["id"] != null) ? userinfo["id"].ToString() : "";
            string _userSeq = (userinfo["user_no"] != null) ? userinfo["user_no"].ToString() : "";
            bool bres = UserMap.TryGetValue(_userSeq, out user);
            if (_userSeq.Equals(Auth.Instance().UserSeq))
            {
                // An existing entry for the logged-in sequence must be a MyInfo, because the as
                // cast would otherwise give null and the next line would throw.
                user = (bres ? user as MyInfo : new MyInfo());
                user.Status = UserStatus.ONLINE;
                user.IsMe = true;
            }
            else
            {
                if (!bres)
                {
                    user = new User();
                }
            }

            user.Id = _userId;
            user.UserSeq = _userSeq;


            // Users outside the selected root keep whatever No they already had, or none if the
            // User is new.
            if (bSelect == true) user.No = userinfo["no"].ToString();


            user.Name = userinfo["name"].ToString();
            user.Pos = userinfo["pos"].ToString();

            // For other users, talk text and photo are cleared on every placement and refilled
            // later from userinfos.
            if (!user.IsMe)
            {
                user.Talk = "";
                user.PhotoUrl = "";
            }
            user.IsAdmin = (userinfo["adm"].ToString() == "Y" ? true : false);

            // IsMobile is true only if the sequence is listed in _mobileList.
            user.IsMobile = _mobileList.Exists(userSeq => (userSeq == user.UserSeq));

            user.AddType = "MEMBER";

            // The user joins this group's Members even when it is already a member of another
            // group.
            group.Members.Add(user);

            // A missing id gives the key "" here, and the first user registered under a key keeps
            // it.
            if (!_userdic.ContainsKey(_userId))
            {
                _userdic.Add(_userId, user.UserSeq);
            }

            if (!_userMap.ContainsKey(user.UserSeq))
            {
                _userMap.Add(user.UserSeq, user);
            }

            if (user.IsMe)
            {
                _isLoginMyinfo = false;
            }
        }


        /// <summary>
        /// Sets the talk text of a user found by userSeq, looking first in the org map and then in
        /// the favorites map. An unknown sequence is only logged.
        /// </summary>
        public void SetUserTalk(JToken result)
        {
            string userSeq = result["userSeq"].ToString();

            if (userSeq != null || userSeq != "")
            {
                User user = null;
                // The organization entry takes precedence over a favorites entry with the same
                // sequence.
                if (UserMap.ContainsKey(userSeq))
                {
                    user = UserMap[userSeq];
                }
                else if (OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(userSeq))
                {
                    user = OrgFavoritesList.Instance().UserFavoritesMap[userSeq];
                }

                if (user != null)
                {
                    if (userSeq.Equals(Auth.Instance().UserSeq))
                    {
                        _bMobileMsg = true;
                    }

                    string talk = result["today"].ToString();
                    user.Talk = talk;

                    _bMobileMsg = false;
                }
                else
                {
                    Logger.Debug("[SetUserTalk] NotFoundUser {0}", userSeq);
                }
            }
        }

        /// <summary>
        /// Sets a user's photo URL, looking in the org map and then the favorites map. An empty URL
        /// is replaced by the STR_NOIMAGE application resource, which FindResource throws on if it
        /// is absent.
        /// </summary>
        public void SetUserProfile(JToken result)
        {
            string userSeq = result["userSeq"].ToString();

            if (userSeq != null || !userSeq.Equals(""))
            {
                User user = null;
                if (UserMap.ContainsKey(userSeq))
                {
                    user = UserMap[userSeq];
                }
                else if (OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(userSeq))
                {
                    user = OrgFavoritesList.Instance().UserFavoritesMap[userSeq];
                }

                if (user != null)
                {
                    string photoUrl = result["profile_image"].ToString();

                    if (userSeq.Equals(Auth.Instance().UserSeq))
                    {
                        // Only the logged-in user's URL is rewritten. For example, ".../S/p.png"
                        // becomes ".../M/p.png".
                        photoUrl = photoUrl.Replace("/S/", "/M/");
                        _bMobileMsg = true;
                    }

                    if (photoUrl.Equals(""))
                    {
                        user.PhotoUrl = Application.Current.FindResource("STR_NOIMAGE").ToString();
                    }
                    else
                    {
                        user.PhotoUrl = photoUrl;
                    }

                    _bMobileMsg = false;
                }
                else
                {
                    Logger.Debug("[SetUserProfile] NotFoundUser {0}", userSeq);
                }
            }
        }

        /// <summary>
        /// Handles two message kinds. RESSetUserStatus changes one user. RESGetUserStatus is a full
        /// snapshot: it rebuilds _userStatusDic, then re-evaluates every org user except MyInfo
        /// entries and every favorites friend. Other method names are ignored.
        /// </summary>
        public void SetUserStatus(string method, JToken result)
        {
            if (method == "RESSetUserStatus")
            {
                string userSeq = result["userSeq"].ToString();
                string status = result["status"].ToString();
                ChangeUserStatus(userSeq, status);
            }
            else if (method == "RESGetUserStatus")
            {
                _userStatusDic.Clear();

                foreach (JObject userinfo in result)
                {
                    // An entry without a type counts as PC, and entries with any other type are
                    // skipped. For example, [{5, MOBILE, "1"}, {5, PC, "2"}] stores only "2" for
                    // sequence 5.
                    if (userinfo["type"] == null || (userinfo["type"] != null && userinfo["type"].ToString().Equals("PC")))
                    {
                        string userSeq = userinfo["userSeq"].ToString();
                        string status = userinfo["status"].ToString();

                        if (!_userStatusDic.ContainsKey(userSeq))
                        {
                            _userStatusDic.Add(userSeq, status);
                        }
                    }
                }

                foreach (KeyValuePair<string, User> unit in UserMap)
                {
                    if (!(unit.Value is MyInfo))
                        SetUserStatus(unit.Value);
                }

                foreach (KeyValuePair<string, User> unit in OrgFavoritesList.Instance().FriendUserMap)
                {
                    SetUserStatus(unit.Value);
                }
            }
        }

        /// <summary>
        /// Applies the snapshot to one user. Absent from the snapshot means MOBILE if IsMobile,
        /// otherwise OFFLINE. A code of "1" means ONLINE and "2" means ABSENT, and any other code
        /// leaves Status unchanged. Group counts are refreshed unless the previous status belonged
        /// to the group being assigned.
        /// </summary>
        private void SetUserStatus(User user)
        {
            bool normalStatus = false;
            string status = null;

            if (user.UserSeq != null)
            {
                _userStatusDic.TryGetValue(user.UserSeq, out status);

                if (status == null)
                {
                    // Example: a user who was ONLINE and is now missing from the snapshot becomes
                    // OFFLINE, normalStatus stays false, and counts are refreshed.
                    if (user.Status == UserStatus.MOBILE || user.Status == UserStatus.NULL)
                    {
                        normalStatus = true;
                    }

                    if (user.IsMobile)
                    {
                        user.Status = UserStatus.MOBILE;
                    }
                    else
                    {
                        user.Status = UserStatus.OFFLINE;
                    }
                }
                else
                {
                    // Example: a user who was OFFLINE and now has "1" becomes ONLINE with a count
                    // refresh, while ONLINE to ABSENT skips the refresh.
                    if (user.Status == UserStatus.ONLINE || user.Status == UserStatus.ABSENT)
                    {
                        normalStatus = true;
                    }

                    if (status != null)
                    {
                        switch (status)
                        {
                            case "1":
                                user.Status = UserStatus.ONLINE;
                                break;
                            case "2":
                                user.Status = UserStatus.ABSENT;
                                break;
                        }
                    }
                }

                if (!normalStatus)
                {
                    ChangeUserCount(user.ViewModelList);
                }
            }
        }

        /// <summary>
        /// Returns the boxed UserStatus for a user in UserMap, and null for a null or unknown
        /// sequence. The favorites map is not consulted.
        /// </summary>
        public object GetUserStatus(string userSeq)
        {
            if (userSeq != null)
            {
                if (UserMap.ContainsKey(userSeq))
                {
                    User user = UserMap[userSeq];
                    return user.Status;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies one status message. The target defaults to OFFLINE, or MOBILE for a mobile user.
        /// "1" and "2" override it, and null or any other code keeps that default. Nothing happens
        /// if the status is unchanged.
        /// </summary>
        public void ChangeUserStatus(string userSeq, string status)
        {
            if (userSeq != null)
            {
                User user = null;
                if (UserMap.ContainsKey(userSeq))
                {
                    user = UserMap[userSeq];
                }
                else if (OrgFavoritesList.Instance().UserFavoritesMap.ContainsKey(userSeq))
                {
                    user = OrgFavoritesList.Instance().UserFavoritesMap[userSeq];
                }

                if (user != null)
                {
                    UserStatus changeStatus = UserStatus.OFFLINE;
                    if (user.IsMobile)
                    {
                        changeStatus = UserStatus.MOBILE;
                    }

                    if (status != null)
                    {
                        switch (status)
                        {
                            case "1":
                                changeStatus = UserStatus.ONLINE;
                                break;
                            case "2":
                                changeStatus = UserStatus.ABSENT;
                                break;
                        }
                    }

                    if (user.Status != changeStatus)
                    {
                        bool normalStatus = false;
                        // Counts are refreshed unless both the old and new status are ONLINE or
                        // ABSENT. For example, ONLINE to ABSENT skips the refresh, while ABSENT to
                        // OFFLINE triggers it.
                        if (user.Status == UserStatus.ONLINE || user.Status == UserStatus.ABSENT)
                        {
                            if (changeStatus == UserStatus.ONLINE || changeStatus == UserStatus.ABSENT)
                            {
                                normalStatus = true;
                            }
                        }

                        user.Status = changeStatus;
                        if (!normalStatus)
                        {
                            ChangeUserCount(user.ViewModelList);
                        }
                    }
                }
                else
                {
                    Logger.Debug("[SetUserStatus] NotFoundUser {0}", userSeq);
                }
            }
        }

        /// <summary>
        /// Asks each view model's parent group to recount for that member. Every entry is cast
        /// directly to UserViewModel and each non-null parent is used as a GroupViewModel, so any
        /// other type throws.
        /// </summary>
        public void ChangeUserCount(List<ViewModelBase> viewModelList)
        {
            if (viewModelList != null)
            {
                viewModelList.ForEach(
                    viewModel =>
                    {
                        if (((UserViewModel)viewModel).Parent != null)
                        {
                            GroupViewModel parent = ((UserViewModel)viewModel).Parent as GroupViewModel;
                            parent.ChangeUserCount(viewModel as MemberViewModel, true);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Marks listed sequences as mobile and ignores unknown ones. It only ever sets IsMobile to
        /// true, and it does not touch Status; the flag takes effect the next time a status is
        /// computed.
        /// </summary>
        public void SetMobileUser(JToken result)
        {
            if (result != null)
            {
                foreach (JToken mobileSeq in result)
                {
                    User user = null;
                    UserMap.TryGetValue(mobileSeq.ToString(), out user);

                    if (user != null)
                    {
                        user.IsMobile = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the root list with incoming groupinfos by basic_info_no. A missing
        /// basic_info_no is compared as "". Incoming roots not yet present are added, and present
        /// roots whose number is absent from the input are removed along with their index entry.
        /// Roots with a null BasicInfoNo are never removed. Returns true if anything changed.
        /// </summary>
        private bool CheckOffice(JToken groupInfos)
        {
            bool bRefresh = false;

            if (groupInfos.Type == JTokenType.Object)
            {
                Organization checkOrg = _organizations.Find(org => (org.BasicInfoNo != null && org.BasicInfoNo.Equals((groupInfos["basic_info_no"] != null) ? groupInfos["basic_info_no"].ToString() : "")));
                if (checkOrg == null)
                {
                    // New roots take the key after the largest one in use. Example: with keys 0
                    // and 1 present, a new root gets key 2.
                    AddOrganization(_rootGroupIdDic.Keys.DefaultIfEmpty(-1).Max() + 1, groupInfos);
                    bRefresh = true;
                }

                // The loop iterates over a copy, because roots are removed from _organizations
                // inside it. With a single incoming object, every other root with a number is
                // dropped.
                _organizations.ToList().ForEach(org => {
                    if (org.BasicInfoNo != null && !((groupInfos["basic_info_no"] != null) ? groupInfos["basic_info_no"].ToString() : "").Equals(org.BasicInfoNo))
                    {
                        _organizations.Remove(org);
                        // When no entry matches, FirstOrDefault on a dictionary returns a default
                        // pair with a null Value, which the check below filters out.
                        KeyValuePair<int, string> removeRoot = _rootGroupIdDic.FirstOrDefault(root => root.Value.Equals(org.Id));
                        if (removeRoot.Value != null && removeRoot.Value != "")
                        {
                            _rootGroupIdDic.Remove(removeRoot.Key);
                        }
                        bRefresh = true;
                    }
                });
            }
            else if (groupInfos.Type == JTokenType.Array)
            {
                foreach (JToken groupInfo in groupInfos)
                {
                    Organization checkOrg = _organizations.Find(org => (org.BasicInfoNo != null && org.BasicInfoNo.Equals((groupInfo["basic_info_no"] != null) ? groupInfo["basic_info_no"].ToString() : "")));
                    if (checkOrg == null)
                    {
                        AddOrganization(_rootGroupIdDic.Keys.DefaultIfEmpty(-1).Max() + 1, groupInfo);
                        bRefresh = true;
                    }
                }

                _organizations.ToList().ForEach(org =>
                {
                    if (org.BasicInfoNo != null)
                    {
                        bool bRemove = true;
                        // Each array element is cast to JObject, so a non-object element throws
                        // InvalidCastException.
                        foreach (JObject groupInfo in groupInfos)
                        {
                            if (((groupInfo["basic_info_no"] != null) ? groupInfo["basic_info_no"].ToString() : "").Equals(org.BasicInfoNo))
                            {
                                bRemove = false;
                            }
                        }

                        if (bRemove)
                        {
                            _organizations.Remove(org);
                            KeyValuePair<int, string> removeRoot = _rootGroupIdDic.FirstOrDefault(root => root.Value.Equals(org.Id));
                            if (removeRoot.Value != null && removeRoot.Value != "")
                            {
                                _rootGroupIdDic.Remove(removeRoot.Key);
                            }
                            bRefresh = true;
                        }
                    }
                });
            }

            return bRefresh;
        }

        /// <summary>
        /// Diff pass over _organizationData. It updates settings and may raise the buddy event,
        /// handles a tree emptied under a new key, rebuilds completely if no DOMAIN root exists,
        /// and otherwise saves, reconciles roots and walks groupinfos. Finally it saves userinfos
        /// and refreshes talk text and photos.
        /// </summary>
        private void ChangeCheckOrganization()
        {
            JObject root = JObject.Parse(_organizationData);
            JToken data = root["data"];
            if (data != null && data is JArray)
            {
                JToken result = data[0];

                // Passes only when the text of result is exactly "TRUE", case included.
                if (result["result"].ToString().Equals("TRUE"))
                {
                    if (!Auth.Instance().Ishid)
                    {
                        JToken settingInfo = result["setting"];
                        if (settingInfo != null)
                        {
                            _captureFlag = settingInfo["capture_flag"].ToString().Equals("Y") ? true : false;

                            bool buddyFlag;
                            if (settingInfo["buddy_flag"] != null)
                            {
                                buddyFlag = settingInfo["buddy_flag"].ToString().Equals("Y") ? true : false;
                            }
                            else
                            {
                                buddyFlag = true;
                            }

                            if (!_buddyFlag.Equals(buddyFlag))
                            {
                                _buddyFlag = buddyFlag;
                                SetOrgBuddyEvent.Invoke(this, new EventArgs());
                            }
                        }
                    }


                    // Example: the stored key is "k1", and the response has key "k2" with treeinfo
                    // "[]". Both sections are force-saved as sent, and the office flag is cleared.
                    // The stored keys are not updated on this path.
                    if (!_treeInfoKey.Equals(result["treeinfo_key"].ToString()) && result["treeinfo"] != null)
                    {
                        if (result["treeinfo"].ToString().Equals("") || result["treeinfo"].ToString().Equals("[]"))
                        {
                            _bClearOrg = true;
                            WriteData(root.ToString(), "json", "treeinfo", true);
                            WriteData(root.ToString(), "json", "userinfos", true);
                            Auth.Instance().IsIncludeOffice = false;
                        }
                    }

                    Organization checkOrg = _organizations.Find(org => org.Type.Equals("DOMAIN"));
                    if (checkOrg == null)
                    {
                        // After a full build, which also writes the cache and handles userinfos,
                        // the method returns early and skips the userinfos block below.
                        MakeOrganization(true);
                        CreateOrgViewModelEvent.Invoke(this, new EventArgs());
                        return;
                    }
                    else
                    {
                        if (result["treeinfo"] != null && !result["treeinfo"].ToString().Equals("") && !result["treeinfo"].ToString().Equals("[]"))
                        {
                            WriteData(root.ToString(), "json", "treeinfo");

                            // The keys are updated only when a non-empty tree arrives.
                            _treeInfoKey = result["treeinfo_key"].ToString();
                            _userInfoKey = result["userinfo_key"].ToString();
                            JToken treeinfo = result["treeinfo"];
                            bool isIncludeOffice = false;
                            int userCount = 0;

                            if (treeinfo["groupinfos"] != null)
                            {
                                Organization changeOrg = null;
                                JToken groupinfos = treeinfo["groupinfos"];
                                // Roots are reconciled first, so any root added here is built
                                // completely by AddOrganization before the walk below diffs it
                                // again.
                                bool refresh = CheckOffice(groupinfos);
                                if (refresh)
                                {
                                    RefreshOrgViewModelEvent.Invoke(this, new EventArgs());
                                }

                                // With a single root object, enumeration yields its properties and
                                // bSelect is fixed to true. With an array, each element's
                                // properties are walked and the users are selected when id matches
                                // SelectedGroupId. Properties are handled in document order, so
                                // basic_info_no or name, and id, must come before users and
                                // groups; otherwise changeOrg is null or the selection is missed.
                                // The user count from users is passed to groups as their offset
                                // only if users comes first.
                                foreach (JToken groupInfo in groupinfos)
                                {
                                    if (groupInfo is JProperty)
                                    {
                                        JProperty groupInfoProperty = groupInfo as JProperty;
                                        if (groupInfoProperty.Name.ToString() == "groups")
                                        {
                                            CheckChangeGroup(changeOrg, groupInfoProperty.Value, userCount, true, false);
                                        }
                                        else if (groupInfoProperty.Name.ToString() == "users")
                                        {
                                            userCount = CheckChangeUser(changeOrg, groupInfoProperty.Value, true, false);
                                        }
                                        else if (groupInfoProperty.Name.ToString() == "basic_info_no")
                                        {
                                            foreach (Organization org in _organizations)
                                            {
                                                if (org.Type.Equals("DOMAIN"))
                                                {
                                                    if (org.BasicInfoNo != null && org.BasicInfoNo.Equals(groupInfoProperty.Value.ToString()))
                                                    {
                                                        changeOrg = org;
                                                    }
                                                }
                                            }
                                        }
                                        else if (groupInfoProperty.Name.ToString() == "name")
                                        {
                                            foreach (Organization org in _organizations)
                                            {
                                                if (org.Type.Equals("DOMAIN"))
                                                {
                                                    // A match by name only considers roots with an empty
                                                    // BasicInfoNo, and a match by basic_info_no made
                                                    // earlier is kept otherwise. Either way the matched
                                                    // root takes the incoming name, and if no root
                                                    // matched at all, the assignment throws.
                                                    if (org.BasicInfoNo.Equals("") && org.Name.Equals(groupInfoProperty.Value.ToString()))
                                                    {
                                                        changeOrg = org;
                                                    }
                                                }
                                            }

                                            changeOrg.Name = groupInfoProperty.Value.ToString();
                                        }
                                    }
                                    else if (groupInfo != null)
                                    {
                                        isIncludeOffice = false;
                                        // Each array element starts with no selection and a zero
                                        // user offset.
                                        userCount = 0;
                                        foreach (JToken groupInfoData in groupInfo)
                                        {
                                            JProperty groupInfoDataProperty = groupInfoData as JProperty;
                                            if (groupInfoDataProperty.Name.ToString() == "groups")
                                            {
                                                CheckChangeGroup(changeOrg, groupInfoDataProperty.Value, userCount, isIncludeOffice, false);
                                            }
                                            else if (groupInfoDataProperty.Name.ToString() == "users")
                                            {
                                                userCount = CheckChangeUser(changeOrg, groupInfoDataProperty.Value, isIncludeOffice, false);
                                            }
                                            else if (groupInfoDataProperty.Name.ToString() == "id")
                                            {
                                                if (SelectedGroupId().Equals(groupInfoDataProperty.Value.ToString()))
                                                {
                                                    isIncludeOffice = true;
                                                }
                                            }
                                            else if (groupInfoDataProperty.Name.ToString() == "basic_info_no")
                                            {
                                                foreach (Organization org in _organizations)
                                                {
                                                    if (org.Type.Equals("DOMAIN"))
                                                    {
                                                        if (org.BasicInfoNo != null && org.BasicInfoNo.Equals(groupInfoDataProperty.Value.ToString()))
                                                        {
                                                            changeOrg = org;
                                                        }
                                                    }
                                                }
                                            }
                                            else if (groupInfoDataProperty.Name.ToString() == "name")
                                            {
                                                foreach (Organization org in _organizations)
                                                {
                                                    if (org.Type.Equals("DOMAIN"))
                                                    {
                                                        if (org.BasicInfoNo.Equals("") && org.Name.Equals(groupInfoDataProperty.Value.ToString()))
                                                        {
                                                            changeOrg = org;
                                                        }
                                                    }
                                                }

                                                changeOrg.Name = groupInfoDataProperty.Value.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Auth.Instance().IsIncludeOffice = false;
                            }
                        }
                    }

                    // Every property of each entry is copied as text, so user_no, talk and
                    // profile_image must be present, or the dictionary lookups throw
                    // KeyNotFoundException. Each entry must be an object, because its children are
                    // cast to JProperty.
                    if (result["userinfos"] != null && !result["userinfos"].ToString().Equals("") && !result["userinfos"].ToString().Equals("[]"))
                    {
                        WriteData(root.ToString(), "json", "userinfos");
                        JToken userinfos = result["userinfos"];
                        foreach (JToken userinfo in userinfos)
                        {
                            Dictionary<string, string> userinfoData = new Dictionary<string, string>();
                            foreach (JToken userinfoDatas in userinfo)
                            {
                                JProperty userinfoProperty = (JProperty)userinfoDatas;
                                userinfoData.Add(userinfoProperty.Name, userinfoProperty.Value.ToString());
                            }

                            User user = null;
                            _userMap.TryGetValue(userinfoData["user_no"], out user);
                            if (user != null)
                            {
                                if (!Auth.Instance().UserSeq.Equals(user.UserSeq))
                                {
                                    user.Talk = userinfoData["talk"];
                                    user.PhotoUrl = userinfoData["profile_image"];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Diffs the child groups of oldGroup against the incoming groups in two passes. The first
        /// removes groups that do not match by name. The second adds or reuses a group for each
        /// incoming one, recurses into it, and moves it to its position after the userCount users.
        /// bCreateUpGroup set means the parent was just created, so no separate add record is
        /// written for the new children.
        /// </summary>
        private void CheckChangeGroup(Group oldGroup, JToken groups, int userCount, bool bSelect, bool bCreateUpGroup)
        {
            (oldGroup.Members.ToList()).ForEach(member =>
            {
                if (member is Group)
                {
                    bool existGroup = false;
                    bool delete = true;
                    Group checkForDelete = member as Group;
                    foreach (JObject group in groups)
                    {
                        foreach (var data in group)
                        {
                            if (data.Key.Equals("name") && checkForDelete.Name.Equals(data.Value.ToString()))
                            {
                                delete = false;
                            }
                            else if (data.Key.Equals("groups"))
                            {
                                // existGroup becomes true if any incoming sibling has a groups
                                // property, not only the one whose name matched.
                                existGroup = true;
                            }
                        }
                    }

                    if (delete)
                    {
                        if (checkForDelete != null)
                        {
                            oldGroup.Members.Remove(checkForDelete);
                            StructMember sMember = new StructMember();
                            sMember.Parent = oldGroup;
                            sMember.Child = checkForDelete;
                            _deleteMemberList.Add(sMember);
                        }
                    }
                    else
                    {
                        // When a kept group matched by name and no incoming sibling has subgroups,
                        // only its first child group is removed and recorded.
                        Member member_group = checkForDelete.Members.FirstOrDefault(item => (item is Group));
                        if (member_group != null && !existGroup)
                        {
                            checkForDelete.Members.Remove(member_group);
                            StructMember sMember = new StructMember();
                            sMember.Parent = checkForDelete;
                            sMember.Child = member_group;
                            _deleteMemberList.Add(sMember);
                        }
                    }
                }
            });

            int groupIdx = 0;
            int groupCount = 0;
            int orderIdx = 0;
            // Each element must be a JObject. Inside it, name must come before groups and users,
            // because changeGroup is null until name has been handled.
            foreach (JObject group in groups)
            {
                bool newGroup = false;
                Group changeGroup = null;
                groupCount = 0;
                foreach (var data in group)
                {
                    if (data.Key == "name")
                    {
                        changeGroup = oldGroup.Members.FirstOrDefault(oldMember => oldMember is Group &&
                                                                              ((Group)oldMember).Name.Equals(data.Value.ToString())) as Group;

                        if (changeGroup == null)
                        {
                            changeGroup = new Group();
                            changeGroup.Name = data.Value.ToString();
                            changeGroup.Type = "DOMAIN";
                            oldGroup.Members.Add(changeGroup);
                            if (!bCreateUpGroup)
                            {
                                StructMember sMember = new StructMember();
                                sMember.Parent = oldGroup;
                                sMember.Child = changeGroup;
                                // Order is the intended index of the child in the parent: the
                                // users come first, then the groups in incoming order.
                                sMember.Order = groupIdx + userCount;
                                _addMemberList.Add(sMember);
                            }

                            newGroup = true;
                        }

                        groupIdx++;
                    }
                    else if (data.Key == "groups")
                    {
                        // newGroup is passed on so that a freshly created subtree is not reported
                        // again child by child.
                        CheckChangeGroup(changeGroup, data.Value, groupCount, bSelect, newGroup);
                    }
                    else if (data.Key == "users")
                    {
                        groupCount = CheckChangeUser(changeGroup, data.Value, bSelect, newGroup);
                    }
                }

                // Groups sit after the userCount users. Example: with 3 users, the second incoming
                // group (orderIdx 1) belongs at index 4. If it is found at 6, Move(6, 4) runs and
                // a move record is written.
                int restoreIdx = userCount + orderIdx;
                int originalIdx = oldGroup.Members.IndexOf(changeGroup);
                if (restoreIdx != originalIdx)
                {
                    oldGroup.Members.Move(originalIdx, restoreIdx);
                    StructMember sMember = new StructMember();
                    sMember.Parent = oldGroup;
                    sMember.Child = changeGroup;
                    _moveMemberList.Add(sMember);
                }

                orderIdx++;
            }
        }

        /// <summary>
        /// Diffs the users of oldGroup against the incoming list by user_no. It removes users that
        /// are gone, inserts or moves the rest so they match incoming order from index 0, and
        /// refreshes name and pos. Returns the incoming user count, which callers use as the index
        /// where child groups begin.
        /// </summary>
        private int CheckChangeUser(Group oldGroup, JToken users, bool bSelect, bool bCreateGroup)
        {
            (oldGroup.Members.ToList()).ForEach(
                member =>
                {
                    if (member is User)
                    {
                        bool delete = true;
                        User checkForDelete = member as User;
                        foreach (JToken userinfo in users)
                        {
                            // Every incoming entry needs user_no and every member needs a non-null
                            // UserSeq, or this comparison throws.
                            if (checkForDelete.UserSeq.Equals(userinfo["user_no"].ToString()))
                            {
                                delete = false;
                            }
                        }

                        if (delete && checkForDelete != null)
                        {
                            oldGroup.Members.Remove(checkForDelete);
                            StructMember sMember = new StructMember();
                            sMember.Parent = oldGroup;
                            sMember.Child = checkForDelete;
                            _deleteMemberList.Add(sMember);
                        }
                    }
                }
            );

            // Example: members [A, B, G1] with incoming users [B, C]. A is removed and recorded,
            // leaving [B, G1]. B is already at 0, C is inserted at 1 with add Order 1, the result
            // is [B, C, G1], and the method returns 2.
            int originalIdx = 0;
            foreach (JToken userInfo in users)
            {
                User user = null;

                user = oldGroup.Members.FirstOrDefault(oldMember => oldMember is User &&
                                                                    ((User)oldMember).UserSeq.Equals(userInfo["user_no"].ToString())) as User;


                if (user == null)
                {
                    // A person already known from another group is reused, so the same User object
                    // appears in both groups.
                    UserMap.TryGetValue(userInfo["user_no"].ToString(), out user);

                    if (user == null)
                    {
                        user = new User();
                    }

                    user.Id = userInfo["id"].ToString();

                    user.UserSeq = userInfo["user_no"].ToString();

                    // As in AddUser, No is written only for users under the selected root.
                    if (bSelect == true) user.No = userInfo["no"].ToString();

                    user.IsAdmin = (userInfo["adm"].ToString() == "Y" ? true : false);

                    user.IsMobile = _mobileList.Exists(mUserSeq => (mUserSeq == user.UserSeq));

                    user.AddType = "MEMBER";

                    // Inserting at the running index keeps users in incoming order ahead of any
                    // child groups.
                    oldGroup.Members.Insert(originalIdx, user);

                    if (!_userdic.ContainsKey(user.Id))
                    {
                        _userdic.Add(user.Id, user.UserSeq);
                    }
                    if (!_userMap.ContainsKey(user.UserSeq))
                    {
                        _userMap.Add(user.UserSeq, user);
                    }
                    if (!bCreateGroup)
                    {
                        StructMember sMember = new StructMember();
                        sMember.Order = originalIdx;
                        sMember.Parent = oldGroup;
                        sMember.Child = user;
                        _addMemberList.Add(sMember);
                    }
                }
                else
                {
                    int restoreIdx = oldGroup.Members.IndexOf(user);
                    if (originalIdx != restoreIdx)
                    {
                        oldGroup.Members.Move(restoreIdx, originalIdx);
                        StructMember sMember = new StructMember();
                        sMember.Parent = oldGroup;
                        sMember.Child = user;
                        _moveMemberList.Add(sMember);
                    }
                }

                // Name and pos are refreshed for every incoming user, whether new, moved or
                // unchanged. Unlike AddUser, talk text and photo are not reset here.
                user.Name = userInfo["name"].ToString();
                user.Pos = userInfo["pos"].ToString();
                if (user.IsMe)
                {
                    _isLoginMyinfo = false;
                }

                originalIdx++;
            }

            // Equals the number of incoming users, because the index advances once per entry.
            return originalIdx;
        }

        /// <summary>
        /// Returns the first member of type DEFAULT in the ALLMYLIST root. If that root is absent,
        /// Find returns null and the next line throws. Each member checked before a match is cast
        /// to Group.
        /// </summary>
        public Group FindDefaultGroup()
        {
            Organization allMyList = _organizations.Find(org => org.Type.Equals("ALLMYLIST"));
            return allMyList.Members.FirstOrDefault(member => ((Group)member).Type.Equals("DEFAULT")) as Group;
        }

        /// <summary>
        /// All callers share this one instance, and with it its maps, lists and flags.
        /// </summary>
        public static Office Instance() { return Singleton<Office>.Instance; }

        /// <summary>
        /// Returns the No of the logged-in user. First throws InvalidOperationException when no
        /// UserMap entry has IsMe set, so this expects the tree to be loaded. No is filled only if
        /// the user was placed under the selected root.
        /// </summary>
        public string GetMyNo()
        {
            User myInfo = UserMap.Values.First<User>(x => x.IsMe);

            string myNo = "";
            if (myInfo != null)
            {
                myNo = myInfo.No;
            }

            return myNo;
        }
    }
}
