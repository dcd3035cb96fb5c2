using System.Linq;
using System.Net.NetworkInformation;

namespace Daldevel
{
    /// <summary>
    /// Network state of the machine.
    /// </summary>
    public static class NetworkHelper
    {
        /// <summary>
        /// True when a network interface other than the loopback one is up (the machine can reach a network).
        /// </summary>
        public static bool IsInternetConnected
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable()
                           && NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                                                                                  && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                }
                catch (NetworkInformationException)
                {
                    return false;
                }
            }
        }
    }
}
