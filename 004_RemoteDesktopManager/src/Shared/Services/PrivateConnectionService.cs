using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a PersonalConnection service.
    /// </summary>
    public class PrivateConnectionService : IPrivateConnectionService
    {
        #region Methods

        /// <summary>
        /// Gets the connections no multi group.
        /// </summary>
        /// <returns>The connections no multi group.</returns>
        public Connection[] ConnectionsNoMultiGroup()
        {
            // Every member of this class forwards to the static PrivateConnectionManager, so all
            // instances share the same state.
            return PrivateConnectionManager.ConnectionsNoMultiGroup();
        }
        /// <summary>
        /// Finds the connection.
        /// </summary>
        /// <param name="connectionId">The connection id.</param>
        /// <returns>The find connection.</returns>
        public Connection FindConnection(string connectionId)
        {
            return PrivateConnectionManager.FindConnection(connectionId);
        }
        /// <summary>
        /// Finds the connection group.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <param name="allowNull">if set to <c>true</c> [allow null].</param>
        /// <returns>The find connection group.</returns>
        public Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            // allowNull defaults to true, so callers that omit it pass true to the manager.
            return PrivateConnectionManager.FindConnectionGroup(groupName, allowNull);
        }
        /// <summary>
        /// Finds the connection groups.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>The find connection groups.</returns>
        public Connection[] FindConnectionGroups(string groupName)
        {
            return PrivateConnectionManager.FindConnectionGroups(groupName);
        }
        /// <summary>
        /// Finds the connections in group.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>The find connections in group.</returns>
        public Connection[] FindConnectionsInGroup(string groupName)
        {
            return PrivateConnectionManager.FindConnectionsInGroup(groupName);
        }
        /// <summary>
        /// Finds the connection id by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="connectionType">The type.</param>
        /// <returns>The find connection id by name.</returns>
        public PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = default(ConnectionType))
        {
            // Omitting connectionType passes default(ConnectionType), the zero value of that enum.
            return PrivateConnectionManager.FindConnectionIDByName(name, connectionType);
        }
        /// <summary>
        /// Gets the personal connection cache ID.
        /// </summary>
        /// <returns>The personal connection cache ID.</returns>
        public string GetPrivateConnectionCacheID()
        {
            return PrivateConnectionManager.GetPrivateConnectionCacheID();
        }
        /// <summary>
        /// Gets the personal data source.
        /// </summary>
        /// <param name="dataSourceID">The data source ID.</param>
        /// <returns>The base connection data source.</returns>
        public BaseConnectionDataSource GetPrivateDataSource(string dataSourceID)
        {
            // dataSourceID is forwarded as given, and the manager decides what an unknown id
            // yields.
            return PrivateConnectionManager.GetPrivateDataSource(dataSourceID);
        }
        /// <summary>
        /// Determines whether [is personal connection].
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns><c>true</c> if [is personal connection] [the specified connection]; otherwise, <c>false</c>.</returns>
        public bool IsPrivateConnection(Connection connection)
        {
            return PrivateConnectionManager.IsPrivateConnection(connection);
        }
        /// <summary>
        /// Loads the connection content.
        /// </summary>
        /// <param name="cacheID">The cache ID.</param>
        /// <param name="nullIfNotChanged">if set to <c>true</c> [null if not changed].</param>
        /// <returns>The load connection content.</returns>
        public string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false)
        {
            // nullIfNotChanged defaults to false, so callers that omit it pass false.
            return PrivateConnectionManager.LoadConnectionContent(cacheID, nullIfNotChanged);
        }
        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Members that read manager properties see the refreshed data on their next access,
            // because this class caches nothing.
            PrivateConnectionManager.Refresh();
        }
        /// <summary>
        /// Saves the connection content.
        /// </summary>
        /// <param name="content">The content.</param>
        public void SaveConnectionContent(string content)
        {
            // The content string is forwarded unchanged, and there is no read-only check here.
            // IsReadOnly is a separate property callers can test.
            PrivateConnectionManager.SaveConnectionContent(content);
        }
        /// <summary>
        /// Selects the connection from list.
        /// </summary>
        /// <param name="connectionIDs">The connection I ds.</param>
        /// <returns>The select connection from list.</returns>
        public string SelectConnectionFromList(List<string> connectionIDs)
        {
            // The list is passed by reference to the manager; this class neither copies nor
            // validates it.
            return PrivateConnectionManager.SelectConnectionFromList(connectionIDs);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This constant differs from the class name PrivateConnectionService. Anything
                // keyed on the service name must use "PersonalConnectionService".
                return "PersonalConnectionService";
            }
        }

        /// <summary>
        /// Gets a list of connection.
        /// </summary>
        /// <value>The connections.</value>
        public Connection[] Connections
        {
            get
            {
                // Each access reads the manager again, so two reads may return different arrays
                // after a Refresh.
                return PrivateConnectionManager.Connections;
            }
        }
        /// <summary>
        /// Gets a list of connection.
        /// </summary>
        /// <value>The connections cache.</value>
        public Connection[] ConnectionsCache
        {
            get
            {
                // This is a separate manager property from Connections; this class does not relate
                // the two.
                return PrivateConnectionManager.ConnectionsCache;
            }
        }
        /// <summary>
        /// Gets the connection with sub connections.
        /// </summary>
        /// <value>The connection with sub connections.</value>
        public Connection[] ConnectionWithSubConnections
        {
            get
            {
                return PrivateConnectionManager.ConnectionWithSubConnections;
            }
        }
        /// <summary>
        /// Gets a list of credentials objects
        /// </summary>
        /// <value>The credentials and credential data entries.</value>
        public Connection[] CredentialsAndCredentialDataEntries
        {
            get
            {
                return PrivateConnectionManager.CredentialsAndCredentialDataEntries;
            }
        }
        /// <summary>
        /// Gets the entry count.
        /// </summary>
        /// <value>The entry count.</value>
        public int EntryCount
        {
            get
            {
                // The count is read from the manager and is not derived from Connections here.
                return PrivateConnectionManager.EntryCount;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the datasource is current.
        /// </summary>
        /// <value><c>true</c> if this instance is current; otherwise, <c>false</c>.</value>
        public bool IsCurrent
        {
            get
            {
                // The IsCurrent, IsReadOnly, IsReady and IsSupported flags are each read live from
                // the manager.
                return PrivateConnectionManager.IsCurrent;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the datasource is readonly.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly
        {
            get
            {
                return PrivateConnectionManager.IsReadOnly;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the datasource is ready.
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public bool IsReady
        {
            get
            {
                return PrivateConnectionManager.IsReady;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the datasource is supported.
        /// </summary>
        /// <value><c>true</c> if this instance is supported; otherwise, <c>false</c>.</value>
        public bool IsSupported
        {
            get
            {
                return PrivateConnectionManager.IsSupported;
            }
        }
        #endregion
    }
}
