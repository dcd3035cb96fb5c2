/*
 * Bridges a local TCP connection to a VMRC WebSocket session. The listener is bound to a loopback
 * port that the system picks, and Start accepts one client in the background, connects the
 * WebSocket, then moves bytes both ways. Bytes read from the TCP client go out as binary WebSocket
 * messages, and each incoming WebSocket message is written straight back to the TCP stream.
 * WebSocket errors and closes that carry a message raise OnUnexpectedClose through ThreadManager.
 * Start is meant to run once after construction, and Dispose tears down the client, listener and
 * socket.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebSocketSharp;

namespace Daldevel.RemoteDesktopManager.Business.VMware
{
    public class VMRCWebSocketProxy
    {
        public event ProxyEventHandler OnUnexpectedClose;

        /// <summary>
        /// Template for the WebSocket address: the server fills the host placeholder and the ticket
        /// fills the path segment after ticket.
        /// </summary>
        private const string WEB_MKS = "wss://{0}/ticket/{1}";

        private TcpClient Client { get; set; }
        private TcpListener Listener { get; set; }
        private string Server { get; set; }
        private WebSocket Socket { get; set; }
        /// <summary>
        /// Port 0 is requested at construction, so the real port is known only once Listener.Start
        /// has bound it. Before that, and after Dispose clears Listener, this reports 0.
        /// </summary>
        public int Port => (Listener?.LocalEndpoint as IPEndPoint)?.Port ?? 0;

        public VMRCWebSocketProxy(string server, string ticket)
        {
            Listener = new TcpListener(IPAddress.Loopback, 0);
            // The second argument, "binary", is sent as the WebSocket subprotocol.
            Socket = new WebSocket(string.Format(WEB_MKS, server, ticket), "binary");
            Server = server;
        }

        /// <summary>
        /// Each resource is closed and its reference cleared, so a second call does nothing. The
        /// client is closed first, then the listener, then the socket.
        /// </summary>
        public void Dispose()
        {
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }

            if (Listener != null)
            {
                Listener.Stop();
                Listener = null;
            }

            if (Socket != null)
            {
                Socket.Close();
                Socket = null;
            }
        }

        public void Start()
        {
            // TLS settings and event handlers are attached before Connect runs on the background
            // task, so the handshake and the first message already use them.
            Socket.SslConfiguration.ServerCertificateValidationCallback = VerifyCertificateCallback;
            Socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;

            Socket.OnMessage += (sender, e) =>
            {
                SendMessageToTcp(e.RawData);
            };

            Socket.OnError += (sender, e) => LogSafe(e);

            Socket.OnClose += (sender, e) => LogSafe(e);

            Listener.Start();

            Task.Run(() =>
            {
                // Blocks until a local client connects. Only this single client is ever accepted,
                // and the WebSocket is not opened before it arrives.
                Client = Listener.AcceptTcpClient();
                Socket.Connect();

                // Dispose may have cleared Socket while the accept or connect was blocking, so the
                // read loop starts only if Socket is still set.
                if (Socket != null)
                {
                    StartCheckingMessages();
                }
            });
        }

        /// <summary>
        /// Reads the TCP stream in chunks of at most 256 bytes and sends each chunk as its own
        /// WebSocket message. For example, a 600-byte write from the client may go out as messages
        /// of 256, 256 and 88 bytes. A zero-byte read, which means the client closed, ends the
        /// loop. Any exception also ends it, after it is logged.
        /// </summary>
        public async void StartCheckingMessages()
        {
            NetworkStream netStream = Client.GetStream();
            byte[] buffer = new byte[256];

            while (true)
            {
                using var memStream = new System.IO.MemoryStream();
                try
                {
                    int bytesRead = await netStream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                    if (bytesRead <= 0) break;
                    memStream.Write(buffer, 0, bytesRead);
                    SendMessageToSocket(memStream, bytesRead);
                }
                catch (Exception ex)
                {
                    LogManager.LogError(ex.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Only error and close events yield a message here. A close with an empty reason raises
        /// nothing. The event and the log entry both run through ThreadManager.Invoke.
        /// </summary>
        private void LogSafe(object arg)
        {
            string message = null;

            if (arg is ErrorEventArgs errorEventArgs)
            {
                message = errorEventArgs.Message;
            }
            else if (arg is CloseEventArgs closeEventArgs)
            {
                message = closeEventArgs.Reason;
            }
            
            if (!string.IsNullOrEmpty(message))
            {
                Managers.ThreadManager.Invoke(() =>
                {
                    OnUnexpectedClose?.Invoke(this, new ProxyEventArgs(message));
                    LogManager.LogError(message);
                });
            }
        }

        private void SendMessageToSocket(System.IO.MemoryStream memStream, int bytesRead)
        {
            // The send is not awaited, and the completion callback ignores the outcome.
            Socket.SendAsync(memStream.ToArray(), _ => { });
        }

        /// <summary>
        /// Writes each WebSocket payload whole onto the client stream. Nothing is written if the
        /// stream reports it cannot write.
        /// </summary>
        private void SendMessageToTcp(byte[] data)
        {
            NetworkStream stream = Client.GetStream();
            if (stream.CanWrite)
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Whether the server certificate is accepted is decided by the user prompt, which is given
        /// the certificate and the server name passed at construction.
        /// </summary>
        private bool VerifyCertificateCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return Kernel.UIService.PromptForCertificate(certificate, this.Server);
        }

        public class ProxyEventArgs : EventArgs
        {
            public ProxyEventArgs(string message)
            {
                Message = message;
            }

            public string Message { get; set; }
        }

        public delegate void ProxyEventHandler(object source, ProxyEventArgs e);
    }
}
