/*
 * Reports IPv4 addresses for a named network interface or for the primary one.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface INetworkService : IService
    {
        string GetIPv4Address(string networkInterface);
        string GetPrimaryIPv4Address();
        string GetPrimaryNetworkInterface();
    }
}
