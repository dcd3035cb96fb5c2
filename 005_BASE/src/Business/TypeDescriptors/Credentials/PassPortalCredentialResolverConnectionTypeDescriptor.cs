using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "PassPortal".</summary>
    public class PassPortalCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category stays Indirect, the base default.
        /// </summary>
        public PassPortalCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PassPortal, CredentialResolverConnectionType.PassPortal, SvgNames.CredentialPassPortal)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // No resolver class of its own; the plain CredentialResolver serves this kind.
            return new CredentialResolver(credentialConnection);
        }
    }
}
