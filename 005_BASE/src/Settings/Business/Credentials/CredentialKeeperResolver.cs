/*
 * Resolves an entry's credentials from a Keeper vault record. It takes the vault login from the
 * user's own settings or from the entry, and may ask for the password. It then fetches the vault's
 * records through KeeperManager and copies the login and password of the record whose uid matches
 * the entry's KeeperAccountId. InjectDynamicValue writes a dynamic value into that account id and
 * turns off the list prompt. Once such a value exists, HasPromptForCredentials reports no prompt.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of a record of a Keeper vault, by its uid.</summary>
    public class CredentialKeeperResolver : CredentialResolver
    {
        public CredentialKeeperResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Never forbids resolving, so nothing is asked or fetched.
            if (this.CredentialResolveMode == CredentialResolveMode.Never)
            {
                return false;
            }

            var cred = credConnection.Credentials;
            var username = cred.KeeperUseMyAccountSettings ? DataSourceService.UserSettings.KeeperUsername : cred.KeeperUsername;
            var password = cred.KeeperUseMyAccountSettings ? DataSourceService.UserSettings.KeeperPassword : cred.KeeperPassword;
            // The password prompt applies only to the entry's own Keeper login; with the user's
            // account settings, the kept password is used as it is.
            if (cred.KeeperAlwaysPromptForPassword && !cred.KeeperUseMyAccountSettings)
            {
                // A REST API caller has no user to ask, so an entry that needs the prompt fails
                // here instead.
                if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                password = UIService.ShowLoginPassword(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise);
            }

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                this.ShowErrorMessage(MsgResources.TheUsernameAndPasswordAreRequired);
                return false;
            }

            // The record is the one chosen in the entry's settings (the select window lists the vault there).
            var record = KeeperManager.GetAccounts(username, password).FirstOrDefault(r => r.Uid == cred.KeeperAccountId);
            // No record with that uid, such as an id no longer in the vault, reports failure
            // without a message and leaves the resolved values unset.
            if (record == null)
            {
                return false;
            }

            this.UserName = record.Login;
            this.Password = record.Password;
            this.CanUseInsecure = false;
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            // The list prompt flag is not checked here; only the password prompt counts.
            return this.credentialsConnection.KeeperAlwaysPromptForPassword;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            credentialConnection.KeeperAccountId = dynamicValue;
            credentialConnection.KeeperAlwaysPromptWithList = false;
        }
    }
}
