/*
 * Reads a username and password for a credential entry through the credential service, using the
 * entry's CredentialManagerEntry as the key. If the read fails, it warns the user and reports
 * failure rather than leaving empty credentials.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AppleKeychainCredentialResolver : CredentialResolver
    {
        public AppleKeychainCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            CredentialsConnection cred = credConnection.Credentials;
            string userName, password;

            // Only the username and password are filled; Domain is not set here. A failed read
            // returns false, so the connection gets no credentials from this resolver.
            if (Kernel.CredentialService.Read(cred.CredentialManagerEntry, out userName, out password))
            {
                this.UserName = userName;
                this.Password = password;
            }
            else
            {
                Kernel.UIService.ShowWarningMessage(MsgResources.UnableToFindTheEntryInAppleKeychain);
                return false;
            }

            return true;
        }
    }
}
