using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using System;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// The interface of the action service
    /// </summary>
    public interface IActionService : IService
    {
        /// <summary>
        /// Add Connection from UI interaction
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="refresh"></param>
        /// <param name="prompt"></param>
        /// <returns></returns>
        bool AddConnection(Connection connection, bool refresh, bool prompt);

        /// <summary>
        /// Adds the sub connection.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="refresh">if set to <c>true</c> [refresh].</param>
        /// <returns>True is added, else false.</returns>
        bool AddSubConnection(Connection parent, Connection connection, bool refresh);

        /// <summary>
        /// Browses for a Credential.
        /// </summary>
        /// <param name="connections">The connections to ignore.</param>
        /// <returns>
        /// The chosen connection of type Credential, else null.
        /// </returns>
        Connection BrowseCredentials(Connection[] connections = null);

        /// <summary>
        /// Browse for help typing macro
        /// </summary>
        void BrowseHelpTypingMacro();

        /// <summary>
        /// Determines whether this instance can copy domain [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can copy domain [the specified current connection].
        /// </returns>
        bool CanCopyDomain(Connection currentConnection);

        /// <summary>
        /// Determines whether this instance can copy name of the host [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can copy name of the host [the specified current connection].
        /// </returns>
        bool CanCopyHostName(Connection currentConnection);

        /// <summary>
        /// Determines whether this instance can copy password [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can copy password [the specified current connection].
        /// </returns>
        bool CanCopyPassword(Connection currentConnection);

        /// <summary>
        /// Determines whether this instance can copy serial [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can copy serial [the specified current connection].
        /// </returns>
        bool CanCopySerial(Connection currentConnection);

        /// <summary>
        /// Determines whether this instance can copy name of the user of the connection [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can copy username [the specified current connection].
        /// </returns>
        bool CanCopyUserName(Connection currentConnection);

        /// <summary>
        /// Determines whether this instance can edit the specified connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>
        /// True if this instance can edit the specified connection.
        /// </returns>
        bool CanEdit(Connection connection);

        /// <summary>
        /// Determines whether this instance can view password [the specified current connection].
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <returns>
        /// True if this instance can view password [the specified current connection].
        /// </returns>
        bool CanViewPassword(Connection currentConnection);

        /// <summary>
        /// Changes the master key.
        /// </summary>
        /// <returns>
        /// Ture if changed else false.
        /// </returns>
        bool ChangeMasterKey();

        /// <summary>
        /// Tasks the action check in.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="isAutomaticCheckIn"></param>
        void CheckIn(Connection connection, bool isAutomaticCheckIn);

        /// <summary>
        /// Checks in the connection automatically when it is closed. Unlike CheckIn, it takes no
        /// isAutomaticCheckIn flag, so callers cannot mark this check-in as a manual one.
        /// </summary>
        void CheckInAutomaticallyOnClose(Connection connection);

        /// <summary>
        /// Tasks the action check out.
        /// </summary>
        /// <param name="connection">The connection.</param>
        void CheckOut(Connection connection);

        /// <summary>
        /// Clears the cache content of the specified dataSource.
        /// </summary>
        /// <param name="baseConnectionDataSource">The base connection data source.</param>
        void ClearOfflineCache(BaseConnectionDataSource baseConnectionDataSource);

        /// <summary>
        /// Creates the RemoteDesktopManager Online account.
        /// </summary>
        void CreateRDMOAccount();

        /// <summary>
        /// Deletes the online drive file.
        /// </summary>
        /// <param name="baseConnectionDataSource">The base connection data source.</param>
        void DeleteOnlineDriveFile(BaseConnectionDataSource baseConnectionDataSource);

        /// <summary>
        /// Diagnoses the cache of the specified dataSource.
        /// </summary>
        /// <param name="baseConnectionDataSource">The base connection data source.</param>
        void DiagnoseOfflineCache(BaseConnectionDataSource baseConnectionDataSource);

        /// <summary>
        /// Edits the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="isNew">if set to <c>true</c> [is new].</param>
        /// <param name="showSidebar">if set to <c>true</c> the sidebar section will be visible</param>
        /// <returns>A DialogResult object.</returns>
        DialogResult EditConnection(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode connectionEditmode = ConnectionEditMode.Full);

        /// <summary>
        /// Edits my personal credentials.
        /// </summary>
        void EditMyPersonalCredentials();

        /// <summary>
        /// Edits my personal private key.
        /// </summary>
        void EditMyPersonalPrivateKey();

        /// <summary>
        /// Executes the entry.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="openConnectionMode">The open connection mode.</param>
        void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode);

        /// <summary>
        /// Executes the script.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="sessionTool">The session tool.</param>
        /// <param name="mode">The mode.</param>
        void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode);

        /// <summary>
        /// Executes the typing macro.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="connection">The connection.</param>
        void ExecuteTypingMacro(Connection currentConnection, ExecuteMacroScriptMode mode, Connection connection = null);

        /// <summary>
        /// Forgots the RDMO password.
        /// </summary>
        void ForgotRDMOPassword();

        /// <summary>
        /// Manages the licenses.
        /// </summary>
        /// <param name="licensesOnly">if set to <c>true</c> [licenses only].</param>
        /// <param name="licenseID"></param>
        void ManageLicenses(bool licensesOnly = false, string licenseID = null);

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="openConnectionMode">The open connection mode.</param>
        /// <returns>The ConnectionResult.</returns>
        ConnectionResult OpenConnection(Connection currentConnection, OpenConnectionMode openConnectionMode);

        /// <summary>
        /// Opens the connections.
        /// </summary>
        /// <param name="currentConnections">The current connections.</param>
        /// <param name="openConnectionMode">The open connection mode.</param>
        /// <param name="source">The source.</param>
        /// <returns>The ConnectionResult.</returns>
        ConnectionResult OpenConnections(Connection[] currentConnections, OpenConnectionMode openConnectionMode, IConnectionSource source);

        /// <summary>
        /// Parent connections.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="connections">The connections.</param>
        /// <param name="useParentCredentials">if set to <c>true</c> [use parent credentials].</param>
        /// <param name="useInheritedVPN"></param>
        /// <returns>The Connection.</returns>
        Connection ParentConnections(Connection parent, Connection[] connections, bool useParentCredentials, bool useInheritedVPN);

        /// <summary>
        /// Reconnects the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        void Reconnect(Connection connection);

        /// <summary>
        /// Refreshes the connections.
        /// </summary>
        /// <param name="resetCache">if set to <c>true</c> reset cache.</param>
        /// <param name="resetUserInfo">if set to <c>true</c> reset user information.</param>
        /// <param name="goonline">if set to <c>true</c> go online.</param>
        /// <param name="changingRepository">if set to <c>true</c> [changing repository].</param>
        /// <param name="mode">The mode.</param>
        void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal);

        /// <summary>
        /// Registers the version.
        /// </summary>
        /// <returns>True if registered, else false</returns>
        bool RegisterVersion();

        /// <summary>
        /// Resolves the passwords.
        /// </summary>
        /// <param name="connectionToResolve">The connection to resolve.</param>
        void ResolvePasswords(Connection connectionToResolve);

        /// <summary>
        /// Resolves the sensitive or password.
        /// </summary>
        /// <param name="connectionToResolve">The connection to resolve.</param>
        /// <param name="value">The value.</param>
        /// <returns>System.String.</returns>
        string ResolveSensitiveOrPassword(Connection connectionToResolve, string value);

        /// <summary>
        /// Selects the connection.
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <returns>True if the connection is selected, else return false.</returns>
        bool SelectConnection(string connectionId);

        /// <summary>
        /// Selects the data source.
        /// </summary>
        /// <param name="dataSourceId">The data source identifier.</param>
        void SelectDataSource(Guid dataSourceId);

        /// <summary>
        /// Switches the connection repository.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        void SwitchConnectionRepository(Connection currentConnection);

        /// <summary>
        /// Shows the log file.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="scrollToEnd">if set to <c>true</c> [scroll to end].</param>
        /// <param name="canClear">if set to <c>true</c> [can clear].</param>
        void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear);

        /// <summary>
        /// Unparents the sub connections.
        /// </summary>
        /// <param name="connections">The connections.</param>
        /// <returns>The Connection list.</returns>
        Connection[] UnParentSubConnections(Connection[] connections);

        /// <summary>
        /// Refreshes the dashboard.
        /// </summary>
        void RefreshDashboard();

        /// <summary>
        /// View backup subscription.
        /// </summary>
        /// <returns>True if viewed, else false.</returns>
        bool ViewBackupSubscription();

        /// <summary>
        /// Views the password.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        void ViewPassword(Connection currentConnection);

        /// <summary>
        /// Does the data entry open.
        /// </summary>
        /// <param name="currentConnection">The current connection.</param>
        /// <param name="useSpecifiedOpenMode">if set to <c>true</c> [use specified open mode].</param>
        /// <param name="openMode">The open mode.</param>
        void DoDataEntryOpen(Connection currentConnection, bool useSpecifiedOpenMode = false, OpenConnectionMode openMode = OpenConnectionMode.DoubleClick);

        /// <summary>
        /// Renames the group.
        /// </summary>
        /// <param name="treeList">The tree list.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="ignoreID">The ignore identifier.</param>
        void RenameGroup(Client.ITreeList treeList, string oldValue, string newValue, Guid ignoreID);

        /// <summary>
        /// Selects the repository.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <returns>The RepositoryEntity.</returns>
        RepositoryEntity SelectRepository(RepositoryEntity current);

        /// <summary>
        /// Shows the TRP player.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        void ShowTrpPlayer(string fileName = null);
    }
}
