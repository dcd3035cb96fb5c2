using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.ZohoVault;

namespace Daldevel.RemoteDesktopManager.Services.Vaults
{
    // The IZohoVaultService that start-up registers (ServiceInitializer). The vault services are in their own
    // namespace because the windows that call the Kernel forwarders of the same names import Kernel, Services and
    // the root namespace together.
    public class ZohoVaultService : IZohoVaultService
    {
        private Vault vault;

        public bool IsInitialized => this.vault != null;

        public string ServiceName => "ZohoVaultService";

        public Account GetAccount(string accountID)
        {
            return this.GetAccounts().FirstOrDefault(a => a.Id == accountID);
        }

        public Account[] GetAccounts()
        {
            return this.vault?.Accounts ?? new Account[0];
        }

        public bool InitializeVault(string username, string password, string passphrase)
        {
            this.vault = null;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.TheUsernameAndPasswordAreRequired, false);
                return false;
            }

            try
            {
                this.vault = Vault.Open(username, password, passphrase ?? string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex.Message);
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, "Zoho Vault") + Environment.NewLine + ex.Message, false);
                return false;
            }
        }
    }
}
