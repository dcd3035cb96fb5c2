/*
 * Checks a user name and password by forwarding both to the registered IAuthenticationService,
 * resolved on each call, and returns its bool unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IAuthenticationService (see ServiceContainer).
    public static class AuthenticationService
    {
        public static IAuthenticationService Instance => ServiceContainer.Resolve<IAuthenticationService>();

        public static bool AuthenticateUser(string user, string password) => Instance.AuthenticateUser(user, password);
    }
}
