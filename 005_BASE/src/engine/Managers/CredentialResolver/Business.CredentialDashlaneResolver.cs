/*
 * Opens a Dashlane vault with the PasswordManagerAccess library and copies one account's username
 * and password into the resolver. The login data comes from the user's account settings or from
 * the entry. The account is either picked by the user from the vault or looked up by a stored
 * account ID, which InjectDynamicValue can supply. Every failure ends as false, including
 * exceptions thrown while opening the vault.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Services;
using System.Linq;
using Kernel = Daldevel.RemoteDesktopManager.Kernel;


using PasswordManagerAccess.Dashlane;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialDashlaneResolver : CredentialResolver
    {
        public CredentialDashlaneResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Never)
            {
                return false;
            }

            var cred = credConnection.Credentials;

            string dashlaneUsername;
            string dashlanePassword;
            string dashlaneUki;

            // With account settings, a missing username, password or UKI opens the settings
            // dialog. Cancelling returns false; otherwise the values are read again from the
            // settings.
            if (cred.DashlaneUseMyAccountSettings)
            {
                if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlaneUsername) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlanePassword) ||
                    string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.DashlaneUki))
                {
                    if (!Kernel.UIService.ShowDashlaneMyAccountSettings())
                    {
                        return false;
                    }
                }

                dashlaneUsername = Kernel.DataSourceService.UserSettings.DashlaneUsername;
                dashlanePassword = Kernel.DataSourceService.UserSettings.DashlanePassword;
                dashlaneUki = Kernel.DataSourceService.UserSettings.DashlaneUki;
            }
            else
            {
                dashlaneUsername = cred.DashlaneUsername;
                dashlanePassword = cred.DashlanePassword;
                dashlaneUki = cred.DashlaneUKI;
            }

            // The UKI is not checked here; only an empty username or password stops resolution
            // with an error message.
            if (string.IsNullOrEmpty(dashlaneUsername) || string.IsNullOrEmpty(dashlanePassword))
            {
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.TheUsernameAndPasswordAreRequired);
                return false;
            }

            try
            {
                var vault = Vault.Open(dashlaneUsername, dashlanePassword, dashlaneUki, new DashlaneUI());

                Account account;

                // List mode is allowed only in AlwaysNew resolve mode; other modes return false
                // before any picker is shown.
                if (cred.DashlaneAlwaysPromptWithList)
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.AlwaysNew)
                    {
                        return false;
                    }

                    account = Kernel.UIService.SelectDashlaneEntry(vault);
                }
                else
                {
                    if (string.IsNullOrEmpty(cred.DashlaneAccountID))
                    {
                        ShowErrorMessage(Properties.MsgResources.TheAccountIDIsInvalid);
                        return false;
                    }
                    account = DashlaneHelper.GetAccount(vault, cred.DashlaneAccountID);
                }

                // A null account, from either the picker or the ID lookup, returns false without a
                // message.
                if (account == null)
                {
                    return false;
                }

                this.UserName = account.Username;
                this.Password = account.Password;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value already names the account, so no prompt is reported. Otherwise the
            // answer comes from PromptForPassword and the two PassPortal prompt flags.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }

            return this.credentialsConnection.PromptForPassword
            || this.credentialsConnection.PassPortalPromptForOrganizationPassphrase
            || this.credentialsConnection.PassPortalPromptWithPasswordList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            // Only a value without '|' is accepted: "abc" becomes the account ID, while "abc|def"
            // splits into two parts and nothing is injected. The stored ID then replaces prompting
            // and list selection.
            var split = dynamicValue.Split('|');
            if (split.Count() != 1)
            {
                return;
            }

            var accountID = split[0];

            credentialConnection.DashlaneAccountID = accountID;
            credentialConnection.PromptForCredential = false;
            credentialConnection.DashlaneAlwaysPromptWithList = false;
        }
    }
}
