namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using global::RemoteDesktopManager.AddOn;

    // Static access to the registered IConnectionService (see ServiceContainer).
    public static partial class ConnectionService
    {
        public static IConnectionService Instance => ServiceContainer.Resolve<IConnectionService>();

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

        public static BaseConnectionDataSource DataSource
        {
            get => Instance.DataSource;
            set => Instance.DataSource = value;
        }

        public static string DataSourceID
        {
            get => Instance.DataSourceID;
        }

        public static DataSourceSettings DataSourceSettings
        {
            get => Instance.DataSourceSettings;
        }

        public static Connection[] Groups
        {
            get => Instance.Groups;
        }

        public static bool IsReady
        {
            get => Instance.IsReady;
            set => Instance.IsReady = value;
        }

        public static bool IsReadyOrOffline
        {
            get => Instance.IsReadyOrOffline;
        }

        public static void AddConnection(BaseConnectionDataSource connectionDataSource, Connection connection, bool isSharedTemplate = false) => Instance.AddConnection(connectionDataSource, connection, isSharedTemplate);

        public static Connection CloneConnection(Connection connection, bool cloneSubConnections) => Instance.CloneConnection(connection, cloneSubConnections);

        public static Connection CreateConnectionByTypeName(string connectionTypeName, string subType) => Instance.CreateConnectionByTypeName(connectionTypeName, subType);

        public static Connection CreateConnectionDynamicInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.SessionTypeRdpSessionType, bool useDefaultSettings = false) => Instance.CreateConnectionDynamicInstance(connectionType, useDefaultSettings);

        public static Connection CreateConnectionInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.SessionTypeRdpSessionType, bool useDefaultSettings = false) => Instance.CreateConnectionInstance(connectionType, useDefaultSettings);

        public static Connection CreateGroupConnection(string currentGroup) => Instance.CreateGroupConnection(currentGroup);

        public static Connection CreateVirtualGroupConnection(string currentGroup) => Instance.CreateVirtualGroupConnection(currentGroup);

        public static bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.None) => Instance.DeleteConnection(connectionDataSource, connection, destination);

        public static void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true) => Instance.DoMergeConnections(dataSource, connectionList, mergeToOffline);

        public static CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve) => Instance.ExtractCredentials(connection, applyCredentials, resolve);

        public static string ExtractDomain(Connection connection, bool applyCredentials) => Instance.ExtractDomain(connection, applyCredentials);

        public static string ExtractPassword(Connection connection, bool applyCredentials) => Instance.ExtractPassword(connection, applyCredentials);

        public static string ExtractUserName(Connection connection, bool applyCredentials) => Instance.ExtractUserName(connection, applyCredentials);

        public static Connection FindConnection(Guid? connectionId) => Instance.FindConnection(connectionId);

        public static Connection FindConnection(Guid id) => Instance.FindConnection(id);

        public static Connection FindConnection(string id) => Instance.FindConnection(id);

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true) => Instance.FindConnectionGroup(groupName, allowNull);

        public static Connection[] FindConnectionGroups(string groupName) => Instance.FindConnectionGroups(groupName);

        public static Connection FindConnectionParent(Connection item) => Instance.FindConnectionParent(item);

        public static Connection[] FindConnectionsInGroup(string groupName) => Instance.FindConnectionsInGroup(groupName);

        public static Connection FindParent(Connection connection, bool followGroup = false) => Instance.FindParent(connection, followGroup);

        public static string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup) => Instance.FormatCopyName(connectionName, connectionType, destinationGroup);

        public static OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel) => Instance.GetMessageOpenSessionFormBrowserExtension(connection, out cancel);

        public static void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource) => Instance.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);

        public static void Logoff() => Instance.Logoff();

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode) => Instance.OpenConnection(connection, mode);

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, Forms.IForm undockedWindow = null) => Instance.OpenConnection(connection, parameter, undockedWindow);

        public static Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternate, bool applyVPN, bool applyOverrideCredentials) => Instance.Prepare(connectionList, applyCredentials, applyAlternate, applyVPN, applyOverrideCredentials);

        public static Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Never) => Instance.Prepare(connection, applyCredentials, applyAlternate, applyVPN, copy, applyOverrideCredentials, isOverrideCredentials, credentialResolveMode);

        public static bool RefreshConnections() => Instance.RefreshConnections();

        public static RefreshConnectionResult RefreshConnections(Connection connection) => Instance.RefreshConnections(connection);

        public static RefreshConnectionResult RefreshConnections(Connection[] connectionList) => Instance.RefreshConnections(connectionList);

        public static void RemoveConnectionByID(Guid id) => Instance.RemoveConnectionByID(id);

        public static bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false) => Instance.RemoveConnectionsInGroup(connectionGroup, result, dispose);

        public static void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination connectionDataSourceDestination = ConnectionDataSourceDestination.None, bool refreshTreeWhenOffline = true) => Instance.SaveConnection(connectionDataSource, connection, original, connectionDataSourceDestination, refreshTreeWhenOffline);
    }
}
