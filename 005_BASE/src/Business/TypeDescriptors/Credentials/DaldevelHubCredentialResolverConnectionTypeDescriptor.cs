using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "DaldevelHub".</summary>
    public class DaldevelHubCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The resource key ends in Hub while the enum value is DaldevelHub; the IDs follow the
        /// enum, not the name.
        /// </summary>
        public DaldevelHubCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Hub, CredentialResolverConnectionType.DaldevelHub, SvgNames.CredentialDaldevelHub)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialResolver(credentialConnection);
        }
    }
}
