using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Dashlane".</summary>
    public class DashlaneCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The enum value is PasswordmanagerDashlaneVault; TypeID and NameID are derived from it,
        /// so changing the display text leaves them unchanged.
        /// </summary>
        public DashlaneCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Dashlane, CredentialResolverConnectionType.PasswordmanagerDashlaneVault, SvgNames.CredentialDashlane)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialDashlaneResolver(credentialConnection);
        }
    }
}
