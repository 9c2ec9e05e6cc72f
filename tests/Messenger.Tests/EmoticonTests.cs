using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// Emoticons through EmoticonList against msgrpc (/emoji/CategoryList, /emoji/ItemList) and the
    /// file server (https through the fake's CONNECT tunnel), with the user's category.data and
    /// Images folder. The picker, the settings and details windows and their models hold views that
    /// Mono cannot load, so the tests join EmoticonList as they do. Not run under Mono (followed
    /// through the code): building the category list (SetCategoryDic and SetLocalCategoryDic read
    /// Application's resources) and the new-pack badge that the sign-in's check raises after it, the
    /// bundled lists (Application.GetResourceStream), and sending the picked emoticon
    /// (ChatWindow.RoomWriteMessage → Chat.ReqRoomWrite → Transport.Send, which names Application).
    /// </summary>
    public class EmoticonTests : IDisposable
    {
        private readonly string _userFolder;

        public EmoticonTests()
        {
            EmoticonList.Instance().InitEmoticonList();
            EmoticonList.Instance().RecentEmtoicon = "";
            Auth.Instance().UserSeq = "emoticon-test-" + Guid.NewGuid().ToString("N");
            _userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Zenvoza/Messenger/" + Auth.Instance().UserSeq);
            Directory.CreateDirectory(_userFolder);
        }

        public void Dispose()
        {
            EmoticonList.Instance().InitEmoticonList();
            Directory.Delete(_userFolder, true);
            Auth.Instance().UserSeq = "1001";
        }

        private string CategoryFile
        {
            get { return Path.Combine(_userFolder, "category.data"); }
        }

        /// <summary>category.data as the first category list leaves it: pack 20 offered, not in use.</summary>
        private void CachedCategories()
        {
            File.WriteAllText(CategoryFile, ("{'result':[{'type':'20','name':'Cats','description':'Cats','uris':['c1','c2','c3','c4'],"
                + "'show_flag':'A','image_size':'S','update_dt':'1','use':'false'}],'new_category':'','recent':''}").Replace('\'', '"'));
        }

        /// <summary>The servers: the gateway, msgrpc's emoticon lists, the file server's emoticons.</summary>
        private static FakeServer Server(List<string> requests, string categories, string items)
        {
            FakeServer server = new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                lock (requests)
                    requests.Add(request.Url.AbsoluteUri + " " + request.Form["params"]);
                if (request.Url.Host == "fileserver.example")
                {
                    var query = HttpUtility.ParseQueryString(request.Url.Query);
                    return query["type"] + "/" + query["code"] + "/" + query["size"];
                }
                string answer = request.Url.AbsolutePath == "/emoji/CategoryList" ? categories : items;
                return ("{'code':'0000','mesg':'ok','result':[" + answer + "]}").Replace('\'', '"');
            });
            Prefix.Instance().InitPrefix();
            Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
            return server;
        }

        private const string CatItems = "{'uid':'1','code':'B001','uri':''},{'uid':'2','code':'B002'}";

        private static string Read(string path)
        {
            try { return File.ReadAllText(path); }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// A pack's download in the settings (EmoticonSettingWindowModel.GetItemList): its items are
        /// asked for by type, kept in category.data under the pack, loaded, and the settings are told
        /// (GetEmoticonItemListEvent), which then fetch each item's pictures.
        /// </summary>
        [Fact]
        public void Pack_items_are_loaded_and_kept_in_the_category_file()
        {
            List<string> requests = new List<string>();
            using (Server(requests, "", CatItems))
            {
                CachedCategories();
                string told = null;
                ManualResetEventSlim done = new ManualResetEventSlim();
                EmoticonList.Instance().GetEmoticonItemListEvent = (sender, e) => { told = ((EmoticonItemArgs)e).Type; done.Set(); };

                EmoticonList.Instance().GetData("itemList", "20", "download");

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "not told");
                Assert.Equal("20", told);
                string sent = requests.Single();
                Assert.StartsWith("https://msgrpc.example/emoji/ItemList ", sent);
                Assert.Equal("20", (string)JObject.Parse(sent.Substring(sent.IndexOf(' ') + 1))["category_type"]);
                Assert.Equal(new[] { "B001", "B002" }, EmoticonList.Instance().EmoticonItemDic["20"].Select(item => item.Code));
                JToken cached = JObject.Parse(File.ReadAllText(CategoryFile))["result"][0]["itemlist"];
                Assert.Equal(new[] { "B001", "B002" }, cached.Select(item => (string)item["code"]));
                Assert.Equal("20", EmoticonList.Instance().GetEmoticonType("B002"));
            }
        }

        /// <summary>
        /// A pack the user has that changed on the server (its item list asked for with "update"):
        /// every item's picture and thumbnail is downloaded anew into the user's Images folder.
        /// </summary>
        [Fact]
        public void Changed_pack_is_downloaded_into_the_users_images()
        {
            List<string> requests = new List<string>();
            using (Server(requests, "", CatItems))
            {
                CachedCategories();
                EmoticonList.Instance().EmoticonItemDic.Add("20", new List<EmoticonItem> { new EmoticonItem { Uid = "1", Code = "B001" } });
                string images = Path.Combine(_userFolder, "Images");

                EmoticonList.Instance().GetData("itemList", "20", "update");

                Assert.True(SpinWait.SpinUntil(() => Read(Path.Combine(images, "B001")) == "20/B001/s" && Read(Path.Combine(images, "B001_t")) == "20/B001/t"
                    && Read(Path.Combine(images, "B002")) == "20/B002/s" && Read(Path.Combine(images, "B002_t")) == "20/B002/t", TimeSpan.FromSeconds(20)), "not downloaded");
                Assert.Equal(new[] { "B001", "B002" }, EmoticonList.Instance().EmoticonItemDic["20"].Select(item => item.Code));
            }
        }

        /// <summary>
        /// Picked emoticons (ChatWindow.PreviewEmoji) make the recent list: newest first, each code
        /// once (picking one again leaves it where it is), at most 18; the picker saves it into
        /// category.data when it hides.
        /// </summary>
        [Fact]
        public void Recent_emoticons_keep_their_order()
        {
            CachedCategories();
            EmoticonList list = EmoticonList.Instance();

            list.SetRecentEmoticon("1001");
            list.SetRecentEmoticon("2001");
            list.SetRecentEmoticon("1001");
            Assert.Equal("2001,1001", list.RecentEmtoicon);

            for (int i = 1; i <= 17; i++)
                list.SetRecentEmoticon("A0" + i.ToString("D2"));
            string[] recent = list.RecentEmtoicon.Split(',');
            Assert.Equal(18, recent.Length);
            Assert.Equal("A017", recent[0]);
            Assert.Equal("2001", recent[17]);

            list.SaveRecentEmoticon();
            Assert.Equal(list.RecentEmtoicon, (string)JObject.Parse(File.ReadAllText(CategoryFile))["recent"]);
        }
    }
}
