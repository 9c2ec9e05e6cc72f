using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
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

    /// <summary>Thrown by a handler to answer with this status and body.</summary>
    public class FakeStatusException : Exception
    {
        public readonly int Status;
        public readonly string Body;

        public FakeStatusException(int status, string body)
        {
            Status = status;
            Body = body;
        }
    }

    /// <summary>
    /// Plays the messenger server on loopback. It is set as the default web proxy, so a request that
    /// the code sends to its own fixed host (http://messenger.example/...) arrives here unchanged;
    /// the test's handler answers from what the request carries. An https:// host is reached through
    /// CONNECT; the tunnel ends TLS with the test certificate, which only a running FakeServer trusts.
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        /// <summary>The loopback certificate (test data) that the fake https and wss servers present.</summary>
        public static readonly X509Certificate2 Certificate = LoadCertificate();

        private static X509Certificate2 LoadCertificate()
        {
            using (Stream stream = typeof(FakeServer).Assembly.GetManifestResourceStream("loopback.pfx"))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return new X509Certificate2(bytes.ToArray(), "");
            }
        }

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<FakeRequest, string> _handler;
        private readonly IWebProxy _previousProxy;
        private readonly RemoteCertificateValidationCallback _previousValidation;

        public FakeServer(Func<FakeRequest, string> handler)
        {
            _handler = handler;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Serve) { IsBackground = true }.Start();
            _previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
            _previousValidation = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate != null && certificate.GetCertHashString() == Certificate.GetCertHashString();
        }

        public int Port { get; private set; }

        /// <summary>
        /// The gateway's domain XML (Prefix's first call) for the domain the request carries, encrypted
        /// with the request's key; more holds further elements, e.g. an updatepath.
        /// </summary>
        public static string DomainInfo(FakeRequest request, string more)
        {
            string domain = new Messenger.Commons.Cryptor().Decrypt256(request.Form["domain"], request.Form["key"]);
            return "<domaininfo><domain>" + domain + "</domain><prefix>office</prefix>" + more + "<urls></urls></domaininfo>";
        }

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
                FakeRequest request = Read(stream, "http");
                if (request == null)
                    return;
                if (request.Method == "CONNECT")
                {
                    Tunnel(stream);
                    return;
                }
                Respond(stream, request);
            }
        }

        /// <summary>Opens the CONNECT tunnel, ends TLS in it and answers the request inside.</summary>
        private void Tunnel(Stream stream)
        {
            byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
            stream.Write(established, 0, established.Length);
            try
            {
                using (SslStream tls = new SslStream(stream, true))
                {
                    tls.AuthenticateAsServer(Certificate);
                    FakeRequest request = Read(tls, "https");
                    if (request != null)
                        Respond(tls, request);
                }
            }
            catch (IOException) { }
            catch (System.Security.Authentication.AuthenticationException) { }
        }

        private void Respond(Stream stream, FakeRequest request)
        {
            int status = 200;
            string answer;
            try { answer = _handler(request) ?? ""; }
            catch (FakeStatusException exception) { status = exception.Status; answer = exception.Body; }
            catch (Exception exception) { status = 500; answer = exception.ToString(); }
            byte[] body = Encoding.UTF8.GetBytes(answer);
            byte[] head = Encoding.ASCII.GetBytes(String.Format(
                "HTTP/1.1 {0} {1}\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                status, status == 200 ? "OK" : "Error", body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private static FakeRequest Read(Stream stream, string scheme)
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
            // A proxy gets the absolute address in the request line; inside a CONNECT tunnel it is a path.
            request.Url = parts[1].StartsWith("/")
                ? new Uri(scheme + "://" + request.Headers["Host"] + parts[1])
                : new Uri(parts[1], UriKind.RelativeOrAbsolute);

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
            ServicePointManager.ServerCertificateValidationCallback = _previousValidation;
            _listener.Stop();
        }
    }
}
