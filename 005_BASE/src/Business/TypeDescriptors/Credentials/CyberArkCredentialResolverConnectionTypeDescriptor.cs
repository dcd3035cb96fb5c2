using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "CyberArk".</summary>
    public class CyberArkCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category stays Indirect, as the base constructor sets it.
        /// </summary>
        public CyberArkCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_CyberArk, CredentialResolverConnectionType.CyberArk, SvgNames.CredentialCyberArk)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // Each call makes a fresh resolver for the given entry.
            return new CredentialCyberArkResolver(credentialConnection);
        }
    }
}
