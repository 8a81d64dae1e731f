// Stand-in for the servers of the analytics client (001, Callano.Bas.Analytics.Apis) and of the cloud
// agents (012, CyveZo.XPlatform.CloudAgentMobile). Written from their callers in this repo only.
// An HTTP server on 127.0.0.1: a POST or PUT stores its body under the request's path, a GET answers the
// body last stored under that path (404 when there is none), a DELETE removes it. Every request is recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Cloud
{
    public class CloudServer : IDisposable
    {
        public class Request
        {
            public string Method;
            public string Path;
            public Dictionary<string, string> Headers;
            public string Body;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        private readonly List<Request> requests = new List<Request>();

        /// <summary>Starts the server on the port, or on a free port when it is 0.</summary>
        public CloudServer(int port = 0)
        {
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(ServeAsync);
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>The requests received so far, oldest first.</summary>
        public IReadOnlyList<Request> Requests
        {
            get { lock (requests) return requests.ToList(); }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = new Request
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath.Trim('/'),
                Headers = context.Request.Headers.AllKeys.ToDictionary(k => k, k => context.Request.Headers[k], StringComparer.OrdinalIgnoreCase),
                Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
            };
            lock (requests) requests.Add(request);

            var status = HttpStatusCode.OK;
            string answer;
            lock (stored)
            {
                switch (request.Method)
                {
                    case "GET":
                        if (!stored.TryGetValue(request.Path, out answer))
                        {
                            status = HttpStatusCode.NotFound;
                            answer = $"Nothing stored at {request.Path}";
                        }
                        break;
                    case "POST":
                    case "PUT":
                        stored[request.Path] = request.Body;
                        answer = Acknowledge(status);
                        break;
                    case "DELETE":
                        stored.Remove(request.Path);
                        answer = Acknowledge(status);
                        break;
                    default:
                        status = HttpStatusCode.MethodNotAllowed;
                        answer = $"{request.Method} is not served";
                        break;
                }
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = status == HttpStatusCode.OK ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The answer to a write: its HTTP status and no messages.</summary>
        private static string Acknowledge(HttpStatusCode status)
        {
            return $"{{\"Status\":{(int)status},\"Messages\":{{}}}}";
        }
    }
}
