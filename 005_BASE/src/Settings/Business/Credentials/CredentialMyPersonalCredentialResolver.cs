/*
 * Resolves an entry's credentials from the user's personal credential entry returned by
 * TemplateManager.CreateMyPersonalCredentials. The kinds none, default and static go through the
 * base resolver. Any other kind is resolved by CredentialTypeManager, and the resulting user name,
 * domain, password, e-mail and UPN are copied.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the "my default" credentials: the credential entry the user keeps for himself on this computer
    /// (see TemplateManager.CreateMyPersonalCredentials).
    /// </summary>
    public class CredentialMyPersonalCredentialResolver : CredentialResolver
    {
        public CredentialMyPersonalCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection)
        {
        }

        /// <summary>
        /// Convenience overload that uses the Default destination.
        /// </summary>
        public bool Execute(Connection credConnection, Connection owner)
        {
            return Execute(credConnection, owner, CredentialRepositoryDestination.Default);
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Connection myCredentials = TemplateManager.CreateMyPersonalCredentials(true);
            if (myCredentials == null)
            {
                return false;
            }

            CredentialResolverConnectionType type = myCredentials.Credentials.CredentialType;
            // These kinds keep their values in the entry itself, so the base Execute reads them
            // directly; other kinds point elsewhere and need their own resolver.
            if (type == CredentialResolverConnectionType.None || type == CredentialResolverConnectionType.Default || type == CredentialResolverConnectionType.Static)
            {
                return base.Execute(myCredentials, owner, destination);
            }

            // The current resolve mode is passed on to the nested resolution.
            CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(myCredentials, owner, destination, CredentialResolveMode, true);
            if (resolver == null)
            {
                return false;
            }

            UserName = resolver.UserName;
            Domain = resolver.Domain;
            Password = resolver.Password;
            AssociatedEmail = resolver.AssociatedEmail;
            UPN = resolver.UPN;
            // Called with myCredentials, the entry the values came from, and not with owner.
            SetAsForeignPassword(myCredentials);
            return true;
        }
    }
}
