using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Keeper".</summary>
    public class KeeperCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The display name uses the KeeperEnterprise resource; the enum value is Keeper, and the
        /// IDs come from the enum.
        /// </summary>
        public KeeperCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_KeeperEnterprise, CredentialResolverConnectionType.Keeper, SvgNames.CredentialKeeper)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialKeeperResolver(credentialConnection);
        }
    }
}
