using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// DataManager, ServerConstants and Settings are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Simian_Uploader.Tests
{
    /// <summary>
    /// A server on 127.0.0.1 that answers every request with Reply(path, body) and keeps what it
    /// was sent.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<string, string, string> reply;
        public readonly List<KeyValuePair<string, string>> Requests = new List<KeyValuePair<string, string>>();
        public string Url { get; }
        public Action<HttpListenerResponse> BeforeReply;

        public TestServer(Func<string, string, string> reply)
        {
            this.reply = reply;
            // Port 0 lets the system pick a free port. The probe is stopped so HttpListener can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end in '/'.
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // Dispose closes the listener, which makes this throw; that is the only way
                    // the loop ends.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                // Tests read Requests from another thread.
                lock (Requests)
                {
                    Requests.Add(new KeyValuePair<string, string>(path, body));
                }
                // Runs before the body is written, while headers can still be changed.
                BeforeReply?.Invoke(context.Response);
                byte[] answer = Encoding.UTF8.GetBytes(reply(path, body));
                // Compressed only when BeforeReply has set the gzip header.
                if (context.Response.Headers["Content-Encoding"] == "gzip")
                {
                    MemoryStream zipped = new MemoryStream();
                    // The GZipStream is disposed before ToArray so its footer gets written.
                    // ToArray still works on a closed MemoryStream.
                    using (var gzip = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionMode.Compress))
                    {
                        gzip.Write(answer, 0, answer.Length);
                    }
                    answer = zipped.ToArray();
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                // Closing sends the response; without it the client would keep waiting.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
