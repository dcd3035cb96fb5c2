/*
 * Exposes the client's user actions through IActionService, mostly by forwarding each call to a
 * matching static method on ActionManager and returning its result as is. Offline-cache diagnosis
 * goes to OfflineManager instead. The class has no fields, so call order and shared state are
 * whatever those managers keep. Two members do more than pass arguments along: EditConnection
 * packs its arguments into a ConnectionEditorParameters object first, and OpenConnections adds a
 * fixed fourth argument.
 */
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Managers;
    using Client;

    /// <summary>
    /// Holds no state, so any instance behaves like any other. ServiceInitializer registers one
    /// instance of it for IActionService.
    /// </summary>
    public class ActionService : IActionService
    {
        #region IActionService Members

        public string ServiceName
        {
            get { throw new NotImplementedException(); }
        }

        public bool AddConnection(Connection connection, bool refresh, bool prompt)
        {
            throw new NotImplementedException();
        }

        public bool AddSubConnection(Connection parent, Connection connection, bool refresh)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null connections array, which is also the default, is handed to ActionManager as null.
        /// The chosen connection is whatever ActionManager.BrowseCredentials returns.
        /// </summary>
        public Connection BrowseCredentials(Connection[] connections = null)
        {
            return ActionManager.BrowseCredentials(connections);
        }

        public void BrowseHelpTypingMacro()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// CanCopyDomain, the other CanCopy queries and CanViewPassword all pass the connection
        /// straight to the ActionManager method of the same name. The rules for what may be copied
        /// or shown therefore live in ActionManager, not here.
        /// </summary>
        public bool CanCopyDomain(Connection currentConnection)
        {
            return ActionManager.CanCopyDomain(currentConnection);
        }

        public bool CanCopyHostName(Connection currentConnection)
        {
            return ActionManager.CanCopyHostName(currentConnection);
        }

        public bool CanCopyPassword(Connection currentConnection)
        {
            return ActionManager.CanCopyPassword(currentConnection);
        }

        public bool CanCopySerial(Connection currentConnection)
        {
            return ActionManager.CanCopySerial(currentConnection);
        }

        public bool CanCopyUserName(Connection currentConnection)
        {
            return ActionManager.CanCopyUserName(currentConnection);
        }

        /// <summary>
        /// Returns false for every argument, including null, without asking ActionManager.
        /// </summary>
        public bool CanEdit(Connection connection)
        {
            return false;
        }

        public bool CanViewPassword(Connection currentConnection)
        {
            return ActionManager.CanViewPassword(currentConnection);
        }

        /// <summary>
        /// The bool comes straight from ActionManager.ChangeMasterKey. This class adds no handling
        /// of its own for a failed or cancelled change.
        /// </summary>
        public bool ChangeMasterKey()
        {
            return ActionManager.ChangeMasterKey();
        }

        public void CheckIn(Connection connection, bool isAutomaticCheckIn)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards to ActionManager unchanged. Any decision about whether an automatic check-in is
        /// needed is made there.
        /// </summary>
        public void CheckInAutomaticallyOnClose(Connection connection)
        {
            ActionManager.CheckInAutomaticallyOnClose(connection);
        }

        public void CheckOut(Connection connection)
        {
            throw new NotImplementedException();
        }

        public void ClearOfflineCache(Business.DataSources.BaseConnectionDataSource baseConnectionDataSource)
        {
            throw new NotImplementedException();
        }

        public void CreateRDMOAccount()
        {
            ActionManager.CreateRDMOAccount();
        }

        public void DeleteOnlineDriveFile(Business.DataSources.BaseConnectionDataSource baseConnectionDataSource)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Unlike most members here, this goes to OfflineManager rather than ActionManager. The
        /// data source is passed along as received.
        /// </summary>
        public void DiagnoseOfflineCache(Business.DataSources.BaseConnectionDataSource baseConnectionDataSource)
        {
            OfflineManager.DiagnoseOfflineCache(baseConnectionDataSource);
        }

        public void ShowTrpPlayer(string fileName = null)
        {
            throw new NotImplementedException();
        }

        public void DoDataEntryOpen(Connection currentConnection, bool useSpecifiedOpenMode = false, OpenConnectionMode openMode = OpenConnectionMode.Normal)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Bundles the four arguments into one ConnectionEditorParameters object. For example,
        /// EditConnection(c) sends Connection c, IsNew false, ShowSidebar true and
        /// ConnectionEditMode.Normal. The DialogResult from ActionManager comes back unchanged, so
        /// callers learn how the editor was closed.
        /// </summary>
        public DialogResult EditConnection(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode connectionEditmode = ConnectionEditMode.Normal)
        {
            return ActionManager.EditConnection(new ConnectionEditorParameters() { Connection = connection, IsNew = isNew, ShowSidebar = showSidebar, ConnectionEditMode = connectionEditmode });
        }

        public void EditMyPersonalCredentials()
        {
            throw new NotImplementedException();
        }

        public void EditMyPersonalPrivateKey()
        {
            ActionManager.EditMyPersonalPrivateKey();
        }

        public void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
        }

        public void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode)
        {
            throw new NotImplementedException();
        }

        public void ExecuteTypingMacro(Connection currentConnection, ExecuteMacroScriptMode mode, Connection connection = null)
        {
            throw new NotImplementedException();
        }

        public void ForgotRDMOPassword()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Both optional arguments are forwarded as given, so a call with no arguments sends
        /// licensesOnly false and licenseID null.
        /// </summary>
        public void ManageLicenses(bool licensesOnly = false, string licenseID = null)
        {
            ActionManager.ManageLicenses(licensesOnly, licenseID);
        }

        /// <summary>
        /// The ConnectionResult that ActionManager produces for the chosen open mode is returned
        /// unchanged.
        /// </summary>
        public ConnectionResult OpenConnection(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
            return ActionManager.OpenConnection(currentConnection, openConnectionMode);
        }

        /// <summary>
        /// Adds a fourth argument to ActionManager.OpenConnections that is always false. Callers of
        /// this interface cannot set it.
        /// </summary>
        public ConnectionResult OpenConnections(Connection[] currentConnections, OpenConnectionMode openConnectionMode, IConnectionSource source)
        {
            return ActionManager.OpenConnections(currentConnections, openConnectionMode, source, false);
        }

        public Connection ParentConnections(Connection parent, Connection[] connections, bool useParentCredentials, bool useInheritedVPN)
        {
            throw new NotImplementedException();
        }

        public void Reconnect(Connection connection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload, the one taking a RefreshConnectionsMode, forwards all five values to
        /// ActionManager in the same order.
        /// </summary>
        public void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            ActionManager.RefreshConnections(resetCache, resetUserInfo, goonline, changingRepository, mode);
        }

        public void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool force = false, bool complete = true, bool goonline = true)
        {
            throw new NotImplementedException();
        }

        public System.Threading.Tasks.Task RefreshConnections(bool forceRefresh, bool overlay)
        {
            throw new NotImplementedException();
        }

        public void RefreshDashboard()
        {
            ActionManager.RefreshDashboard();
        }

        public bool RegisterVersion()
        {
            throw new NotImplementedException();
        }

        public void RenameGroup(ITreeList treeList, string oldValue, string newValue, Guid ignoreID)
        {
            ActionManager.RenameGroup(oldValue, newValue, ignoreID);
        }

        /// <summary>
        /// The connection is handed to ActionManager.ResolvePasswords. Nothing is returned here, so
        /// any result is left on the connection or in ActionManager.
        /// </summary>
        public void ResolvePasswords(Connection connectionToResolve)
        {
            ActionManager.ResolvePasswords(connectionToResolve);
        }

        /// <summary>
        /// Returns whatever string ActionManager resolves for this value in the context of the
        /// given connection.
        /// </summary>
        public string ResolveSensitiveOrPassword(Connection connectionToResolve, string value)
        {
            return ActionManager.ResolveSensitiveOrPassword(connectionToResolve, value);
        }

        public bool SelectConnection(string connectionId)
        {
            throw new NotImplementedException();
        }

        public void SelectDataSource(Guid dataSourceId)
        {
            throw new NotImplementedException();
        }

        public void SwitchConnectionRepository(Connection currentConnection)
        {
            throw new NotImplementedException();
        }
        public Business.Entities.RepositoryEntity SelectRepository(Business.Entities.RepositoryEntity current)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The log text, file name and the two display flags are passed through unchanged.
        /// </summary>
        public void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            ActionManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        public Connection[] UnParentSubConnections(Connection[] connections)
        {
            throw new NotImplementedException();
        }

        public string ValidateGoogleDriveAccount(string username = "", string password = "")
        {
            throw new NotImplementedException();
        }

        public bool ViewBackupSubscription()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Forwards to ActionManager. Whether the password may be shown is checked by that code,
        /// not here; CanViewPassword is the separate query for it.
        /// </summary>
        public void ViewPassword(Connection currentConnection)
        {
            ActionManager.ViewPassword(currentConnection);
        }

        #endregion
    }
}
