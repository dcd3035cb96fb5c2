/*
 * Resolves an entry's credentials by asking the user to pick a privileged account through the
 * IPAMService taken from the service container. Because of that pick, the entry always counts as
 * prompting.
 */
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The user picks a privileged account (PAM) of the data source each time the entry is opened.</summary>
    public class CredentialPAMCredentialResolver : CredentialResolver
    {
        public CredentialPAMCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Picking always needs a user, so RestApi fails at once, as Never does.
            if (this.CredentialResolveMode == CredentialResolveMode.Never || this.CredentialResolveMode == CredentialResolveMode.RestApi)
            {
                return false;
            }

            // TryResolve gives null when no PAM service is registered, and resolving then fails.
            var pam = ServiceContainer.TryResolve<IPAMService>();
            if (pam == null)
            {
                return false;
            }

            var (username, password) = pam.SelectPamCredentialFromPrompt();
            // A null user name is taken as a cancelled pick; the password is not checked.
            if (username == null)
            {
                return false;
            }

            this.UserName = username;
            this.Password = password;
            this.CanUseInsecure = false;
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // Always true, dynamic value or not, because each open asks for an account.
            return true;
        }
    }
}
