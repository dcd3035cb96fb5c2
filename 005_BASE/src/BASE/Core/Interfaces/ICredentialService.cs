using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Credentials kept outside the data source: the system's credential store and the AuthAnvil password server.</summary>
    public interface ICredentialService : IService
    {
        /// <summary>Reads the user name and password stored under <paramref name="entry"/> in the system's credential store.</summary>
        bool Read(string entry, out string userName, out string password);

        ResolvePasswordResult ResolveAuthAnvil(CredentialsConnection credentialsConnection);
    }

    /// <summary>Credentials fetched from a password server; <see cref="Result"/> is false when none could be had.</summary>
    public class ResolvePasswordResult
    {
        public bool Result { get; set; }

        public string Domain { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;
    }
}
