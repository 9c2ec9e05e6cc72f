using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The chat room's model. Most of the chat cannot run under Mono: Transport.Send and
    /// Transport.OnReceived name Application (so no REQRoomRead, REQRoomWrite or REQRoomAddUser goes
    /// out and no RESRoomRead, RESRoomWrite, Notify, RESStatus or RESRoomAddUser comes in), Chat.Parser
    /// reads Application's resources, and ChatWindowModel holds the ChatWindow. What runs is the
    /// in-room search (Search against the message RPC server, its result handed to the room's Chat),
    /// the room's file transfers against the file server and ChatList's routing by room number. Chat's constructor reads two of Application's
    /// resources (its field initialisers), so the room's Chat is made without it and given what the
    /// constructor sets up.
    /// </summary>
    public class ChatTests
    {
        private const string SearchUrl = "https://msgrpc.example/message/msgrpc/Search";

        private static Chat OpenRoom(string roomSeq)
        {
            UiThread.Run(() => Transport.Instance());   // Transport's timer belongs to the UI thread
            Chat chat = (Chat)FormatterServices.GetUninitializedObject(typeof(Chat));
            typeof(Chat).GetField("_transport", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chat, Transport.Instance());
            chat.RoomSeq = roomSeq;
            chat.ChatMessage = new Dictionary<string, ChatMessage>();
            chat.SearchMessageDic = new Dictionary<string, ChatMessage>();
            chat.SearchMsg = new ChatMessage();
            chat.FirstMsgSeq = "500";
            chat.FileTransferDic = new Dictionary<string, MsgFile>();
            chat.ImageMsgFileList = new List<MsgFile>();
            typeof(Chat).GetField("_msgFileTransferList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chat, new Dictionary<string, MsgFileTransfer>());
            typeof(Chat).GetField("_downloadErrorMessage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chat, " download failed.");
            ChatList.Instance().DicChat.Remove(roomSeq);
            ChatList.Instance().Add(roomSeq, chat);
            return chat;
        }

        /// <summary>The message RPC server: the search's requests (their params) go to answer.</summary>
        private static FakeServer Server(List<JObject> requests, Func<JObject, string> answer)
        {
            return new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal(SearchUrl, request.Url.GetLeftPart(UriPartial.Path));
                JObject form = JObject.Parse(request.Form["params"]);
                lock (requests)
                    requests.Add(form);
                return answer(form).Replace('\'', '"');
            });
        }

        private static void SignedIn()
        {
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().Authkey = "session-key";
            Prefix.Instance().InitPrefix();
            Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
        }

        private static string Hits(int total, params string[] msgSeqs)
        {
            return "{'code':'0000','mesg':'ok','total':" + total + ",'result':["
                + string.Join(",", msgSeqs.Select(msgSeq => "{'roomSeq':'77','msgSeq':'" + msgSeq
                    + "','message':'lunch at " + msgSeq + "','sent_date':'2026-12-01','sent_time':'12:00','attach_type':'N','file_type':''}"))
                + "]}";
        }

        /// <summary>
        /// ChatWindowModel.SearchMessageGetData: the room, its first message and the text go to the
        /// search; the hits become the room's, the newest is the one shown and the loaded messages
        /// make way for the page read around it (that REQRoomRead cannot be sent under Mono). Hits are
        /// ordered by number, also past a new digit.
        /// </summary>
        [Fact]
        public void Room_search_shows_the_newest_hit()
        {
            List<JObject> requests = new List<JObject>();
            using (Server(requests, form => Hits(5, "1001", "995", "1003")))
            {
                SignedIn();
                Chat chat = OpenRoom("77");
                chat.ChatMessage.Add("700", new ChatMessage { MsgSeq = "700" });

                Wait.For(handler => Search.Instance().GetData(handler, "lunch", chat.RoomSeq, null, chat.FirstMsgSeq));

                JObject sent = requests.Single();
                Assert.Equal("1001", (string)sent["userSeq"]);
                Assert.Equal("session-key", (string)sent["access_token"]);
                Assert.Equal("77", (string)sent["roomSeq"]);
                Assert.Equal("500", (string)sent["firstMsgSeq"]);
                Assert.Equal("lunch", (string)sent["message"]);
                Assert.Null(sent["msgSeq"]);
                Assert.Equal(new[] { "995", "1001", "1003" }, chat.SearchMessageDic.Keys);
                Assert.Equal("1003", chat.SearchMsg.MsgSeq);
                Assert.Equal(5, chat.TotalSearchMsg);
                Assert.True(chat.IsSearchRead);
                Assert.Empty(chat.ChatMessage);
                ChatList.Instance().DicChat.Remove("77");
            }
        }

        /// <summary>
        /// Search up from the oldest hit held (the up button, Chat.SearchPosMove): the next page of
        /// hits is asked for from that hit, joins the ones held, and its newest (the nearest older hit)
        /// is shown; the total stays the first search's.
        /// </summary>
        [Fact]
        public void Search_up_past_the_held_hits_reads_the_next_page()
        {
            List<JObject> requests = new List<JObject>();
            using (Server(requests, form => Hits(9, "520", "580")))
            {
                SignedIn();
                Chat chat = OpenRoom("77");
                chat.SearchMessageDic.Add("610", new ChatMessage { MsgSeq = "610" });
                chat.SearchMessageDic.Add("640", new ChatMessage { MsgSeq = "640" });
                chat.SearchMsg = chat.SearchMessageDic["610"];
                chat.TotalSearchMsg = 5;

                chat.SearchPosMove(true, "lunch");

                Assert.True(SpinWait.SpinUntil(() => chat.SearchMsg.MsgSeq == "580", TimeSpan.FromSeconds(20)), "no page");
                JObject sent = requests.Single();
                Assert.Equal("610", (string)sent["msgSeq"]);
                Assert.Equal("lunch", (string)sent["message"]);
                Assert.Equal(new[] { "610", "640", "520", "580" }, chat.SearchMessageDic.Keys);
                Assert.Equal(5, chat.TotalSearchMsg);
                Assert.True(chat.IsSearchRead);
                ChatList.Instance().DicChat.Remove("77");
            }
        }

        /// <summary>
        /// A search without hits tells the chat so (SearchEmptyEvent: "no results"); a refusing server
        /// and a failed request tell it the search failed (SearchErrorEvent).
        /// </summary>
        [Fact]
        public void Search_without_hits_or_failing_is_told_to_the_chat()
        {
            string reply = null;
            List<JObject> requests = new List<JObject>();
            using (Server(requests, form =>
            {
                if (reply == null)
                    throw new FakeStatusException(500, "down");
                return reply;
            }))
            {
                SignedIn();
                Chat chat = OpenRoom("77");
                List<string> told = new List<string>();
                chat.SearchEmptyEvent = (sender, e) => told.Add("empty");
                chat.SearchErrorEvent = (sender, e) => told.Add("error");

                reply = "{'code':'0000','mesg':'ok','total':0,'result':[]}";
                Wait.For(handler => Search.Instance().GetData(handler, "lunch", "77", null, "500"));
                reply = "{'code':'E0001','mesg':'bad token'}";
                Wait.For(handler => Search.Instance().GetData(handler, "lunch", "77", null, "500"));
                reply = null;
                Wait.For(handler => Search.Instance().GetData(handler, "lunch", "77", null, "500"));

                Assert.Equal(new[] { "empty", "error", "error" }, told);
                Assert.Equal(3, requests.Count);
                ChatList.Instance().DicChat.Remove("77");
            }
        }

        /// <summary>
        /// RESRoomAddUser for a one-to-one room answers with a new room number (Chat.Parser, which
        /// Mono cannot run, then clears the messages and reloads under it): the chat is moved to the
        /// new number, so the new room's replies reach it and the old number finds nothing.
        /// </summary>
        [Fact]
        public void Invitation_into_a_new_room_moves_the_chat_to_its_number()
        {
            Chat chat = OpenRoom("77");
            ChatList.Instance().DicChat.Remove("91");

            ChatList.Instance().FindReplace("77", "91");

            Assert.Same(chat, ChatList.Instance().Find("91"));
            Assert.Null(ChatList.Instance().Find("77"));

            // A chat already kept under the new number stays, and the old number is let go.
            OpenRoom("77");
            ChatList.Instance().FindReplace("77", "91");

            Assert.Same(chat, ChatList.Instance().Find("91"));
            Assert.Null(ChatList.Instance().Find("77"));
            ChatList.Instance().DicChat.Remove("91");
        }

        /// <summary>
        /// The room's pictures (ChatWindowModel.SearchFileList: the search for attachType F and
        /// fileType I) are listed by message number, so the preview's previous and next keep their
        /// order once the numbers gain a digit.
        /// </summary>
        [Fact]
        public void Room_pictures_are_listed_in_message_order()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            List<JObject> requests = new List<JObject>();
            using (Server(requests, form => "{'code':'0000','mesg':'ok','total':3,'result':["
                + string.Join(",", new[] { "1010", "995", "1003" }.Select(msgSeq => "{'roomSeq':'77','msgSeq':'" + msgSeq
                    + "','message':'" + msgSeq + ".png','sent_date':'" + today + "','sent_time':'00:00','attach_type':'F','file_type':'I'}"))
                + "]}"))
            {
                SignedIn();
                Chat chat = OpenRoom("77");
                chat.SetImageFileMsgSeqListEvent = (sender, e) => { };

                Wait.For(handler => Search.Instance().GetData(handler, chat.RoomSeq, "F", "I", null, chat.FirstMsgSeq));

                Assert.Equal(new[] { "995", "1003", "1010" }, chat.ImageMsgFileList.Select(file => file.MsgSeq));
                ChatList.Instance().DicChat.Remove("77");
            }
        }

        /// <summary>
        /// Two files sent together (the file button takes several): MsgFileTransfer calls back on
        /// pool threads, and every call reaches the room's Chat on the UI thread (DispatcherHelper,
        /// as App sets it up there), so both become messages of the room and no transfer is left.
        /// </summary>
        [Fact]
        public void Files_sent_together_reach_the_room_on_the_UI_thread()
        {
            int msgSeq = 800;
            string[] paths = { Path.GetTempFileName(), Path.GetTempFileName() };
            using (new FakeServer(request => ("{'code':'0000','mesg':'','result':{'msgSeq':'" + Interlocked.Increment(ref msgSeq) + "','fileSeq':'9001'}}").Replace('\'', '"')))
            {
                Chat chat = OpenRoom("77");
                UiThread.Run(() =>
                {
                    DispatcherHelper.Initialize();
                    Thread ui = Thread.CurrentThread;
                    bool offThread = false;
                    int sent = 0;
                    chat.FileTransEvent = (sender, e) =>
                    {
                        offThread |= Thread.CurrentThread != ui;
                        if (((FileTransArgs)e).Protocol == Protocol.UPLOAD_COMPLEATE)
                            sent++;
                    };

                    for (int i = 0; i < 2; i++)
                        chat.FileTransfer(new MsgFile { Message = Path.GetFileName(paths[i]), Path = paths[i], Dummy = i.ToString(), Protocol = Protocol.UPLOAD, FileType = "N", BuddyMsg = "0" });

                    Assert.True(DispatcherPump.Until(() => sent == 2, TimeSpan.FromSeconds(20)), "not both sent");
                    Assert.False(offThread, "a transfer called back off the UI thread");
                    Assert.Equal(new[] { "801", "802" }, chat.ChatMessage.Keys.OrderBy(key => key));
                    Assert.Empty(chat.FileTransferDic);
                    ChatList.Instance().DicChat.Remove("77");
                });
            }
            foreach (string path in paths)
                File.Delete(path);
        }

        /// <summary>
        /// A download that fails (an expired file: 404) ends its transfer: the room is told in a
        /// notice, as of a cancel, and the window hears that the download ended, which puts its row
        /// back to its buttons.
        /// </summary>
        [Fact]
        public void Failed_download_is_told_in_the_room_and_ends_its_transfer()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            using (new FakeServer(request => { throw new FakeStatusException(404, "expired"); }))
            {
                Chat chat = OpenRoom("77");
                UiThread.Run(() =>
                {
                    DispatcherHelper.Initialize();
                    List<ChatMessage> told = new List<ChatMessage>();
                    List<Protocol> heard = new List<Protocol>();
                    chat.MsgNotifyEvent = (sender, e) => told.Add(((NotifyArgs)e).ChatMessage);
                    chat.FileTransEvent = (sender, e) => heard.Add(((FileTransArgs)e).Protocol);

                    chat.FileTransfer(new MsgFile { MsgSeq = "640", FileSeq = "9002", Name = "report.txt", Path = path, Protocol = Protocol.DOWNLOAD });

                    Assert.True(DispatcherPump.Until(() => heard.Contains(Protocol.DOWNLOAD_COMPLEATE), TimeSpan.FromSeconds(20)), "the download never ended");
                    Assert.Equal("report.txt download failed.", told.Single().Message);
                    Assert.Equal("1", told.Single().SystemMsg);
                    Assert.Empty(chat.FileTransferDic);
                    ChatList.Instance().DicChat.Remove("77");
                });
            }
        }
    }
}
