/*
 * Forwards Azure authentication queries and the Authenticate call to the registered
 * IAzureAuthService, resolving it on each access. The class holds no result of its own.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IAzureAuthService (see ServiceContainer).
    public static class AzureAuthService
    {
        public static IAzureAuthService Instance => ServiceContainer.Resolve<IAzureAuthService>();

        /// <summary>
        /// Read from the service each time, so it reflects the service's state at that read.
        /// </summary>
        public static IAuthenticationResult AuthResult
        {
            get => Instance.AuthResult;
        }

        public static bool Valid
        {
            get => Instance.Valid;
        }

        public static string Authenticate(string username) => Instance.Authenticate(username);
    }
}
