/*
 * Forwards local TCP connections through an SSH session to a fixed remote host and port. Callers
 * must run CreateSshSession, then PrepareOutgoingTunnel, then StartTunnel, and StopTunnel ends
 * forwarding. A Listener thread accepts each local client, opens an SSH TCP/IP tunnel channel for
 * it and hands the socket and channel pair to two threads. Receiver copies channel data to the
 * socket and Sender copies socket data to the channel. A pump that reaches end of stream or a
 * closing error closes the pair, and the activeSockets list, guarded by sync, lets StopTunnel
 * close every live client socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Properties;
using Rebex.Net;

namespace Daldevel.RemoteDesktopManager.Business.Ssh
{
    public class SshOutgoingTunnel
    {
        /// <summary>
        /// Each pump thread allocates its own buffer of this size, so one Receive/Send step moves
        /// at most 4096 bytes.
        /// </summary>
        private const int BufferSize = 4096;
        /// <summary>
        /// Static, so one counter is shared by every tunnel instance; StartTunnelling adds 2 per
        /// accepted connection and Close subtracts 1, and the value is only written into log
        /// messages.
        /// </summary>
        private static int count;
        /// <summary>
        /// Accepted client sockets whose pumps are running: StartTunnelling adds, Close removes,
        /// StopTunnelling closes them all; every access is under sync.
        /// </summary>
        private readonly List<Socket> activeSockets = new List<Socket>();
        private readonly object sync = new object();
        /// <summary>
        /// Listening socket created and bound by PrepareOutgoingTunnel; StartTunnel and StopTunnel
        /// do nothing useful while it is null.
        /// </summary>
        private Socket newSocket;
        private string remoteHostname;
        private int remotePort;
        private SshSession sshSession;
        private WriteLogHandler writeLogHandler;

        /// <summary>
        /// Resolves the server, loads an optional private key, connects, checks the host
        /// fingerprint and authenticates; any exception is logged and turned into false, so callers
        /// only see the boolean.
        /// </summary>
        public bool CreateSshSession(string sshServerName, int sshServerPort, string sshUsername, string sshPassword, string privateKeyFilename, string privateKeyData, string privateKeyPassPhrase, EventHandler<SshAuthenticationRequestEventArgs> sshAuthenticationRequestEventHandler, WriteLogHandler writeLogHandler)
        {
            try
            {
                this.writeLogHandler = writeLogHandler;

                // Only the first resolved address is used; a name that resolves to no address
                // throws here and the catch returns false.
                IPEndPoint serverEndpoint = new IPEndPoint(Dns.GetHostAddresses(sshServerName)[0], sshServerPort);

                SshPrivateKey privateKey = null;

                // A key is loaded when either a file name or inline key data is given; if loading
                // yields null the method returns false before any network connection is made.
                if (!string.IsNullOrEmpty(privateKeyFilename) || !string.IsNullOrEmpty(privateKeyData))
                {
                    privateKey = RebexHelper.GetPrivateKey(privateKeyFilename, privateKeyData,
                        privateKeyPassPhrase);

                    if (privateKey == null)
                    {
                        return false;
                    }
                }

                sshSession = new SshSession();

                if (sshAuthenticationRequestEventHandler != null)
                    sshSession.AuthenticationRequest += sshAuthenticationRequestEventHandler;

                sshSession.Connect(serverEndpoint);

                // The fingerprint is checked after Connect but before Authenticate, so no
                // credentials are sent to a host that fails the check.
                if (!RebexHelper.CheckFingerprint(sshServerName, sshSession.Fingerprint.ToString())) return false;

                // Three cases: key plus non-empty password uses both, key with empty password uses
                // the key alone, no key uses the password alone.
                if (privateKey != null)
                {
                    if (string.IsNullOrEmpty(sshPassword))
                    {
                        sshSession.Authenticate(sshUsername, privateKey);
                    }
                    else
                    {
                        sshSession.Authenticate(sshUsername, sshPassword, privateKey);
                    }
                }
                else
                {
                    sshSession.Authenticate(sshUsername, sshPassword);
                }

                // Set only after authentication, so the connect and login steps above run with the
                // session's previous timeout.
                sshSession.Timeout = 0;

                return true;
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Needs a session from CreateSshSession; stores the forwarding target for Listener and
        /// binds an IPv4 socket to the local address, without listening yet, so a bad IP or a port
        /// in use fails here with false.
        /// </summary>
        public bool PrepareOutgoingTunnel(string sshTunnelLocalIp, int sshTunnelLocalPort, string remotehostname, int remoteport)
        {
            if (sshSession == null)
                return false;

            try
            {
                remoteHostname = remotehostname;
                remotePort = remoteport;

                IPEndPoint binding = new IPEndPoint(IPAddress.Parse(sshTunnelLocalIp), sshTunnelLocalPort);

                newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                newSocket.Bind(binding);

                return true;
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Starts listening with a backlog of 4 pending connections and runs Listener on a new
        /// thread, returning as soon as that thread starts.
        /// </summary>
        public bool StartTunnel()
        {
            try
            {
                if (newSocket == null)
                    return false;

                newSocket.Listen(4);

                System.Threading.Thread tinit = new System.Threading.Thread(new System.Threading.ThreadStart(Listener));
                tinit.Start();

                return true;
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closing the listening socket makes the blocked Accept in Listener fail, which ends that
        /// thread; StopTunnelling then closes the client sockets of running pairs.
        /// </summary>
        public void StopTunnel()
        {
            if (newSocket == null)
                return;

            newSocket.Close();
            StopTunnelling();
        }

        /// <summary>
        /// Called by a pump thread when its direction ends; closes both ends of the pair and
        /// unregisters the socket.
        /// </summary>
        private void Close(Socket socket, SshChannel channel)
        {
            // Locking on the socket serializes Close calls made by the Receiver and Sender of the
            // same pair.
            lock (socket)
            {
                InvokeWriteLog(string.Format(MsgResources.ChannelXClosing, channel));

                socket.Close();
                channel.Close();

                count--;
                InvokeWriteLog(string.Format(MsgResources.ChannelXClosedY, channel, count));
            }
            lock (sync)
            {
                // IndexOf returning -1 means the socket is no longer listed, and the removal is
                // skipped.
                var index = activeSockets.IndexOf(socket);

                if (index >= 0)
                {
                    activeSockets.RemoveAt(index);
                }
            }
        }

        private void InvokeWriteLog(string message)
        {
            writeLogHandler?.Invoke(message);
        }
        /// <summary>
        /// Accept loop run on the thread StartTunnel creates: each local client gets its own SSH
        /// channel to remoteHostname:remotePort and its own pair of pump threads, until an
        /// exception or a missing channel ends the loop.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void Listener()
        {
            Socket client = null;
            try
            {
                while (true)
                {
                    // Reset each pass so the SocketException handler closes only a client accepted
                    // in the current pass.
                    client = null;

                    client = newSocket.Accept();
                    SshChannel channel = sshSession.OpenTcpIpTunnel(remoteHostname, remotePort);

                    // Without a channel the listener logs and returns, so no later connections are
                    // accepted.
                    if (channel is null)
                    {
                        InvokeWriteLog(MsgResources.UnableToStartANewChannel);
                        return;
                    }

                    InvokeWriteLog(string.Format(MsgResources.ChannelXStarting, channel));
                    StartTunnelling(client, channel);
                    InvokeWriteLog(string.Format(MsgResources.ChannelXStarted, channel));
                }
            }
            catch (SocketException)
            {
                // This path also ends the loop when StopTunnel closes the listening socket; any
                // client accepted in that pass is closed.
                if (client != null)
                {
                    client.Close();
                }
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
            }
        }

        /// <summary>
        /// Pump from SSH channel to local socket; arg is the two-element array built in
        /// StartTunnelling, socket first, channel second.
        /// </summary>
        private void Receiver(object arg)
        {
            object[] args = (object[])arg;

            Socket socket = (Socket)args[0];
            SshChannel channel = (SshChannel)args[1];

            byte[] buffer = new byte[BufferSize];

            try
            {
                while (true)
                {
                    // A return of 0 means the channel reached end of stream; the loop then stops
                    // and the pair is closed below.
                    int read = channel.Receive(buffer, 0, buffer.Length);

                    // A reaction to EOF. You can also check 
                    // channel.EofReceived property, if needed.

                    if (read == 0) break;

                    socket.Send(buffer, 0, read, SocketFlags.None);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                // The two listed error codes are handled like end of stream and reach Close; any
                // other code is logged and the method returns without closing the pair.
                if (ex.ErrorCode != 10054 && ex.ErrorCode != 10053)
                {
                    InvokeWriteLog(ex.Message);
                    return;
                }
            }
            catch (SshException ex)
            {
                // A closed SSH connection is handled like end of stream; other SSH errors are
                // logged and skip Close.
                if (ex.Status != SshExceptionStatus.ConnectionClosed)
                {
                    InvokeWriteLog(ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
                return;
            }

            // Reached after end of stream, an ObjectDisposedException, or one of the accepted
            // socket or SSH errors.
            Close(socket, channel);
        }

        /// <summary>
        /// Pump from local socket to SSH channel, the mirror of Receiver, with the same argument
        /// layout and the same error rules.
        /// </summary>
        private void Sender(object arg)
        {
            object[] args = (object[])arg;

            Socket socket = (Socket)args[0];
            SshChannel channel = (SshChannel)args[1];

            byte[] buffer = new byte[BufferSize];

            try
            {
                while (true)
                {
                    // A return of 0 means the local peer shut down its sending side, which ends
                    // this direction.
                    int read = socket.Receive(buffer);

                    // A reaction to EOF. You can also check 
                    // socket.Poll(0, SelectMode.SelectRead), if needed.

                    if (read == 0) break;

                    channel.Send(buffer, 0, read);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode != 10054 && ex.ErrorCode != 10053)
                {
                    InvokeWriteLog(ex.Message);
                    return;
                }
            }
            catch (SshException ex)
            {
                if (ex.Status != SshExceptionStatus.ConnectionClosed)
                {
                    InvokeWriteLog(ex.Message);
                    return;
                }
            }
            catch (Exception ex)
            {
                InvokeWriteLog(ex.Message);
                return;
            }

            Close(socket, channel);
        }

        /// <summary>
        /// The socket is registered before the threads start, so StopTunnelling can reach it as
        /// soon as it carries data; both threads get the same socket and channel.
        /// </summary>
        private void StartTunnelling(Socket socket, SshChannel channel)
        {
            lock (sync)
            {
                activeSockets.Add(socket);
            }
            // Raised by two, one for each pump thread started below.
            count += 2;
            InvokeWriteLog(string.Format(MsgResources.ChannelXStartedY, channel, count));

            var receiver = new System.Threading.Thread(Receiver);
            var sender = new System.Threading.Thread(Sender);

            receiver.Start(new object[] { socket, channel });
            sender.Start(new object[] { socket, channel });
        }

        /// <summary>
        /// Holds sync for the whole loop, so Close calls triggered by these closings wait and
        /// cannot shrink the list mid-iteration; a SocketException is ignored, while any other
        /// exception is logged and ends the loop, leaving later sockets as they are.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void StopTunnelling()
        {
            lock (sync)
            {
                for (int i = 0; i < activeSockets.Count; i++)
                {
                    try
                    {
                        activeSockets[i].Close();
                    }
                    catch (SocketException)
                    {
                    }
                    catch (Exception ex)
                    {
                        InvokeWriteLog(ex.Message);
                        return;
                    }
                }
            }
        }
    }
}
