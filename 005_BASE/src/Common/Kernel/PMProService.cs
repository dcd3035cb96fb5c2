/*
 * Gets an account name and a password for a credentials entry, and passes a stored token to
 * ResolveLocalToken. Each is one call to the registered IPMProService.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IPMProService (see ServiceContainer).
    public static class PMProService
    {
        public static IPMProService Instance => ServiceContainer.Resolve<IPMProService>();

        public static string GetAccountName(CredentialsConnection connection) => Instance.GetAccountName(connection);

        public static string GetPassword(CredentialsConnection connection) => Instance.GetPassword(connection);

        public static string ResolveLocalToken(string storedToken) => Instance.ResolveLocalToken(storedToken);
    }
}
