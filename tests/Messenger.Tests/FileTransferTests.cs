using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Messenger.Models;
using Messenger.Networks;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// Files in chat against the file server (https through the fake's CONNECT tunnel). Chat starts
    /// each transfer on the thread pool (Chat.FileTransfer, Chat.ImageCache) and FileBox and the
    /// emoticon lists call MsgFileTransfer the same way; Chat itself cannot be loaded under Mono (its
    /// fields read Application's resources), so the tests call MsgFileTransfer as Chat does and read
    /// what its callback gets.
    /// </summary>
    public class FileTransferTests
    {
        private const string FileServer = "https://fileserver.example/transfer/";

        /// <summary>What the transfer's callback received, in order.</summary>
        private class Calls
        {
            public readonly BlockingCollection<Tuple<Protocol, NetStatus, int, string>> All = new BlockingCollection<Tuple<Protocol, NetStatus, int, string>>();

            public void Callback(Protocol command, NetStatus status, MsgFile msgFile, int data, string text)
            {
                All.Add(Tuple.Create(command, status, data, text));
            }

            /// <summary>Skips progress reports; returns the first other call.</summary>
            public Tuple<Protocol, NetStatus, int, string> Result()
            {
                Tuple<Protocol, NetStatus, int, string> call;
                do
                    Assert.True(All.TryTake(out call, TimeSpan.FromSeconds(20)), "no result");
                while (call.Item1 == Protocol.UPLOAD_PROGRESS || call.Item1 == Protocol.DOWNLOAD_PROGRESS);
                return call;
            }
        }

        private static void SignedIn()
        {
            // Callbacks then run on the thread pool, as under Chat, not on the blocked test thread.
            SynchronizationContext.SetSynchronizationContext(null);
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().SocketId = "socket-7";
        }

        /// <summary>The multipart request's parts by name: the value, or for a file part "filename|content".</summary>
        private static Dictionary<string, string> Parts(FakeRequest request)
        {
            string boundary = request.Headers["Content-Type"].Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            Dictionary<string, string> parts = new Dictionary<string, string>();
            foreach (string part in request.Body.Split(new[] { "--" + boundary }, StringSplitOptions.None).Skip(1))
            {
                if (part.StartsWith("--"))
                    break;
                string[] headAndBody = part.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
                string head = headAndBody[0];
                string value = headAndBody[1].Substring(0, headAndBody[1].Length - 2);
                string name = head.Split(new[] { "name=\"" }, StringSplitOptions.None)[1].Split('"')[0];
                string[] file = head.Split(new[] { "filename=\"" }, StringSplitOptions.None);
                parts[name] = file.Length > 1 ? file[1].Split('"')[0] + "|" + value : value;
            }
            return parts;
        }

        /// <summary>A picked file as ChatWindowModel.UploadFileTransfer describes it.</summary>
        private static MsgFile Upload(string path)
        {
            return new MsgFile { Message = Path.GetFileName(path), Total = (int)new FileInfo(path).Length, Dummy = "3",
                Protocol = Protocol.UPLOAD, Path = path, BuddyMsg = "0", FileType = "N", AttachType = "F" };
        }

        [Fact]
        public void Upload_sends_the_file_with_the_room_and_gets_its_message_number()
        {
            SignedIn();
            string path = Path.Combine(Path.GetTempPath(), "report " + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, "quarterly numbers");
            Dictionary<string, string> parts = null;
            using (new FakeServer(request =>
            {
                Assert.Equal("POST", request.Method);
                Assert.Equal(FileServer + "upload", request.Url.GetLeftPart(UriPartial.Path));
                parts = Parts(request);
                return "{\"code\":\"0000\",\"mesg\":\"\",\"result\":{\"msgSeq\":\"501\",\"fileSeq\":\"9001\"}}";
            }))
            {
                Calls calls = new Calls();
                MsgFile msgFile = Upload(path);
                new MsgFileTransfer().UploadFileTransfer(calls.Callback, msgFile, "77");

                Tuple<Protocol, NetStatus, int, string> result = calls.Result();
                Assert.Equal(Protocol.UPLOAD_COMPLEATE, result.Item1);
                Assert.Equal(NetStatus.NO_ERROR, result.Item2);
                Assert.Equal("501", msgFile.MsgSeq);
                Assert.Equal("9001", msgFile.FileSeq);
            }
            File.Delete(path);

            Assert.Equal("1001", parts["userSeq"]);
            Assert.Equal("session-key", parts["access_token"]);
            Assert.Equal("socket-7", parts["socket_id"]);
            Assert.Equal("77", parts["roomSeq"]);
            Assert.Equal("3", parts["dummy"]);
            Assert.Equal("N", parts["fileType"]);
            Assert.Equal(Path.GetFileName(path) + "|quarterly numbers", parts["file"]);
        }

        /// <summary>
        /// A screenshot has no file: its bytes go up. A refusal is UPLOAD_ERROR, with status 0 so that
        /// Chat passes it on to the window.
        /// </summary>
        [Fact]
        public void Refused_screenshot_upload_is_an_upload_error()
        {
            SignedIn();
            string sent = null;
            using (new FakeServer(request =>
            {
                sent = Parts(request)["file"];
                return "{\"code\":\"E0004\",\"mesg\":\"refused\",\"result\":{}}";
            }))
            {
                Calls calls = new Calls();
                MsgFile msgFile = new MsgFile { Message = "shot.bmp", Path = "clipboard", ScreenShotData = Encoding.ASCII.GetBytes("BMpicture"),
                    Total = 9, Dummy = "4", FileType = "I", BuddyMsg = "0" };
                new MsgFileTransfer().UploadFileTransfer(calls.Callback, msgFile, "77");

                Tuple<Protocol, NetStatus, int, string> result = calls.Result();
                Assert.Equal(Protocol.UPLOAD_ERROR, result.Item1);
                Assert.Equal(NetStatus.NO_ERROR, result.Item2);
            }
            Assert.Equal("shot.bmp|BMpicture", sent);
        }

        /// <summary>Chat's cancel (CancelTransFile) stops the running download: nothing is saved or reported.</summary>
        [Fact]
        public void Cancel_stops_a_running_download()
        {
            SignedIn();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            ManualResetEventSlim asked = new ManualResetEventSlim();
            ManualResetEventSlim release = new ManualResetEventSlim();
            using (new FakeServer(request => { asked.Set(); release.Wait(TimeSpan.FromSeconds(20)); return "late content"; }))
            {
                Calls calls = new Calls();
                MsgFileTransfer transfer = new MsgFileTransfer();
                transfer.DownloadFileTransfer(calls.Callback, new MsgFile { FileSeq = "9003", Path = path }, "77");
                Assert.True(asked.Wait(TimeSpan.FromSeconds(20)), "not asked");

                transfer.CancelFileTrans();
                release.Set();

                Tuple<Protocol, NetStatus, int, string> call;
                Assert.False(calls.All.TryTake(out call, TimeSpan.FromSeconds(2)), "the cancelled download reported " + call);
            }
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// A chat picture's thumbnail comes into memory with its format; a preview whose picture cannot
        /// be read gets the format "unknown", which ImagePreviewWindow shows as an error.
        /// </summary>
        [Fact]
        public void Image_cache_hands_over_the_thumbnail_and_its_format()
        {
            SignedIn();
            using (new FakeServer(request =>
            {
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                Assert.Equal("Y", query["thumbnail"]);
                return query["fileSeq"] == "9001" ? "BMthumbnail" : "not a picture";
            }))
            {
                Calls calls = new Calls();
                MsgFile picture = new MsgFile { MsgSeq = "501", FileSeq = "9001", FileType = "I" };
                new MsgFileTransfer().NewImageCache(calls.Callback, picture, "Y");

                Tuple<Protocol, NetStatus, int, string> result = calls.Result();
                Assert.Equal(Protocol.IMAGE_CACHE, result.Item1);
                Assert.Equal(NetStatus.NO_ERROR, result.Item2);
                Assert.Equal("BMP", result.Item4);
                Assert.Equal("BMthumbnail", Encoding.ASCII.GetString(picture.ScreenShotData));

                new MsgFileTransfer().NewImageCache(calls.Callback, new MsgFile { FileSeq = "9004", FileType = "I", BImagePreview = true }, "Y");
                result = calls.Result();
                Assert.Equal(Protocol.IMAGEPREVIEW_CACHE, result.Item1);
                Assert.Equal("unknown", result.Item4);
            }
        }
    }
}
