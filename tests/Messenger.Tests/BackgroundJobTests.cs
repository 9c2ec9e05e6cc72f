using System;
using System.Threading;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// What runs without a window of its own after sign-in: the unread counts that MainWindowModel asks
    /// for every 3 minutes (Count against msgrpc), and the log upload that the server asks for (RESLog;
    /// Transport.OnReceived cannot run under Mono, so the test calls MsgFileTransfer.UploadLog as that
    /// reply does, on a pool thread).
    /// </summary>
    public class BackgroundJobTests
    {
        private static void SignedIn()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Domain = "company.example";
        }

        /// <summary>
        /// The counts go out with the session; a reply's counts become the badges' and raise
        /// CompleateEvent; a reply with an error code keeps the previous counts and raises nothing.
        /// </summary>
        [Fact]
        public void Unread_counts_are_read_and_kept_on_an_error_code()
        {
            SignedIn();
            string code = "0000";
            JObject sent = null;
            using (new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("https://msgrpc.example/message/msgrpc/Count", request.Url.GetLeftPart(UriPartial.Path));
                sent = JObject.Parse(request.Form["params"]);
                return "{\"code\":\"" + code + "\",\"result\":{\"paper_cnt\":3,\"mail_cnt\":12}}";
            }))
            {
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
                AutoResetEvent raised = new AutoResetEvent(false);
                EventHandler counted = (sender, e) => raised.Set();
                Count.Instance().CompleateEvent += counted;
                try
                {
                    Count.Instance().GetData();
                    Assert.True(raised.WaitOne(TimeSpan.FromSeconds(20)), "not counted");
                    Assert.Equal("1001", (string)sent["userSeq"]);
                    Assert.Equal("session-key", (string)sent["access_token"]);
                    Assert.Equal("3", Count.Instance().PaperCnt);
                    Assert.Equal("12", Count.Instance().MailCnt);

                    code = "E0001";
                    Count.Instance().PaperCnt = "1";
                    sent = null;
                    Count.Instance().GetData();
                    Assert.True(SpinWait.SpinUntil(() => sent != null, TimeSpan.FromSeconds(20)), "not asked");
                    Assert.False(raised.WaitOne(TimeSpan.FromSeconds(1)), "an error code was counted");
                    Assert.Equal("1", Count.Instance().PaperCnt);
                }
                finally
                {
                    Count.Instance().CompleateEvent -= counted;
                }
            }
        }

        /// <summary>The log file goes to the file server with the session, while the logger keeps it open.</summary>
        [Fact]
        public void Log_upload_sends_the_log_file_with_the_session()
        {
            SignedIn();
            string marker = "log marker " + Guid.NewGuid().ToString("N");
            Logger.Info(marker);
            FakeRequest upload = null;
            using (new FakeServer(request => { upload = request; return "{}"; }))
            {
                ThreadPool.QueueUserWorkItem(state => new MsgFileTransfer().UploadLog());
                Assert.True(SpinWait.SpinUntil(() => upload != null, TimeSpan.FromSeconds(20)), "not uploaded");
            }

            Assert.Equal("POST", upload.Method);
            Assert.Equal("https://fileserver.example/transfer/log", upload.Url.AbsoluteUri);
            Assert.Contains("name=\"userSeq\"\r\n\r\n1001\r\n", upload.Body);
            Assert.Contains("name=\"access_token\"\r\n\r\nsession-key\r\n", upload.Body);
            Assert.Contains("filename=\"Messenger.log\"", upload.Body);
            Assert.Contains(marker, upload.Body);
        }
    }
}
