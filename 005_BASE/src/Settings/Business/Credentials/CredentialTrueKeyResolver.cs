/*
 * Resolves an entry's credentials from a True Key account. The account is either picked by the
 * user in a selection window, or looked up by opening the vault with the entry's e-mail and
 * password and matching the account id. InjectDynamicValue stores a dynamic value as that account
 * id and turns off the list prompt, after which HasPromptForCredentials reports no prompt.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.TrueKey;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of an account of a True Key vault (by id, or picked from the list).</summary>
    public class CredentialTrueKeyResolver : CredentialResolver
    {
        public CredentialTrueKeyResolver(CredentialsConnection credentialsConnection)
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
            Account account;
            if (cred.TrueKeyAlwaysPromptWithList)
            {
                // The selection window needs a user, so a REST API resolve fails here.
                if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                var result = UIService.ShowSelectTrueKeyEntry(cred);
                if (result.Canceled)
                {
                    return false;
                }

                account = result.SelectedAccount;
            }
            else
            {
                // The lookup path needs both sign-in values kept in the entry; no password is
                // asked for on this path.
                if (string.IsNullOrEmpty(cred.TrueKeyEmail) || string.IsNullOrEmpty(cred.TrueKeyPassword))
                {
                    this.ShowErrorMessage(MsgResources.TheCredentialsAreInvalid);
                    return false;
                }

                try
                {
                    // Opening the vault and the matching run inside the try, so a failed sign-in
                    // is logged, shown with its own message and returns false.
                    var vault = Vault.Open(cred.TrueKeyEmail, cred.TrueKeyPassword);
                    // Ids are compared as text: the account Id, converted with ToString, must
                    // equal TrueKeyAccountID exactly, case included.
                    account = vault.Accounts.FirstOrDefault(a => a.Id.ToString() == cred.TrueKeyAccountID);
                }
                catch (Exception ex)
                {
                    LogManager.LogError("True Key: " + ex.Message);
                    this.ShowErrorMessage(ex.Message);
                    return false;
                }
            }

            // No matching account, or a window that returned none, fails without a message.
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

            // Only the list prompt counts; no password prompt is offered here.
            return this.credentialsConnection.TrueKeyAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            credentialConnection.TrueKeyAccountID = dynamicValue;
            credentialConnection.TrueKeyAlwaysPromptWithList = false;
        }
    }
}
