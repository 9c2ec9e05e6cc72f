using System;
using System.IO;
using Messenger.Models;
using Messenger.Networks;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The update check that follows Prefix at sign-in. Under Mono the running main module is
    /// /usr/bin/mono-sgen, whose FileVersion is null and beside which no MessengerHistory.txt lies, so
    /// the "up to date" answer (NO_ERROR) cannot be reached here.
    /// </summary>
    public class XVersionTests
    {
        private static FakeServer UpdateServer(Func<FakeRequest, string> versionFile)
        {
            return new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "<updatepath>http://messenger.example/update/version.ini</updatepath>");
                Assert.Equal("GET", request.Method);
                Assert.Equal("/update/version.ini", request.Url.AbsolutePath);
                return versionFile(request);
            });
        }

        private static NetResult CheckAfterPrefix()
        {
            Prefix.Instance().InitPrefix();
            XVersion.Instance().InitXVersion();
            Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
            return Wait.For(handler => XVersion.Instance().GetData(handler));
        }

        [Fact]
        public void Differing_version_asks_for_the_update()
        {
            // The history file that the build carries, so that only the version differs.
            long historySize = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessengerHistory.txt")).Length;
            using (UpdateServer(request => "[FILE_VERSION]\r\nFileVersion=0.0.0.1\r\n\r\n[FILE_CRC]\r\nMessengerHistory.txt\t" + historySize + "\r\n"))
            {
                NetResult result = CheckAfterPrefix();

                Assert.Equal(Protocol.XVERSION, result.Command);
                Assert.Equal(NetStatus.UPDATE, result.Status);
            }
        }

        [Fact]
        public void Unreachable_version_file_is_an_error()
        {
            using (UpdateServer(request => { throw new InvalidOperationException("down"); }))
            {
                Assert.Equal(NetStatus.ERROR, CheckAfterPrefix().Status);
            }
        }
    }
}
