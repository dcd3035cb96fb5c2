/*
 * Declares the contract for a service that initializes against a Bitwarden account with a
 * username, password and optional custom URL, then exposes the vault and its accounts.
 */
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBitwardenService : IService
    {
        bool IsInitialized { get; }

        Vault Vault { get; set; }
        string GenerateRandomDeviceId();
        PasswordManagerAccess.Bitwarden.Account GetAccount(string name);
        PasswordManagerAccess.Bitwarden.Account[] GetAccounts();
        bool Initialize(string username, string password, string customUrl = "");
    }


}
