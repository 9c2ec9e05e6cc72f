using System;
using System.IO;
using System.Threading;
using Messenger.Models;
using Messenger.Networks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The daily system report sent after sign-in. ConnectionViewModel decides "once a day" from
    /// GENERAL\SETSYSTEMINFOTIME and needs its ConnectionView, which Mono cannot load; the report itself
    /// runs here.
    /// </summary>
    public class SystemInfoTests
    {
        /// <summary>
        /// SystemInfo reads the Windows product name, .NET release and IE version from HKLM, and stops
        /// before sending when the product name's key is missing. Under Mono HKLM is a folder, so the
        /// test points it at one of its own (MONO_REGISTRY_PATH) and writes what Windows 10 holds.
        /// </summary>
        private static void WindowsRegistry()
        {
            if (Type.GetType("Mono.Runtime") == null)
                return;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                key.SetValue("ProductName", "Windows 10 Pro");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                key.SetValue("Release", 528040);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                key.SetValue("svcVersion", "11.1.19041.0");
        }

        [Fact]
        public void Daily_report_sends_the_machine_facts()
        {
            JObject report = null;
            ManualResetEventSlim sent = new ManualResetEventSlim();
            using (new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("https://msgrpc.example/message/msgrpc/SystemInfo", request.Url.GetLeftPart(UriPartial.Path));
                report = JObject.Parse(request.Form["params"]);
                sent.Set();
                return "{\"code\":\"0000\",\"mesg\":\"ok\"}";
            }))
            {
                WindowsRegistry();
                Auth.Instance().UserSeq = "1001";
                Auth.Instance().Authkey = "session-key";
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);

                new SystemInfo().GetData();

                Assert.True(sent.Wait(TimeSpan.FromSeconds(20)), "no report");
                Assert.Equal("1001", (string)report["userSeq"]);
                Assert.Equal("session-key", (string)report["access_token"]);
                Assert.Equal("10.0", (string)report["osversion"]);
                Assert.Equal(Environment.Is64BitOperatingSystem ? "64" : "32", (string)report["bit"]);
                Assert.StartsWith("4.8", (string)report["dotnetversion"]);
                Assert.Equal("11", (string)report["ieversion"]);
            }
        }
    }
}
