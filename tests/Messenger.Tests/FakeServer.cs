using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace Messenger.Tests
{
    /// <summary>A request as the fake server received it.</summary>
    public class FakeRequest
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
        public NameValueCollection Form;
    }

    /// <summary>
    /// Plays the messenger server on loopback. It is set as the default web proxy, so a request that
    /// the code sends to its own fixed host (http://messenger.example/...) arrives here unchanged;
    /// the test's handler answers from what the request carries.
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<FakeRequest, string> _handler;
        private readonly IWebProxy _previousProxy;

        public FakeServer(Func<FakeRequest, string> handler)
        {
            _handler = handler;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
            _previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public int Port { get; private set; }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                new Thread(() => Answer(client)) { IsBackground = true }.Start();
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (Stream stream = client.GetStream())
            {
                FakeRequest request = Read(stream);
                if (request == null)
                    return;
                int status = 200;
                string answer;
                try { answer = _handler(request) ?? ""; }
                catch (Exception exception) { status = 500; answer = exception.ToString(); }
                byte[] body = Encoding.UTF8.GetBytes(answer);
                byte[] head = Encoding.ASCII.GetBytes(String.Format(
                    "HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                    status, status == 200 ? "OK" : "Error", body.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        private static FakeRequest Read(Stream stream)
        {
            string line = ReadLine(stream);
            if (String.IsNullOrEmpty(line))
                return null;
            string[] parts = line.Split(' ');
            FakeRequest request = new FakeRequest { Method = parts[0] };
            while (!String.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            // A proxy gets the absolute address in the request line.
            request.Url = new Uri(parts[1], UriKind.RelativeOrAbsolute);
            if (!request.Url.IsAbsoluteUri)
                request.Url = new Uri("http://" + request.Headers["Host"] + parts[1]);

            string length;
            byte[] body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? Int32.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
                read += stream.Read(body, read, body.Length - read);
            request.Body = Encoding.UTF8.GetString(body);
            request.Form = HttpUtility.ParseQueryString(request.Body);
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _previousProxy;
            _listener.Stop();
        }
    }
}
