/*
 * Registers Passwordstate as a credential-entry kind, with a fixed display name, enum value and
 * icon name; each CreateResolver call builds a new resolver bound to the given credential entry.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A credential entry that reads a password of a Passwordstate server.</summary>
    public class PasswordstateCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordstateCredentialResolverConnectionTypeDescriptor()
            : base("Passwordstate", CredentialResolverConnectionType.Passwordstate, "Passwordstate")
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialConnection)
        {
            return new CredentialPasswordstateResolver(credentialConnection);
        }
    }
}
