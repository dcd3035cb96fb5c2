/*
 * Reports the computer's network interfaces and their IPv4 addresses from the operating system,
 * with no caching: every call lists the interfaces again through Interfaces. That helper turns a
 * NetworkInformationException into an empty list, so callers get empty strings instead of an
 * exception. Primary picks the default interface, and both the primary address and the primary
 * name come from it.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The network interfaces of this computer and their IPv4 addresses.</summary>
    public class NetworkService : INetworkService
    {
        public string ServiceName => nameof(NetworkService);

        public string GetIPv4Address(string networkInterface)
        {
            // Matches either the name or the id, exactly and case-sensitively; an unknown name
            // gives an empty string.
            NetworkInterface found = Interfaces().FirstOrDefault(n => n.Name == networkInterface || n.Id == networkInterface);
            return found == null ? string.Empty : IPv4(found);
        }

        public string GetPrimaryIPv4Address()
        {
            NetworkInterface primary = Primary();
            return primary == null ? string.Empty : IPv4(primary);
        }

        /// <summary>The interface that holds the default route (a gateway), else the first one that is up.</summary>
        public string GetPrimaryNetworkInterface()
        {
            return Primary()?.Name ?? string.Empty;
        }

        private static NetworkInterface Primary()
        {
            // Loopback interfaces and those that are not up are dropped first, so a computer with
            // only loopback has no primary interface.
            NetworkInterface[] up = Interfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
            return up.FirstOrDefault(n => n.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == AddressFamily.InterNetwork && !g.Address.Equals(System.Net.IPAddress.Any)))
                   ?? up.FirstOrDefault(n => IPv4(n).Length > 0);
        }

        private static string IPv4(NetworkInterface networkInterface)
        {
            // Only the first IPv4 unicast address is returned, and IPv6 addresses are skipped.
            return networkInterface.GetIPProperties().UnicastAddresses.Select(a => a.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
        }

        private static NetworkInterface[] Interfaces()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                return new NetworkInterface[0];
            }
        }
    }
}
