/*
 * Hands out IRDMOClient objects from the registered IRDMOService: WebProxy as a property and
 * CreateCloudClient as a method.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.RDMOProxy;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Net.WebSockets;

    // Static access to the registered IRDMOService (see ServiceContainer).
    public static class RDMOService
    {
        public static IRDMOService Instance => ServiceContainer.Resolve<IRDMOService>();

        /// <summary>
        /// Read through the service on every access. Whether two reads give the same client is
        /// decided by the implementation.
        /// </summary>
        public static IRDMOClient WebProxy
        {
            get => Instance.WebProxy;
        }

        public static IRDMOClient CreateCloudClient() => Instance.CreateCloudClient();
    }
}
