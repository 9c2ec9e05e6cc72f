using System;
using Messenger.Models;
using Messenger.Networks;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The update check that follows Prefix at sign-in. Under Mono the running main module is
    /// /usr/bin/mono-sgen, whose FileVersion is null and beside which no MessengerHistory.txt lies, so
    /// every version file that is read asks for the update there: the comparison (CheckFileVersion,
    /// CheckFileCrc) is followed through the code, and what runs here is the request and its failure.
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
        public void Unreachable_version_file_is_an_error()
        {
            using (UpdateServer(request => { throw new InvalidOperationException("down"); }))
            {
                Assert.Equal(NetStatus.ERROR, CheckAfterPrefix().Status);
            }
        }
    }
}
