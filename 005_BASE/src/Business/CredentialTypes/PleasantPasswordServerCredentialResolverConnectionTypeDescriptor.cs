/*
 * Registers Pleasant Password Server as a credential-entry kind, passing its display name, enum
 * value and icon name to the base; CreateResolver makes a fresh resolver for each credential entry
 * it is given.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A credential entry that reads a credential of a Pleasant Password Server.</summary>
    public class PleasantPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PleasantPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base("Pleasant Password Server", CredentialResolverConnectionType.PleasantPasswordServer, "PleasantPasswordServer")
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialPleasantPasswordServerResolver(credentialConnection);
        }
    }
}
