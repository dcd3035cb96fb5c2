/*
 * Opens keychains and sessions through the PasswordManagerAccess.OnePassword and
 * OnePasswordManagement types. A keychain comes from a database name, with or without a password,
 * or from a credentials connection. A session takes credentials, an account key and a uuid, plus
 * either a URL string or a web endpoint.
 */
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess.OnePassword;
using OnePasswordManagement;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOnePasswordService : IService
    {
        VaultInfo[] Vaults { get; }

        Keychain GetKeyChain(string databaseName);
        Keychain GetKeyChain(string databaseName, string password);
        Keychain GetKeyChain(CredentialsConnection credentialsConnection);
        Session Initialize(string username, string password, string accountKey, string uuid, string url);
        Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint);
        KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection);
    }
}
