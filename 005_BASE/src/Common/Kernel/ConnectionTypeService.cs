/*
 * Answers questions about a connection's type by forwarding to the registered
 * IConnectionTypeService, resolved on each call: its descriptor, default port, host credentials
 * and log-close support. Arguments and results pass through unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using global::RemoteDesktopManager.AddOn;

    // Static access to the registered IConnectionTypeService (see ServiceContainer).
    public static class ConnectionTypeService
    {
        public static IConnectionTypeService Instance => ServiceContainer.Resolve<IConnectionTypeService>();

        /// <summary>
        /// Returns the concrete ConnectionTypeDescriptor for one connection, while GetDescriptors
        /// returns interface descriptors for a whole connection type.
        /// </summary>
        public static ConnectionTypeDescriptor Find(Connection connection) => Instance.Find(connection);

        public static int GetDefaultPort(Connection connection) => Instance.GetDefaultPort(connection);

        public static IConnectionTypeDescriptor[] GetDescriptors(ConnectionType connectionType) => Instance.GetDescriptors(connectionType);

        /// <summary>
        /// The three GetHost methods share resolving defaulting to true, so GetHostDomain(c) passes
        /// resolving as true.
        /// </summary>
        public static string GetHostDomain(Connection connection, bool resolving = true) => Instance.GetHostDomain(connection, resolving);

        public static bool GetHostHasPromptForCredentials(Connection connection) => Instance.GetHostHasPromptForCredentials(connection);

        public static string GetHostPassword(Connection connection, bool resolving = true) => Instance.GetHostPassword(connection, resolving);

        public static string GetHostUserName(Connection connection, bool resolving = true) => Instance.GetHostUserName(connection, resolving);

        public static string GetTypeName(Connection connection) => Instance.GetTypeName(connection);

        /// <summary>
        /// Embedded and external log-close support are separate queries that take the same type and
        /// sub-type pair.
        /// </summary>
        public static ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType) => Instance.SupportLogCloseEmbedded(connectionType, connectionSubType);

        public static ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType) => Instance.SupportLogCloseExternal(connectionType, connectionSubType);

        /// <summary>
        /// The second flag has no default and is passed through exactly as given.
        /// </summary>
        public static bool SupportSecureGatewayUsage(ConnectionType connectionType, bool supportFinalConnectionOnSecureGateway) => Instance.SupportSecureGatewayUsage(connectionType, supportFinalConnectionOnSecureGateway);
    }
}
