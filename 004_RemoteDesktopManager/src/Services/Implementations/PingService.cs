using System;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Reachability of hosts and web sites, name resolution and wake-on-LAN (see <see cref="PingManager"/>).</summary>
    public class PingService : IPingService
    {
        /// <summary>
        /// Five seconds for the HEAD request.
        /// </summary>
        private const int UrlTimeoutMilliseconds = 5000;

        public string ServiceName => nameof(PingService);

        public string LocalIP => PingManager.LocalIP;

        public bool IsOnline(IsOnlineParameter parameters)
        {
            return PingManager.IsOnline(parameters);
        }

        /// <summary>True when the web server answers the URL (any HTTP status) within a few seconds.</summary>
        public bool IsUrlOnline(string url)
        {
            // Null and relative URLs fail to parse and count as not online.
            if (!Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out Uri uri))
            {
                return false;
            }

            try
            {
                var request = WebRequest.Create(uri) as HttpWebRequest;
                // Schemes other than HTTP(S) give other request types and count as not online.
                if (request == null)
                {
                    return false;
                }
                // HEAD fetches headers only, not the page.
                request.Method = "HEAD";
                request.Timeout = UrlTimeoutMilliseconds;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status still carries a response, so the server answered. Timeouts
                // and name failures have none.
                return ex.Response != null;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }

        public string ResolveHostIP(string host)
        {
            // An empty string when the host does not resolve.
            return PingManager.GetResolvedConnetionIPAddress(host, out IPAddress address) ? address.ToString() : string.Empty;
        }

        public bool WakeUp(Connection connection)
        {
            return PingManager.WakeUp(connection);
        }
    }
}
