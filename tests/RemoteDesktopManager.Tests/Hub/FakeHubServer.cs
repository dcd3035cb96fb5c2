using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RemoteDesktopManager.Tests.Hub
{
    /// <summary>
    /// A Hub server on 127.0.0.1 for tests: answers each "METHOD /route" with the JSON a test gives and keeps the request bodies.
    /// </summary>
    public sealed class FakeHubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<string, string>> routes = new Dictionary<string, Func<string, string>>();

        public FakeHubServer()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so that HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // HttpListener prefixes must end with "/".
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // A background thread, so a server that is never disposed does not keep the test
            // process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public List<string> Bodies { get; } = new List<string>();

        public void On(string methodAndRoute, Func<string, string> answer)
        {
            // A later answer for the same route replaces the earlier one.
            routes[methodAndRoute] = answer;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // GetContext throws once Dispose closes the listener; returning ends the
                    // thread.
                    return;
                }

                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                lock (Bodies)
                {
                    Bodies.Add(body);
                }

                Func<string, string> answer;
                // Uses AbsolutePath, so the query string is ignored: "GET
                // /api/hub/v1/repositories?x=1" matches "GET /api/hub/v1/repositories".
                string key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                byte[] bytes = routes.TryGetValue(key, out answer) ? Encoding.UTF8.GetBytes(answer(body)) : new byte[0];
                // answer is null only when no route matched; that case sends an empty 404.
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
