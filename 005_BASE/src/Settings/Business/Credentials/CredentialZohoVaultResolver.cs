/*
 * Resolves an entry's credentials from a Zoho Vault account. The password is taken from the entry
 * or asked for. The vault is then initialized in ZohoVaultService with the user name, password and
 * passphrase. The account is either picked in a selection window or found by the entry's
 * ZohoVaultAccountID. InjectDynamicValue stores a dynamic value as that account id and switches
 * off the list prompt.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of an account of a Zoho Vault (by id, or picked from the list).</summary>
    public class CredentialZohoVaultResolver : CredentialResolver
    {
        public CredentialZohoVaultResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Never)
            {
                return false;
            }

            var cred = credConnection.Credentials;
            var password = cred.ZohoVaultPassword;
            // The login window replaces only the password; the user name and passphrase still come
            // from the entry.
            if (cred.ZohoVaultAlwaysPromptForPassword)
            {
                // A REST API resolve cannot show the login window.
                if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                var login = UIService.ShowZohoLogin();
                if (login.Cancel)
                {
                    return false;
                }

                password = login.Password;
            }

            // Initialization must succeed before either path reads an account; a failure returns
            // false without a message here.
            if (!Kernel.ZohoVaultService.InitializeVault(cred.ZohoVaultUsername, password, cred.ZohoVaultPassphrase))
            {
                return false;
            }

            PasswordManagerAccess.ZohoVault.Account account;
            // Both prompt flags can be set, so the user may be asked twice; a REST API resolve
            // with only the list flag fails here, after the vault was already initialized.
            if (cred.ZohoVaultAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                // The selection window gets the same sign-in values, including a password just
                // typed in.
                var result = UIService.ShowSelectZohoVaulEntry(cred.ZohoVaultUsername, password, cred.ZohoVaultPassphrase);
                if (result.Canceled)
                {
                    return false;
                }

                account = result.Account;
            }
            else
            {
                account = Kernel.ZohoVaultService.GetAccount(cred.ZohoVaultAccountID);
            }

            // A missing account shows a not-found message, whether the window returned none or the
            // id matched nothing.
            if (account == null)
            {
                this.ShowErrorMessage(MsgResources.CredentialNotFound);
                return false;
            }

            this.UserName = account.Username;
            this.Password = account.Password;
            this.CanUseInsecure = false;
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // Either flag means a prompt, unless a dynamic value already names the account.
            return this.credentialsConnection.ZohoVaultAlwaysPromptForPassword || this.credentialsConnection.ZohoVaultAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            credentialConnection.ZohoVaultAccountID = dynamicValue;
            credentialConnection.ZohoVaultAlwaysPromptWithList = false;
        }
    }
}
