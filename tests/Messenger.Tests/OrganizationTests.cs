using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The organization tree's data: Office from org_list (and from its cache) and from a later
    /// change, presence, the favourites request and the rule the members replies rest on. Under Mono
    /// the rest is followed through the code: the tree's view models hold a Brush (PresentationCore),
    /// OrganizationView and MainWindowModel hold WPF types, and Transport's Send and OnReceived name
    /// PresentationFramework types (Application, AlarmList), so no request goes out and no reply is
    /// routed. The tests start where Transport hands a reply over.
    /// </summary>
    public class OrganizationTests
    {
        private const string Me = "7001";

        private static readonly string CachePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zenvoza/Messenger/" + Me + "/const.data");

        /// <summary>Head office (selected root) with a user and the Sales group (me and Kim), and a Lab root.</summary>
        private const string OrgList = @"{'data':[{'result':'TRUE','treeinfo_key':'t1','userinfo_key':'u1',
            'setting':{'capture_flag':'N','buddy_flag':'Y'},
            'treeinfo':{'groupinfos':[
              {'id':'hq','basic_info_no':'100','name':'Head Office',
               'users':[{'id':'boss','user_no':'7000','no':'E0','name':'Boss','pos':'CEO','adm':'Y'}],
               'groups':[{'name':'Sales','users':[
                 {'id':'me','user_no':'7001','no':'E1','name':'Me','pos':'Staff','adm':'N'},
                 {'id':'kim','user_no':'7002','no':'E2','name':'Kim','pos':'Lead','adm':'N'}]}]},
              {'id':'lab','basic_info_no':'200','name':'Lab',
               'users':[{'id':'lee','user_no':'7003','no':'E3','name':'Lee','pos':'Engineer','adm':'N'}]}]},
            'userinfos':[{'user_no':'7002','talk':'On leave','profile_image':'http://img.example/kim.png'}]}]}";

        /// <summary>
        /// The gateway (with org_list and rtn_type JSON in the domain XML) and org_list, which answers
        /// with orgList(request) after checking the fields Office sends.
        /// </summary>
        private static FakeServer Server(Func<FakeRequest, string> orgList)
        {
            return new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "<rtn_type>JSON</rtn_type><urls><url><viewcode>org_list</viewcode>"
                        + "<path>/wpf/main/org_list</path><type>M</type></url></urls>");
                Assert.Equal("http://messenger.example/wpf/main/org_list", request.Url.GetLeftPart(UriPartial.Path));
                Cryptor cryptor = new Cryptor();
                string key = request.Form["key"];
                Assert.Equal("v2", request.Form["key_type"]);
                Assert.Equal("kim.me", cryptor.Decrypt256(request.Form["user_id"], key));
                Assert.Equal("company.example", cryptor.Decrypt256(request.Form["domain"], key));
                Assert.Equal("session-key", cryptor.Decrypt256(request.Form["auth_key"], key));
                return orgList(request).Replace('\'', '"');
            });
        }

        public OrganizationTests()
        {
            // Office and OrgFavoritesList make the Transport, whose timer binds to the thread that made it.
            UiThread.Run(() => Transport.Instance());
        }

        /// <summary>What a finished sign-in leaves, the domain's links, and no cache yet.</summary>
        private static void SignedIn()
        {
            Auth.Instance().UserSeq = Me;
            Auth.Instance().Id = "kim.me@company.example";
            Auth.Instance().OnlyId = "kim.me";
            Auth.Instance().Domain = "company.example";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Ishid = false;
            GlobalFunc.IsLoginComplete = false;
            Office.Instance().InitOffice();
            OrgFavoritesList.Instance().InitOrgFavorites();
            File.Delete(CachePath);
            Prefix.Instance().InitPrefix();
            Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
        }

        private static User UserOf(string userSeq)
        {
            return Office.Instance().UserMap[userSeq];
        }

        [Fact]
        public void Office_builds_the_tree_from_org_list_then_from_its_cache()
        {
            int calls = 0;
            using (Server(request =>
            {
                calls++;
                Assert.Equal("", new Cryptor().Decrypt256(request.Form["treeinfo_key"], request.Form["key"]));
                return OrgList;
            }))
            {
                SignedIn();
                try
                {
                    for (int signIn = 1; signIn <= 2; signIn++)
                    {
                        NetResult result = Wait.For(handler => Office.Instance().GetData(handler));

                        Assert.Equal(Protocol.ORGANIZATION, result.Command);
                        Assert.Equal(NetStatus.NO_ERROR, result.Status);
                        List<Organization> roots = Office.Instance().Organizations;
                        Assert.Equal(new[] { "Head Office", "Lab" }, roots.Select(root => root.Name));
                        Assert.All(roots, root => Assert.Equal("DOMAIN", root.Type));
                        // users before subgroups; the signed-in user is MyInfo, online
                        Assert.Equal(new[] { "Boss", "Sales" }, roots[0].Members.Select(member => member.Name));
                        Group sales = (Group)roots[0].Members[1];
                        Assert.IsType<MyInfo>(sales.Members[0]);
                        Assert.True(((User)sales.Members[0]).IsMe);
                        Assert.Equal(UserStatus.ONLINE, ((User)sales.Members[0]).Status);
                        Assert.Same(UserOf("7002"), sales.Members[1]);
                        // employee numbers only under the selected root; userinfos give talk and photo
                        Assert.Equal("E2", UserOf("7002").No);
                        Assert.Null(UserOf("7003").No);
                        Assert.Equal("On leave", UserOf("7002").Talk);
                        Assert.Equal("http://img.example/kim.png", UserOf("7002").PhotoUrl);
                        Assert.True(UserOf("7000").IsAdmin);
                        Assert.Equal("7003", Office.Instance().UserDic["lee"]);
                        Assert.False(Office.Instance().CaptureFlag);
                        Assert.True(Office.Instance().BuddyFlag);
                        Assert.True(File.Exists(CachePath));

                        // The next sign-in of the same ID reads the encrypted cache instead of the server.
                        Setting.Instance().LastLoginID = Auth.Instance().Id;
                        Office.Instance().InitOffice();
                    }
                    Assert.Equal(1, calls);
                }
                finally
                {
                    File.Delete(CachePath);
                }
            }
        }

        [Fact]
        public void Organization_change_after_sign_in_is_merged_for_the_tree()
        {
            string reply = OrgList;
            EventHandler refreshed = delegate { };
            using (Server(request => reply))
            {
                SignedIn();
                try
                {
                    Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Office.Instance().GetData(handler)).Status);
                    Group sales = (Group)Office.Instance().Organizations[0].Members[1];
                    User kim = UserOf("7002");

                    // Kim leaves Sales, Park joins it; signed in, so the server is asked again (CHECK_ORG).
                    GlobalFunc.IsLoginComplete = true;
                    reply = OrgList.Replace("'t1'", "'t2'").Replace(
                        "{'id':'kim','user_no':'7002','no':'E2','name':'Kim','pos':'Lead','adm':'N'}",
                        "{'id':'park','user_no':'7004','no':'E4','name':'Park','pos':'Intern','adm':'N'}");
                    NetResult result = Wait.For(handler => Office.Instance().GetData(handler));

                    Assert.Equal(NetStatus.CHECK_ORG, result.Status);
                    Assert.Equal(new[] { "Me", "Park" }, sales.Members.Select(member => member.Name));
                    StructMember deleted = Assert.Single(Office.Instance().DeleteMemberList);
                    Assert.Same(sales, deleted.Parent);
                    Assert.Same(kim, deleted.Child);
                    StructMember added = Assert.Single(Office.Instance().AddMemberList);
                    Assert.Same(sales, added.Parent);
                    Assert.Equal("Park", added.Child.Name);
                    Assert.Equal(1, added.Order);
                    Assert.Equal("E4", UserOf("7004").No);
                    Assert.Empty(Office.Instance().MoveMemberList);

                    // The head office leaves and a plant joins (the tree view model's refresh stands
                    // in here): Lab's Ops and the plant hold groups but no users of their own.
                    Office.Instance().RefreshOrgViewModelEvent += refreshed;
                    reply = @"{'data':[{'result':'TRUE','treeinfo_key':'t3','userinfo_key':'u1','treeinfo':{'groupinfos':[
                      {'id':'lab','basic_info_no':'200','name':'Lab',
                       'users':[{'id':'lee','user_no':'7003','no':'E3','name':'Lee','pos':'Engineer','adm':'N'}],
                       'groups':[{'name':'Rigs','users':[{'id':'cho','user_no':'7005','no':'E5','name':'Cho','pos':'Staff','adm':'N'}]},
                         {'name':'Ops','groups':[{'name':'Night','users':[{'id':'han','user_no':'7006','no':'E6','name':'Han','pos':'Staff','adm':'N'}]}]}]},
                      {'id':'plant','basic_info_no':'300','name':'Plant','groups':[{'name':'Line','users':[]}]}]}}]}";
                    Assert.Equal(NetStatus.CHECK_ORG, Wait.For(handler => Office.Instance().GetData(handler)).Status);
                    Assert.Equal(new[] { "Lab", "Plant" }, Office.Instance().Organizations.Select(root => root.Name));
                    Assert.Equal("lab", Office.Instance().SelectedGroupId());
                    Group lab = (Group)Office.Instance().Organizations[0];
                    Assert.Equal(new[] { "Lee", "Rigs", "Ops" }, lab.Members.Select(member => member.Name));
                    Assert.Equal("Night", ((Group)lab.Members[2]).Members.Single().Name);

                    // A root without basic_info_no joins after one has left.
                    reply = reply.Replace("'t3'", "'t4'").Replace("]}}]}", ",{'id':'mill','name':'Mill'}]}}]}");
                    Assert.Equal(NetStatus.CHECK_ORG, Wait.For(handler => Office.Instance().GetData(handler)).Status);
                    Assert.Equal(new[] { "Lab", "Plant", "Mill" }, Office.Instance().Organizations.Select(root => root.Name));
                }
                finally
                {
                    Office.Instance().RefreshOrgViewModelEvent -= refreshed;
                    GlobalFunc.IsLoginComplete = false;
                    File.Delete(CachePath);
                }
            }
        }

        [Fact]
        public void Presence_replies_change_the_users_status()
        {
            using (Server(request => OrgList))
            {
                SignedIn();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Office.Instance().GetData(handler)).Status);
                Office.Instance().SetMobileUser(new JArray("7003"));

                // RESGetUserStatus as Transport hands it over: PC entries only, the first per user
                // wins; whoever is missing is offline, or on mobile when the device list says so. The
                // signed-in user stays online.
                Office.Instance().SetUserStatus("RESGetUserStatus", JArray.Parse(@"[{'userSeq':'7000','status':'1'},
                    {'userSeq':'7002','status':'2','type':'PC'},{'userSeq':'7002','status':'1','type':'PC'},
                    {'userSeq':'7003','status':'1','type':'MOBILE'}]".Replace('\'', '"')));
                Assert.Equal(UserStatus.ONLINE, UserOf("7000").Status);
                Assert.Equal(UserStatus.ABSENT, UserOf("7002").Status);
                Assert.Equal(UserStatus.MOBILE, UserOf("7003").Status);
                Assert.Equal(UserStatus.ONLINE, UserOf(Me).Status);

                // RESSetUserStatus: one user's change; any code but 1 and 2 is offline.
                Office.Instance().SetUserStatus("RESSetUserStatus", JObject.Parse("{\"userSeq\":\"7000\",\"status\":\"3\"}"));
                Assert.Equal(UserStatus.OFFLINE, UserOf("7000").Status);
            }
        }

        /// <summary>
        /// The favourite folders and buddies come from /favorites/List on the message RPC server. Its
        /// reply is read by GetFavoritesList, which names Application and is followed through the code.
        /// </summary>
        [Fact]
        public void Favourites_are_asked_for_with_the_session()
        {
            JObject asked = null;
            using (new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("https://msgrpc.example/favorites/List", request.Url.GetLeftPart(UriPartial.Path));
                asked = JObject.Parse(request.Form["params"]);
                return "{\"code\":\"0000\",\"mesg\":\"\",\"result\":[]}";
            }))
            {
                Auth.Instance().UserSeq = Me;
                Auth.Instance().Authkey = "session-key";
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);

                NetResult result = Wait.For(handler => OrgFavoritesList.Instance().GetData(handler));

                Assert.Equal(Protocol.FAVORITES, result.Command);
                Assert.Equal(Me, (string)asked["userSeq"]);
                Assert.Equal("session-key", (string)asked["access_token"]);
            }
        }

        /// <summary>
        /// The members and delete-buddy replies carry only the dummy of their request: OrgFavoritesList
        /// keeps each such request under it (REQAddMembers, REQDeleteMembers, REQMoveMembers,
        /// REQDeleteBuddy), and the tree takes it back once from the reply's dummy text, e.g. the
        /// source list, target list and members of a move.
        /// </summary>
        [Fact]
        public void Members_reply_finds_its_request_by_the_dummy_once()
        {
            OrgFavoritesList.Instance().InitOrgFavorites();
            JObject move = JObject.Parse("{\"group_no\":\"10\",\"target_no\":\"20\",\"members\":[\"7002\"],\"dummy\":41}");
            OrgFavoritesList.Instance().SetReqData(41, move);

            Assert.Null(OrgFavoritesList.Instance().GetReqData("40"));
            Assert.Same(move, OrgFavoritesList.Instance().GetReqData("41"));
            Assert.Null(OrgFavoritesList.Instance().GetReqData("41"));
        }
    }
}
