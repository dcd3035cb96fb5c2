/*
 * Checks whether hosts answer, resolves names and addresses, and sends wake-on-LAN packets,
 * keeping no state between calls. IsOnline is the central check: either a TCP connect through
 * ExecutePortScan, or an ICMP ping that falls back on TCP when ping cannot run.
 * IsOnlineAlternateHostList runs that check in parallel over several hosts. The expected socket,
 * DNS and ping exceptions become false or an empty string instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Reachability of hosts (ICMP ping or TCP connect), name resolution and wake-on-LAN.</summary>
    public static class PingManager
    {
        /// <summary>
        /// Used for every check made from IsOnline, and by ExecutePortScan when its timeout is zero
        /// or negative.
        /// </summary>
        private const int PingTimeoutMilliseconds = 2000;

        /// <summary>The IPv4 address of this computer on its primary network interface.</summary>
        public static string LocalIP => NetworkHelperAddress() ?? IPAddress.Loopback.ToString();

        /// <summary>True when a TCP connection to the host's port succeeds within the timeout (milliseconds).</summary>
        public static bool ExecutePortScan(string host, int port, int timeout)
        {
            if (string.IsNullOrWhiteSpace(host) || port <= 0)
            {
                return false;
            }

            try
            {
                using (var client = new TcpClient())
                {
                    // Wait returns false when the timeout elapses, and leaving the using block
                    // then disposes the client while the connect may still be pending. A refused
                    // connection surfaces through Wait as an AggregateException, caught below.
                    Task connect = client.ConnectAsync(host.Trim(), port);
                    return connect.Wait(timeout > 0 ? timeout : PingTimeoutMilliseconds) && client.Connected;
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is AggregateException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>The DNS name of the host (an address is resolved back to its name); empty when it cannot be resolved.</summary>
        public static string GetHostName(string host, bool fullyQualified)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return string.Empty;
            }

            try
            {
                string name = Dns.GetHostEntry(host.Trim()).HostName ?? string.Empty;
                if (!fullyQualified && name.IndexOf('.') > 0 && !IPAddress.TryParse(name, out _))
                {
                    name = name.Substring(0, name.IndexOf('.'));
                }

                return name;
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                return string.Empty;
            }
        }

        /// <summary>The first IPv4 address (else any address) the host name resolves to.</summary>
        public static bool GetResolvedConnetionIPAddress(string host, out IPAddress address)
        {
            address = null;
            if (string.IsNullOrWhiteSpace(host))
            {
                return false;
            }

            if (IPAddress.TryParse(host.Trim(), out address))
            {
                return true;
            }

            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host.Trim());
                // IPv4 is preferred; an empty result yields null and so false.
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
                return address != null;
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                return false;
            }
        }

        public static bool IsOnline(IsOnlineParameter parameter)
        {
            if (parameter == null || string.IsNullOrWhiteSpace(parameter.Host))
            {
                return false;
            }

            // The TCP method never pings; it connects to the given port with the fixed timeout.
            if (parameter.Method == PingConnectionMethod.TCP)
            {
                return ExecutePortScan(parameter.Host, parameter.Port, PingTimeoutMilliseconds);
            }

            try
            {
                using (var ping = new Ping())
                {
                    // A ping that completes without success, such as a timeout, returns false with
                    // no TCP fallback; only the exceptions below lead to the port check.
                    return ping.Send(parameter.Host.Trim(), PingTimeoutMilliseconds)?.Status == IPStatus.Success;
                }
            }
            catch (Exception ex) when (ex is PingException || ex is ArgumentException || ex is InvalidOperationException || ex is NotSupportedException)
            {
                // No ICMP here (unprivileged process): fall back on the port of the session.
                return parameter.Port > 0 && ExecutePortScan(parameter.Host, parameter.Port, PingTimeoutMilliseconds);
            }
        }

        /// <summary>Of the hosts (each "host" or "host:port"), the one that answers first; empty when none answers.</summary>
        public static string IsOnlineAlternateHostList(Connection connection, List<string> hosts, PingConnectionMethod method)
        {
            if (hosts == null || hosts.Count == 0)
            {
                return string.Empty;
            }

            int defaultPort = connection != null && connection.HostPort > 0 ? connection.HostPort : ConnectionTypeManager.GetDefaultPort(connection);
            // Every non-blank host is checked on its own task at once, so the total wait is about
            // one timeout rather than one per host.
            var checks = hosts.Where(h => !string.IsNullOrWhiteSpace(h)).Select(h => Task.Run(() =>
            {
                SplitHost(h, defaultPort, out string host, out int port);
                return IsOnline(new IsOnlineParameter { Host = host, Port = port, Method = method }) ? h : null;
            })).ToList();

            while (checks.Count > 0)
            {
                // Blocks the calling thread until some check finishes; a failed check is dropped
                // and the wait goes on over the rest. The original text of the first host to
                // answer, port suffix included, is returned, and the other checks keep running
                // unobserved.
                Task<string> done = Task.WhenAny(checks).Result;
                if (done.Result != null)
                {
                    return done.Result;
                }

                checks.Remove(done);
            }

            return string.Empty;
        }

        /// <summary>Sends the wake-on-LAN magic packet to the MAC address of the entry (broadcast address and port of the entry).</summary>
        public static bool WakeUp(Connection connection)
        {
            // A null entry or a MAC that does not parse ends here, before the entry is used below.
            byte[] mac = ParseMac(connection?.MetaInformation.MAC);
            if (mac == null)
            {
                return false;
            }

            // Magic packet: 6 bytes of 0xFF followed by the 6-byte MAC repeated 16 times, 102
            // bytes in all.
            var packet = new byte[6 + 16 * 6];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }

            for (int i = 0; i < 16; i++)
            {
                Buffer.BlockCopy(mac, 0, packet, 6 + i * 6, 6);
            }

            IPAddress broadcast = IPAddress.TryParse(connection.WakeOnLANBroadcastIPAddress ?? string.Empty, out IPAddress address) ? address : IPAddress.Broadcast;
            int port = connection.WakeOnLANPort > 0 ? connection.WakeOnLANPort : 9;
            try
            {
                using (var client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Send(packet, packet.Length, new IPEndPoint(broadcast, port));
                }

                return true;
            }
            catch (SocketException ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        private static byte[] ParseMac(string mac)
        {
            // Only hex digits are kept, so colons, dashes, dots or no separators all work:
            // 00-1A-2B-3C-4D-5E becomes 001A2B3C4D5E, then the bytes 00 1A 2B 3C 4D 5E.
            string hex = new string((mac ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            if (hex.Length != 12)
            {
                return null;
            }

            var bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }

        private static void SplitHost(string value, int defaultPort, out string host, out int port)
        {
            host = value.Trim();
            port = defaultPort;
            int colon = host.LastIndexOf(':');
            // Splits only on a single colon, not at the start, followed by a number: server:3389
            // gives server and 3389, while fe80::1 or server:abc keeps the whole text and the
            // default port.
            if (colon > 0 && host.IndexOf(':') == colon && int.TryParse(host.Substring(colon + 1), out int parsed))
            {
                port = parsed;
                host = host.Substring(0, colon);
            }
        }

        private static string NetworkHelperAddress()
        {
            try
            {
                // Takes the first IPv4 unicast address of the first up, non-loopback interface
                // that has one, in the order the system lists them; null makes LocalIP fall back
                // to loopback.
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address)
                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
            }
            catch (NetworkInformationException)
            {
                return null;
            }
        }
    }
}
