using System;
using System.Collections.Generic;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The attendance call (check-in after sign-in, check-out at sign-out) to https://timecheck-api.example.
    /// What ConnectionViewModel does with the answer (the notice, up to two retries, no retry on -3, the
    /// logout after a check-out) needs its ConnectionView, which Mono cannot load.
    /// </summary>
    public class CheckTimeBreakTests
    {
        private static string Field(FakeRequest request, string name)
        {
            return new Cryptor().Decrypt256(request.Form[name], request.Form["key"]);
        }

        private static void SignedIn()
        {
            Auth.Instance().OnlyId = "kim";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Domain = "company.example";
            Auth.Instance().Ishid = false;
            CheckTimeBreak.Instance().InitCheckTimeBreak();
        }

        [Fact]
        public void Check_in_sends_the_encrypted_fields_and_keeps_the_answer()
        {
            using (new FakeServer(request =>
            {
                Assert.Equal("https://timecheck-api.example/v2/messenger", request.Url.GetLeftPart(UriPartial.Path));
                Assert.Equal("POST", request.Method);
                Assert.Equal("messenger", request.Headers["X-APP-ID"]);
                Assert.Equal("v2", request.Form["key_type"]);
                Assert.Equal("session-key", Field(request, "auth_key"));
                Assert.Equal("company.example", Field(request, "domain"));
                Assert.Equal("kim", Field(request, "user_id"));
                Assert.Equal("1", Field(request, "type"));
                Assert.Equal(Field(request, "wt").Substring(0, 10), Field(request, "date"));
                return "{\"status\":\"SUCCESS\",\"message\":\"\",\"result\":{\"first_check\":\"Y\",\"logout_check\":\"N\",\"time\":\"09:01\",\"date\":\"2026-12-14\"}}";
            }))
            {
                SignedIn();
                NetResult result = Wait.For(handler => CheckTimeBreak.Instance().GetData(handler, CommuteStatus.WorkOn));

                Assert.Equal(Protocol.CHECKTIMEBREAK, result.Command);
                Assert.Equal(NetStatus.NO_ERROR, result.Status);
                Assert.Equal("SUCCESS", CheckTimeBreak.Instance().Result);
                Assert.Equal("Y", CheckTimeBreak.Instance().FirstCheck);
                Assert.Equal("09:01", CheckTimeBreak.Instance().Time);
            }
        }

        [Fact]
        public void Refusal_carries_its_code_and_the_retry_repeats_the_check_out()
        {
            List<string> types = new List<string>();
            using (new FakeServer(request =>
            {
                types.Add(Field(request, "type"));
                if (types.Count == 1)
                    throw new FakeStatusException(500, "{\"status\":\"FAIL\",\"result\":{\"code\":-1}}");
                if (types.Count == 2)
                    return "{\"status\":\"SUCCESS\",\"message\":\"\",\"result\":{\"first_check\":\"N\"}}";
                throw new FakeStatusException(502, "bad gateway");
            }))
            {
                SignedIn();
                // The server's refusal is an answer: NO_ERROR, with its status and code to act on.
                NetResult refused = Wait.For(handler => CheckTimeBreak.Instance().GetData(handler, CommuteStatus.WorkOff));
                Assert.Equal(NetStatus.NO_ERROR, refused.Status);
                Assert.Equal("FAIL", CheckTimeBreak.Instance().Result);
                Assert.Equal("-1", CheckTimeBreak.Instance().ResultCode);

                // ConnectionViewModel retries with (WorkOn, repeat): the stored check-out is sent again.
                NetResult retried = Wait.For(handler => CheckTimeBreak.Instance().GetData(handler, CommuteStatus.WorkOn, true));
                Assert.Equal(NetStatus.NO_ERROR, retried.Status);
                Assert.Equal("SUCCESS", CheckTimeBreak.Instance().Result);
                Assert.Equal(CommuteStatus.WorkOff, CheckTimeBreak.Instance().CommuteStatus);

                // Any other failure is an error.
                Assert.Equal(NetStatus.ERROR, Wait.For(handler => CheckTimeBreak.Instance().GetData(handler, CommuteStatus.WorkOff)).Status);
                Assert.Equal(new[] { "2", "2", "2" }, types);
            }
        }
    }
}
