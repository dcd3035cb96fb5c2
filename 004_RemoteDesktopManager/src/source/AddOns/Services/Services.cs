/*
 * Serves connections, credentials, groups and data-source settings to add-ons through
 * IConnectionService by forwarding each member except ServiceName to static managers. Nearly every
 * call goes to ConnectionManager, while the status behavior, status text and default-status checks
 * go to ConnectionStatusManager. The class declares no fields, so whatever is read or written here
 * lives in those static managers and is shared with all their other callers. Properties are
 * re-read on each access, and the DataSource and IsReady setters write straight through to the
 * manager. Where this class declares optional parameters, it passes every argument on explicitly.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPN;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    #region ConnectionService
    public class ConnectionService : IConnectionService, IService
    {
        /// <summary>
        /// A fixed literal that does not follow the class name, so a rename of the class leaves
        /// this value unchanged.
        /// </summary>
        public string ServiceName { get { return "ConnectionService"; } }

        #region Public Properties
        /// <summary>
        /// Expression-bodied, so each read calls the manager again. A caller that needs one
        /// consistent array across several steps should keep the returned reference instead of
        /// reading the property repeatedly.
        /// </summary>
        public Connection[] Connections => ConnectionManager.Connections;
        public Connection[] ConnectionsCache => ConnectionManager.ConnectionsCache;
        public Connection[] ConnectionWithSubConnections => ConnectionManager.ConnectionWithSubConnections;

        /// <summary>
        /// Each count is its own manager read. A count and the matching array, such as
        /// CredentialCount and Credentials, are fetched by separate calls with nothing here tying
        /// them together.
        /// </summary>
        public int ContactCount => ConnectionManager.ContactCount;
        public int CredentialCount => ConnectionManager.CredentialCount;
        public Connection[] Credentials => ConnectionManager.Credentials;
        public Connection[] CredentialsAndCredentialDataEntries => ConnectionManager.CredentialsAndCredentialDataEntries;
        public int DataEntryCount => ConnectionManager.DataEntryCount;
        /// <summary>
        /// The setter assigns the manager's static DataSource, so switching it through any service
        /// instance switches it for all code that uses ConnectionManager.
        /// </summary>
        public BaseConnectionDataSource DataSource { get { return ConnectionManager.DataSource; } set { ConnectionManager.DataSource = value; } }
        public string DataSourceID => ConnectionManager.DataSourceID;
        public DataSourceSettings DataSourceSettings => ConnectionManager.DataSourceSettings;
        public BaseConnectionDataSource[] DataSources => ConnectionManager.DataSources;

        public int DocumentCount => ConnectionManager.DocumentCount;
        public Connection[] ExistingSessionAsVPNs => ConnectionManager.ExistingSessionAsVPNs;
        public int GroupCount => ConnectionManager.GroupCount;
        public Connection[] Groups => ConnectionManager.Groups;
        public Dictionary<string, Connection> GroupsCached => ConnectionManager.GroupsCached;
        /// <summary>
        /// Like DataSource, writing this flag changes the manager's static state rather than
        /// anything held by this instance.
        /// </summary>
        public bool IsReady { get { return ConnectionManager.IsReady; } set { ConnectionManager.IsReady = value; } }
        public bool IsReadyOrOffline => ConnectionManager.IsReadyOrOffline;
        public int ItemCount => ConnectionManager.ItemCount;
        public int SessionCount => ConnectionManager.SessionCount;

        public int SessionScriptToolCount => ConnectionManager.SessionScriptToolCount;
        public Connection[] SessionTools => ConnectionManager.SessionTools;
        public Connection[] Sessions => ConnectionManager.Sessions;
        public int SubConnectionCount => ConnectionManager.SubConnectionCount;
        public Connection[] VPNs => ConnectionManager.VPNs;
        #endregion Public Properties

        #region Public Methods


        public void AddConnection(BaseConnectionDataSource connectionDataSource, Connection connection, bool isSharedTemplate)
        {
            ConnectionManager.AddConnection(connectionDataSource, connection, isSharedTemplate);
        }
        /// <summary>
        /// The Can* checks all take the current selection as an array and return the manager's
        /// verdict untouched. CanExecuteQuickScript is the only one that yields a
        /// QuickScriptActionState instead of a bool.
        /// </summary>
        public bool CanCloseConnection(Connection[] currentConnections)
        {
            return ConnectionManager.CanCloseConnection(currentConnections);
        }

        public QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteQuickScript(currentConnections);
        }
        public bool CanExecuteScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteScript(currentConnections);
        }

        public bool CanExecuteTerminalScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteTerminalScript(currentConnections);
        }
        public bool CanFocusConnection(Connection[] currentConnections)
        {
            return ConnectionManager.CanFocusConnection(currentConnections);
        }

        public bool CanLogOffConnections(Connection[] currentConnections)
        {
            return ConnectionManager.CanLogOffConnections(currentConnections);
        }

        /// <summary>
        /// The cloneSubConnections flag is passed through. How deep the copy goes is decided by the
        /// manager.
        /// </summary>
        public Connection CloneConnection(Connection connection, bool cloneSubConnections)
        {
            return ConnectionManager.CloneConnection(connection, cloneSubConnections);
        }
        public void CloseConnection(Connection connection)
        {
            ConnectionManager.CloseConnection(connection);
        }
        public Connection[] ConnectionsNoMultiGroup()
        {
            return ConnectionManager.ConnectionsNoMultiGroup();
        }

        public Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
        {
            return ConnectionManager.CreateConnectionByTypeName(connectionTypeName, subType);
        }

        /// <summary>
        /// C# default values are fixed at the call site from this signature, so a call with no
        /// arguments sends RDPConfigured and false to the manager whatever defaults the manager
        /// declares. CreateConnectionInstance below works the same way.
        /// </summary>
        public Connection CreateConnectionDynamicInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            return ConnectionManager.CreateConnectionDynamicInstance(connectionType, useDefaultSettings);
        }

        public Connection CreateConnectionInstance(Daldevel.RemoteDesktopManager.ConnectionType connectionType = Daldevel.RemoteDesktopManager.ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            return ConnectionManager.CreateConnectionInstance(connectionType, useDefaultSettings);
        }

        public Connection CreateDataEntryConnection(Daldevel.RemoteDesktopManager.IConnectionSource source)
        {
            return ConnectionManager.CreateDataEntryConnection(source);
        }
        public Connection CreateGroupConnection(string currentGroup)
        {
            return ConnectionManager.CreateGroupConnection(currentGroup);
        }
        public Connection CreateNewConnection(string currentGroup, string templateId, Daldevel.RemoteDesktopManager.ConnectionType connectionType)
        {
            return ConnectionManager.CreateNewConnection(currentGroup, templateId, connectionType);
        }
        public string CreateStamp(Connection[] connectionToStamps)
        {
            return ConnectionManager.CreateStamp(connectionToStamps);
        }
        public Connection CreateVirtualGroupConnection(string currentGroup)
        {
            return ConnectionManager.CreateVirtualGroupConnection(currentGroup);
        }
        /// <summary>
        /// When destination is omitted, ConnectionDataSourceDestination.Default is sent on
        /// explicitly.
        /// </summary>
        public bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default)
        {
            return ConnectionManager.DeleteConnection(connectionDataSource, connection, destination);
        }
        public string[] DistinctGroupList(Connection[] items)
        {
            return ConnectionManager.DistinctGroupList(items);
        }
        /// <summary>
        /// With mergeToOffline omitted, the call DoMergeConnections(ds, list) reaches the manager
        /// as DoMergeConnections(ds, list, true).
        /// </summary>
        public void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true)
        {
            ConnectionManager.DoMergeConnections(dataSource, connectionList, mergeToOffline);
        }
        public bool Exists(Guid id)
        {
            return ConnectionManager.Exists(id);
        }
        public CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve)
        {
            return ConnectionManager.ExtractCredentials(connection, applyCredentials, resolve);
        }
        public string ExtractDomain(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractDomain(connection, applyCredentials);
        }
        public string ExtractPassword(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractPassword(connection, applyCredentials);
        }
        public string ExtractUserName(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractUserName(connection, applyCredentials);
        }
        /// <summary>
        /// There are three FindConnection overloads. A Guid argument binds to the Guid version,
        /// because an identity conversion beats the conversion to Guid?. A null literal fits both
        /// Guid? and string, so it needs a cast to choose one.
        /// </summary>
        public Connection FindConnection(Guid? connectionId)
        {
            return ConnectionManager.FindConnection(connectionId);
        }
        public Connection FindConnection(Guid id)
        {
            return ConnectionManager.FindConnection(id);
        }
        public Connection FindConnection(string id)
        {
            return ConnectionManager.FindConnection(id);
        }
        /// <summary>
        /// allowNull defaults to true here and is always passed on, so the manager never falls back
        /// to its own default.
        /// </summary>
        public Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            return ConnectionManager.FindConnectionGroup(groupName, allowNull);
        }

        public Connection[] FindConnectionGroups(string groupName)
        {
            return ConnectionManager.FindConnectionGroups(groupName);
        }

        public Connection FindConnectionParent(Connection item)
        {
            return ConnectionManager.FindConnectionParent(item);
        }

        public Connection[] FindConnectionsInGroup(string groupName)
        {
            return ConnectionManager.FindConnectionsInGroup(groupName);
        }

        public LinkedConnectionInfo[] FindLinkedConnections(Connection connection)
        {
            return ConnectionManager.FindLinkedConnections(connection);
        }
        /// <summary>
        /// A one-argument call such as FindParent(c) binds to the overload below, since C# prefers
        /// a candidate that needs no omitted optional parameters. Both overloads send followGroup
        /// as false in that case, so the result is the same.
        /// </summary>
        public Connection FindParent(Connection connection, bool followGroup = false)
        {
            return ConnectionManager.FindParent(connection, followGroup);
        }
        public Connection FindParent(Connection connection)
        {
            return ConnectionManager.FindParent(connection, false);
        }

        public Connection[] FindVPNLinkedConnections(Connection connection)
        {
            return ConnectionManager.FindVPNLinkedConnections(connection);
        }

        public string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup)
        {
            return ConnectionManager.FormatCopyName(connectionName, connectionType, destinationGroup);
        }
        /// <summary>
        /// The three status members (this one, GetConnectionStatusText and IsDefaultStatus) go to
        /// ConnectionStatusManager rather than ConnectionManager. IsDefaultStatus maps onto a
        /// member named IsDefault there.
        /// </summary>
        public ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection)
        {
            return ConnectionStatusManager.GetConnectionStatusBehavior(connection);
        }

        public string GetConnectionStatusText(string status)
        {
            return ConnectionStatusManager.GetConnectionStatusText(status);
        }

        /// <summary>
        /// cancel is assigned by the manager call before this method returns, so its value is
        /// whatever the manager writes.
        /// </summary>
        public OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
        {
            return ConnectionManager.GetMessageOpenSessionFormBrowserExtension(connection, out cancel);
        }
        public OpenSessionComment GetMessagePasswordViewed(Connection connection)
        {
            return ConnectionManager.GetMessagePasswordViewed(connection);
        }

        public bool IsDefaultStatus(string status)
        {
            return ConnectionStatusManager.IsDefault(status);
        }

        public bool IsExcludedType(IConnectionTypeDescriptor descriptor)
        {
            return ConnectionManager.IsExcludedType(descriptor);
        }

        /// <summary>
        /// Both loaders forward the same data source. Picking between them is the caller's choice,
        /// and no check is made here.
        /// </summary>
        public void LoadDataSourceSettingsFromOffline(BaseConnectionDataSource dataSource)
        {
            ConnectionManager.LoadDataSourceSettingsFromOffline(dataSource);
        }

        public void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource)
        {
            ConnectionManager.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);
        }

        public void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            ConnectionManager.LogConnectionCacheInfo(dataSource);
        }

        public void Logoff()
        {
           ConnectionManager.Logoff();
        }

        /// <summary>
        /// There are two OpenConnection forms: one takes an OpenConnectionMode, the other an
        /// OpenConnectionParameter plus an optional window. When the window is omitted, null is
        /// sent on explicitly.
        /// </summary>
        public ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode)
        {
            return ConnectionManager.OpenConnection(connection, mode);
        }

        public ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, IForm undockedWindow = null)
        {
            return ConnectionManager.OpenConnection(connection, parameter, undockedWindow);
        }

        /// <summary>
        /// The array form has no copy or resolve-mode parameters. Those options exist only on the
        /// single-connection overload below.
        /// </summary>
        public Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternate, bool applyVPN, bool applyOverrideCredentials)
        {
            return ConnectionManager.Prepare(connectionList, applyCredentials, applyAlternate, applyVPN, applyOverrideCredentials);
        }

        /// <summary>
        /// The defaults are applied here. For example, Prepare(c, true, false, false) reaches the
        /// manager as (c, true, false, false, copy true, applyOverrideCredentials true,
        /// isOverrideCredentials false, CredentialResolveMode.Local).
        /// </summary>
        public Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Local)
        {
            return ConnectionManager.Prepare(connection, applyCredentials, applyAlternate, applyVPN, copy, applyOverrideCredentials, isOverrideCredentials, credentialResolveMode);
        }
        /// <summary>
        /// The parameterless refresh returns a bool, while the single and array overloads return a
        /// RefreshConnectionResult. Callers switching between them must handle the different result
        /// types.
        /// </summary>
        public bool RefreshConnections()
        {
            return ConnectionManager.RefreshConnections();
        }

        public RefreshConnectionResult RefreshConnections(Connection connection)
        {
            return ConnectionManager.RefreshConnections(connection);
        }

        public RefreshConnectionResult RefreshConnections(Connection[] connectionList)
        {
            return ConnectionManager.RefreshConnections(connectionList);
        }
        public void RefreshDataSourceSettings()
        {
            ConnectionManager.RefreshDataSourceSettings();
        }
        public void RemoveConnectionByID(Guid id)
        {
            ConnectionManager.RemoveConnectionByID(id);
        }
        /// <summary>
        /// The caller's result list object itself is handed over, so anything the manager adds to
        /// it is visible to the caller afterwards. dispose defaults to false.
        /// </summary>
        public bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            return ConnectionManager.RemoveConnectionsInGroup(connectionGroup, result, dispose);
        }

        public void ResetCache()
        {
            ConnectionManager.ResetCache();
        }

        /// <summary>
        /// An omitted original, destination or refreshTreeWhenOffline reaches the manager as null,
        /// Default and true respectively.
        /// </summary>
        public void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Default, bool refreshTreeWhenOffline = true)
        {
            ConnectionManager.SaveConnection(connectionDataSource, connection, original, destination, refreshTreeWhenOffline);
        }

        public void SaveDataSourceSettings(DataSourceSettings newDataSourceSettings)
        {
            ConnectionManager.SaveDataSourceSettings(newDataSourceSettings);
        }
        public void SetCounts()
        {
            ConnectionManager.SetCounts();
        }
        /// <summary>
        /// The caller's list object is passed, not a copy, so any reordering the manager makes
        /// shows up in that list. Nothing is returned.
        /// </summary>
        public void SortConnections(List<Connection> list)
        {
            ConnectionManager.SortConnections(list);
        }

        /// <summary>
        /// The (x, y) to int shape matches Comparison&lt;Connection&gt;, so this method can be
        /// given directly to List&lt;Connection&gt;.Sort.
        /// </summary>
        public int SortConnection(Connection x, Connection y)
        {
            return ConnectionManager.SortConnection(x, y);
        }

        #endregion Public Methods
    }
    #endregion ConnectionService
}
