/*
 * Returns an IDaldevelAuthenticationBrowser from the registered ILucidService. Each call resolves
 * the service and asks it again, so nothing is reused at this level.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.IdentityModel;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ILucidService (see ServiceContainer).
    public static class LucidService
    {
        public static ILucidService Instance => ServiceContainer.Resolve<ILucidService>();

        public static IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow() => Instance.GetLucidAuthenticationWindow();
    }
}
