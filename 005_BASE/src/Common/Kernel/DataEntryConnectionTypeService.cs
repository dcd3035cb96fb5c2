/*
 * Forwards credential-related notifications for a connection to the registered
 * IDataEntryConnectionTypeService, resolved at each call: supplied or login credentials, copies of
 * user name, domain or password, and a credential used. None of the methods return anything, so
 * callers get no result back.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IDataEntryConnectionTypeService (see ServiceContainer).
    public static class DataEntryConnectionTypeService
    {
        public static IDataEntryConnectionTypeService Instance => ServiceContainer.Resolve<IDataEntryConnectionTypeService>();

        public static void SuppliedLoginCredentials(Connection connection, OpenSessionComment comment) => Instance.SuppliedLoginCredentials(connection, comment);

        public static void TouchCopyDomain(Connection connection, OpenSessionComment comment) => Instance.TouchCopyDomain(connection, comment);

        public static void TouchCopyPassword(Connection connection, OpenSessionComment comment) => Instance.TouchCopyPassword(connection, comment);

        public static void TouchCopyUserName(Connection connection, OpenSessionComment comment) => Instance.TouchCopyUserName(connection, comment);

        /// <summary>
        /// Both entries are Connection, so the credential-then-owner order is not checked by the
        /// compiler.
        /// </summary>
        public static void TouchCredentialUsed(Connection credential, Connection owner, CredentialRepositoryDestination destination) => Instance.TouchCredentialUsed(credential, owner, destination);

        public static void TouchLoginCredentials(Connection connection) => Instance.TouchLoginCredentials(connection);
    }
}
