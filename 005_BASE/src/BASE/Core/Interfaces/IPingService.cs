/*
 * Checks whether hosts and URLs are reachable, resolves a host to an IP, exposes the local IP, and
 * wakes up a connection.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPingService : IService
    {
        string LocalIP { get; }
        bool IsOnline(IsOnlineParameter parameters);
        bool IsUrlOnline(string url);
        string ResolveHostIP(string host);
        bool WakeUp(Business.Connection connection);
    }
}
