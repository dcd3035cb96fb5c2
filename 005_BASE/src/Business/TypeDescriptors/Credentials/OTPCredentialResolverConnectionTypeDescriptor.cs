using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "One-time password (OTP)".</summary>
    public class OTPCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public OTPCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_OTP, CredentialResolverConnectionType.OTP, SvgNames.CredentialOTP)
        {
            // Direct overrides the Indirect the base constructor set before this line.
            this.Category = CredentialCategory.Direct;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // No resolver class of its own; the plain CredentialResolver serves it.
            return new CredentialResolver(credentialConnection);
        }
    }
}
