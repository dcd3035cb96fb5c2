using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    using global::RemoteDesktopManager.AddOn;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The interface of the connection service.
    /// </summary>
    public interface IConnectionService : IService
    {
        /// <summary>
        /// Gets the connections.
        /// </summary>
        Connection[] Connections { get; }

        /// <summary>
        /// Gets the connections cache.
        /// </summary>
        Connection[] ConnectionsCache { get; }

        /// <summary>
        /// Gets the connection with sub connections.
        /// </summary>
        Connection[] ConnectionWithSubConnections { get; }

        /// <summary>
        /// Gets the number of contact.
        /// </summary>
        int ContactCount { get; }

        /// <summary>
        /// Gets the number of credential.
        /// </summary>
        int CredentialCount { get; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        Connection[] Credentials { get; }

        /// <summary>
        /// Gets the credentials and credential data entries.
        /// </summary>
        Connection[] CredentialsAndCredentialDataEntries { get; }

        /// <summary>
        /// Gets the count of data entry.
        /// </summary>
        int DataEntryCount { get; }
        
        /// <summary>
        /// Gets the data source.
        /// </summary>
        BaseConnectionDataSource DataSource { get; set; }

        /// <summary>
        /// Gets the data source identifier.
        /// </summary>
        string DataSourceID { get; }

        /// <summary>
        /// Gets the data sources.
        /// </summary>
        BaseConnectionDataSource[] DataSources { get; }

        /// <summary>
        /// Gets the data source settings.
        /// </summary>
        DataSourceSettings DataSourceSettings { get; }

        /// <summary>
        /// Gets the number of document.
        /// </summary>
        int DocumentCount { get; }

        /// <summary>
        /// Gets the existing session as VPN.
        /// </summary>
        Connection[] ExistingSessionAsVPNs { get; }

        /// <summary>
        /// Gets the number of group.
        /// </summary>
        int GroupCount { get; }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        Connection[] Groups { get; }


        /// <summary>
        /// Gets the groups.
        /// </summary>
        Dictionary<string, Connection> GroupsCached { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ready.
        /// </summary>
        bool IsReady { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is ready.
        /// </summary>
        bool IsReadyOrOffline { get; }

        /// <summary>
        /// Gets the item count.
        /// </summary>
        int ItemCount { get; }

        /// <summary>
        /// Gets the number of session.
        /// </summary>
        int SessionCount { get; }

        /// <summary>
        /// Gets the sessions.
        /// </summary>
        Connection[] Sessions { get; }

        /// <summary>
        /// Gets the number of script session.
        /// </summary>
        int SessionScriptToolCount { get; }

        /// <summary>
        /// Gets the tools session.
        /// </summary>
        Connection[] SessionTools { get; }

        /// <summary>
        /// Gets the sub connection count.
        /// </summary>
        int SubConnectionCount { get; }

        /// <summary>
        /// Gets the VPNs connections.
        /// </summary>
        Connection[] VPNs { get; }

        /// <summary>
        /// Adds the connection.
        /// </summary>
        /// <param name="connectionDataSource">The connection data source.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="isSharedTemplate">if set to <c>true</c> [is shared template].</param>
        void AddConnection(BaseConnectionDataSource connectionDataSource, Connection connection, bool isSharedTemplate);

        /// <summary>
        /// Determines whether this instance [can close connection] the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance [can close connection] else, false.</returns>
        bool CanCloseConnection(Connection[] currentConnections);

        /// <summary>
        /// Determines whether this instance [can execute quick script] the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance [can execute quick script] else, false.</returns>
        QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections);

        /// <summary>
        /// Determines whether this instance [can execute script] the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance [can execute script] else, false.</returns>
        bool CanExecuteScript(Connection[] currentConnections);

        /// <summary>
        /// Determines whether this instance can execute terminal script the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance can execute terminal else, false.</returns>
        bool CanExecuteTerminalScript(Connection[] currentConnections);

        /// <summary>
        /// Determines whether this instance [can focus connection] the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance [can focus connection] else, false.</returns>
        bool CanFocusConnection(Connection[] currentConnections);

        /// <summary>
        /// Determines whether this instance [can log off connections] the specified current connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <returns>True if this instance [can log off connections] else, false.</returns>
        bool CanLogOffConnections(Connection[] currentConnections);

        /// <summary>
        /// Clones the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="cloneSubConnections">if set to <c>true</c> [clone sub connections].</param>
        /// <returns>The Connection.</returns>
        Connection CloneConnection(Connection connection, bool cloneSubConnections);

        /// <summary>
        /// Closes the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        void CloseConnection(Connection connection);

        /// <summary>
        /// Connections the no multi group.
        /// </summary>
        /// <returns>A Connection array without multi group.</returns>
        Connection[] ConnectionsNoMultiGroup();

        /// <summary>
        /// Creates the connection by typename.
        /// </summary>
        /// <param name="connectionTypeName">Name of the connection type.</param>
        /// <param name="subType">Type of the sub.</param>
        /// <returns>The Connection.</returns>
        Connection CreateConnectionByTypeName(string connectionTypeName, string subType);

        /// <summary>
        /// Adjusts a connection given a connection type.
        ///
        /// The adjusting is done as in Create Connection.
        /// Therefore it is important that connection was NOT initialized cause it will mess some properties.
        /// </summary>
        /// <param name="connectionType">The connection type chosen (Ex: RemoteDesktopManager.NET.ConnectionType.NewSessionTypeRdpSessionType).</param>
        /// <param name="useDefaultSettings">if set to <c>true</c> use the default settings.</param>
        /// <returns>Connection.</returns>
        Connection CreateConnectionDynamicInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.SessionTypeRdpSessionType, bool useDefaultSettings = false);

        /// <summary>
        /// Creates the connection instance.
        /// </summary>
        /// <param name="connectionType">Type of the connection.</param>
        /// <param name="useDefaultSettings">if set to <c>true</c> [use default settings].</param>
        /// <returns>The Connection.</returns>
        Connection CreateConnectionInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.SessionTypeRdpSessionType, bool useDefaultSettings = false);

        /// <summary>
        /// Creates the data entry connection.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The Connection.</returns>
        Connection CreateDataEntryConnection(IConnectionSource source);

        /// <summary>
        /// Creates the group connection.
        /// </summary>
        /// <param name="currentGroup">The name of the group, empty string for root.</param>
        /// <returns>The Connection.</returns>
        Connection CreateGroupConnection(string currentGroup);

        /// <summary>
        /// Creates a connection to populate RemoteDesktopManager.NET "New connection/new tool" menu.
        /// </summary>
        /// <param name="currentGroup">The name of the group</param>
        /// <param name="templateId">The template Id can be empty string</param>
        /// <param name="connectionType">The connection type chosen (Ex: RemoteDesktopManager.NET.ConnectionType.RemoteDesktopManager.NET.SessionTypeRdpSessionType).</param>
        /// <returns>A correctly adjusted connection that of the chosen type. It will respect predefined sessions from previous/user versions.</returns>
        Connection CreateNewConnection(string currentGroup, string templateId, Daldevel.RemoteDesktopManager.ConnectionType connectionType);

        /// <summary>
        /// Creates the stamp.
        /// </summary>
        /// <param name="connectionToStamps">The connection to stamps.</param>
        /// <returns>A string as a reference to the connection.</returns>
        string CreateStamp(Connection[] connectionToStamps);

        /// <summary>
        /// Creates the virtual group connection.
        /// </summary>
        /// <param name="currentGroup">The name of the group, empty string for root.</param>
        /// <returns>The Connection.</returns>
        Connection CreateVirtualGroupConnection(string currentGroup);

        /// <summary>
        /// Deletes a connection.
        /// </summary>
        /// <param name="connectionDataSource">The connection data source.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="destination">The destination.</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>The destination must be set to Offline (ConnectionDataSourceDestination.Offline) when merging from online because KeyPoint merge dialog need to resolve no longer existing ID.</para>
        /// </remarks>
        bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.None);

        /// <summary>
        /// Distincts the group list.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>The group list.</returns>
        string[] DistinctGroupList(Connection[] items);

        /// <summary>
        /// Does the merge connections.
        /// </summary>
        /// <param name="dataSource">The connection</param>
        /// <param name="connectionList">The connection list.</param>
        /// <param name="mergeToOffline">if set to <c>true</c> [merge to offline].</param>
        void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true);

        /// <summary>
        /// Determines whether the specified connection exists.
        /// </summary>
        /// <param name="id">The connection id.</param>
        /// <returns>true if the connection exists; otherwied false.</returns>
        bool Exists(Guid id);

        /// <summary>
        /// Extracts the credentials.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="applyCredentials">if set to <c>true</c> [apply credentials].</param>
        /// <param name="resolve">if set to <c>true</c> [resolve].</param>
        /// <returns>The credential information.</returns>
        CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve);

        /// <summary>
        /// Extracts the domain given a Connection .
        /// </summary>
        /// <param name="connection">Session</param>
        /// <param name="applyCredentials">should the session credentials be applied to the credential</param>
        /// <returns>The credential domain.</returns>
        string ExtractDomain(Connection connection, bool applyCredentials);

        /// <summary>
        /// Extracts the password.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="applyCredentials">if set to <c>true</c> [apply credentials].</param>
        /// <returns>System.String.</returns>
        string ExtractPassword(Connection connection, bool applyCredentials);

        /// <summary>
        /// Extracts the username given a Connection.
        /// </summary>
        /// <param name="connection">Session</param>
        /// <param name="applyCredentials">should the session credentials be applied to the credential</param>
        /// <returns>The credential username.</returns>
        string ExtractUserName(Connection connection, bool applyCredentials);

        /// <summary>
        /// Finds the connection.
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <returns>The Connection.</returns>
        Connection FindConnection(Guid? connectionId);

        /// <summary>
        /// Finds the connection.
        /// </summary>
        /// <param name="id">The connection id.</param>
        /// <returns>The Connection.</returns>
        Connection FindConnection(Guid id);

        /// <summary>
        /// Finds the connection.
        /// </summary>
        /// <param name="id">The connection id.</param>
        /// <returns>The Connection.</returns>
        Connection FindConnection(string id);

        /// <summary>
        /// Finds the connection group given the group name.
        /// </summary>
        /// <param name="groupName">groupName The name of the group.</param>
        /// <param name="allowNull">if set to <c>true</c> [allow null].</param>
        /// <returns>The Connection.</returns>
        Connection FindConnectionGroup(string groupName, bool allowNull = true);

        /// <summary>
        /// Finds the connection groups.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The Connection.</returns>
        Connection[] FindConnectionGroups(string groupName);

        /// <summary>
        /// Finds the connection parent given a connection.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The Connection.</returns>
        Connection FindConnectionParent(Connection item);

        /// <summary>
        /// Finds the connections in group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>The Connection.</returns>
        Connection[] FindConnectionsInGroup(string groupName);

        /// <summary>
        /// Finds the linked connections.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The LinkedConnectionInfo.</returns>
        LinkedConnectionInfo[] FindLinkedConnections(Connection connection);

        /// <summary>
        /// Finds the parent of connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="followGroup"></param>
        /// <returns>The Connection.</returns>
        Connection FindParent(Connection connection, bool followGroup = false);

        /// <summary>
        /// Finds the VPN linked connections.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The Connection.</returns>
        Connection[] FindVPNLinkedConnections(Connection connection);

        /// <summary>
        /// Find the name that is not in used.
        /// </summary>
        /// <param name="connectionName">The name of the connection.</param>
        /// <param name="connectionType">The type of the connection.</param>
        /// <param name="destinationGroup"></param>
        /// <returns>An allowed connection name.</returns>
        string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup);

        /// <summary>
        /// Gets the connection status behavior.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The ConnectionStatusBehavior.</returns>
        ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection);

        /// <summary>
        /// Gets the connection status text.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>connection status text.</returns>
        string GetConnectionStatusText(string status);

        /// <summary>
        /// Gets the open session form browser extension message.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        /// <returns>The OpenSessionComment.</returns>
        OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel);

        /// <summary>
        /// Gets the password viewed message.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The OpenSessionComment.</returns>
        OpenSessionComment GetMessagePasswordViewed(Connection connection);

        /// <summary>
        /// Determines whether [is default status] [the specified status].
        /// </summary>
        /// <param name="status">The status.</param>
        /// <returns>true if [is default status] [the specified status]; otherwise, false.</returns>
        bool IsDefaultStatus(string status);

        /// <summary>
        /// Determines whether this instance [is excluded type] the specified descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>True if this instance [is excluded type] else, false.</returns>
        bool IsExcludedType(IConnectionTypeDescriptor descriptor);

        /// <summary>
        /// Loads the data source settings from offline.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        void LoadDataSourceSettingsFromOffline(BaseConnectionDataSource dataSource);

        /// <summary>
        /// Loads the data source settings from offline if not yet loaded.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource);

        /// <summary>
        /// Logs the connection cache information.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        void LogConnectionCacheInfo(BaseConnectionDataSource dataSource);

        /// <summary>
        /// Logs off every connected session.
        /// </summary>
        void Logoff();

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>The ConnectionResult.</returns>
        ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode);

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="undockedWindow">The undocked window.</param>
        /// <returns>The ConnectionResult.</returns>
        ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, Forms.IForm undockedWindow = null);

        /// <summary>
        /// Prepare a list of connection for connection by clonging them  and applying the specified parameters.
        /// </summary>
        /// <param name="connectionList">Sessions</param>
        /// <param name="applyCredentials">should the session credentials be applied</param>
        /// <param name="applyAlternate">should the alternate session be applied</param>
        /// <param name="applyVPN">should the VPN session be applied</param>
        /// <param name="applyOverrideCredentials">should the override credentials be applied</param>
        /// <returns>The prepared connections.</returns>
        Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternate, bool applyVPN, bool applyOverrideCredentials);

        /// <summary>
        /// Prepare a session but cloning it and applying the specified parameters.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="applyCredentials">if set to <c>true</c> [apply credentials].</param>
        /// <param name="applyAlternate">if set to <c>true</c> [apply alternate].</param>
        /// <param name="applyVPN">if set to <c>true</c> [apply VPN].</param>
        /// <param name="copy">if set to <c>true</c> [copy].</param>
        /// <param name="applyOverrideCredentials">if set to <c>true</c> [apply override credentials].</param>
        /// <param name="isOverrideCredentials"></param>
        /// <param name="credentialResolveMode"></param>
        /// <returns>The prepared connection.</returns>
        Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Never);

        /// <summary>
        /// Refreshes the connections.
        /// </summary>
        /// <returns>True if refreshed.</returns>
        bool RefreshConnections();

        /// <summary>
        /// Refreshes the connections.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The RefreshConnectionResult.</returns>
        RefreshConnectionResult RefreshConnections(Connection connection);

        /// <summary>
        /// Refreshes the connections.
        /// </summary>
        /// <param name="connectionList">The connection list.</param>
        /// <returns>The RefreshConnectionResult.</returns>
        RefreshConnectionResult RefreshConnections(Connection[] connectionList);

        /// <summary>
        /// Refreshes the data source settings.
        /// </summary>
        void RefreshDataSourceSettings();

        /// <summary>
        /// Removes the connection by the connection identifier.
        /// </summary>
        /// <param name="id">The connection.</param>
        void RemoveConnectionByID(Guid id);

        /// <summary>
        /// Removes the connections in group.
        /// </summary>
        /// <param name="connectionGroup">The connection group.</param>
        /// <param name="result">The result.</param>
        /// <param name="dispose">if set to <c>true</c> [dispose].</param>
        /// <returns>True if removed, else false.</returns>
        bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false);

        /// <summary>
        /// Clear cache
        /// </summary>
        void ResetCache();

        /// <summary>
        /// Saves a connection.
        /// </summary>
        /// <param name="connectionDataSource">The connection data source.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="original">The original.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="refreshTreeWhenOffline">if set to <c>true</c> refresh the tree when offline</param>
        /// <remarks>
        /// <para>The destination must be set to Offline (ConnectionDataSourceDestination.Offline) when merging from online because KeyPoint merge dialog need to resolve no longer existing ID.</para>
        /// </remarks>
        void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.None, bool refreshTreeWhenOffline = true);

        /// <summary>
        /// Saves the data source settings.
        /// </summary>
        /// <param name="newDataSourceSettings">The new data source settings.</param>
        void SaveDataSourceSettings(DataSourceSettings newDataSourceSettings);

        /// <summary>
        /// Sets the counts.
        /// </summary>
        void SetCounts();

        /// <summary>
        /// Sorts the connections.
        /// </summary>
        /// <param name="list">The list.</param>
        void SortConnections(List<Connection> list);

        /// <summary>
        /// Sorts the connections.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>Sort order.</returns>
        int SortConnection(Connection x, Connection y);
    }
}
