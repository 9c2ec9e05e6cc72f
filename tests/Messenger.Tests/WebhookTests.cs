using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Web;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// A room's incoming webhooks through Webhook against msgrpc (https through the fake's CONNECT
    /// tunnel). The setting window and the add/edit box join Webhook this way (the setting model
    /// empties the list and asks for it; the box saves a new address from GetKey, or updates the one
    /// built from the row's key; the row's delete sends its key) but hold views that Mono cannot load,
    /// so the test joins Webhook the same way. Webhook messages in the chat (attach_type W) are read by
    /// Chat.Parser and Transport.OnReceived, which Mono cannot run: followed through the code.
    /// </summary>
    public class WebhookTests
    {
        private const string Address = "https://hooks.webhook-host.example/messenger/chat/";

        /// <summary>
        /// The fake msgrpc keeps the room's webhooks as the requests leave them: a new one under the
        /// last part of its address, a rename found by its address, a delete by its key.
        /// </summary>
        private sealed class WebhookServer
        {
            public readonly List<JObject> Hooks = new List<JObject>();
            public readonly BlockingCollection<string> Done = new BlockingCollection<string>();

            public string Answer(FakeRequest request)
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("msgrpc.example", request.Url.Host);
                // A GET (and RestSharp's DELETE) carries the form in the query string.
                string form = request.Form["params"] ?? HttpUtility.ParseQueryString(request.Url.Query)["params"];
                JObject args = JObject.Parse(form);
                Assert.Equal("1001", (string)args["userSeq"]);
                string answer = "{\"code\":\"0000\",\"mesg\":\"ok\"}";
                lock (Hooks)
                {
                    switch (request.Method + " " + request.Url.AbsolutePath)
                    {
                        case "POST /webhook/SetIncommingWebHook":
                            string url = (string)args["url"];
                            Hooks.Add(new JObject { ["uid"] = Hooks.Count + 1, ["roominfo_uid"] = (string)args["roomSeq"],
                                ["key"] = url.Substring(url.LastIndexOf('/') + 1), ["name"] = args["name"], ["image"] = args["image"],
                                ["create_date"] = "2026-12-13", ["create_time"] = "10:00:00", ["url"] = url });
                            break;
                        case "POST /webhook/UpdateIncommingWebHook":
                            JObject hook = Hooks.Single(h => (string)h["url"] == (string)args["url"]);
                            hook["name"] = args["name"];
                            hook["image"] = args["image"];
                            break;
                        case "DELETE /webhook/DeleteIncommingWebHook":
                            Assert.Equal(1, Hooks.RemoveAll(h => (string)h["key"] == (string)args["key"]));
                            break;
                        case "GET /webhook/GetIncommingWebHook":
                            answer = new JObject { ["code"] = "0000", ["mesg"] = "ok",
                                ["result"] = new JArray(Hooks.Where(h => (string)h["roominfo_uid"] == (string)args["roomSeq"])) }.ToString();
                            break;
                        default:
                            throw new FakeStatusException(404, request.Method + " " + request.Url.AbsolutePath);
                    }
                }
                if (request.Method != "GET")
                    Done.Add(request.Url.AbsolutePath);
                return answer;
            }

            public void Sent(string path)
            {
                string done;
                Assert.True(Done.TryTake(out done, TimeSpan.FromSeconds(20)), "no " + path);
                Assert.Equal(path, done);
            }
        }

        /// <summary>The room's list as the setting window asks for it: emptied, then read.</summary>
        private static List<WebhookInfo> List(string roomSeq)
        {
            ManualResetEventSlim listed = new ManualResetEventSlim();
            Webhook.Instance().GetIncommingWebhookEvent = (sender, e) => listed.Set();
            Webhook.Instance().InitEmoticonList();
            Webhook.Instance().GetIncommingWebhookInfo(roomSeq);
            Assert.True(listed.Wait(TimeSpan.FromSeconds(20)), "no list");
            return Webhook.Instance().WebhookInfos;
        }

        [Fact]
        public void Webhook_is_created_listed_renamed_and_deleted()
        {
            WebhookServer server = new WebhookServer();
            using (new FakeServer(server.Answer))
            {
                Auth.Instance().UserSeq = "1001";
                Auth.Instance().Authkey = "session-key";
                Prefix.Instance().InitPrefix();
                Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);

                // The address to give out ends in a fresh random key.
                string url = Webhook.Instance().GetKey("55");
                Assert.Matches("^" + Address.Replace(".", "\\.") + "[0-9a-f]{32}$", url);
                Assert.NotEqual(url, Webhook.Instance().GetKey("55"));
                string key = url.Substring(Address.Length);

                Webhook.Instance().SetIncommingWebHook("55", url, "Build bot", "webhook_icon2");
                server.Sent("/webhook/SetIncommingWebHook");
                WebhookInfo hook = Assert.Single(List("55"));
                Assert.Equal(key, hook.Key);
                Assert.Equal("Build bot", hook.Name);
                // The saved icon name is shown from the program's own image of that name.
                Assert.Equal("pack://application:,,,/Resources/Images/webhook_icon2.png", hook.Image);
                Assert.Contains("resources/images/webhook_icon2.png", PackedImages());
                Assert.Empty(List("56"));

                Webhook.Instance().UpdateIncommingWebHook(url, "Deploy bot", "webhook_icon3");
                server.Sent("/webhook/UpdateIncommingWebHook");
                hook = Assert.Single(List("55"));
                Assert.Equal("Deploy bot", hook.Name);
                Assert.EndsWith("/webhook_icon3.png", hook.Image);

                Webhook.Instance().DeleteIncommingWebHook(hook.Key);
                server.Sent("/webhook/DeleteIncommingWebHook");
                Assert.Empty(List("55"));
            }
        }

        /// <summary>The names of the files that the program carries as WPF resources (pack URIs).</summary>
        private static List<string> PackedImages()
        {
            using (ResourceReader reader = new ResourceReader(typeof(Webhook).Assembly.GetManifestResourceStream("Messenger.g.resources")))
                return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
        }
    }
}
