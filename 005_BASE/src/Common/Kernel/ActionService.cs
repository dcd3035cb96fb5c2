/*
 * Forwards each static call to the IActionService that ServiceContainer resolves at that moment.
 * Arguments pass through unchanged and the service's result is returned, so the class keeps no
 * state. Instance is looked up again on every member access rather than cached.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Linq;
    using System.Windows.Forms;
    using System;

    // Static access to the registered IActionService (see ServiceContainer).
    public static class ActionService
    {
        /// <summary>
        /// Callers making several calls in a row can keep this reference instead of resolving once
        /// per call.
        /// </summary>
        public static IActionService Instance => ServiceContainer.Resolve<IActionService>();

        /// <summary>
        /// Connections defaults to null and is passed on as null; how that is read is up to the
        /// service.
        /// </summary>
        public static Connection BrowseCredentials(Connection[] connections = null) => Instance.BrowseCredentials(connections);

        public static bool CanViewPassword(Connection currentConnection) => Instance.CanViewPassword(currentConnection);

        public static void CheckInAutomaticallyOnClose(Connection connection) => Instance.CheckInAutomaticallyOnClose(connection);

        public static bool ChangeMasterKey() => Instance.ChangeMasterKey();

        public static void CheckOut(Connection connection) => Instance.CheckOut(connection);

        public static void CreateRDMOAccount() => Instance.CreateRDMOAccount();

        public static void DiagnoseOfflineCache(BaseConnectionDataSource baseConnectionDataSource) => Instance.DiagnoseOfflineCache(baseConnectionDataSource);

        /// <summary>
        /// Optional values are bound here: EditConnection(c) sends isNew false, showSidebar true
        /// and ConnectionEditMode.Full, whatever defaults the interface itself declares.
        /// </summary>
        public static DialogResult EditConnection(Connection connection, bool isNew = false, bool showSidebar = true, ConnectionEditMode editMode = ConnectionEditMode.Full) => Instance.EditConnection(connection, isNew, showSidebar, editMode);

        public static void EditMyPersonalPrivateKey() => Instance.EditMyPersonalPrivateKey();

        public static void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode) => Instance.ExecuteEntry(currentConnection, openConnectionMode);

        public static void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode) => Instance.ExecuteMacroScript(currentConnection, sessionTool, mode);

        /// <summary>
        /// Connection defaults to null and, unlike in ExecuteMacroScript, comes after the mode.
        /// </summary>
        public static void ExecuteTypingMacro(Connection currentConnection, ExecuteMacroScriptMode mode, Connection connection = null) => Instance.ExecuteTypingMacro(currentConnection, mode, connection);

        /// <summary>
        /// A bare RefreshConnections() asks for no cache or user-info reset, goonline true, no
        /// repository change and RefreshConnectionsMode.Normal.
        /// </summary>
        public static void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal) => Instance.RefreshConnections(resetCache, resetUserInfo, goonline, changingRepository, mode);

        public static bool RegisterVersion() => Instance.RegisterVersion();

        public static void ResolvePasswords(Connection connectionToResolve) => Instance.ResolvePasswords(connectionToResolve);

        public static bool SelectConnection(string connectionId) => Instance.SelectConnection(connectionId);

        public static Connection[] UnParentSubConnections(Connection[] connections) => Instance.UnParentSubConnections(connections);

        public static bool ViewBackupSubscription() => Instance.ViewBackupSubscription();
    }
}
