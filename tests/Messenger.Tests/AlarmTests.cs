/*
 * Checks which alarm kinds alert, as read from and saved to the notification server through the
 * AlarmSetting singleton. Each test fills the Auth singleton, starts a FakeServer whose handler
 * checks the request and answers, then calls GetData or SetData and waits on a
 * ManualResetEventSlim set by the result handler, which runs on another thread. AlarmSetting keeps
 * its values between calls, and the last test depends on this: a good read sets a baseline that
 * failed calls must leave unchanged.
 */
using System;
using System.Threading;
using Messenger.Models;
using Messenger.ViewModels;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// Which alarm kinds alert (AlarmSetting) against the notification server, https on 8443 through
    /// the fake's CONNECT tunnel. The sign-in reads them (ConnectionViewModel.LoginCompleate), the
    /// configuration window reads and saves them; both assign the result handler with '=' and hold
    /// views that Mono cannot load, so the tests join AlarmSetting the same way. AlarmViewModel's
    /// IsNotifyAlarm is where the live alarms' popups ask them.
    /// AlarmList itself cannot be loaded under Mono (it keeps maps of WebBrowserWindow and
    /// TaskBarWindow), so its lists, counts and NotifyAlarm are followed through the code instead.
    /// </summary>
    public class AlarmTests
    {
        /// <summary>
        /// Compared without the query string, so the GET's user_seq parameter does not affect the
        /// match; inside the tunnel the URL is rebuilt from the Host header, port included.
        /// </summary>
        private const string Server = "https://notification.service.example:8443/settings";

        /// <summary>
        /// Auth is a shared singleton that other tests also set, so each test fills it first;
        /// AssertSession expects exactly these two values.
        /// </summary>
        private static void SignedIn()
        {
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().Authkey = "session-key";
        }

        /// <summary>
        /// Only Type is set, so IsNotifyAlarm decides from the type and the current AlarmSetting
        /// values alone.
        /// </summary>
        private static AlarmViewModel Notice(string type)
        {
            return new AlarmViewModel(new Alarm { Type = type });
        }

        private static void AssertSession(FakeRequest request, string method)
        {
            Assert.Equal(Server, request.Url.GetLeftPart(UriPartial.Path));
            Assert.Equal(method, request.Method);
            Assert.Equal("Session session-key", request.Headers["Authorization"]);
        }

        [Fact]
        public void Settings_read_at_sign_in_decide_which_alarms_alert()
        {
            SignedIn();
            // A failed assertion in the handler becomes a 500 answer from FakeServer.Respond, so
            // the test then fails on the timed-out wait rather than on the assertion itself.
            using (new FakeServer(request =>
            {
                AssertSession(request, "GET");
                Assert.Equal("1001", System.Web.HttpUtility.ParseQueryString(request.Url.Query)["user_seq"]);
                return "{\"cmsg_alarm_use\":\"1\",\"mail_alarm_use\":\"1\",\"bbs_alarm_use\":\"1\",\"ea_alarm_use\":\"0\","
                    + "\"share_alarm_use\":\"0\",\"group_alarm_use\":\"1\",\"news_alarm_use\":\"0\",\"insa_alarm_use\":\"1\"}";
            }))
            {
                ManualResetEventSlim read = new ManualResetEventSlim();
                AlarmSetting.Instance().GetAlarmSettingEvent = (sender, e) => read.Set();
                AlarmSetting.Instance().GetData();
                Assert.True(read.Wait(TimeSpan.FromSeconds(20)), "no settings");
            }

            // The JSON maps to alarm types as traced here: ea_alarm_use "0" makes "sign" silent,
            // share "0" makes "shar" silent, news "0" makes "news" silent, while bbs, group and
            // insa at "1" alert.
            Assert.True(AlarmSetting.Instance().BCmsg);
            Assert.True(AlarmSetting.Instance().BMail);
            Assert.True(Notice("bbs").IsNotifyAlarm());
            Assert.True(Notice("group").IsNotifyAlarm());
            Assert.True(Notice("insa").IsNotifyAlarm());
            Assert.False(Notice("sign").IsNotifyAlarm());
            Assert.False(Notice("shar").IsNotifyAlarm());
            Assert.False(Notice("news").IsNotifyAlarm());
            // Calendar and user notices alert whatever the settings say.
            Assert.True(Notice("plan").IsNotifyAlarm());
            Assert.True(Notice("user").IsNotifyAlarm());
        }

        [Fact]
        public void Settings_saved_in_the_configuration_are_sent_and_kept()
        {
            SignedIn();
            FakeRequest saved = null;
            using (new FakeServer(request =>
            {
                AssertSession(request, "PUT");
                saved = request;
                return "{}";
            }))
            {
                ManualResetEventSlim done = new ManualResetEventSlim();
                AlarmSetting.Instance().SetAlarmSettingEvent = (sender, e) => done.Set();
                // The eight flags are in the order cmsg, mail, bbs, ea, share, group, news, insa,
                // and each is sent as "1" for true and "0" for false, as the form checks below
                // show.
                AlarmSetting.Instance().SetData(false, true, false, true, true, false, true, false);
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "not saved");
            }

            // saved is assigned before the handler returns, and done is set only after the answer
            // arrives, so it is filled by now.
            Assert.Equal("1001", saved.Form["user_seq"]);
            Assert.Equal("0", saved.Form["cmsg_alarm_use"]);
            Assert.Equal("1", saved.Form["mail_alarm_use"]);
            Assert.Equal("0", saved.Form["bbs_alarm_use"]);
            Assert.Equal("1", saved.Form["ea_alarm_use"]);
            Assert.Equal("1", saved.Form["share_alarm_use"]);
            Assert.Equal("0", saved.Form["group_alarm_use"]);
            Assert.Equal("1", saved.Form["news_alarm_use"]);
            Assert.Equal("0", saved.Form["insa_alarm_use"]);

            // A successful save also updates the values held in memory, not only the server's
            // copy.
            Assert.False(AlarmSetting.Instance().BCmsg);
            Assert.True(AlarmSetting.Instance().BMail);
        }

        [Fact]
        public void A_failed_read_or_save_keeps_the_settings()
        {
            SignedIn();
            // Only cmsg and bbs are switched on, which gives the baseline that the failed calls
            // below must leave in place.
            using (new FakeServer(request => "{\"cmsg_alarm_use\":\"1\",\"bbs_alarm_use\":\"1\"}"))
            {
                ManualResetEventSlim read = new ManualResetEventSlim();
                AlarmSetting.Instance().GetAlarmSettingEvent = (sender, e) => read.Set();
                AlarmSetting.Instance().GetData();
                Assert.True(read.Wait(TimeSpan.FromSeconds(20)), "no settings");
            }

            int answered = 0;
            using (new FakeServer(request =>
            {
                Interlocked.Increment(ref answered);
                // Makes every request fail with status 500 and body "down".
                throw new FakeStatusException(500, "down");
            }))
            {
                ManualResetEventSlim raised = new ManualResetEventSlim();
                AlarmSetting.Instance().GetAlarmSettingEvent = (sender, e) => raised.Set();
                AlarmSetting.Instance().SetAlarmSettingEvent = (sender, e) => raised.Set();
                AlarmSetting.Instance().GetData();
                AlarmSetting.Instance().SetData(false, false, false, false, false, false, false, false);
                // Two answers mean both GetData and SetData reached the server; the extra second
                // of waiting shows that neither result handler ran after the failure.
                Assert.True(SpinWait.SpinUntil(() => answered == 2, TimeSpan.FromSeconds(20)), "not asked");
                Assert.False(raised.Wait(TimeSpan.FromSeconds(1)), "a failure was reported as done");
            }

            Assert.True(AlarmSetting.Instance().BCmsg);
            Assert.True(Notice("bbs").IsNotifyAlarm());
        }
    }
}
