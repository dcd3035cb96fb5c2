/*
 * Resolves an entry's credentials from a 1Password web account. Any other mode is rejected. The
 * sign-in name, password and secret key are gathered from the user's settings or from the entry,
 * and the password may be asked. A session is opened through OnePasswordManager, either against a
 * self-hosted URL or a web endpoint. The account is then either chosen by the user or found by
 * vault and account id. InjectDynamicValue turns a dynamic value of the form vault|account, or a
 * bare account id, into those ids and switches off the list prompt.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credentials of an account of a 1Password web account (1password.com/.ca/.eu or a self-hosted server), by
    /// vault and account id or picked from the list. The integrated (desktop application) mode is not supported here.
    /// </summary>
    public class CredentialOnePasswordResolver : CredentialResolver
    {
        public CredentialOnePasswordResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Never forbids resolving.
            if (this.CredentialResolveMode == CredentialResolveMode.Never)
            {
                return false;
            }

            var cred = credConnection.Credentials;
            // Only the Web mode is handled; any other mode shows a not-supported message and
            // fails.
            if (cred.OnePasswordMode != OnePasswordModeType.Web)
            {
                this.ShowErrorMessage(UIResources.lblFeatureNotSupported);
                return false;
            }

            string username, password, secretKey;
            // With the user's account settings, all three values come from them and the password
            // is never asked, whatever OnePasswordAlwaysPromptForPassword says.
            if (cred.OnePasswordUseMyAccountSettings)
            {
                username = DataSourceService.UserSettings.OnePasswordUsername;
                password = DataSourceService.UserSettings.OnePasswordPassword;
                secretKey = DataSourceService.UserSettings.OnePasswordSecretKey;
            }
            else
            {
                username = cred.OnePasswordUsername;
                password = cred.OnePasswordDatabasePassword;
                secretKey = cred.OnePasswordSecretKey;
                if (cred.OnePasswordAlwaysPromptForPassword)
                {
                    // The REST API cannot show the password prompt, so it fails before asking.
                    if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                    {
                        return false;
                    }

                    password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle);
                }
            }

            // A self-hosted server is reached at OnePasswordWebUrl; otherwise
            // OnePasswordWebEndpoint chooses the hosted endpoint. A null session shows the generic
            // retrieve error.
            var session = cred.OnePasswordWebHostMode == OnePasswordWebHostMode.SelfHostedServer
                ? OnePasswordManager.Initialize(username, password, secretKey, cred.OnePasswordUuid, cred.OnePasswordWebUrl)
                : OnePasswordManager.Initialize(username, password, secretKey, cred.OnePasswordUuid, cred.OnePasswordWebEndpoint);
            if (session == null)
            {
                this.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword));
                return false;
            }

            PasswordManagerAccess.OnePassword.Account account;
            // Both the selection window and the lookup talk to the service, so any exception there
            // is logged and turned into the same error message instead of leaving Execute.
            try
            {
                // PromptForCredential picks the list path; its REST API check comes after the
                // session was already opened.
                if (cred.PromptForCredential)
                {
                    if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                    {
                        return false;
                    }

                    var result = UIService.ShowSelectOnePasswordWebEntry(OnePasswordManager.Vaults, session);
                    if (result.Canceled)
                    {
                        return false;
                    }

                    account = result.Account;
                }
                else
                {
                    // When only a bare account id was injected, the vault id keeps whatever the
                    // entry already had.
                    account = OnePasswordManager.GetAccount(cred.OnePasswordVaultID, cred.OnePasswordAccountId);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError("1Password: " + ex.Message);
                this.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword));
                return false;
            }

            // A lookup that finds nothing, or a window that returned none, fails without a
            // message, unlike the session and exception paths.
            if (account == null)
            {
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

            // Either the password prompt or the list prompt counts, unless a dynamic value already
            // names the account.
            return this.credentialsConnection.OnePasswordAlwaysPromptForPassword || this.credentialsConnection.PromptForCredential;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            // Example: "v1|a7" sets vault v1 and account a7; "a7" sets only the account; "x|y|z"
            // splits into three parts and so is stored whole as an account id.
            var split = dynamicValue.Split('|');
            if (split.Length == 2)
            {
                credentialConnection.OnePasswordVaultID = split[0];
                credentialConnection.OnePasswordAccountId = split[1];
            }
            else
            {
                credentialConnection.OnePasswordAccountId = dynamicValue;
            }

            credentialConnection.PromptForCredential = false;
        }
    }
}
