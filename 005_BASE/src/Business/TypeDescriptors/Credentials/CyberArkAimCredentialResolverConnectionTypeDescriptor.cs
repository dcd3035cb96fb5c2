using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "CyberArk AIM".</summary>
    public class CyberArkAimCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// Category stays Indirect, the base default.
        /// </summary>
        public CyberArkAimCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_CyberArkAim, CredentialResolverConnectionType.CyberArkAim, SvgNames.CredentialCyberArkAim)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // A new resolver per call, bound to the given entry and not kept here.
            return new CredentialCyberArkAimResolver(credentialConnection);
        }
    }
}
