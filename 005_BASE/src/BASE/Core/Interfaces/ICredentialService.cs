using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICredentialService : IService
    {
        /// <summary>Reads an entry of the system's keyring (user name and password); false when there is none.</summary>
        bool Read(string entryName, out string userName, out string password);

        IResolvedAuthAnvilResult ResolveAuthAnvil(CredentialsConnection credentialsConnection);
    }
}
