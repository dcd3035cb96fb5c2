/*
 * Wraps the registered IPrivateConnectionService: several Connection arrays, state flags, lookups
 * of entries and groups by id or name, a refresh, and saving of content. Every property and method
 * resolves the service on its own. A check such as IsReady and a following read of Connections are
 * two separate lookups, and can reach different implementations if the registration changes in
 * between.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IPrivateConnectionService (see ServiceContainer).
    public static class PrivateConnectionService
    {
        /// <summary>
        /// Throws InvalidOperationException while no IPrivateConnectionService is registered.
        /// Reading it once into a local avoids a lock and lookup per member.
        /// </summary>
        public static IPrivateConnectionService Instance => ServiceContainer.Resolve<IPrivateConnectionService>();

        public static Connection[] Connections
        {
            get => Instance.Connections;
        }

        public static Connection[] ConnectionsCache
        {
            get => Instance.ConnectionsCache;
        }

        public static Connection[] ConnectionWithSubConnections
        {
            get => Instance.ConnectionWithSubConnections;
        }

        public static Connection[] CredentialsAndCredentialDataEntries
        {
            get => Instance.CredentialsAndCredentialDataEntries;
        }

        public static bool IsCurrent
        {
            get => Instance.IsCurrent;
        }

        public static bool IsReadOnly
        {
            get => Instance.IsReadOnly;
        }

        public static bool IsReady
        {
            get => Instance.IsReady;
        }

        public static bool IsSupported
        {
            get => Instance.IsSupported;
        }

        public static Connection FindConnection(string connectionId) => Instance.FindConnection(connectionId);

        /// <summary>
        /// allowNull defaults to true on this facade and is always forwarded.
        /// </summary>
        public static Connection FindConnectionGroup(string groupName, bool allowNull = true) => Instance.FindConnectionGroup(groupName, allowNull);

        /// <summary>
        /// default(ConnectionType) is the enum's zero value, sent as is when the caller names no
        /// type. The result is a PrivateSearchStringResult, not a Connection.
        /// </summary>
        public static PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = default(ConnectionType)) => Instance.FindConnectionIDByName(name, connectionType);

        /// <summary>
        /// Unlike FindConnectionGroup, this returns an array for the group name instead of one
        /// Connection.
        /// </summary>
        public static Connection[] FindConnectionGroups(string groupName) => Instance.FindConnectionGroups(groupName);

        public static Connection[] FindConnectionsInGroup(string groupName) => Instance.FindConnectionsInGroup(groupName);

        public static string GetPrivateConnectionCacheID() => Instance.GetPrivateConnectionCacheID();

        public static bool IsPrivateConnection(Connection connection) => Instance.IsPrivateConnection(connection);

        public static void Refresh() => Instance.Refresh();

        public static void SaveConnectionContent(string content) => Instance.SaveConnectionContent(content);

        /// <summary>
        /// The caller's own List object reaches the implementation, since this facade makes no
        /// copy. The result is a single string.
        /// </summary>
        public static string SelectConnectionFromList(System.Collections.Generic.List<string> connectionIDs) => Instance.SelectConnectionFromList(connectionIDs);
    }
}
