/*
 * Reads stored credentials and resolves AuthAnvil passwords through the registered
 * ICredentialService, resolved on each call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ICredentialService (see ServiceContainer).
    public static class CredentialService
    {
        public static ICredentialService Instance => ServiceContainer.Resolve<ICredentialService>();

        /// <summary>
        /// The out values and the bool come straight from the service; this facade adds no fallback
        /// values when reading fails.
        /// </summary>
        public static bool Read(string entry, out string userName, out string password) => Instance.Read(entry, out userName, out password);

        public static ResolvePasswordResult ResolveAuthAnvil(CredentialsConnection credentialsConnection) => Instance.ResolveAuthAnvil(credentialsConnection);
    }
}
