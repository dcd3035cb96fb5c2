/*
 * Obtains PasswordManagerAccess Keychain objects through the registered IOnePasswordService, from
 * a database name, a name with a password, or a credentials entry.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using OnePasswordManagement;
    using PasswordManagerAccess.OnePassword;

    // Static access to the registered IOnePasswordService (see ServiceContainer).
    public static class OnePasswordService
    {
        public static IOnePasswordService Instance => ServiceContainer.Resolve<IOnePasswordService>();

        /// <summary>
        /// The three overloads differ only in what identifies the keychain. None of their results
        /// is cached here.
        /// </summary>
        public static Keychain GetKeyChain(string databaseName) => Instance.GetKeyChain(databaseName);

        public static Keychain GetKeyChain(string databaseName, string password) => Instance.GetKeyChain(databaseName, password);

        public static Keychain GetKeyChain(CredentialsConnection credentialsConnection) => Instance.GetKeyChain(credentialsConnection);
    }
}
