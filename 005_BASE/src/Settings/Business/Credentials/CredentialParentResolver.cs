/*
 * Resolves a sub-connection's credentials from its parent entry, taking the owner's parent or else
 * the credential connection's. If that parent has its own credential link, the link is resolved on
 * a clone of the parent. The clone's host user name, domain, password, e-mail and UPN are then
 * copied.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A sub-connection uses the credentials of the entry it belongs to (its parent).</summary>
    public class CredentialParentResolver : CredentialResolver
    {
        public CredentialParentResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var parent = owner?.Parent ?? credConnection?.Parent;
            if (parent == null)
            {
                return false;
            }

            // PrepareCredentials runs on the clone, and the host fields below are then read from
            // that clone.
            var clone = parent.Clone(true);
            // A parent with no credential link gives its host fields as they are; a link that
            // fails to resolve makes this resolver fail too.
            if (!string.IsNullOrEmpty(clone.CredentialConnectionID)
                && !CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.Auto, clone.CredentialPrivateVaultSearchString, this.CredentialResolveMode))
            {
                return false;
            }

            this.UserName = clone.HostUserName;
            this.Domain = clone.HostDomain;
            this.Password = clone.HostPassword;
            this.AssociatedEmail = clone.MetaInformation.AssociatedEmail;
            this.UPN = clone.MetaInformation.UPN;
            this.SetAsForeignPassword(parent);
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // Prompting follows the parent's own connection type; no parent means no prompt.
            var parent = connection?.Parent;
            return parent != null && Kernel.ConnectionTypeService.GetHostHasPromptForCredentials(parent);
        }
    }
}
