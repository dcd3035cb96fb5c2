/*
 * Gets the client ID for cloud login parameters from the registered ICloudService, resolved on
 * each call and returned unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.IdentityModel;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.RDMOProxy;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ICloudService (see ServiceContainer).
    public static class CloudService
    {
        public static ICloudService Instance => ServiceContainer.Resolve<ICloudService>();

        public static string GetLoginParametersClientID() => Instance.GetLoginParametersClientID();
    }
}
