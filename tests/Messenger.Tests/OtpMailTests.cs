using System;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The OTP panel's "send the code again" (ConnectionViewModel.OtpMailSend → OtpMailAuth against
    /// msgrpc). The panel and its message box belong to MainWindow, which Mono cannot load; the local
    /// texts for a reply without a message read Application's resources and are followed through the code.
    /// </summary>
    public class OtpMailTests
    {
        /// <summary>The user is named by the sign-in's ID and domain; the server's message is the one shown.</summary>
        [Fact]
        public void Code_mail_is_asked_for_the_signing_in_user_and_the_servers_message_shown()
        {
            Auth.Instance().OnlyId = "kim";
            Auth.Instance().Domain = "company.example";
            JObject sent = null;
            using (new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("https://msgrpc.example/message/msgrpc/OtpMail", request.Url.GetLeftPart(UriPartial.Path));
                sent = JObject.Parse(request.Form["params"]);
                return "{\"code\":\"0000\",\"mesg\":\"The code was sent to k***@company.example\"}";
            }))
            {
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);

                NetResult result = Wait.For(handler => OtpMailAuth.Instance().GetData(handler));

                Assert.Equal(Protocol.OTPMAILAUTH, result.Command);
                Assert.Equal(NetStatus.SUCCESS, result.Status);
                Assert.Equal("The code was sent to k***@company.example", OtpMailAuth.Instance().ResponseMessage);
            }
            Assert.Equal("kim", (string)sent["user_id"]);
            Assert.Equal("company.example", (string)sent["domain"]);
        }
    }
}
