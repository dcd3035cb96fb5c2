using PasswordManagerAccess.ZohoVault;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IZohoVaultService : IService
    {
        bool IsInitialized { get; }

        Account GetAccount(string accountID);

        Account[] GetAccounts();

        /// <summary>Opens the Zoho Vault of <paramref name="username"/>; false (the error shown) when it cannot.</summary>
        bool InitializeVault(string username, string password, string passphrase);
    }
}
