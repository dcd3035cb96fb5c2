/*
 * Exposes one value, LocalIP, read from the registered IPingService on each access. Nothing is
 * cached, so two reads can return different strings.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IPingService (see ServiceContainer).
    public static class PingService
    {
        public static IPingService Instance => ServiceContainer.Resolve<IPingService>();

        public static string LocalIP
        {
            get => Instance.LocalIP;
        }
    }
}
