// Stands in for websocket-sharp (namespace WebSocketSharp, not served by NuGet): the members the program calls, as a
// small RFC 6455 client of its own over TcpClient/SslStream (handshake, masked client frames, fragments, ping/pong,
// close). Like websocket-sharp, failures are reported through OnError and OnClose rather than thrown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebSocketSharp.Net;

namespace WebSocketSharp.Net
{
    public class ClientSslConfiguration
    {
        public ClientSslConfiguration(string targetHost)
        {
            this.TargetHost = targetHost;
        }

        public bool CheckCertificateRevocation { get; set; }

        public SslProtocols EnabledSslProtocols { get; set; } = SslProtocols.Tls12;

        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }

        public string TargetHost { get; set; }
    }
}

namespace WebSocketSharp
{
    public enum WebSocketState : ushort
    {
        Connecting,
        Open,
        Closing,
        Closed,
    }

    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(bool isText, byte[] rawData)
        {
            this.IsText = isText;
            this.RawData = rawData;
        }

        public string Data => Encoding.UTF8.GetString(this.RawData);

        public bool IsBinary => !this.IsText;

        public bool IsText { get; }

        public byte[] RawData { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            this.Message = message;
            this.Exception = exception;
        }

        public Exception Exception { get; }

        public string Message { get; }
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, bool wasClean)
        {
            this.Code = code;
            this.Reason = reason;
            this.WasClean = wasClean;
        }

        public ushort Code { get; }

        public string Reason { get; }

        public bool WasClean { get; }
    }

    public class WebSocket : IDisposable
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const byte OpContinuation = 0x0, OpText = 0x1, OpBinary = 0x2, OpClose = 0x8, OpPing = 0x9, OpPong = 0xA;

        private readonly string[] protocols;
        private readonly ManualResetEvent closeReceived = new ManualResetEvent(false);
        private readonly object sendLock = new object();
        private readonly Uri uri;
        private int closeRaised;
        private Stream stream;
        private TcpClient tcp;

        public WebSocket(string url, params string[] protocols)
        {
            this.uri = new Uri(url);
            if (this.uri.Scheme != "ws" && this.uri.Scheme != "wss")
            {
                throw new ArgumentException("Not a ws:// or wss:// URL: " + url, nameof(url));
            }

            this.protocols = protocols ?? new string[0];
            this.SslConfiguration = new ClientSslConfiguration(this.uri.DnsSafeHost);
        }

        public event EventHandler<CloseEventArgs> OnClose;

        public event EventHandler<ErrorEventArgs> OnError;

        public event EventHandler<MessageEventArgs> OnMessage;

        public event EventHandler OnOpen;

        public string Protocol { get; private set; } = string.Empty;

        public WebSocketState ReadyState { get; private set; } = WebSocketState.Connecting;

        public ClientSslConfiguration SslConfiguration { get; }

        public Uri Url => this.uri;

        public void Close()
        {
            if (this.ReadyState == WebSocketState.Open)
            {
                this.ReadyState = WebSocketState.Closing;
                try
                {
                    this.SendFrame(OpClose, new byte[] { 0x03, 0xE8 });
                    this.closeReceived.WaitOne(1000);
                }
                catch (Exception)
                {
                    // the peer is gone already
                }
            }

            this.Shutdown(1000, string.Empty, true);
        }

        /// <summary>Opens the connection and makes the handshake; a failure is told through OnError and OnClose.</summary>
        public void Connect()
        {
            if (this.ReadyState != WebSocketState.Connecting)
            {
                this.Error("The connection has already been used.", null);
                return;
            }

            try
            {
                this.tcp = new TcpClient();
                var secure = this.uri.Scheme == "wss";
                this.tcp.Connect(this.uri.DnsSafeHost, this.uri.IsDefaultPort ? (secure ? 443 : 80) : this.uri.Port);
                this.stream = this.tcp.GetStream();
                if (secure)
                {
                    // When no callback is set, only a certificate with no policy errors is
                    // accepted here, whereas websocket-sharp's default validation callback accepts
                    // any server certificate.
                    var ssl = new SslStream(this.stream, false, this.SslConfiguration.ServerCertificateValidationCallback ?? ((s, c, ch, e) => e == SslPolicyErrors.None));
                    ssl.AuthenticateAsClient(this.SslConfiguration.TargetHost, null, this.SslConfiguration.EnabledSslProtocols, this.SslConfiguration.CheckCertificateRevocation);
                    this.stream = ssl;
                }

                this.Handshake();
                this.ReadyState = WebSocketState.Open;
            }
            catch (Exception ex)
            {
                this.Error("Unable to connect to " + this.uri + ": " + ex.Message, ex);
                this.Shutdown(1006, ex.Message, false);
                return;
            }

            this.OnOpen?.Invoke(this, EventArgs.Empty);
            new Thread(this.ReceiveLoop) { IsBackground = true, Name = "WebSocket " + this.uri.Host }.Start();
        }

        public void Dispose()
        {
            // Dispose closes with status 1000 through Close in this stub, whereas
            // websocket-sharp's Dispose closes the connection with status 1001 (going away).
            this.Close();
        }

        public void Send(byte[] data)
        {
            this.SendFrame(OpBinary, data ?? new byte[0]);
        }

        public void Send(string data)
        {
            this.SendFrame(OpText, Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        public void SendAsync(byte[] data, Action<bool> completed)
        {
            Task.Run(() =>
            {
                try
                {
                    this.Send(data);
                    completed?.Invoke(true);
                }
                catch (Exception ex)
                {
                    this.Error(ex.Message, ex);
                    completed?.Invoke(false);
                }
            });
        }

        private static void ReadExactly(Stream input, byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = input.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("The connection was closed.");
                }

                read += n;
            }
        }

        private void Error(string message, Exception exception)
        {
            this.OnError?.Invoke(this, new ErrorEventArgs(message, exception));
        }

        private void Handshake()
        {
            var keyBytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(keyBytes);
            }

            var key = Convert.ToBase64String(keyBytes);
            var request = new StringBuilder();
            request.Append("GET ").Append(this.uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            request.Append("Host: ").Append(this.uri.IsDefaultPort ? this.uri.Host : this.uri.Host + ":" + this.uri.Port).Append("\r\n");
            request.Append("Upgrade: websocket\r\nConnection: Upgrade\r\n");
            request.Append("Sec-WebSocket-Key: ").Append(key).Append("\r\n");
            request.Append("Sec-WebSocket-Version: 13\r\n");
            if (this.protocols.Length > 0)
            {
                request.Append("Sec-WebSocket-Protocol: ").Append(string.Join(", ", this.protocols)).Append("\r\n");
            }

            request.Append("\r\n");
            var bytes = Encoding.ASCII.GetBytes(request.ToString());
            this.stream.Write(bytes, 0, bytes.Length);
            this.stream.Flush();

            var headers = this.ReadResponseHeaders();
            if (headers.Count == 0 || !headers[0].StartsWith("HTTP/1.1 101", StringComparison.Ordinal))
            {
                throw new IOException("The server refused the WebSocket upgrade: " + (headers.Count > 0 ? headers[0] : "no answer"));
            }

            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + AcceptGuid)));
            }

            var accepted = false;
            foreach (var line in headers)
            {
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }

                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                if (name.Equals("Sec-WebSocket-Accept", StringComparison.OrdinalIgnoreCase))
                {
                    accepted = value == accept;
                }
                else if (name.Equals("Sec-WebSocket-Protocol", StringComparison.OrdinalIgnoreCase))
                {
                    this.Protocol = value;
                }
            }

            if (!accepted)
            {
                throw new IOException("The server's Sec-WebSocket-Accept does not match the key sent.");
            }
        }

        private List<string> ReadResponseHeaders()
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            while (true)
            {
                ReadExactly(this.stream, one, 1);
                if (one[0] == '\n')
                {
                    var text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                    {
                        return lines;
                    }

                    lines.Add(text);
                    line.Clear();
                }
                else
                {
                    line.Append((char)one[0]);
                }
            }
        }

        private void ReceiveLoop()
        {
            var message = new MemoryStream();
            var messageIsText = false;
            try
            {
                var head = new byte[2];
                while (this.ReadyState == WebSocketState.Open || this.ReadyState == WebSocketState.Closing)
                {
                    ReadExactly(this.stream, head, 2);
                    var fin = (head[0] & 0x80) != 0;
                    var opcode = (byte)(head[0] & 0x0F);
                    // A masked frame from the server is unmasked and handled in this stub, whereas
                    // websocket-sharp treats a masked server frame as a protocol error and closes
                    // the connection.
                    var masked = (head[1] & 0x80) != 0;
                    long length = head[1] & 0x7F;
                    if (length == 126)
                    {
                        var ext = new byte[2];
                        ReadExactly(this.stream, ext, 2);
                        length = (ext[0] << 8) | ext[1];
                    }
                    else if (length == 127)
                    {
                        var ext = new byte[8];
                        ReadExactly(this.stream, ext, 8);
                        length = 0;
                        foreach (var b in ext)
                        {
                            length = (length << 8) | b;
                        }
                    }

                    var mask = new byte[4];
                    if (masked)
                    {
                        ReadExactly(this.stream, mask, 4);
                    }

                    var payload = new byte[length];
                    ReadExactly(this.stream, payload, (int)length);
                    if (masked)
                    {
                        for (var i = 0; i < payload.Length; i++)
                        {
                            payload[i] ^= mask[i % 4];
                        }
                    }

                    switch (opcode)
                    {
                        case OpPing:
                            this.SendFrame(OpPong, payload);
                            break;
                        case OpPong:
                            break;
                        case OpClose:
                            var code = payload.Length >= 2 ? (ushort)((payload[0] << 8) | payload[1]) : (ushort)1005;
                            var reason = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : string.Empty;
                            if (this.ReadyState == WebSocketState.Open)
                            {
                                try
                                {
                                    this.SendFrame(OpClose, payload.Length >= 2 ? new[] { payload[0], payload[1] } : new byte[0]);
                                }
                                catch (Exception)
                                {
                                    // the peer may have closed the socket already
                                }
                            }

                            this.closeReceived.Set();
                            this.Shutdown(code, reason, true);
                            return;
                        default:
                            if (opcode != OpContinuation)
                            {
                                messageIsText = opcode == OpText;
                                message.SetLength(0);
                            }

                            message.Write(payload, 0, payload.Length);
                            if (fin)
                            {
                                var data = message.ToArray();
                                message.SetLength(0);
                                this.OnMessage?.Invoke(this, new MessageEventArgs(messageIsText, data));
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.ReadyState == WebSocketState.Open)
                {
                    this.Error(ex.Message, ex);
                    this.Shutdown(1006, ex.Message, false);
                }
            }
        }

        private void SendFrame(byte opcode, byte[] payload)
        {
            if (this.stream == null || this.ReadyState == WebSocketState.Closed || this.ReadyState == WebSocketState.Connecting)
            {
                throw new InvalidOperationException("The WebSocket is not open.");
            }

            // The whole payload goes out as one final frame, whatever its length, whereas
            // websocket-sharp splits data longer than its fragment length into a first frame and
            // continuation frames.
            var header = new List<byte> { (byte)(0x80 | opcode) };
            if (payload.Length < 126)
            {
                header.Add((byte)(0x80 | payload.Length));
            }
            else if (payload.Length <= ushort.MaxValue)
            {
                header.Add(0x80 | 126);
                header.Add((byte)(payload.Length >> 8));
                header.Add((byte)payload.Length);
            }
            else
            {
                header.Add(0x80 | 127);
                for (var shift = 56; shift >= 0; shift -= 8)
                {
                    header.Add((byte)((long)payload.Length >> shift));
                }
            }

            var mask = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(mask);
            }

            header.AddRange(mask);
            var frame = new byte[header.Count + payload.Length];
            header.CopyTo(frame);
            for (var i = 0; i < payload.Length; i++)
            {
                frame[header.Count + i] = (byte)(payload[i] ^ mask[i % 4]);
            }

            lock (this.sendLock)
            {
                this.stream.Write(frame, 0, frame.Length);
                this.stream.Flush();
            }
        }

        private void Shutdown(ushort code, string reason, bool clean)
        {
            this.ReadyState = WebSocketState.Closed;
            try
            {
                this.stream?.Dispose();
                this.tcp?.Close();
            }
            catch (Exception)
            {
                // closing a broken connection
            }

            if (Interlocked.Exchange(ref this.closeRaised, 1) == 0)
            {
                this.OnClose?.Invoke(this, new CloseEventArgs(code, reason, clean));
            }
        }
    }
}
