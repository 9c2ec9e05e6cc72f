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
    /// The file box's model: the list of my rooms' files (FileBox against msgrpc FileSearch, https through
    /// the fake's CONNECT tunnel) and its downloads (FileBox → MsgFileTransfer → SaveFileInfo).
    /// FileBoxViewModel, FileShareWindowModel and MainWindowModel hold views, and Chat and Transport.Send
    /// read Application's resources, so none of them load under Mono: the tests call FileBox as
    /// FileBoxViewModel does (GetData("", "F", "N", null, "", search), FileTransfer with the MsgFile that
    /// its DownloadFileTransfer builds) and read the events that the view model turns into the list.
    /// The share window's room search goes through Search with that window's handler, as here; sharing
    /// itself (CreateChatWindow / REQRoomCreate with the FileItemViewModel) runs only in those classes.
    /// </summary>
    public class FileBoxTests
    {
        private const string FileSearch = "https://msgrpc.example/message/msgrpc/FileSearch";
        private const string Download = "https://fileserver.example/transfer/download";

        private static readonly string Me = "filebox-" + Guid.NewGuid().ToString("N");

        private static readonly string Files = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Zenvoza/Messenger/" + Me);

        /// <summary>What a finished sign-in leaves: the domain's links and my rooms 77 and 78.</summary>
        private static void SignedIn()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            Auth.Instance().UserSeq = Me;
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Domain = "company.example";
            using (new FakeServer(request => FakeServer.DomainInfo(request, "")))
            {
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
            }
            UiThread.Run(() =>
            {
                ChatRoomList.Instance().InitChatRoomList();
                ChatRoomList.Instance().Rooms.Add(new ChatRoom { RoomSeq = "77" });
                ChatRoomList.Instance().Rooms.Add(new ChatRoom { RoomSeq = "78" });
            });
        }

        private static JObject Listing(string roomSeq, string msgSeq, DateTime sent, string name)
        {
            return JObject.FromObject(new
            {
                msgSeq, roomSeq, sender_name = "Kim", sent_date = sent.ToString("yyyy-MM-dd"), sent_time = sent.ToString("HH:mm"),
                file_type = "N", file_info = new { fileName = name, fileSeq = "9" + msgSeq, fileSize = "2048", service = "chat" }
            });
        }

        /// <summary>Runs FileBox.GetData as FileBoxViewModel does and waits for its Loaded event.</summary>
        private static EventArgs Load(FileBox fileBox, string search)
        {
            EventArgs loaded = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            EventHandler handler = (sender, e) => { loaded = e; done.Set(); };
            fileBox.Loaded += handler;
            fileBox.GetData("", "F", "N", null, "", search);
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no list");
            fileBox.Loaded -= handler;
            return loaded;
        }

        /// <summary>
        /// Opening the file box lists the files of my rooms: those of the last 7 days, with the saved
        /// copy that SaveFileInfo knows, and apart from them the expired ones (shown behind the folder
        /// row). A search lists every hit in one list, expired ones marked.
        /// </summary>
        [Fact]
        public void File_box_lists_my_rooms_files_and_marks_the_expired()
        {
            SignedIn();
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            new SaveFileInfo().WriteFileInfoData("77", new MsgFile { MsgSeq = "501", FileSeq = "9501", Path = saved,
                SentDate = DateTime.Now.ToString("yyyy-MM-dd"), SentTime = "09:00" });
            List<JObject> asked = new List<JObject>();
            using (new FakeServer(request =>
            {
                Assert.Equal(FileSearch, request.Url.GetLeftPart(UriPartial.Path));
                Assert.Equal("POST", request.Method);
                asked.Add(JObject.Parse(request.Form["params"]));
                JArray result = new JArray(Listing("77", "501", DateTime.Now.AddDays(-1), "plan.pdf"),
                    Listing("78", "480", DateTime.Now.AddDays(-10), "old.xlsx"),
                    Listing("99", "470", DateTime.Now, "not mine.txt"));
                return new JObject(new JProperty("code", "0000"), new JProperty("mesg", ""), new JProperty("total", 3),
                    new JProperty("result", result)).ToString();
            }))
            {
                FileBox fileBox = new FileBox();

                EventArgs loaded = Load(fileBox, null);
                Assert.False(loaded is SearchArgs);
                FileItem recent = Assert.Single(fileBox.FileList);
                Assert.Equal(new[] { "501", "77", "plan.pdf", "9501", "2048", "chat", "Kim" },
                    new[] { recent.MsgSeq, recent.RoomSeq, recent.FileName, recent.FileSeq, recent.FileSize, recent.Service, recent.SenderName });
                Assert.False(recent.BExpireFile);
                Assert.True(recent.BSavedFile);
                Assert.Equal(saved, recent.Path);
                FileItem expired = Assert.Single(fileBox.ExpireFileList);
                Assert.Equal("480", expired.MsgSeq);
                Assert.True(expired.BExpireFile);
                Assert.False(expired.BSavedFile);

                loaded = Load(fileBox, "plan");
                Assert.Equal("plan", ((SearchArgs)loaded).Message);
                Assert.Equal(new[] { "501", "480" }, fileBox.FileList.Select(item => item.MsgSeq));
                Assert.Equal(new[] { false, true }, fileBox.FileList.Select(item => item.BExpireFile));
                Assert.Empty(fileBox.ExpireFileList);
            }

            // The whole list from its first page, files only; a search adds its text.
            Assert.Equal(new[] { Me, "session-key", "", "F", "N" },
                new[] { "userSeq", "access_token", "firstMsgSeq", "attachType", "fileType" }.Select(key => (string)asked[0][key]));
            Assert.Null(asked[0]["message"]);
            Assert.Equal("plan", (string)asked[1]["message"]);
            Directory.Delete(Files, true);
        }

        /// <summary>A refused search reaches the file box (FileSearchEvent), whose view then says so.</summary>
        [Fact]
        public void Refused_file_search_is_reported_to_the_file_box()
        {
            SignedIn();
            using (new FakeServer(request => "{\"code\":\"E0002\",\"mesg\":\"refused\",\"total\":0,\"result\":[]}"))
            {
                FileBox fileBox = new FileBox();
                ManualResetEventSlim failed = new ManualResetEventSlim();
                fileBox.FileSearchEvent = (sender, e) => failed.Set();
                fileBox.GetData("", "F", "N", null, "", "plan");
                Assert.True(failed.Wait(TimeSpan.FromSeconds(20)), "not reported");
            }
        }

        /// <summary>
        /// The share window's room search (FileShareWindowModel.Search hands Search its own handler):
        /// the hits come back to that handler; a failed search ends there too and is not shown in the
        /// room list.
        /// </summary>
        [Fact]
        public void File_share_search_answers_its_window_and_not_the_room_list()
        {
            SignedIn();
            JObject sent = null;
            bool fail = false;
            int roomListErrors = 0;
            EventHandler roomListError = (sender, e) => roomListErrors++;
            ChatRoomList.Instance().SearchErrorEvent += roomListError;
            try
            {
                using (new FakeServer(request =>
                {
                    if (fail)
                        throw new FakeStatusException(500, "down");
                    Assert.Equal("https://msgrpc.example/message/msgrpc/Search", request.Url.GetLeftPart(UriPartial.Path));
                    sent = JObject.Parse(request.Form["params"]);
                    return "{\"code\":\"0000\",\"result\":[{\"roomSeq\":\"77\",\"msgSeq\":\"5\",\"message\":\"budget plan\"}]}";
                }))
                {
                    NetResult found = Wait.For(handler => Search.Instance().GetData(handler, "budget"));
                    Assert.Equal(Protocol.ROOMSEARCH, found.Command);
                    Assert.Equal(NetStatus.NO_ERROR, found.Status);
                    Assert.Equal("77", (string)((JToken)found.Argument)[0]["roomSeq"]);
                    Assert.Equal("budget", (string)sent["message"]);
                    Assert.Equal("session-key", (string)sent["access_token"]);

                    fail = true;
                    Assert.Null(Wait.For(handler => Search.Instance().GetData(handler, "budget")));
                }
            }
            finally
            {
                ChatRoomList.Instance().SearchErrorEvent -= roomListError;
            }
            Assert.Equal(0, roomListErrors);
        }

        /// <summary>The MsgFile that FileBoxViewModel.DownloadFileTransfer builds for a listed file.</summary>
        private static MsgFile Listed(string msgSeq, string path, DateTime sent)
        {
            return new MsgFile { MsgSeq = msgSeq, FileSeq = "9" + msgSeq, Path = path, UserSeq = Me, Service = "chat", RoomSeq = "77",
                SentDate = sent.ToString("yyyy-MM-dd"), SentTime = sent.ToString("HH:mm") };
        }

        /// <summary>
        /// Several checked files download together; the file box hears once, when all have ended, how
        /// many failed. Each saved file is recorded by SaveFileInfo, which the list reads back; opening
        /// the room's chat window prunes the records of files sent 95 days ago or earlier.
        /// </summary>
        [Fact]
        public void Downloaded_files_are_recorded_and_old_records_pruned()
        {
            SignedIn();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The folder that a finished batch opens does not exist here, so nothing is started.
            string savePath = Setting.Instance().FileSavePath;
            Setting.Instance().FileSavePath = Path.Combine(folder, "none");
            CountdownEvent asked = new CountdownEvent(3);
            // Three at once through the one proxy (the default allows two connections to a host).
            int connectionLimit = System.Net.ServicePointManager.DefaultConnectionLimit;
            System.Net.ServicePointManager.DefaultConnectionLimit = 4;
            try
            {
                using (new FakeServer(request =>
                {
                    Assert.Equal(Download, request.Url.GetLeftPart(UriPartial.Path));
                    string fileSeq = HttpUtility.ParseQueryString(request.Url.Query)["fileSeq"];
                    // Every request is in before any answer, so all three belong to one batch.
                    asked.Signal();
                    Assert.True(asked.Wait(TimeSpan.FromSeconds(20)), "not all asked");
                    if (fileSeq == "9503")
                        throw new FakeStatusException(404, "expired");
                    return "content of " + fileSeq;
                }))
                {
                    FileBox fileBox = new FileBox();
                    List<FileBoxCompleateArgs> completed = new List<FileBoxCompleateArgs>();
                    ManualResetEventSlim done = new ManualResetEventSlim();
                    fileBox.CompleateEvent = (sender, e) => { lock (completed) completed.Add((FileBoxCompleateArgs)e); done.Set(); };

                    fileBox.FileTransfer(Listed("501", Path.Combine(folder, "plan.pdf"), DateTime.Now.AddDays(-1)));
                    fileBox.FileTransfer(Listed("502", Path.Combine(folder, "memo.txt"), DateTime.Now.AddDays(-100)));
                    fileBox.FileTransfer(Listed("503", Path.Combine(folder, "gone.zip"), DateTime.Now.AddDays(-2)));

                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "not completed");
                    Thread.Sleep(300);
                    Assert.Equal(1, Assert.Single(completed).NErrorCount);
                }
            }
            finally
            {
                System.Net.ServicePointManager.DefaultConnectionLimit = connectionLimit;
                Setting.Instance().FileSavePath = savePath;
            }

            SaveFileInfo saveFileInfo = new SaveFileInfo();
            Assert.Equal("content of 9501", File.ReadAllText(saveFileInfo.CheckFileInfoData("77", "501")));
            Assert.Equal(Path.Combine(folder, "memo.txt"), saveFileInfo.CheckFileInfoData("77", "502"));
            Assert.Null(saveFileInfo.CheckFileInfoData("77", "503"));
            Assert.False(File.Exists(Path.Combine(folder, "gone.zip")));

            saveFileInfo.ExpireFileInfoData("77");
            Assert.Equal(Path.Combine(folder, "plan.pdf"), saveFileInfo.CheckFileInfoData("77", "501"));
            Assert.Null(saveFileInfo.CheckFileInfoData("77", "502"));

            Directory.Delete(folder, true);
            Directory.Delete(Files, true);
        }
    }
}
