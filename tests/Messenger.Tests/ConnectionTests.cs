using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Messenger.Tests
{
    /// <summary>
    /// The message-server connection after sign-in: the Zookeeper lookup (https through the fake's
    /// CONNECT tunnel) and Transport's websocket (wss, the test certificate). MainWindowModel joins them
    /// (Zookeeper done → Transport.Connect; MsgReconnectEvent → Zookeeper again) but holds the MainWindow,
    /// which Mono cannot load, so the tests join them the same way. Transport's timer is bound to the
    /// thread that made the Transport, so its tests run on UiThread.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>What a finished sign-in leaves (Auth's own request cannot run under Mono), and the domain's links.</summary>
        private static void SignedIn()
        {
            Auth.Instance().UserSeq = "1001";
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().Domain = "company.example";
            Office.Instance().InitOffice();
            Prefix.Instance().InitPrefix();
            Assert.Equal(NetStatus.NO_ERROR, Wait.For(handler => Prefix.Instance().GetData("company.example", handler)).Status);
        }

        /// <summary>The gateway, then the lookup answering with the host that host() names.</summary>
        private static FakeServer Lookup(Func<JObject, string> host)
        {
            return new FakeServer(request =>
            {
                if (request.Url.AbsolutePath == "/wpf/gateway/getinfo_new")
                    return FakeServer.DomainInfo(request, "");
                Assert.Equal("https://msgrpc.example/GetServerInfo", request.Url.GetLeftPart(UriPartial.Path));
                Assert.Equal("POST", request.Method);
                JObject args = JObject.Parse(request.Form["params"]);
                Assert.Equal("1001", (string)args["userSeq"]);
                Assert.Equal("session-key", (string)args["access_token"]);
                return host(args);
            });
        }

        private static string Host(string host)
        {
            return "{\"code\":\"0000\",\"result\":{\"host\":\"" + host + "\"}}";
        }

        /// <summary>A loopback host:port on which nothing listens any more.</summary>
        private static string DeadHost()
        {
            TcpListener dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            string host = "127.0.0.1:" + ((IPEndPoint)dead.LocalEndpoint).Port;
            dead.Stop();
            return host;
        }

        /// <summary>Logs out (WebSocketClose) and waits until the client has really closed its socket.</summary>
        private static void LogOut(FakeSocketServer socket)
        {
            Transport.Instance().WebSocketClose();
            Assert.True(SpinWait.SpinUntil(() => socket.Open == 0, TimeSpan.FromSeconds(15)), "the client kept the socket open");
            Thread.Sleep(200);
        }

        [Fact]
        public void Lookup_then_websocket_opens_the_session()
        {
            using (FakeSocketServer socket = new FakeSocketServer())
            using (Lookup(args => { Assert.Equal("company.example", (string)args["domain"]); return Host(socket.Host); }))
            {
                SignedIn();
                NetResult lookup = Wait.For(handler => Zookeeper.Instance().GetData(handler));

                Assert.Equal(NetStatus.NO_ERROR, lookup.Status);
                Assert.Equal(socket.Host, Zookeeper.Instance().Host);
                UiThread.Run(() =>
                {
                    Transport.Instance().InitTransport();
                    GlobalFunc.IsLoginComplete = false;
                    Transport.Instance().Connect();

                    // OnOpened marks the sign-in complete, then sends REQConnUserSeq; that send cannot run
                    // under Mono (Transport.Send names Application), so the frame is not checked here.
                    Assert.True(SpinWait.SpinUntil(() => GlobalFunc.IsLoginComplete, TimeSpan.FromSeconds(10)), "not opened");
                    Assert.True(Transport.Instance().IsConnect());
                    Assert.True(SpinWait.SpinUntil(() => socket.Connections == 1, TimeSpan.FromSeconds(5)), "handshakes: " + socket.Connections);
                    LogOut(socket);
                });
            }
        }

        [Fact]
        public void Lookup_names_the_group_and_fails_on_an_error_code()
        {
            using (Lookup(args => (string)args["domain"] == "company.example/sales"
                ? "{\"code\":\"E0001\",\"result\":{}}"
                : "{\"code\":\"0000\",\"result\":{\"host\":\"wrong domain\"}}"))
            {
                SignedIn();
                Office.Instance().RootGroupIdDic[0] = "sales";

                NetResult lookup = Wait.For(handler => Zookeeper.Instance().GetData(handler));

                Assert.Equal(Protocol.ZOOKEEPER, lookup.Command);
                Assert.Equal(NetStatus.ERROR, lookup.Status);
                Office.Instance().InitOffice();
            }
        }

        [Fact]
        public void Drop_reconnects_through_a_new_lookup()
        {
            string deadHost = DeadHost();
            int lookups = 0;
            using (FakeSocketServer socket = new FakeSocketServer())
            using (Lookup(args => Host(Interlocked.Increment(ref lookups) == 1 ? deadHost : socket.Host)))
            {
                SignedIn();
                UiThread.Run(() =>
                {
                    Transport transport = Transport.Instance();
                    int drops = 0, reconnects = 0;
                    // MainWindowModel.Connect and OnZookeeperWorkerCompletedEvent
                    RunWorkerCompletedEventHandler connect = (sender, e) =>
                    {
                        if (((NetResult)e.Result).Status == NetStatus.NO_ERROR)
                            transport.Connect();
                    };
                    EventHandler dropped = (sender, e) => drops++;
                    EventHandler reconnect = (sender, e) => { reconnects++; Zookeeper.Instance().GetData(connect); };
                    transport.MsgReconnectInitEvent += dropped;
                    transport.MsgReconnectEvent += reconnect;
                    try
                    {
                        transport.InitTransport();
                        GlobalFunc.IsLoginComplete = false;
                        Zookeeper.Instance().GetData(connect);

                        // The drop is announced before Reconnect arms the timer, so the wait is for the timer.
                        Assert.True(DispatcherPump.Until(() => transport._reconnectTimer.IsEnabled, TimeSpan.FromSeconds(10)), "no reconnect armed");
                        Assert.Equal(1, drops);
                        Assert.Same(Dispatcher.CurrentDispatcher, transport._reconnectTimer.Dispatcher);
                        Assert.InRange(transport._reconnectTimer.Interval, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(180));
                        // The first wait is 10–180 s at random: shortened so the test stays bounded (the
                        // timer repeats until the open, so not below what a lookup and a handshake take).
                        transport._reconnectTimer.Interval = TimeSpan.FromSeconds(2);

                        Assert.True(DispatcherPump.Until(() => GlobalFunc.IsLoginComplete, TimeSpan.FromSeconds(10)), "not reconnected");
                        // OnOpened marks the sign-in complete before it stops the timer, and the server
                        // counts a handshake after answering it.
                        DispatcherPump.Until(() => !transport._reconnectTimer.IsEnabled && socket.Connections == 1, TimeSpan.FromSeconds(5));
                        Assert.False(transport._reconnectTimer.IsEnabled);
                        Assert.Equal(1, socket.Connections);
                        Assert.Equal(1, drops);
                        Assert.Equal(1, reconnects);
                        Assert.Equal(2, lookups);
                        LogOut(socket);
                    }
                    finally
                    {
                        transport.MsgReconnectInitEvent -= dropped;
                        transport.MsgReconnectEvent -= reconnect;
                    }
                });
            }
        }

        [Fact]
        public void After_a_sign_out_the_next_session_reconnects_on_a_drop()
        {
            string deadHost = DeadHost();
            using (FakeSocketServer socket = new FakeSocketServer())
            using (new FakeServer(request => ""))   // trusts the test certificate
            {
                UiThread.Run(() =>
                {
                    Transport transport = Transport.Instance();
                    int drops = 0;
                    EventHandler dropped = (sender, e) => drops++;
                    transport.MsgReconnectInitEvent += dropped;
                    try
                    {
                        transport.InitTransport();
                        GlobalFunc.IsLoginComplete = false;
                        Zookeeper.Instance().Host = socket.Host;
                        transport.Connect();
                        Assert.True(SpinWait.SpinUntil(() => GlobalFunc.IsLoginComplete, TimeSpan.FromSeconds(10)), "not opened");

                        // The sign-out, as ConnectionView.InitConnectionView makes it.
                        transport.InitTransport();
                        LogOut(socket);
                        Assert.False(GlobalFunc.IsLoginComplete);

                        // The next sign-in connects, and its socket drops (the server is gone).
                        Zookeeper.Instance().Host = deadHost;
                        transport.Connect();
                        // The drop is announced before Reconnect drops the old socket and arms the timer,
                        // so the wait is for the timer: the next Connect must not race that teardown.
                        Assert.True(DispatcherPump.Until(() => transport._reconnectTimer.IsEnabled, TimeSpan.FromSeconds(10)), "the drop was not noticed");
                        Assert.Equal(1, drops);

                        // An open ends the retry cycle, so no count is left for the other tests.
                        Zookeeper.Instance().Host = socket.Host;
                        transport.Connect();
                        Assert.True(SpinWait.SpinUntil(() => GlobalFunc.IsLoginComplete, TimeSpan.FromSeconds(10)), "not opened again");
                        LogOut(socket);
                    }
                    finally
                    {
                        transport.MsgReconnectInitEvent -= dropped;
                        transport.InitTransport();
                    }
                });
            }
        }

        [Fact]
        public void Three_retries_then_the_error_that_logs_out()
        {
            UiThread.Run(() =>
            {
                Transport transport = Transport.Instance();
                int errors = 0;
                EventHandler error = (sender, e) => errors++;
                transport.MsgError += error;
                try
                {
                    transport.InitTransport();
                    transport.Reconnect();
                    Assert.InRange(transport._reconnectTimer.Interval, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(180));
                    transport.Reconnect();
                    Assert.Equal(TimeSpan.FromSeconds(60), transport._reconnectTimer.Interval);
                    transport.Reconnect();
                    Assert.Equal(TimeSpan.FromSeconds(60), transport._reconnectTimer.Interval);
                    Assert.True(transport._reconnectTimer.IsEnabled);
                    Assert.Equal(0, errors);

                    transport.Reconnect();
                    Assert.Equal(1, errors);
                    Assert.False(transport._reconnectTimer.IsEnabled);
                }
                finally
                {
                    transport.MsgError -= error;
                    transport.InitTransport();
                }
            });
        }

        [Fact]
        public void Untrusted_certificate_is_refused()
        {
            // No FakeServer, so nothing trusts the test certificate.
            using (FakeSocketServer socket = new FakeSocketServer())
            {
                UiThread.Run(() =>
                {
                    Transport transport = Transport.Instance();
                    int drops = 0;
                    EventHandler dropped = (sender, e) => drops++;
                    transport.MsgReconnectInitEvent += dropped;
                    try
                    {
                        transport.InitTransport();
                        GlobalFunc.IsLoginComplete = false;
                        Zookeeper.Instance().Host = socket.Host;
                        transport.Connect();

                        Assert.True(SpinWait.SpinUntil(() => drops > 0, TimeSpan.FromSeconds(10)), "no drop");
                        Thread.Sleep(500);
                        Assert.Equal(1, drops);
                        Assert.False(GlobalFunc.IsLoginComplete);
                        Assert.Equal(0, socket.Connections);
                    }
                    finally
                    {
                        transport.MsgReconnectInitEvent -= dropped;
                        transport.WebSocketClose();
                        transport.InitTransport();
                    }
                });
            }
        }
    }
}
