using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;
using UIService = Daldevel.RemoteDesktopManager.Kernel.UIService;

namespace Daldevel.RemoteDesktopManager.Services.Vaults
{
    // The IOnePasswordService that start-up registers (ServiceInitializer). Web accounts go through
    // OnePasswordManager; desktop vault folders (the integrated mode) can be opened but not read on Linux.
    public class OnePasswordService : IOnePasswordService
    {
        public string ServiceName => "OnePasswordService";

        public VaultInfo[] Vaults => OnePasswordManager.Vaults;

        /// <summary>Asks the vault's password, then opens it; null when the user cancels.</summary>
        public Keychain GetKeyChain(string databaseName)
        {
            string password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle);
            return password == null ? null : this.GetKeyChain(databaseName, password);
        }

        public Keychain GetKeyChain(string databaseName, string password)
        {
            return new Keychain(databaseName, password);
        }

        /// <summary>An entry does not keep a desktop vault's folder here (the integrated mode is not supported): none.</summary>
        public Keychain GetKeyChain(CredentialsConnection credentialsConnection)
        {
            UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported);
            return null;
        }

        public Session Initialize(string username, string password, string accountKey, string uuid, string url)
        {
            return OnePasswordManager.Initialize(username, password, accountKey, uuid, url);
        }

        public Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint)
        {
            return OnePasswordManager.Initialize(username, password, accountKey, uuid, webEndpoint);
        }

        /// <summary>Desktop vault items cannot be listed here (see <see cref="GetKeyChain(CredentialsConnection)"/>): none.</summary>
        public KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection)
        {
            Keychain keychain = this.GetKeyChain(credentialConnection);
            if (keychain == null)
            {
                return null;
            }

            ISelectVaultEntryResult result = UIService.ShowSelectOnePasswordEntry(keychain.Path, keychain);
            return result == null || result.Canceled ? null : new KeychainItem(result.UuId, result.Name);
        }
    }
}
