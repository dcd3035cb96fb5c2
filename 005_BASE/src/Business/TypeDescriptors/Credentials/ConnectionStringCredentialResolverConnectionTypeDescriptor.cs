using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credential entry of kind "Connection string".</summary>
    public class ConnectionStringCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public ConnectionStringCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_ConnectionString, CredentialResolverConnectionType.ConnectionString, SvgNames.CredentialConnectionString)
        {
            // Overrides the Indirect set by the base constructor, which always runs first.
            this.Category = CredentialCategory.Direct;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            // Served by the plain CredentialResolver, with no resolver class of its own.
            return new CredentialResolver(credentialConnection);
        }
    }
}
