using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// Image preview, screenshot and drawboard. Their windows (ImagePreviewWindow, ScreenShotOpacityWindow,
    /// DrawboardMenuWindow, the chat window's members) cannot run under Mono, nor can UndoRedo (its stacks
    /// hold InkCanvasMemento, whose fields are WPF types). What runs: the room's picture list that the
    /// preview pages through (Search against the message RPC server, handed to the room's Chat).
    /// </summary>
    public class ImageTests
    {
        private const string SearchUrl = "https://msgrpc.example/message/msgrpc/Search";

        /// <summary>
        /// The room's Chat as ChatList holds it; Chat's constructor reads Application's resources, so it
        /// is made without it and given what the constructor sets up for this path.
        /// </summary>
        private static Chat OpenRoom(string roomSeq)
        {
            UiThread.Run(() => Transport.Instance());
            Chat chat = (Chat)FormatterServices.GetUninitializedObject(typeof(Chat));
            typeof(Chat).GetField("_transport", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chat, Transport.Instance());
            chat.RoomSeq = roomSeq;
            chat.ChatMessage = new Dictionary<string, ChatMessage>();
            chat.ImageMsgFileList = new List<MsgFile>();
            chat.FirstMsgSeq = "500";
            ChatList.Instance().DicChat.Remove(roomSeq);
            ChatList.Instance().Add(roomSeq, chat);
            return chat;
        }

        private static string Image(string msgSeq, DateTime sent, string fileInfo)
        {
            return "{'roomSeq':'77','msgSeq':'" + msgSeq + "','message':'photo " + msgSeq + ".png','attach_type':'F','file_type':'I',"
                + "'sent_date':'" + sent.ToString("yyyy-MM-dd") + "','sent_time':'" + sent.ToString("HH:mm") + "'," + fileInfo + "}";
        }

        /// <summary>
        /// Opening the preview asks for the room's pictures (ChatWindowModel.SearchFileList: attachment
        /// type F, file type I, from the room's first message). The pictures of the last 7 days become
        /// the list the preview pages through, oldest first, with their file numbers from either form of
        /// the reply; a picture already listed from the history stays; the window is told (its previous
        /// and next buttons follow).
        /// </summary>
        [Fact]
        public void Opening_the_preview_lists_the_rooms_recent_pictures()
        {
            List<JObject> requests = new List<JObject>();
            DateTime now = DateTime.Now;
            string reply = "{'code':'0000','mesg':'ok','total':3,'result':["
                + Image("640", now.AddDays(-1), "'file_info':{'fileName':'a.png','fileSeq':'9001','fileSize':'2048','service':'1'}") + ","
                + Image("610", now.AddDays(-3), "'fileName':'b.gif','fileSeq':'9002','fileSize':'4096'") + ","
                + Image("420", now.AddDays(-10), "'fileName':'old.png','fileSeq':'9003','fileSize':'10'") + "]}";
            using (new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal(SearchUrl, request.Url.GetLeftPart(UriPartial.Path));
                lock (requests)
                    requests.Add(JObject.Parse(request.Form["params"]));
                return reply.Replace('\'', '"');
            }))
            {
                Auth.Instance().UserSeq = "1001";
                Auth.Instance().Authkey = "session-key";
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
                Chat chat = OpenRoom("77");
                chat.ImageMsgFileList.Add(new MsgFile { MsgSeq = "650", FileSeq = "9010" });
                int told = 0;
                chat.SetImageFileMsgSeqListEvent = (sender, e) => told++;

                Wait.For(handler => Search.Instance().GetData(handler, chat.RoomSeq, "F", "I", null, chat.FirstMsgSeq));

                JObject sent = requests.Single();
                Assert.Equal("1001", (string)sent["userSeq"]);
                Assert.Equal("session-key", (string)sent["access_token"]);
                Assert.Equal("77", (string)sent["roomSeq"]);
                Assert.Equal("500", (string)sent["firstMsgSeq"]);
                Assert.Equal("F", (string)sent["attachType"]);
                Assert.Equal("I", (string)sent["fileType"]);
                Assert.Null(sent["message"]);
                Assert.Equal(new[] { "610", "640", "650" }, chat.ImageMsgFileList.Select(file => file.MsgSeq));
                Assert.Equal(new[] { "9002", "9001", "9010" }, chat.ImageMsgFileList.Select(file => file.FileSeq));
                Assert.Equal(new[] { "b.gif", "a.png" }, chat.ImageMsgFileList.Take(2).Select(file => file.Name));
                Assert.All(chat.ImageMsgFileList.Take(2), file => Assert.Equal("download", file.Method));
                Assert.Equal(1, told);
                ChatList.Instance().DicChat.Remove("77");
            }
        }
    }
}
