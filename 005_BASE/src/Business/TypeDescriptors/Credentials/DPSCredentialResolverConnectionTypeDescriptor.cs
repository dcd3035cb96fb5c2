using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "DPS".</summary>
    public class DPSCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The display name comes from the DPS resource, while the enum value is
        /// DaldevelPasswordServer; TypeID and NameID follow the enum.
        /// </summary>
        public DPSCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_DPS, CredentialResolverConnectionType.DaldevelPasswordServer, SvgNames.CredentialDPS)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialDPSResolver(credentialConnection);
        }
    }
}
