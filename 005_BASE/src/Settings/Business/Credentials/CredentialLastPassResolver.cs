/*
 * Resolves an entry's credentials from a LastPass account. The account is either picked by the
 * user from a list or found in LastPassManager's account list by the entry's LastPassName. That
 * name is matched first as an id and then as a case-insensitive name. InjectDynamicValue stores a
 * dynamic value into LastPassName and turns off the list prompt, so a later Execute takes the
 * lookup path.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using PasswordManagerAccess.LastPass;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The credentials of an account of a LastPass vault (by its name or id, or picked from the list).</summary>
    public class CredentialLastPassResolver : CredentialResolver
    {
        public CredentialLastPassResolver(CredentialsConnection credentialsConnection)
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
            Account account;
            // The list path does not call Init here and relies on SelectLastPassEntry; it needs a
            // user, so REST API callers fail.
            if (cred.LastPassAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode == CredentialResolveMode.RestApi)
                {
                    return false;
                }

                account = LastPassManager.SelectLastPassEntry(cred);
            }
            else
            {
                // Init gets RestApi only when resolving for the REST API and UserShow for any
                // other mode, AlwaysNew included; IsInitialized then tells whether it succeeded.
                LastPassManager.Init(cred, this.CredentialResolveMode == CredentialResolveMode.RestApi ? CredentialResolveMode.RestApi : CredentialResolveMode.UserShow);
                if (!LastPassManager.IsInitialized)
                {
                    return false;
                }

                // The id match is tried over the whole list before any name match, so a
                // LastPassName equal to some account's id picks that account; a null list yields
                // null and the resolve fails.
                account = LastPassManager.AccountList()?.FirstOrDefault(a => a.Id == cred.LastPassName)
                    ?? LastPassManager.AccountList()?.FirstOrDefault(a => string.Equals(a.Name, cred.LastPassName, StringComparison.OrdinalIgnoreCase));
            }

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

            // Either prompt flag means a prompt, unless a dynamic value already names the account.
            return this.credentialsConnection.LastPassAlwaysPromptForPassword || this.credentialsConnection.LastPassAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
            {
                return;
            }

            credentialConnection.LastPassName = dynamicValue;
            credentialConnection.LastPassAlwaysPromptWithList = false;
        }
    }
}
