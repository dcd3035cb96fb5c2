/*
 * Declines KeePass credentials: every method shows the same feature-not-supported error naming the
 * KeePass credential type, so choosing this type never produces credentials.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialKeePassResolver : CredentialResolver
    {
        public CredentialKeePassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        /// <summary>
        /// Execute always returns false after the error, so no username, domain or password is ever
        /// set.
        /// </summary>
        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Kernel.UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return false;
        }

        /// <summary>
        /// Each of the three lookup helpers shows the same error and returns an empty string,
        /// whatever UUID it receives.
        /// </summary>
        private static string GetKeePassDomain(string keepassUuid)
        {
            Kernel.UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }

        private static string GetKeePassPassword(string keepassUuid)
        {
            Kernel.UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }

        private static string GetKeePassUserName(string keepassUuid)
        {
            Kernel.UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }
    }
}
