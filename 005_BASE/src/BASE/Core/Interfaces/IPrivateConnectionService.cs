/*
 * Gives access to the private connection store. It offers connection arrays with and without
 * subconnections, a cache, credential entries and an entry count. Flags report readiness, support
 * and read-only mode, and lookups work by ID, group or name. Content is loaded and saved as
 * strings keyed by a cache ID, and Refresh reloads the store.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPrivateConnectionService : IService
    {
        Connection[] Connections { get; }
        Connection[] ConnectionsCache { get; }
        Connection[] ConnectionWithSubConnections { get; }
        Connection[] CredentialsAndCredentialDataEntries { get; }
        int EntryCount { get; }
        bool IsCurrent { get; }
        bool IsReadOnly { get; }
        bool IsReady { get; }
        bool IsSupported { get; }

        Connection[] ConnectionsNoMultiGroup();
        Connection FindConnection(string connectionId);
        /// <summary>
        /// allowNull defaults to true for callers that omit it.
        /// </summary>
        Connection FindConnectionGroup(string groupName, bool allowNull = true);
        /// <summary>
        /// connectionType defaults to default(ConnectionType), which is the enum's zero value.
        /// </summary>
        PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = default(ConnectionType));
        Connection[] FindConnectionGroups(string groupName);
        Connection[] FindConnectionsInGroup(string groupName);
        string GetPrivateConnectionCacheID();
        BaseConnectionDataSource GetPrivateDataSource(string dataSourceID);
        bool IsPrivateConnection(Connection connection);
        string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false);
        void Refresh();
        void SaveConnectionContent(string content);
        string SelectConnectionFromList(System.Collections.Generic.List<string> connectionIDs);
    }
}
