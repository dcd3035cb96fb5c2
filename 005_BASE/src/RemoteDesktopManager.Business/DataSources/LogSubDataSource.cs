/*
 * Supplies default, mostly do-nothing logging and history behavior that specific data sources
 * extend. The Is...Supported flags report which features a data source offers, and the getters
 * return empty or null results. The Log... methods skip work when offline or given null info, then
 * pass the info to an InsertLog overload, which is itself empty here. Several Log... methods are
 * not virtual, so for those a subclass gets real logging only by overriding InsertLog.
 */
using System;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
	/// Class containing generic logging implementation.
	/// </summary>
	public class LogSubDataSource : SubDataSource, ILogMessageManager
    {
        /// <summary>
        /// Feature flags default to off, except the two flag-as-closed options, which default to
        /// on; a data source overrides the flags for the features it implements.
        /// </summary>
        public virtual bool IsAdministrationLogSupported => false;

        public virtual bool IsCustomResurrectSupported => false;

        public virtual bool IsCustomRevertSupported => false;

        public virtual bool IsDeleteLogSupported => false;

        public virtual bool IsFlagAsClosedAutomaticallySupported => true;

        public virtual bool IsFlagAsClosedPermissionSupported => true;

        public virtual bool IsGetOpenedConnectionsFromAllVaultsSupported => false;

        public virtual bool IsRemoteProfilerSupported => false;

        public virtual bool IsServerLogSupported => false;

        public virtual bool IsSessionRecordingSupported => false;

        public virtual bool IsSupported => false;

        public virtual bool IsTicketNumberSupported => false;

        public virtual bool IsVersionHistoryDeleteSupported => false;

        public virtual bool IsVersionHistorySupported => false;

        /// <summary>
        /// Returns false to signal that no backup was made.
        /// </summary>
        public virtual bool BackupLogs(DeleteConnectionLogFilter filter, string backupPath)
        {
            return false;
        }

        public virtual bool DeleteEntryHistory(DateTime date)
        {
            return false;
        }

        public virtual void DeleteHistory()
        {
            return;
        }

        /// <summary>
        /// Returns false: nothing was deleted.
        /// </summary>
        public virtual bool DeleteHistory(DateTime date)
        {
            return false;
        }

        public virtual void DeleteHistory(DateTime date, Guid connectionID)
        {
            return;
        }

        public virtual void DeleteHistory(Guid connectionID)
        {
            return;
        }

        public virtual void DeleteHistory(Guid connectionID, int historyID, Guid historyUuid)
        {
            return;
        }

        public virtual bool DeleteLogs(DeleteConnectionLogFilter filter)
        {
            return false;
        }

        /// <summary>
        /// Routes through the DeleteHistory overloads, so a subclass that overrides DeleteHistory
        /// also changes this method.
        /// </summary>
        public virtual void EntriesDeleteHistory()
        {
            DeleteHistory();
        }

        public virtual void EntriesDeleteHistory(Guid connectionID)
        {
            DeleteHistory(connectionID);
        }

        /// <summary>
        /// Returns an empty array, whereas most other getters here return null; callers must handle
        /// both.
        /// </summary>
        public virtual ConnectionLogEntity[] GetAdministrationLog(LogAdministrationFilter filter)
        {
            return new ConnectionLogEntity[0];
        }

        /// <summary>
        /// Returns null rather than an empty array, so callers must check for null.
        /// </summary>
        public virtual ConnectionLastUsageEntity[] GetConnectionLastUsageLog()
        {
            return null;
        }

        /// <summary>
        /// Returns the shared empty array rather than null, like GetMachineNames and GetUserNames.
        /// </summary>
        public virtual string[] GetGroupNames()
        {
            return ArrayUtils.Empty;
        }

        /// <summary>
        /// Returns null in this base class, matching IsVersionHistorySupported being false.
        /// </summary>
        public virtual ConnectionHistoryEntity[] GetHistory(Guid connectionID)
        {
            return null;
        }

        public virtual string GetHistoryData(Guid connectionID, int historyID, Guid historyUuid)
        {
            return null;
        }

        public virtual ConnectionHistoryEntity[] GetHistoryDeleted()
        {
            return null;
        }

        public virtual ConnectionLogEntity[] GetLog(LogFilter filter)
        {
            return null;
        }

        public virtual LoginAttemptEntity[] GetLoginAttempt(LoginAttemptFilterEntity filter)
        {
            return null;
        }

        public virtual string[] GetMachineNames()
        {
            return ArrayUtils.Empty;
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionInfo(Guid connectionID)
        {
            return null;
        }

        public virtual ConnectionLogEntity[] GetOpenedConnections()
        {
            return null;
        }

        public virtual ConnectionLogEntity[] GetOpenedConnectionsAllVaults()
        {
            return null;
        }

        /// <summary>
        /// A new empty list is created on each call, so a caller that adds to it affects no one
        /// else.
        /// </summary>
        public virtual SortableBindingList<AttachmentItem> GetRecodings(Guid connectionLogID)
        {
            return new SortableBindingList<AttachmentItem>();
        }

        public virtual byte[] GetRecordingDocument(AttachmentItem attachmentItem)
        {
            return null;
        }

        public virtual SessionRecordingEpisodeEntity[] GetRecordingEpisodes(SessionRecordingFilter filter)
        {
            return null;
        }

        public virtual string[] GetRemoteProfilerLogs()
        {
            return null;
        }

        public virtual LogMessageEntity[] GetServerLogs(LogServerFilter filter)
        {
            return null;
        }

        public virtual string[] GetUserNames()
        {
            return ArrayUtils.Empty;
        }

        /// <summary>
        /// Offline mode and null info both skip logging silently; no error is raised.
        /// </summary>
        public virtual void LogAdministrationAudit(LogAdministrationAuditInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
            {
                return;
            }

            // Resolves to the LogAdministrationAuditInfo overload of InsertLog, which is empty
            // unless overridden.
            InsertLog(info);
        }

        public virtual void LogConnectionAdded(LogConnectionAddedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            // The action type is fixed for each method. All of these paths go to the InsertLog
            // overload that takes a LogConnectionInfo and a message.
            InsertLog(info, ConnectionLogMessage.Create);
        }
        
        public virtual void LogConnectionCheckedIn(LogConnectionCheckedInInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.CheckIn);
        }

        public virtual void LogConnectionCheckedOut(LogConnectionCheckedOutInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.CheckOut);
        }

        /// <summary>
        /// By default, closing a connection is not logged at all: unlike the other Log methods,
        /// there is no offline or null check and no InsertLog call.
        /// </summary>
        public virtual void LogConnectionClosed(LogConnectionClosedInfo log)
        {
            return;
        }

        public virtual void LogConnectionComment(LogConnectionCommentInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.CommentAdded);
        }

        public virtual void LogConnectionCopied(LogConnectionCopiedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.Copy);
        }

        public virtual void LogConnectionDeleted(LogConnectionDeletedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.Delete);
        }

        /// <summary>
        /// The caller chooses the message, so this one method covers the different kinds of edit.
        /// </summary>
        public virtual void LogConnectionEdited(LogConnectionEditedInfo info, ConnectionLogMessage connectionLogMessage)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, connectionLogMessage);
        }

        public virtual void LogConnectionExported(LogConnectionExportedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.Export);
        }

        /// <summary>
        /// Not virtual, so a subclass can change what is recorded here only through InsertLog.
        /// </summary>
        public void LogConnectionInformation(LogConnectionInformationInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.EntryAccessed);
        }

        /// <summary>
        /// The parameter type selects the dedicated LogConnectionOpenedInfo overload of InsertLog
        /// at compile time, rather than the message-based one.
        /// </summary>
        public void LogConnectionOpened(LogConnectionOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info);
        }
        
        public virtual void LogConnectionPasswordChanged(LogConnectionPasswordChangedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.PasswordChanged);
        }

        public virtual void LogConnectionPasswordHistoryCleared(LogConnectionPasswordHistoryClearedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.PasswordHistoryCleared);
        }

        public virtual void LogConnectionShortcutAdded(LogConnectionShortcutAddedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.ShortcutAdded);
        }

        public virtual void LogConnectionShortcutDeleted(LogConnectionShortcutDeletedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.ShortcutDeleted);
        }

        public void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.CredentialsSentToPlugin);
        }

        /// <summary>
        /// Uses its own InsertLog overload, with no message argument.
        /// </summary>
        public void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info);
        }

        public virtual void LogRemoteRecordingInterrupted(LogRemoteRecordingInterruptedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info, ConnectionLogMessage.SessionRecordingInterrupted);
        }

        public virtual void LogToServer(LogServerInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info);
        }

        /// <summary>
        /// VPN open and close events each have their own InsertLog overload and, like the
        /// opened-connection log, carry no message type.
        /// </summary>
        public void LogVPNClosed(LogVPNClosedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info);
        }

        public void LogVPNOpened(LogVPNOpenedInfo info)
        {
            if (OfflineManager.IsOffline || info == null)
                return;

            InsertLog(info);
        }

        public virtual void RevertEntry(ConnectionHistoryEntity connectionHistoryEntity)
        {
            return;
        }

        /// <summary>
        /// Returns 0, meaning that no entries were resurrected.
        /// </summary>
        public virtual int ResurrectEntries(ConnectionHistoryEntity[] connectionsEntities)
        {
            return 0;
        }

        /// <summary>
        /// Returns false: nothing is saved, matching IsSessionRecordingSupported being false.
        /// </summary>
        public virtual bool SaveRecording(SessionRecordingInfo item)
        {
            return false;
        }

        public virtual void UpdateLog(ConnectionLogEntity connectionLog)
        {
            return;
        }

        /// <summary>
        /// Sub-entries are logged under their parent's group. If FindParent finds a parent, its
        /// GroupMain is used; otherwise the connection's own GroupMain is used. A null connection
        /// gives an empty string.
        /// </summary>
        protected static string GetConnectionGroup(Connection connection)
        {
            if (connection == null)
                return String.Empty;

            Connection found = ConnectionManager.FindParent(connection);

            if (found != null)
                return found.GroupMain;
            return connection.GroupMain;
        }
        
        /// <summary>
        /// Builds a display name that includes the parent when there is one: a child named Console
        /// under a parent named Server01 becomes "Server01 - Console".
        /// </summary>
        protected static string GetConnectionName(Connection connection)
        {
            if (connection == null)
                return String.Empty;

            String connName = connection.NameExpanded;
            Connection found = ConnectionManager.FindParent(connection);
            if (found != null)
                connName = found.NameExpanded + " - " + connName;
            return connName;
        }

        /// <summary>
        /// Returns the security group as a string for database parameters. It returns DBNull.Value
        /// when the connection is null or the group is Guid.Empty, so an unset group maps to NULL
        /// rather than to an empty GUID.
        /// </summary>
        protected static object GetSecurityGroup(Connection connection)
        {
            if (connection == null)
                return DBNull.Value;

            object securityGroup = DBNull.Value;
            if (connection.SecurityGroup != Guid.Empty)
                securityGroup = connection.SecurityGroup.ToString();
            return securityGroup;
        }

        /// <summary>
        /// Same rule as GetSecurityGroup, but it boxes the Guid itself for a GUID-typed parameter
        /// instead of converting it to text.
        /// </summary>
        protected static object GetSecurityGroupAsDBGuid(Connection connection)
        {
            if (connection == null)
                return DBNull.Value;

            object securityGroup = DBNull.Value;
            if (connection.SecurityGroup != Guid.Empty)
                securityGroup = connection.SecurityGroup;
            return securityGroup;
        }

        /// <summary>
        /// Same rule for callers outside the database: null for a missing connection or an empty
        /// group.
        /// </summary>
        protected static Guid? GetSecurityGroupAsGuid(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.SecurityGroup != Guid.Empty)
                return connection.SecurityGroup;
            return null;
        }

        /// <summary>
        /// The InsertLog overloads are the extension points behind the Log methods. They do nothing
        /// here, so a data source that overrides none of them records no logs.
        /// </summary>
        protected virtual void InsertLog(LogMacroScriptToolExecutionInfo info)
        {
            return;
        }

        protected virtual void InsertLog(LogAdministrationAuditInfo info)
        {
            return;
        }

        /// <summary>
        /// Receives every connection event that comes with a ConnectionLogMessage, from added and
        /// deleted entries to password and shortcut changes.
        /// </summary>
        protected virtual void InsertLog(LogConnectionInfo info, ConnectionLogMessage connectionLogMessage)
        {
            return;
        }

        protected virtual void InsertLog(LogVPNClosedInfo info)
        {
            return;
        }

        protected virtual void InsertLog(LogVPNOpenedInfo info)
        {
            return;
        }

        protected virtual void InsertLog(LogConnectionOpenedInfo info)
        {
            return;
        }

        protected virtual void InsertLog(LogServerInfo info)
        {
            return;
        }
    }
}
