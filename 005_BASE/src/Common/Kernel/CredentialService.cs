namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ICredentialService (see ServiceContainer); the built-in one (system keyring
    // through libsecret's secret-tool) when start-up registered none.
    public static class CredentialService
    {
        private static readonly ICredentialService builtIn = new KeyringCredentialService();

        public static ICredentialService Instance => ServiceContainer.TryResolve<ICredentialService>() ?? builtIn;

        public static bool Read(string entryName, out string userName, out string password) => Instance.Read(entryName, out userName, out password);

        public static IResolvedAuthAnvilResult ResolveAuthAnvil(CredentialsConnection credentialsConnection) => Instance.ResolveAuthAnvil(credentialsConnection);
    }
}
