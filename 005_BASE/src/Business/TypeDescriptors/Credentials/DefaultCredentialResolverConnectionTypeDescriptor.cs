using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Username / password".</summary>
    public class DefaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public DefaultCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Default, CredentialResolverConnectionType.Default, SvgNames.CredentialDefault)
        {
            // Direct overrides the Indirect set by the base constructor, which runs first.
            this.Category = CredentialCategory.Direct;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // Resolved by the plain CredentialResolver, with no resolver class of its own.
            return new CredentialResolver(credentialConnection);
        }
    }
}
