using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Password Manager Pro".</summary>
    public class PMProCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The enum value is PasswordManagerPro; TypeID and NameID are derived from it, not from
        /// the PMPro display text.
        /// </summary>
        public PMProCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PMPro, CredentialResolverConnectionType.PasswordManagerPro, SvgNames.CredentialPMPro)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialPMProResolver(credentialConnection);
        }
    }
}
