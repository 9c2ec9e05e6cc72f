using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Messenger.Tests
{
    /// <summary>
    /// Plays the message server's websocket (wss://) on loopback: TLS with the test certificate and the
    /// RFC 6455 handshake. It counts the connections it accepted and holds each open until the client closes it.
    /// </summary>
    public sealed class FakeSocketServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private int _connections;
        private int _open;

        public FakeSocketServer()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>host:port, as the Zookeeper reply names it.</summary>
        public string Host
        {
            get { return "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        /// <summary>Connections that finished the websocket handshake.</summary>
        public int Connections
        {
            get { return Volatile.Read(ref _connections); }
        }

        /// <summary>Connections still open; the client ends its own by closing the socket.</summary>
        public int Open
        {
            get { return Volatile.Read(ref _open); }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Hold(client)) { IsBackground = true }.Start();
            }
        }

        private void Hold(TcpClient client)
        {
            try
            {
                using (SslStream tls = new SslStream(client.GetStream()))
                {
                    // A handshake that the client leaves unfinished (a refused certificate) ends here
                    // in bounded time, so that the client's close does not wait for it.
                    tls.ReadTimeout = 10000;
                    tls.AuthenticateAsServer(FakeServer.Certificate);
                    StringBuilder head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = tls.ReadByte();
                        if (b < 0)
                            return;
                        head.Append((char)b);
                    }
                    string key = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)
                        .First(l => l.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                        .Substring("Sec-WebSocket-Key:".Length).Trim();
                    string accept;
                    using (SHA1 sha1 = SHA1.Create())
                        accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    tls.Write(answer, 0, answer.Length);
                    Interlocked.Increment(ref _connections);
                    Interlocked.Increment(ref _open);
                    tls.ReadTimeout = Timeout.Infinite;
                    try
                    {
                        // Hold the connection until the client closes it.
                        byte[] buffer = new byte[4096];
                        while (tls.Read(buffer, 0, buffer.Length) > 0) { }
                    }
                    finally { Interlocked.Decrement(ref _open); }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (System.Security.Authentication.AuthenticationException) { }
            finally { client.Close(); }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
