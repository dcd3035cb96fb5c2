/*
 * Chooses a local port at random inside a clamped range. It can leave out well-known ports,
 * registered ports when the range reaches above 49151, the usual session ports, any ports the
 * caller lists and, if asked, any port that cannot be bound on loopback. RandomPort narrows the
 * range and picks a random offset. It then walks the whole range once from that offset, wrapping
 * around, and returns the first acceptable port, or 0 when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Picks free local ports (for tunnels and forwarded ports).</summary>
    public class PortService : IPortService
    {
        private const int LastWellKnownPort = 1023;
        private const int LastRegisteredPort = 49151;

        /// <summary>Default ports of the common session kinds (RDP, SSH, VNC, Telnet, FTP, HTTP(S), databases...).</summary>
        private static readonly int[] SessionPorts = { 21, 22, 23, 80, 443, 1433, 3306, 3389, 5432, 5800, 5900, 5901, 5985, 5986, 8080, 8443 };

        private readonly Random random = new Random();

        public string ServiceName => nameof(PortService);

        public int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false)
        {
            // The bounds may come in either order and are clamped to 1..65535; fromValue 60000
            // with toValue 50000 gives 50000..60000.
            int from = Math.Max(1, Math.Min(fromValue, toValue));
            int to = Math.Min(65535, Math.Max(fromValue, toValue));
            if (excludeWellKnownPorts)
            {
                from = Math.Max(from, LastWellKnownPort + 1);
            }

            if (excludeRegisteredPorts && to > LastRegisteredPort)
            {
                // With the defaults 10000..65535 this raises from to 49152, so count is 65535 -
                // 49152 + 1 = 16384; a range ending at or below 49151 is left as it is.
                from = Math.Max(from, LastRegisteredPort + 1);
            }

            var excluded = new HashSet<int>(excludedCustomPorts ?? new int[0]);
            if (excludeSessionsPorts)
            {
                excluded.UnionWith(SessionPorts);
            }

            int count = to - from + 1;
            if (count <= 0)
            {
                return 0;
            }

            int start;
            // Random is not safe for concurrent use, so the shared instance is locked while
            // drawing the offset.
            lock (this.random)
            {
                start = this.random.Next(count);
            }

            for (int i = 0; i < count; i++)
            {
                // Wrapping with % visits each port exactly once: with from 49152, count 16384 and
                // start 16383, i = 0 gives 65535 and i = 1 gives 49152.
                int port = from + ((start + i) % count);
                if (excluded.Contains(port) || (checkPortInUse && IsInUse(port)))
                {
                    continue;
                }

                return port;
            }

            return 0;
        }

        private static bool IsInUse(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return false;
            }
            catch (SocketException)
            {
                return true;
            }
        }
    }
}
