// Stands in for Rebex SSH (Rebex.Net, served only with a paid licence): the members the program calls, handing on to
// SSH.NET (NuGet package SSH.NET, namespace Renci.SshNet) for the real SSH work. Rebex splits connecting (which
// shows the server's fingerprint) from authenticating; here Connect makes a key exchange to learn the host key, and
// Authenticate opens the session for real, refusing a server whose host key is not the one seen at Connect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Rebex.Net
{
    public enum SshExceptionStatus
    {
        UnclassifiableError,
        ConnectFailure,
        ConnectionClosed,
        ProtocolError,
        OperationFailure,
    }

    public class SshException : Exception
    {
        public SshException(string message, SshExceptionStatus status, Exception innerException = null)
            : base(message, innerException)
        {
            this.Status = status;
        }

        public SshExceptionStatus Status { get; }
    }

    /// <summary>A private key for public-key authentication (OpenSSH, PEM or PuTTY format).</summary>
    public class SshPrivateKey
    {
        public SshPrivateKey(string fileName, string passphrase)
        {
            using (var stream = File.OpenRead(fileName))
            {
                this.KeyFile = Load(stream, passphrase);
            }
        }

        public SshPrivateKey(byte[] data, string passphrase)
        {
            using (var stream = new MemoryStream(data ?? new byte[0]))
            {
                this.KeyFile = Load(stream, passphrase);
            }
        }

        internal PrivateKeyFile KeyFile { get; }

        private static PrivateKeyFile Load(Stream stream, string passphrase)
        {
            return string.IsNullOrEmpty(passphrase) ? new PrivateKeyFile(stream) : new PrivateKeyFile(stream, passphrase);
        }
    }

    /// <summary>The server's host-key fingerprint; ToString gives "SHA256:" and the base64 digest.</summary>
    public class SshFingerprint
    {
        internal SshFingerprint(string keyName, string sha256, string md5)
        {
            this.KeyName = keyName;
            this.Sha256 = sha256;
            this.Md5 = md5;
        }

        public string KeyName { get; }

        public string Md5 { get; }

        public string Sha256 { get; }

        public override string ToString() => "SHA256:" + this.Sha256;
    }

    /// <summary>A keyboard-interactive question from the server; the handler fills each item's Response.</summary>
    public class SshAuthenticationRequestEventArgs : EventArgs
    {
        internal SshAuthenticationRequestEventArgs(string name, string instructions, SshAuthenticationRequestItemCollection items)
        {
            this.Name = name;
            this.Instructions = instructions;
            this.Items = items;
        }

        public string Instructions { get; }

        public SshAuthenticationRequestItemCollection Items { get; }

        public string Name { get; }
    }

    /// <summary>A TCP/IP tunnel through the SSH session to a host reached from the server.</summary>
    public class SshChannel
    {
        private static int lastId;
        private readonly TcpClient client;
        private readonly NetworkStream stream;

        internal SshChannel(TcpClient client)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.Id = System.Threading.Interlocked.Increment(ref lastId);
        }

        public int Id { get; }

        public void Close()
        {
            this.stream.Dispose();
            this.client.Close();
        }

        public int Receive(byte[] buffer, int offset, int count)
        {
            try
            {
                return this.stream.Read(buffer, offset, count);
            }
            catch (IOException ex)
            {
                throw new SshException(ex.Message, SshExceptionStatus.ConnectionClosed, ex);
            }
        }

        public void Send(byte[] buffer, int offset, int count)
        {
            try
            {
                this.stream.Write(buffer, offset, count);
            }
            catch (IOException ex)
            {
                throw new SshException(ex.Message, SshExceptionStatus.ConnectionClosed, ex);
            }
        }

        public override string ToString() => "#" + this.Id;
    }

    public class SshSession : IDisposable
    {
        private readonly Dictionary<string, ForwardedPortLocal> tunnels = new Dictionary<string, ForwardedPortLocal>();
        private SshClient client;
        private IPEndPoint endPoint;
        private byte[] hostKey;

        public event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest;

        public SshFingerprint Fingerprint { get; private set; }

        public bool IsAuthenticated => this.client?.IsConnected == true;

        /// <summary>Milliseconds a connection attempt may take; 0 means no limit.</summary>
        public int Timeout { get; set; } = 60000;

        public void Authenticate(string userName, string password)
        {
            var keyboard = new KeyboardInteractiveAuthenticationMethod(userName);
            keyboard.AuthenticationPrompt += (sender, e) => this.AnswerPrompts(e, password);
            this.Open(new PasswordAuthenticationMethod(userName, password ?? string.Empty), keyboard);
        }

        public void Authenticate(string userName, SshPrivateKey privateKey)
        {
            this.Open(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));
        }

        public void Authenticate(string userName, string password, SshPrivateKey privateKey)
        {
            this.Open(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile), new PasswordAuthenticationMethod(userName, password ?? string.Empty));
        }

        /// <summary>Reaches the server and learns its host key (see <see cref="Fingerprint"/>); authenticate next.</summary>
        public void Connect(IPEndPoint serverEndPoint)
        {
            this.endPoint = serverEndPoint ?? throw new ArgumentNullException(nameof(serverEndPoint));
            var info = this.CreateInfo(new NoneAuthenticationMethod("rebex-probe"));
            using (var probe = new SshClient(info))
            {
                probe.HostKeyReceived += (sender, e) =>
                {
                    this.hostKey = e.HostKey;
                    this.Fingerprint = new SshFingerprint(e.HostKeyName, e.FingerPrintSHA256, e.FingerPrintMD5);
                    e.CanTrust = true;
                };

                try
                {
                    probe.Connect();
                }
                catch (SshAuthenticationException)
                {
                    // expected: the probe only makes the key exchange
                }
                catch (SocketException ex)
                {
                    throw new SshException(ex.Message, SshExceptionStatus.ConnectFailure, ex);
                }
            }

            if (this.hostKey == null)
            {
                throw new SshException("The server sent no host key.", SshExceptionStatus.ProtocolError);
            }
        }

        public void Disconnect()
        {
            foreach (var tunnel in this.tunnels.Values)
            {
                tunnel.Stop();
                tunnel.Dispose();
            }

            this.tunnels.Clear();
            this.client?.Disconnect();
        }

        public void Dispose()
        {
            this.Disconnect();
            this.client?.Dispose();
            this.client = null;
        }

        /// <summary>A channel to <paramref name="host"/>:<paramref name="port"/> as seen from the server.</summary>
        public SshChannel OpenTcpIpTunnel(string host, int port)
        {
            if (!this.IsAuthenticated)
            {
                throw new SshException("The session is not authenticated.", SshExceptionStatus.OperationFailure);
            }

            // Unlike Rebex, which opens an SSH channel straight to host:port, this stub starts an
            // SSH.NET local port forward on a free loopback port the first time a host:port is
            // asked for, then reuses that forward for every later tunnel to the same host:port
            // until Disconnect; each SshChannel is only a plain TCP connection to that loopback
            // port.
            var key = host + ":" + port;
            ForwardedPortLocal tunnel;
            lock (this.tunnels)
            {
                if (!this.tunnels.TryGetValue(key, out tunnel))
                {
                    tunnel = new ForwardedPortLocal(IPAddress.Loopback.ToString(), (uint)FreeLoopbackPort(), host, (uint)port);
                    this.client.AddForwardedPort(tunnel);
                    tunnel.Start();
                    this.tunnels.Add(key, tunnel);
                }
            }

            var local = new TcpClient();
            local.Connect(IPAddress.Loopback, (int)tunnel.BoundPort);
            return new SshChannel(local);
        }

        private static int FreeLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void AnswerPrompts(AuthenticationPromptEventArgs e, string password)
        {
            var prompts = e.Prompts.ToList();
            var items = new SshAuthenticationRequestItemCollection();
            foreach (var prompt in prompts)
            {
                items.Add(new SshAuthenticationRequestItem(prompt.Request, !prompt.IsEchoed));
            }

            var handler = this.AuthenticationRequest;
            handler?.Invoke(this, new SshAuthenticationRequestEventArgs(string.Empty, e.Instruction, items));

            for (var i = 0; i < prompts.Count; i++)
            {
                var answer = items[i].Response;
                if (answer == null && items[i].IsSecret)
                {
                    answer = password;
                }

                prompts[i].Response = answer ?? string.Empty;
            }
        }

        private ConnectionInfo CreateInfo(params AuthenticationMethod[] methods)
        {
            var info = new ConnectionInfo(this.endPoint.Address.ToString(), this.endPoint.Port, methods[0].Username, methods);
            if (this.Timeout > 0)
            {
                info.Timeout = TimeSpan.FromMilliseconds(this.Timeout);
            }

            return info;
        }

        private void Open(params AuthenticationMethod[] methods)
        {
            if (this.endPoint == null)
            {
                throw new SshException("Connect before authenticating.", SshExceptionStatus.OperationFailure);
            }

            this.client?.Dispose();
            this.client = new SshClient(this.CreateInfo(methods));
            this.client.HostKeyReceived += (sender, e) => e.CanTrust = this.hostKey != null && e.HostKey.SequenceEqual(this.hostKey);

            try
            {
                this.client.Connect();
            }
            catch (SshConnectionException ex)
            {
                throw new SshException(ex.Message, SshExceptionStatus.ConnectionClosed, ex);
            }
            catch (SocketException ex)
            {
                throw new SshException(ex.Message, SshExceptionStatus.ConnectFailure, ex);
            }
        }
    }
}
