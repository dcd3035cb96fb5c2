/*
 * Forwards vault calls unchanged to the IZohoVaultService that ServiceContainer resolves each time
 * Instance is read. No reference is held here, so the registered service keeps all vault state,
 * including what IsInitialized reports.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using PasswordManagerAccess.ZohoVault;

    // Static access to the registered IZohoVaultService (see ServiceContainer).
    public static class ZohoVaultService
    {
        public static IZohoVaultService Instance => ServiceContainer.Resolve<IZohoVaultService>();

        public static bool IsInitialized => Instance.IsInitialized;

        public static Account GetAccount(string accountID) => Instance.GetAccount(accountID);

        public static Account[] GetAccounts() => Instance.GetAccounts();

        public static bool InitializeVault(string username, string password, string passphrase) => Instance.InitializeVault(username, password, passphrase);
    }
}
