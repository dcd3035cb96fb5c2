using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class CredentialTypeManager
    {
        /// <summary>Resolves the credential entry for <paramref name="owner"/>, its sensitive values resolved too.</summary>
        public static CredentialResolver ResolveCredentials(Connection connectionCredential, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode credentialResolveMode)
        {
            // Delegates to the five-argument overload, with true as its last argument.
            return ResolveCredentials(connectionCredential, owner, destination, credentialResolveMode, true);
        }
    }
}
