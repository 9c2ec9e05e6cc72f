using System;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Messenger.ViewModels;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The configuration, the profile and the side menu's favourites. Their windows
    /// (ConfigurationWindow, ProfileWindow, BesidesView, and ConfigurationWindowModel, which holds its
    /// window) cannot load under Mono, and Transport.Send names Application, so the requests sent over
    /// the websocket are followed through the code; what runs here is the storage, the HTTP calls and
    /// what is done with the server's replies.
    /// </summary>
    public class SettingsTests
    {
        private const string SettingKey = @"Software\Zenvoza\Messenger\Setting\";

        private static string Field(FakeRequest request, string name)
        {
            return new Cryptor().Decrypt256(request.Form[name], request.Form["key"]);
        }

        private static void SignedIn()
        {
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().OnlyId = "kim";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Domain = "company.example";
            Auth.Instance().Ishid = false;
        }

        /// <summary>
        /// What ConfigurationWindow saves and the side menu's favourites, as Setting keeps them under
        /// HKCU (Mono keeps its own registry): a flag as "1"/"0", a number or text as its text. Every
        /// value written is put back as it was.
        /// </summary>
        [Fact]
        public void Settings_are_kept_in_the_registry_section_by_section()
        {
            string[][] values =
            {
                new[] { "GENERAL", "AUTORUN" }, new[] { "ALERT", "MobileAppReceive" }, new[] { "MULTI", "BROWSERDEFAULT" },
                new[] { "MULTI", "FIRSTMENU" }, new[] { "SETTINGS", "MsgBoxLeft" },
            };
            bool existed = Registry.CurrentUser.OpenSubKey(@"Software\Zenvoza") != null;
            string[] created = values.Select(value => value[0]).Distinct().Where(section => Registry.CurrentUser.OpenSubKey(SettingKey + section) == null).ToArray();
            object[] before = values.Select(value => Setting.Instance().LoadRegistry(value[0], value[1])).ToArray();
            try
            {
                Setting setting = Setting.Instance();
                setting.SaveRegistry("GENERAL", "AUTORUN", true);
                setting.SaveRegistry("ALERT", "MobileAppReceive", false);
                setting.SaveRegistry("MULTI", "BROWSERDEFAULT", 0);
                setting.SaveRegistry("MULTI", "FIRSTMENU", "maillink");
                setting.SaveRegistry("SETTINGS", "MsgBoxLeft", 120.5);

                using (RegistryKey general = Registry.CurrentUser.OpenSubKey(SettingKey + "GENERAL"))
                    Assert.Equal("1", general.GetValue("AUTORUN"));
                Assert.Equal("0", setting.LoadRegistry("ALERT", "MobileAppReceive"));
                Assert.Equal("0", setting.LoadRegistry("MULTI", "BROWSERDEFAULT"));
                Assert.Equal("maillink", setting.LoadRegistry("MULTI", "FIRSTMENU"));
                Assert.Equal(120.5, Convert.ToDouble(setting.LoadRegistry("SETTINGS", "MsgBoxLeft")));
                // A value never saved reads as null, which AllLoadRegistry takes for "use the default".
                Assert.Null(setting.LoadRegistry("MULTI", "NOSUCHVALUE"));
            }
            finally
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (before[i] == null)
                        Setting.Instance().DeleteRegistry(values[i][0], values[i][1]);
                    else
                        Setting.Instance().SaveRegistry(values[i][0], values[i][1], before[i]);
                }
                foreach (string section in created)
                    Registry.CurrentUser.DeleteSubKeyTree(SettingKey + section, false);
                if (!existed)
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Zenvoza", false);
            }
        }

        /// <summary>
        /// The configuration asks the gateway whether the user is an admin, and an admin saves the
        /// capture and buddy flags; both requests carry the session encrypted with their own key.
        /// </summary>
        [Fact]
        public void Admin_flag_is_read_and_the_admin_flags_saved()
        {
            using (new FakeServer(request =>
            {
                Assert.Equal("POST", request.Method);
                Assert.Equal("session-key", Field(request, "auth_key"));
                Assert.Equal("kim", Field(request, "user_id"));
                Assert.Equal("company.example", Field(request, "domain"));
                if (request.Url.AbsoluteUri == "http://messenger.example/wpf/main/member_info")
                    return "{\"data\":[{\"result\":\"TRUE\",\"detail\":{\"admin_flag\":\"Y\"}}]}";
                Assert.Equal("http://messenger.example/wpf/main/setting", request.Url.AbsoluteUri);
                Assert.Equal("N", Field(request, "capture_flag"));
                Assert.Equal("Y", Field(request, "buddy_flag"));
                return "{\"data\":[{\"result\":\"TRUE\"}]}";
            }))
            {
                SignedIn();
                Configuration configuration = new Configuration();

                NetResult read = Wait.For(handler => configuration.GetData(new AdminInfo { IsGet = true }, handler));
                Assert.Equal(Protocol.GETADMININFO, read.Command);
                Assert.Equal(NetStatus.NO_ERROR, read.Status);
                Assert.True((bool)read.Argument);

                AdminInfo flags = new AdminInfo { IsGet = false, Capture = "N", Buddy = "Y" };
                NetResult saved = Wait.For(handler => configuration.GetData(flags, handler));
                Assert.Equal(Protocol.SETADMININFO, saved.Command);
                Assert.Equal(NetStatus.NO_ERROR, saved.Status);
                Assert.Same(flags, saved.Argument);
            }
        }

        /// <summary>A refusal, and a reply without its data list, are errors that the window reports.</summary>
        [Fact]
        public void Admin_calls_fail_on_a_refusal_or_a_reply_without_data()
        {
            using (new FakeServer(request => request.Url.AbsolutePath.EndsWith("member_info")
                ? "{\"data\":[{\"result\":\"FALSE\"}]}"
                : "{\"error\":\"no session\"}"))
            {
                SignedIn();
                Configuration configuration = new Configuration();

                NetResult read = Wait.For(handler => configuration.GetData(new AdminInfo { IsGet = true }, handler));
                Assert.Equal(Protocol.GETADMININFO, read.Command);
                Assert.Equal(NetStatus.ERROR, read.Status);

                NetResult saved = Wait.For(handler => configuration.GetData(new AdminInfo { IsGet = false, Capture = "Y", Buddy = "Y" }, handler));
                Assert.Equal(Protocol.SETADMININFO, saved.Command);
                Assert.Equal(NetStatus.ERROR, saved.Status);
            }
        }

        private static string Photo(Action<RunWorkerCompletedEventHandler> start)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            ManualResetEventSlim done = new ManualResetEventSlim();
            object result = null;
            start((sender, e) => { result = e.Error ?? e.Result; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer");
            return Assert.IsType<string>(result);
        }

        /// <summary>
        /// The profile photo goes to the file server like the log upload (userSeq, access_token, the
        /// file); its removal has no file. The window gets the server's reply, and "{}" when there is
        /// none. (On TRUE the new address then goes out as REQSetProfile, which Mono cannot send.)
        /// </summary>
        [Fact]
        public void Profile_photo_is_uploaded_and_removed_on_the_file_server()
        {
            string photo = Path.Combine(Path.GetTempPath(), "profile-photo.png");
            File.WriteAllText(photo, "PNG-BYTES");
            UiThread.Run(() => Transport.Instance().InitTransport());
            bool fail = false;
            using (new FakeServer(request =>
            {
                if (fail)
                    throw new FakeStatusException(500, "down");
                Assert.Equal("POST", request.Method);
                Assert.StartsWith("multipart/form-data; boundary=", request.Headers["Content-Type"]);
                Assert.Contains("name=\"userSeq\"\r\n\r\n1001\r\n", request.Body);
                Assert.Contains("name=\"access_token\"\r\n\r\nsession-key\r\n", request.Body);
                if (request.Url.AbsoluteUri == "https://fileserver.example/transfer/profile")
                {
                    Assert.Contains("name=\"file\"; filename=\"profile-photo.png\"", request.Body);
                    Assert.Contains("PNG-BYTES", request.Body);
                    return "{\"data\":[{\"result\":\"TRUE\",\"profile\":\"https://photo.example/S/1001.png\"}]}";
                }
                Assert.Equal("https://fileserver.example/transfer/profile/delete", request.Url.AbsoluteUri);
                Assert.DoesNotContain("name=\"file\"", request.Body);
                return "{\"data\":[{\"result\":\"TRUE\",\"profile\":\"\"}]}";
            }))
            {
                SignedIn();
                ProfileWindowModel model = new ProfileWindowModel(new MyInfo { UserSeq = "1001" });

                Assert.Equal("https://photo.example/S/1001.png", (string)JObject.Parse(Photo(handler => model.UpdateProfileImage(photo, handler)))["data"][0]["profile"]);
                Assert.Equal("TRUE", (string)JObject.Parse(Photo(handler => model.ResetProfileImage(handler)))["data"][0]["result"]);
                fail = true;
                Assert.Equal("{}", Photo(handler => model.UpdateProfileImage(photo, handler)));
            }
            File.Delete(photo);
        }

        /// <summary>
        /// The server's answer to the profile's status message, RESSetToday, as Transport hands its
        /// result to Office: the message becomes the user's. (Transport's receive handler itself
        /// cannot run under Mono: it names AlarmList, whose field holds WebBrowserWindows.)
        /// </summary>
        [Fact]
        public void Status_message_reply_becomes_the_users()
        {
            SignedIn();
            Office.Instance().InitOffice();
            Office.Instance().MakeMyInfo(JObject.Parse("{\"userSeq\":\"1001\",\"name\":\"Kim\",\"today\":\"old\",\"profile_image\":\"\"}"));

            Office.Instance().SetUserTalk(JObject.Parse("{\"userSeq\":\"1001\",\"today\":\"In a meeting\"}"));

            Assert.Equal("In a meeting", Office.Instance().UserMap["1001"].Talk);
            Office.Instance().InitOffice();
        }
    }
}
