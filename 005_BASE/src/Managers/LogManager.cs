/*
 * Central static logging hub for connection activity, audit entries, and application error, info
 * and debug text. A connection event first writes a timestamped line to the connection log file
 * through WriteLocalLog when the LogConnection option is File. If CanLogInDataSource and
 * CanLogConnection allow it, an info object then goes to the current data source's Log, and many
 * methods switch to OfflineManager when offline or when that call throws. Error, info and
 * silent-error text goes to the log file, the local log store or both, as the LocalLogRecord
 * option selects. Initialize must be called to hook unhandled AppDomain exceptions.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.SpiceworksManagement;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class LogManager
    {
        /// <summary>
        /// Signature of the LogSilentRaised event; the handler receives the exception that is about
        /// to be written as a silent error.
        /// </summary>
        public delegate void LogSilentEventHandler(Exception ex);

        /// <summary>
        /// Callback shape accepted by InvokeLogMessage, which passes the text on only when a
        /// callback is actually supplied.
        /// </summary>
        public delegate void LogMessageDelegate(string info);

        /// <summary>
        /// Raised by the private LogSilentError(Exception, bool, bool) just before a silent error
        /// is written, and only when ErrorService did not already handle it. Subscribers run
        /// synchronously on the caller's thread, so an exception thrown by a subscriber propagates
        /// out of LogSilentError before the error text is written.
        /// </summary>
        public static event LogSilentEventHandler LogSilentRaised;

        #region Handle Exception

        /// <summary>
        /// Handles the action.
        /// </summary>
        /// <param name="action">The action.</param>
        public static void HandleAction(Action action)
        {
            // Any exception from the action is routed through HandleException and not rethrown, so
            // the caller carries on as if the action had returned normally.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void HandleException(Exception exception)
        {
            try
            {
                // A disposed-Icon ObjectDisposedException is treated as noise: it is only passed
                // to LogDebug, which writes nothing unless the APP debug level is on, and no
                // dialog is shown.
                if (exception is ObjectDisposedException && exception.Message.Contains("Object name: 'Icon'."))
                {
                    var error = exception.ToString();
                    // With DisableStackTrace on, only the exception message is kept instead of the
                    // full ToString text with type name and stack frames.
                    if (Kernel.OptionService.Options.DisableStackTrace == true)
                    {
                        error = exception.Message;
                    }
                    LogDebug(error);
                    return;
                }
                else if (exception is InvalidOperationException && exception.Message.Contains("Operation is not valid because it results in a reentrant call to the SetCurrentCellAddressCore function.")
                    || (exception.StackTrace.Contains("Daldevel") == false))// This check is added in case the exception is not in Daldevel Code
                {
                    // Because && binds tighter than ||, the condition reads as (reentrant
                    // SetCurrentCellAddressCore InvalidOperationException) OR (stack trace
                    // contains none of the namespace text being checked); either case returns
                    // without writing any log entry at all.
                    return;
                }
                else if (LogError(exception) == true) return;
                else if (OfflineManager.GoOfflineFromException()) return;

                // Reached only when LogError, which has already written the entry, reported the
                // exception as not handled by ErrorService and GoOfflineFromException declined it;
                // this is the only branch that shows an error dialog.
                Kernel.UIService.ShowErrorDetailMessage(exception);
            }
            catch (Exception ex)
            {
                // Any failure while handling is sent to the debug log, and a failure there is
                // swallowed, so HandleException itself never throws to its caller.
                try
                {
                    LogDebug(ex);
                }
                catch
                {
                }
            }
        }

        #region Spiceworks

        /// <summary>
        /// Runs once, on first use of LogManager, so the library event subscriptions below exist
        /// before any other member runs and are never added twice.
        /// </summary>
        static LogManager()
        {
            // Silent-log notifications from that manager are turned into silent errors here; see
            // OnSpiceworksLogSilent.
            SpiceworksManager.OnLogSilent += OnSpiceworksLogSilent;
            SpiceworksManager.OnApiError += OnSpiceworksApiError;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Each call adds another subscription, so calling Initialize more than once would log
            // every unhandled exception once per call.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
        }

        private static void OnSpiceworksApiError(object sender, SpiceworksManager.ApiEventArgs eventArgs)
        {
            
        }

        private static void OnSpiceworksLogSilent(object sender, SpiceworksManager.LogEventArgs eventArgs)
        {
            // Uses the public overload, which lets ErrorService handle the exception first and
            // allows the silent-error prompt.
            LogSilentError(eventArgs.Exception);
        }

        #endregion

        private static void ShowSilentErrorMessage(string message)
        {
            // Thin wrapper so the prompt text built in LogSilentError(string, bool) is displayed
            // through the UI service.
            Kernel.UIService.ShowSilentErrorMessage(message);
        }
        #endregion Handle Exception

        #region Database
        /// <summary>
        /// Gate shared by nearly every connection logging method: false when no data source is
        /// connected or its Log provider reports logging as unsupported.
        /// </summary>
        private static bool CanLogInDataSource
        {
            get
            {
                var dataSource = Kernel.ConnectionService.DataSource;
                // The null check comes first so a missing data source yields false instead of a
                // null dereference on Log.
                return dataSource != null && dataSource.Log.IsSupported;
            }
        }

        /// <summary>
        /// Backs up the connection logs.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="filter">The filter.</param>
        public static bool BackupConnectionLogs(BaseConnectionDataSource dataSource, DeleteConnectionLogFilter filter, string backupPath)
        {
            // Only administrators may back up logs; a missing data source or a non-administrator
            // gives false without touching the provider.
            if (dataSource == null || !SecurityManager.IsAdministrator)
            {
                return false;
            }

            try
            {
                // The result is whatever the provider's BackupLogs reports for the filter and
                // backup path.
                return dataSource.Log.BackupLogs(filter, backupPath);
            }
            catch (Exception ex)
            {
                // Failures are written as silent errors, letting ErrorService handle them first,
                // and reported to the caller as false rather than thrown.
                LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns false when there is no data source, the provider cannot delete logs, or the user
        /// is not an administrator; otherwise returns the provider's result.
        /// </summary>
        public static bool DeleteConnectionLogs(BaseConnectionDataSource dataSource, DeleteConnectionLogFilter filter)
        {
            if (dataSource == null || dataSource.Log.IsDeleteLogSupported == false || SecurityManager.IsAdministrator == false)
            {
                return false;
            }

            // Unlike BackupConnectionLogs there is no catch here, so a provider exception reaches
            // the caller.
            return dataSource.Log.DeleteLogs(filter);
        }

        /// <summary>
        /// Picks which stored start time to show for the grid's date mode and formats it with the
        /// original culture's date-time format.
        /// </summary>
        public static string FormatStartDateTime(ConnectionLogEntity connectionLog, ConnectionLogGridDateKind dateKind)
        {
            // ToString(IFormatProvider) on a DateTime uses that culture's general pattern, so the
            // text follows the culture saved in OriginalCultureInfo rather than the current UI
            // culture.
            var dateFormatInfo = Kernel.LocalizationService.OriginalCultureInfo.DateTimeFormat;
            DateTime? dateTimeStart = null;
            switch (dateKind)
            {
                case ConnectionLogGridDateKind.Local:
                    dateTimeStart = connectionLog.StartDateTime;
                    break;
                case ConnectionLogGridDateKind.Utc:
                    // Utc mode takes the UTC column and converts it to local time, so it can
                    // differ from the Local column if the two were recorded on machines in
                    // different zones.
                    dateTimeStart = connectionLog.StartDateTimeUTC.ConvertUtcToLocalTime();
                    break;
                case ConnectionLogGridDateKind.Original:
                    // Original mode shows the UTC value unconverted, e.g. 14:00 UTC stays 14:00
                    // even for a viewer at UTC-5.
                    dateTimeStart = connectionLog.StartDateTimeUTC;
                    break;
            }
            // An unrecognised date kind or a missing stored value leaves the nullable empty and
            // yields an empty string.
            return dateTimeStart.HasValue == true ? dateTimeStart.Value.ToString(dateFormatInfo) : string.Empty;
        }

        /// <summary>
        /// Produces the display text for one grid cell by reading the named property from the log
        /// row and special-casing the date and duration columns.
        /// </summary>
        public static string GetLogPropertyToString(ConnectionLogEntity row, string dataPropertyName, ConnectionLogGridDateKind dateKind)
        {
            var value = row.GetPropertyValue(dataPropertyName);

            // A null property value, for any column, becomes an empty cell.
            if (value == null)
            {
                return string.Empty;
            }

            // The four time-related columns use the entity's own formatting helpers instead of the
            // raw value's ToString.
            if (dataPropertyName == nameof(ConnectionLogEntity.StartDateTime) ||
                dataPropertyName == nameof(ConnectionLogEntity.EndDateTime) ||
                dataPropertyName == nameof(ConnectionLogEntity.ActiveTime) ||
                dataPropertyName == nameof(ConnectionLogEntity.Duration))
            {
                // Start and end times depend on the selected date kind; active time and duration
                // use the entity's precomputed text.
                if (dataPropertyName == nameof(ConnectionLogEntity.StartDateTime))
                {
                    return FormatStartDateTime(row, dateKind);
                }
                else if (dataPropertyName == nameof(ConnectionLogEntity.EndDateTime))
                {
                    return FormatEndDateTime(row, dateKind);

                }
                else if (dataPropertyName == nameof(ConnectionLogEntity.ActiveTime))
                {
                    return row.ActiveTimeText;
                }
                else if (dataPropertyName == nameof(ConnectionLogEntity.Duration))
                {
                    return row.DurationText;
                }
            }
            // Every other column is flattened to one line: "a\r\nb" becomes "a b"; only CR LF
            // pairs are replaced, so a lone "\n" stays in the text.
            return value.ToString().Replace("\r\n", " ");
        }

        /// <summary>
        /// Mirror of FormatStartDateTime for the end time, with the same three date kinds and the
        /// same empty-string result when no value is chosen.
        /// </summary>
        private static string FormatEndDateTime(ConnectionLogEntity connectionLog, ConnectionLogGridDateKind dateKind)
        {
            var dateFormatInfo = Kernel.LocalizationService.OriginalCultureInfo.DateTimeFormat;
            DateTime? dateTimeEnd = null;
            switch (dateKind)
            {
                case ConnectionLogGridDateKind.Local:
                    dateTimeEnd = connectionLog.EndDateTime;
                    break;
                case ConnectionLogGridDateKind.Utc:
                    dateTimeEnd = connectionLog.EndDateTimeUTC.ConvertUtcToLocalTime();
                    break;
                case ConnectionLogGridDateKind.Original:
                    dateTimeEnd = connectionLog.EndDateTimeUTC;
                    break;
            }
            return dateTimeEnd.HasValue == true ? dateTimeEnd.Value.ToString(dateFormatInfo) : string.Empty;
        }

        #endregion

        /// <summary>
        /// Lets callers pass an optional logging callback; a null callback makes this a no-op.
        /// </summary>
        public static void InvokeLogMessage(string info, LogMessageDelegate log)
        {
            if (log == null)
            {
                return;
            }

            log(info);
        }

        /// <summary>
        /// The four attachment methods differ only in the ConnectionLogMessage passed to
        /// LogAttachmentMessage, which writes both the local line and the data source entry.
        /// </summary>
        public static void LogAttachmentAdded(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentAdded, connection, attachmentName);
        }

        public static void LogAttachmentDeleted(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentDeleted, connection, attachmentName);
        }

        public static void LogAttachmentDocumentUpdated(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentDocumentUpdated, connection, attachmentName);
        }

        public static void LogAttachmentEdited(Connection connection, string attachmentName)
        {
            LogAttachmentMessage(ConnectionLogMessage.AttachmentEdited, connection, attachmentName);
        }

        /// <summary>
        /// Adds a local line and a data source entry for a new connection; a null connection is
        /// ignored.
        /// </summary>
        public static void LogConnectionAdded(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // The connection itself is formatted here, so its ToString supplies the name rather
            // than NameExpanded as in most other methods.
            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_AddConnection, connection, GetTypeName(connection)));

            if (connection.ConnectionType == ConnectionType.Group)
            {
                // When a group is created, the current stack trace goes to the debug log, written
                // only if the APP debug level is on.
                LogDebug("Creating Root" + Environment.NewLine + Environment.StackTrace);
            }

            // Data source logging is skipped when no supported log provider exists or the
            // connection is dynamic, or private while private vault logs are excluded.
            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // Each entry carries the current data source ID and the connection's repository ID
            // alongside the connection.
            Kernel.ConnectionService.DataSource.Log.LogConnectionAdded(new LogConnectionAddedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionCheckedIn(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Check-in and the similar methods below have no offline fallback, so a data source
            // exception propagates to the caller.
            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_Checkin, connection, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionCheckedIn(new LogConnectionCheckedInInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionCheckedOut(Connection connection, string comment, DateTime? expirationDate)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_Checkout, connection, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // The comment typed at check-out is stored as the entry's prompt.
            var loggedConnection = new LogConnectionCheckedOutInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID);
            loggedConnection.Prompt = comment;
            if (expirationDate.HasValue)
            {
                // The expiration is stored as UTC and its local equivalent is derived with
                // ToLocalTime, which treats a value of unspecified kind as UTC.
                loggedConnection.EndDateTimeUtc = expirationDate;
                loggedConnection.EndDateTime = expirationDate.Value.ToLocalTime();
            }
            Kernel.ConnectionService.DataSource.Log.LogConnectionCheckedOut(loggedConnection);
        }

        /// <summary>
        /// Logs a session close; forceLog bypasses the jump routing so the close is written to the
        /// data source directly.
        /// </summary>
        public static void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo, bool forceLog = false)
        {
            // The info object itself is dereferenced here, so it must not be null even though its
            // Connection may be.
            var connection = logConnectionClosedInfo.Connection;

            if (connection != null)
            {
                // The local line is written only when a connection is attached; a connection-less
                // close goes straight to the data source checks.
                WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_Disconnected, connection.NameExpanded, GetTypeName(connection)));
                // For a connection run through a jump, when the application supports jumps and
                // forceLog is false, the close is packaged into a JumpMessage and sent over a
                // virtual channel instead of being written to the data source.
                if (forceLog == false && connection.JumpCommand.IsJump == true && Kernel.ApplicationService.Descriptor.JumpSupported == true)
                {
                    var jumpMessage = new JumpMessage()
                    {
                        Type = JumpMessageType.LogInfo,
                        LogInfo = logConnectionClosedInfo.ToJumpMessageLogInformation(),
                        JumpID = connection.JumpCommand.ID.ToGuid(),
                        LocalDateTimeUtc = connection.JumpCommand.LocalDateTimeUtc,
                        ServerUtcDateTime = DateTime.UtcNow
                    };
                    // Returning right after sending means the data source receives nothing from
                    // this call on the jump path.
                    VirtualChannelManager.SendMessage("RDMLog", jumpMessage);
                    return;
                }
            }

            // CanLogConnection returns true for a null connection, so a close without a connection
            // object can still reach the data source.
            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }


            // The entry goes to the data source whose ID is stored in the info object, not
            // necessarily the current one; if it can no longer be found, nothing is written.
            var dataSource = Kernel.DataSourceService.FindDataSource(new Guid(logConnectionClosedInfo.DataSourceID));
            if (dataSource != null)
            {
                try
                {
                    // While offline the close is queued with OfflineManager instead of the data
                    // source.
                    if (OfflineManager.IsOffline == true)
                    {
                        OfflineManager.LogConnectionClosed(logConnectionClosedInfo);
                    }
                    else
                    {
                        dataSource.Log.LogConnectionClosed(logConnectionClosedInfo);
                    }
                }
                catch
                {
                    // If the data source call throws, the close is handed to OfflineManager so it
                    // is not lost.
                    OfflineManager.LogConnectionClosed(logConnectionClosedInfo);
                }
            }
        }

        /// <summary>
        /// Closes an open log entry by its ID, looking it up in the current data source's open
        /// entries; with no match nothing happens.
        /// </summary>
        public static void LogConnectionClosedManual(Guid connectionLogID)
        {
            var opened = Kernel.DataSourceService.DataSource.Log.GetOpenedConnectionInfo(connectionLogID);

            if (opened != null && opened.Length > 0)
            {
                // Only the first returned entry is closed.
                LogConnectionClosedManual(opened[0]);
            }
        }

        public static void LogConnectionClosedManual(ConnectionLogEntity connectionLog)
        {
            // Entries without a ConnectionID cannot be matched to a connection and are ignored.
            if (connectionLog == null || connectionLog.ConnectionID.HasValue == false)
            {
                return;
            }

            var id = connectionLog.ConnectionID.ToString();
            var connection = Kernel.ConnectionService.FindConnection(id);

            LogConnectionClosedInfo closedInfo;
            // If the connection no longer exists, the close is built with null repository and
            // connection, so the jump branch and local line in LogConnectionClosed are skipped.
            if (connection == null)
            {
                closedInfo = new LogConnectionClosedInfo(connectionLog.ID.ToString(), Kernel.ConnectionService.DataSource.ID.ToString(), null, null, null, false);
            }
            else
            {
                closedInfo = new LogConnectionClosedInfo(connectionLog.ID.ToString(), Kernel.ConnectionService.DataSource.ID.ToString(), connection.RepositoryID, connection, null, false);
            }

            // Marks the close as manual so it can be told apart from one produced by a session
            // ending.
            closedInfo.CloseMode = LogConnectionClosedMode.Manual;

            // forceLog is left false, so a manual close on a jump connection is still sent through
            // the virtual channel.
            LogConnectionClosed(closedInfo);
        }

        public static void LogConnectionCopied(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Copies include the connection's GroupMain in brackets, e.g. "... 'Server1' (RDP)
            // [Servers]".
            WriteLocalLog(String.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ConnectionCopied, connection, GetTypeName(connection), connection.GroupMain));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionCopied(new LogConnectionCopiedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionDeleted(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Deletion writes NameExpanded rather than the connection's ToString.
            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_DeleteConnection, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionDeleted(new LogConnectionDeletedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// Edits reach the provider through LogConnectionEdited with EditConnection; several other
        /// methods reuse that provider call with a different message value.
        /// </summary>
        public static void LogConnectionEdited(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_EditConnection, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // The message value tells the provider what kind of change this entry describes.
            Kernel.ConnectionService.DataSource.Log.LogConnectionEdited(new LogConnectionEditedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID), ConnectionLogMessage.EditConnection);
        }

        public static void LogConnectionExported(Connection connection, LogConnectionExportedFormat format)
        {
            if (connection == null)
            {
                return;
            }

            // Export lines include the group in brackets, and the export format travels with the
            // data source entry.
            WriteLocalLog(String.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ExportedConnection, connection, GetTypeName(connection), connection.GroupMain));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionExported(new LogConnectionExportedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, format));
        }

        /// <summary>
        /// Records a data-source-level audit entry for a history version reset; like the other
        /// audit methods it expects a current data source, since it dereferences one without
        /// CanLogInDataSource.
        /// </summary>
        public static void LogConnectionHistoryVersionReset()
        {
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.FixIt,
                "Fix It",
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// handleException is copied onto the info object so the provider can decide whether to
        /// handle its own failures.
        /// </summary>
        public static void LogConnectionInformation(Connection connection, string message, bool handleException = true)
        {
            if (connection == null)
            {
                return;
            }

            // The free-form message is appended after a colon in the local line, e.g. "Info -
            // 'Server1': text".
            WriteLocalLog(String.Format("{0} - '{1}': {2}", BusinessResources.ConnectionLogMessage_Info, connection.NameExpanded, message));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // Offline or on a data source exception, the message goes to OfflineManager as
            // connection, data source ID and text, not as the info object.
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogConnectionInformation(connection, Kernel.DataSourceService.DataSourceID, message);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogConnectionInformation(new LogConnectionInformationInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, message) { HandleException = handleException });
                }
            }
            catch
            {
                OfflineManager.LogConnectionInformation(connection, Kernel.DataSourceService.DataSourceID, message);
            }
        }

        /// <summary>
        /// Records that credentials were handed to a plug-in, locally, in the debug log when its
        /// level is on, and in the data source.
        /// </summary>
        public static void LogCredentialsSentToPlugin(Connection connection, bool handleException = true)
        {
            if (connection == null)
            {
                return;
            }
            var message = string.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_CredentialsSentToPlugin, connection.NameExpanded, GetTypeName(connection));

            WriteLocalLog(message);

            // The extra debug entry is written only at the AppCredentialPluginF9 debug level and
            // reuses the exact local message.
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.AppCredentialPluginF9))
            {
                LogDebug(message, DebugLevel.AppCredentialPluginF9);
            }

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            var logCredentialsSentToPluginInfo = new LogCredentialsSentToPluginInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID);
            // The flag is set before the try so the same object, with the same flag, is used by
            // the online call and by the offline fallback.
            logCredentialsSentToPluginInfo.HandleException = handleException;
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogCredentialsSentToPlugin(logCredentialsSentToPluginInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogCredentialsSentToPlugin(logCredentialsSentToPluginInfo);
                }
            }
            catch
            {
                OfflineManager.LogCredentialsSentToPlugin(logCredentialsSentToPluginInfo);
            }
        }

        /// <summary>
        /// Logs a session open with the same jump routing, forceLog bypass and offline fallback as
        /// LogConnectionClosed.
        /// </summary>
        public static void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo, bool forceLog = false)
        {
            var connection = logConnectionOpenedInfo.Connection;

            if (connection != null)
            {
                WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_Connecting, connection.NameExpanded, GetTypeName(connection)));

                // On the jump path the open is sent as a JumpMessage carrying the jump's local UTC
                // time and the current UTC time, and nothing is written to the data source.
                if (forceLog == false && connection.JumpCommand.IsJump == true && Kernel.ApplicationService.Descriptor.JumpSupported == true)
                {
                    var jumpMessage = new JumpMessage()
                    {
                        Type = JumpMessageType.LogInfo,
                        LogInfo = logConnectionOpenedInfo.ToJumpMessageLogInformation(),
                        JumpID = connection.JumpCommand.ID.ToGuid(),
                        LocalDateTimeUtc = connection.JumpCommand.LocalDateTimeUtc,
                        ServerUtcDateTime = DateTime.UtcNow
                    };
                    VirtualChannelManager.SendMessage("RDMLog", jumpMessage);
                    return;
                }
            }

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
               return;
            }

            // Unlike the close path there is no data source lookup; the entry always goes to the
            // current connection service data source.
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogConnectionOpened(logConnectionOpenedInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogConnectionOpened(logConnectionOpenedInfo);
                }
            }
            catch
            {
                OfflineManager.LogConnectionOpened(logConnectionOpenedInfo);
            }
        }

        /// <summary>
        /// Password changes, password history clears, permission changes and property views follow
        /// the same local-then-data-source pattern.
        /// </summary>
        public static void LogConnectionPasswordChanged(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PasswordChanged, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionPasswordChanged(new LogConnectionPasswordChangedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionPasswordHistoryCleared(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PasswordHistoryCleared, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionPasswordHistoryCleared(new LogConnectionPasswordHistoryClearedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionPermissionsChanged(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_PermissionChanged, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // Permission changes are stored through the edit call with the PermissionChanged
            // message, not a dedicated provider method.
            Kernel.ConnectionService.DataSource.Log.LogConnectionEdited(new LogConnectionPermissionsChangedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID), ConnectionLogMessage.PermissionChanged);
        }

        public static void LogConnectionPropertiesViewed(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_ConnectionViewed, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // A property view is recorded through the edit call, tagged
            // ConnectionPropertiesViewed.
            Kernel.ConnectionService.DataSource.Log.LogConnectionEdited(new LogConnectionPropertiesViewedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID), ConnectionLogMessage.ConnectionPropertiesViewed);
        }

        public static void LogConnectionShortcutAdded(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Shortcut lines include the main group in brackets, so the same connection shown in
            // two groups can be told apart.
            WriteLocalLog(String.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ShortcutAdded, connection, GetTypeName(connection), connection.GroupMain));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionShortcutAdded(new LogConnectionShortcutAddedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        public static void LogConnectionShortcutDeleted(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2}) [{3}]", BusinessResources.ConnectionLogMessage_ShortcutDeleted, connection.NameExpanded, GetTypeName(connection), connection.GroupMain));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            Kernel.ConnectionService.DataSource.Log.LogConnectionShortcutDeleted(new LogConnectionShortcutDeletedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// Records a view of a connection as an open-style entry that cannot be closed, then
        /// possibly a second entry for the connection that supplies its credentials.
        /// </summary>
        public static void LogConnectionViewed(Connection connection, string message, OpenSessionComment prompt, ConnectionLogMessage connectionLogMessage)
        {
            if (connection == null)
            {
                return;
            }

            // The action text comes from the localized name of the ConnectionLogMessage passed in.
            WriteLocalLog(String.Format("{0} - '{1}' ({2})", Kernel.LocalizationService.GetEnumText(connectionLogMessage), connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            var repositoryID = connection.RepositoryID;

            // A missing prompt gives empty comment and ticket values rather than nulls.
            var comment = prompt != null ? prompt.Comment : String.Empty;
            var ticket = prompt != null ? prompt.TicketNumber : String.Empty;

            // SupportClose = false and a fresh Guid make this a one-off entry with no matching
            // close.
            var loggedConnection = new LogConnectionOpenedInfo(connection, Kernel.DataSourceService.DataSourceID, repositoryID, message, String.Empty, Guid.NewGuid(), "") { SupportClose = false, ConnectionLogMessage = connectionLogMessage, Prompt = comment, TicketNumber = ticket };

            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogConnectionOpened(loggedConnection);
                    // When offline the method returns here, so the credential connection below is
                    // not logged; after an online write, or a failed one sent to OfflineManager,
                    // it continues.
                    return;
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogConnectionOpened(loggedConnection);
                }
            }
            catch
            {
                OfflineManager.LogConnectionOpened(loggedConnection);
            }

            // The credential source can come from a linked connection ID or a private vault search
            // string.
            Connection overrideCredentialConnection = null;

            if (!string.IsNullOrEmpty(connection.CredentialConnectionID))
            {
                overrideCredentialConnection = Kernel.ConnectionService.FindConnection(connection.CredentialConnectionID);
            }

            // If both are set, the private vault lookup runs second and its result replaces the
            // linked connection.
            if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString))
            {
                var searchResult =
                    Kernel.PrivateConnectionService.FindConnectionIDByName(
                        connection.CredentialPrivateVaultSearchString, ConnectionType.VaultAccount);
                overrideCredentialConnection =
                    Kernel.PrivateConnectionService.FindConnection(searchResult.GetConnectionID(false));
            }


            // A second entry is written only when the viewed connection is not itself a vault
            // account and the credential connection has OpenCommentPrompt on in its events.
            if (connection.ConnectionType != ConnectionType.VaultAccount && overrideCredentialConnection != null && overrideCredentialConnection.Events.OpenCommentPrompt)
            {
                // The second entry reuses the first one's message, user name, comment, ticket and
                // the viewed connection's repository ID, but gets its own Guid and keeps the
                // default close and message settings.
                var loggedConnection2 = new LogConnectionOpenedInfo(overrideCredentialConnection, Kernel.DataSourceService.DataSourceID, repositoryID, loggedConnection.Message, loggedConnection.ConnectionUserName, Guid.NewGuid(), "") { Prompt = comment, TicketNumber = ticket };

                try
                {
                    if (OfflineManager.IsOffline == true)
                    {
                        OfflineManager.LogConnectionOpened(loggedConnection2);
                    }
                    else
                    {
                        Kernel.ConnectionService.DataSource.Log.LogConnectionOpened(loggedConnection2);
                    }
                }
                catch
                {
                    OfflineManager.LogConnectionOpened(loggedConnection2);
                }
            }
        }

        public static void LogPwnedCheckFailed(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // The same timed-out text feeds the local line, the PwnedPassword debug log and, as
            // the message, the data source entry.
            string detail = String.Format("{0} - '{1}' ({2})", BusinessResources.LogMessage_PwnedPasswordCheckTimedOut, connection.NameExpanded, GetTypeName(connection));
            WriteLocalLog(detail);
            
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.PwnedPassword))
            {
                LogDebug(detail, DebugLevel.PwnedPassword);
            }

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }
            
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogConnectionInformation(connection, Kernel.DataSourceService.DataSourceID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut);
                }
                else
                {
                    // Always sets HandleException to true, unlike LogConnectionInformation, which
                    // lets the caller choose.
                    Kernel.ConnectionService.DataSource.Log.LogConnectionInformation(new LogConnectionInformationInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut) { HandleException = true });
                }
            }
            catch
            {
                OfflineManager.LogConnectionInformation(connection, Kernel.DataSourceService.DataSourceID, BusinessResources.LogMessage_PwnedPasswordCheckTimedOut);
            }
        }

        public static void LogRemoteRecordingInterrupted(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_RecordingInterrupted, connection, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            var logRemoteRecordingInterruptedInfo = new LogRemoteRecordingInterruptedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID);
            // No offline fallback here, so a data source failure propagates.
            Kernel.ConnectionService.DataSource.Log.LogRemoteRecordingInterrupted(logRemoteRecordingInterruptedInfo);
        }

        /// <summary>
        /// Writes debug text to the debug file when the level is enabled or force is set, and also
        /// feeds the profiler viewer when it is visible.
        /// </summary>
        public static void LogDebug(string text, DebugLevel level = DebugLevel.APP, bool force = false)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(level) || force)
            {
                // Line shape: "[date time]DEBUG text" followed by CR LF.
                var errorEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + "]DEBUG " + text + "\r\n";
                WriteToFile(Kernel.FileService.LogDebugFileName, errorEnd);
                // The visible profiler viewer also receives the text as a debug entry, but only
                // inside the enabled branch.
                if (Kernel.ProfileService.Viewer != null && Kernel.ProfileService.Viewer.Visible == true)
                {
                    Kernel.ProfileService.Viewer.LogDebug(text);
                }
            }

            // This block runs whether or not the level is enabled in options, so profiler text
            // shows in a visible viewer even with file debug logging off.
            if (Kernel.ProfileService.Viewer != null && Kernel.ProfileService.Viewer.Visible == true)
            {
                if (level == DebugLevel.SQL)
                {
                    // SQL text reaches the profiler only at ProfilerLevel.ALL, while PROFILER text
                    // is always forwarded.
                    if (Kernel.ProfileService.IsProfilerLevel(ProfilerLevel.ALL))
                    {
                        Kernel.ProfileService.Viewer.LogProfiler(text);
                    }
                }
                else if (level == DebugLevel.PROFILER)
                {
                    Kernel.ProfileService.Viewer.LogProfiler(text);
                }
            }
        }

        /// <summary>
        /// Turns an exception into a silent error only when the APP debug level or the profiler is
        /// on; otherwise nothing is written and false is returned.
        /// </summary>
        public static bool LogDebug(Exception exception, bool handleError = false, bool showPrompt = true)
        {
            // handleError defaults to false here, so ErrorService is not consulted unless the
            // caller asks.
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.APP) || Kernel.ProfileService.IsEnabled)
            {
                return LogSilentError(exception, handleError, showPrompt);
            }
            else if (Kernel.SystemService.IsDevelopmentComputer)
            {
                // On a development computer with debug logging off the exception is written only
                // to the console.
                Console.WriteLine(exception.ToString());
            }
            return false;
        }

        /// <summary>
        /// Logs without ErrorService handling and without the silent-error prompt.
        /// </summary>
        public static bool LogDebugErrorWithoutErrorHandling(Exception e)
        {
            return LogDebug(e, false, false);
        }

        public static void LogDocumentUpdated(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(String.Format("{0} - '{1}' ({2})", BusinessResources.ConnectionLogMessage_DocumentUpdated, connection.NameExpanded, GetTypeName(connection)));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            // Document updates are recorded through the edit call with DocumentUpdated.
            Kernel.ConnectionService.DataSource.Log.LogConnectionEdited(new LogConnectionDocumentUpdatedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID), ConnectionLogMessage.DocumentUpdated);
        }

        /// <summary>
        /// Writes an exception to the error log and returns true when it counts as handled, which
        /// makes HandleException stop before the dialog.
        /// </summary>
        public static bool LogError(Exception e)
        {
            // A null exception is reported as handled so callers take no further action.
            if (e == null)
            {
                return true;
            }

            // Starts from the full ToString text, type, message and stack, followed by a blank
            // line.
            var errorEnd = new StringBuilder(e.ToString());
            errorEnd.AppendLine();

            // For SQL Server errors each SqlError is appended with an eight-space indent: a banner
            // line, its message, and the procedure name when present.
            var exception = e as SqlException;
            var indentFillChar = new string(' ', 8);
            if (exception != null)
            {
                var asterisk = new string('*', 30);
                // SqlException.Errors can hold several entries, e.g. a constraint violation
                // followed by a statement-terminated notice, and each one gets its own block.
                foreach (SqlError error in exception.Errors)
                {
                    errorEnd.AppendFormat("{0}{1}   SqlError   {1}", indentFillChar, asterisk);
                    errorEnd.AppendLine();
                    errorEnd.AppendFormat("{0}Message:{1}", indentFillChar, error.Message);
                    errorEnd.AppendLine();
                    if (!string.IsNullOrEmpty(error.Procedure))
                    {
                        errorEnd.AppendFormat("{0}Procedure:{1}", indentFillChar, error.Procedure);
                        errorEnd.AppendLine();
                    }
                }
            }

            var transform = errorEnd.ToString();

            // DisableStackTrace replaces the whole text, SqlError details included, with just the
            // message.
            if (Kernel.OptionService.Options.DisableStackTrace == true)
            {
                transform = e.Message;
            }

            // User-cancelled connections, as ErrorService.IsException detects them, are not
            // written to the log but are still passed to HandleError.
            if (!Kernel.ErrorService.IsException<UserCancelConnectionException>(e))
            {
                LogError(transform);
            }

            // The result depends only on ErrorService; writing the entry does not affect it.
            if (Kernel.ErrorService.HandleError(e) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes an error line to the log file, the local log store or both, as LocalLogRecord
        /// selects; empty or null text is ignored.
        /// </summary>
        public static void LogError(string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                return;
            }

            string tmpBit = string.Empty;

            // On a 64-bit application the running architecture bit count is added after the
            // version in the header.
            if (Kernel.ApplicationService.Is64Bit == true)
            {
                tmpBit = " " + Kernel.SystemService.RunningArchitectureBit;
            }

            // Line shape: "[date time - version bits]ERROR text" followed by CR LF.
            var errorEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + " - " + Kernel.ApplicationService.Version + tmpBit + "]ERROR " + error + "\r\n";

            try
            {
                // LocalLogRecord File and FileAndDatabase write the file; FileAndDatabase and
                // Database insert into the local log store.
                if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.File || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase)
                {
                    WriteToFile(Kernel.FileService.LogFileName, errorEnd);
                }

                if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.Database)
                {
                    LocalLogManager.InsertLog(LocalLogType.Error, error);
                }
            }
            catch (Exception ex)
            {
                // WriteToFile swallows its own errors, so this catch covers the store insert and
                // option access; failures surface only as a dialog on a development computer.
                if (Kernel.SystemService.IsDevelopmentComputer)
                {
                    Kernel.UIService.ShowErrorMessage(ex.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Formats with string.Format before writing, e.g. ("{0} of {1}", 2, 5) gives "2 of 5";
        /// placeholders that do not match the arguments throw FormatException.
        /// </summary>
        public static void LogInfo(string message, params object[] args)
        {
            LogInfo(string.Format(message, args));
        }
        /// <summary>
        /// Same routing as LogError(string) with an INFO header and no version, but no catch, so a
        /// local store failure reaches the caller.
        /// </summary>
        public static void LogInfo(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            var infoEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + "]INFO " + message + "\r\n";

            if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.File || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase)
            {
                WriteToFile(Kernel.FileService.LogFileName, infoEnd);
            }

            if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.Database)
            {
                LocalLogManager.InsertLog(LocalLogType.Info, message);
            }
        }

        /// <summary>
        /// Audit entry for a documents export, with an empty name and the localized description.
        /// </summary>
        public static void LogExportedDocuments()
        {
            string desc = BusinessResources.ConnectionLogMessage_ExportedDocuments;
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.ExportedDocuments,
                string.Empty,
                desc);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Group audit entries use the group name as the entry's name; a null group is ignored.
        /// </summary>
        public static void LogGroupAdded(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.AddGroup,
                groupInfo.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogGroupDeleted(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.DeleteGroup,
                groupInfo.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogGroupEdited(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.EditGroup,
                groupInfo.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Writes the text of the last Win32 error to the debug log at the given level.
        /// </summary>
        public static void LogLastWin32Exception(DebugLevel level = DebugLevel.APP)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(level))
            {
                // The parameterless Win32Exception reads the last Win32 error code, so this must
                // run right after the failing native call, before another call can overwrite it.
                LogDebug((new System.ComponentModel.Win32Exception()).Message, level);
            }
        }

        /// <summary>
        /// License audits go through LogLicense, which records the serial and skips writing on the
        /// IsDVLSConsole application.
        /// </summary>
        public static void LogLicenseAdded(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.AddLicense);
        }

        public static void LogLicenseDeleted(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.DeleteLicense);
        }

        public static void LogLicenseEdited(DataSourceLicense license)
        {
            LogLicense(license, ConnectionLogMessage.EditLicense);
        }

        /// <summary>
        /// Logs a macro, script or tool run against a connection; both the target and the script
        /// connection are required.
        /// </summary>
        public static void LogMacroScriptToolExecution(Connection connection, Connection scriptConnection, bool viaAgent = false)
        {
            if (connection == null)
            {
                return;
            }

            if (scriptConnection == null)
            {
                return;
            }

            // viaAgent selects the resource text that mentions the agent; either way the script
            // connection's name fills the placeholder.
            var message = String.Format(viaAgent ? BusinessResources.LogMessage_MacroScriptToolXExecutedViaRDMAgent : BusinessResources.LogMessage_MacroScriptToolXExecuted,
                    scriptConnection.NameExpanded);

            // The local line names the target, e.g. "<executed text> on Server1".
            WriteLocalLog(string.Format("{0} on {1}", message, connection.NameFormatted));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }
            
            // The data source entry has no comment and is written through the overload that
            // handles offline mode.
            var logMacroScriptToolExecutionInfo = new LogMacroScriptToolExecutionInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, message, null);
            LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
        }

        /// <summary>
        /// Sends a prepared execution entry online, or to OfflineManager when offline or when the
        /// online call throws; a null entry is ignored.
        /// </summary>
        public static void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo)
        {
            if (logMacroScriptToolExecutionInfo == null)
            {
                return;
            }

            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
                }
            }
            catch
            {
                OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
            }
        }

        /// <summary>
        /// Variant for callers that provide their own message and comment text instead of the
        /// script connection.
        /// </summary>
        public static void LogMacroScriptToolExecution(Connection connection, string message, string comment)
        {
            if (connection == null)
            {
                return;
            }

            WriteLocalLog(string.Format("{0} '{1}' : {2}", BusinessResources.ConnectionLogMessage_MacroScriptTool, connection.NameFormatted, message));

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }
            var logMacroScriptToolExecutionInfo = new LogMacroScriptToolExecutionInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, message, comment);
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
                }
            }
            catch
            {
                OfflineManager.LogMacroScriptToolExecution(logMacroScriptToolExecutionInfo);
            }
        }

        /// <summary>
        /// Report opens are audited with the report name formatted into the message; the descriptor
        /// is not checked for null.
        /// </summary>
        public static void LogReportOpened(ReportDescriptor descriptor)
        {
            var message = string.Format(BusinessResources.LogMessage_ReportOpenedX, descriptor.Name);

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.ReportOpen,
                string.Empty,
                message);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Repository audits use LogRepository, which records the repository name.
        /// </summary>
        public static void LogRepositoryAdded(RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.AddRepository);
        }

        public static void LogRepositoryDeleted(RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.DeleteRepository);
        }

        public static void LogRepositoryEdited(RepositoryEntity repository)
        {
            LogRepository(repository, ConnectionLogMessage.EditRepository);
        }

        /// <summary>
        /// Role audits record the role's security name; a null role is ignored.
        /// </summary>
        public static void LogRoleAdded(RoleEntity role)
        {
            if (role == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.AddRole,
                role.UserSecurity.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogRoleDeleted(RoleEntity role)
        {
            if (role == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.DeleteRole,
                role.UserSecurity.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogRoleEdited(RoleEntity role)
        {
            if (role == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.EditRole,
                role.UserSecurity.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Public form: lets ErrorService handle the exception first and allows the prompt; returns
        /// true only when ErrorService handled it.
        /// </summary>
        public static bool LogSilentError(Exception e)
        {
            return LogSilentError(e, true, true);
        }

        /// <summary>
        /// Writes a silent error and, only in diagnostic settings, shows it to the user.
        /// </summary>
        public static void LogSilentError(string message, bool showPrompt = true)
        {
            // The profiler receives the text before the empty check, so even an empty message is
            // sent to it.
            Kernel.ProfileService.LogDebug("Silent: " + message);

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // Line shape: "[date time]ERROR SILENT text" followed by CR LF.
            var errorEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + "]ERROR SILENT " + message + "\r\n";

            if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.File || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase)
            {
                WriteToFile(Kernel.FileService.LogFileName, errorEnd);
            }

            if (Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.FileAndDatabase || Kernel.OptionService.Options.LocalLogRecord == LocalLogRecordType.Database)
            {
                LocalLogManager.InsertLog(LocalLogType.SilentError, message);
            }

            // With the profiler on and the SQLException debug level off, the method stops after
            // writing, with no prompt.
            if (Kernel.ProfileService.IsEnabled && (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.SQLException) == false))
            {
                return;
            }

            // The prompt needs the SQLException debug level or a development computer, and
            // showPrompt true.
            if ((Kernel.OptionService.Options.IsDebugLevel(DebugLevel.SQLException) || Kernel.SystemService.IsDevelopmentComputer) && showPrompt == true)
            {
                ShowSilentErrorMessage(MsgResources.LogErrorSilent + message);
            }
        }

        /// <summary>
        /// Calls the private overload with handleError false, so ErrorService is skipped but the
        /// prompt remains allowed.
        /// </summary>
        public static bool LogSilentErrorWithoutErrorHandling(Exception e)
        {
            return LogSilentError(e, false);
        }

        /// <summary>
        /// The four temporary access request methods build a " | "-separated audit message, e.g.
        /// "&lt;approved&gt; | Entry: Server1 | Action: View | ...", and need a usable data source
        /// log.
        /// </summary>
        public static void LogTemporaryAccessRequestApproved(Daldevel.RemoteDesktopManager.Business.Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            // Approvals include the authorized duration and the authorization message.
            string message = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestApproved
                + " | " + UIResources.lblEntry + ": " + request.ConnectionName
                + " | " + UIResources.lblAction + ": " + Kernel.LocalizationService.GetEnumText(request.RequestedAction)
                + " | " + UIResources.lblAuthorizedDuration + ": " + request.AuthorizedDurationDisplay
                + " | " + request.AuthorizationMessage;
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.ConnectionService.DataSourceID,
                ConnectionLogMessage.TemporaryAccessRequestApproved,
                string.Empty,
                message);
            // Nothing is written on the IsDVLSConsole application, although the message is still
            // built.
            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogTemporaryAccessRequestCancelled(Daldevel.RemoteDesktopManager.Business.Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            // Cancellations include only the requested duration, with no free-text message.
            string message = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestCancelled
                + " | " + UIResources.lblEntry + ": " + request.ConnectionName
                + " | " + UIResources.lblAction + ": " + Kernel.LocalizationService.GetEnumText(request.RequestedAction)
                + " | " + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay;
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.ConnectionService.DataSourceID,
                ConnectionLogMessage.TemporaryAccessRequestCancelled,
                string.Empty,
                message);
            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogTemporaryAccessRequestDenied(Daldevel.RemoteDesktopManager.Business.Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            // Denials include the requested duration and the authorization message.
            string message = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestDenied
                + " | " + UIResources.lblEntry + ": " + request.ConnectionName
                + " | " + UIResources.lblAction + ": " + Kernel.LocalizationService.GetEnumText(request.RequestedAction)
                + " | " + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay
                + " | " + request.AuthorizationMessage;
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.ConnectionService.DataSourceID,
                ConnectionLogMessage.TemporaryAccessRequestDenied,
                string.Empty,
                message);
            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogTemporaryAccessRequestSent(Daldevel.RemoteDesktopManager.Business.Entities.AccessRequestEntity request)
        {
            if (request == null || !CanLogInDataSource)
                return;

            // Sent requests include the requested duration and the requester's message.
            string message = BusinessResources.ConnectionLogMessage_TemporaryAccessRequestSent
                + " | " + UIResources.lblEntry + ": " + request.ConnectionName
                + " | " + UIResources.lblAction + ": " + Kernel.LocalizationService.GetEnumText(request.RequestedAction)
                + " | " + UIResources.lblRequestedDuration + ": " + request.RequestedDurationDisplay
                + " | " + request.RequestMessage;
            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.ConnectionService.DataSourceID,
                ConnectionLogMessage.TemporaryAccessRequestSent,
                string.Empty,
                message);
            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Records a terminal script run; logInfo, when present, is placed in brackets after the
        /// resource text.
        /// </summary>
        public static void LogTerminalScriptExecution(Connection connection, TerminalScriptType terminalScriptType, string logInfo)
        {
            if (connection == null)
            {
                return;
            }

            // E.g. "<executed> [setup] - Login Server1" with logInfo, or "<executed> - Login
            // Server1" without it.
            var message = !string.IsNullOrEmpty(logInfo) ? $"{BusinessResources.ConnectionLogMessage_TerminalScriptExecuted} [{logInfo}] - {terminalScriptType} {connection.NameFormatted}" :
                                                          $"{BusinessResources.ConnectionLogMessage_TerminalScriptExecuted} - {terminalScriptType} {connection.NameFormatted}";

            WriteLocalLog(message);

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }
            // After the data source checks pass, the message goes to LogInfo, so it ends up in the
            // application log file or local store, not in a data source entry.
            LogInfo(message);
        }


        /// <summary>
        /// Appends text to an arbitrary file, creating its directory and the file when missing;
        /// unlike WriteToFile, exceptions are not caught.
        /// </summary>
        public static void LogToFile(string path, string message)
        {
            string directoryPath = Path.GetDirectoryName(path);
            // A bare file name such as "log.txt" has an empty directory part, so nothing is
            // written.
            if (directoryPath == null || directoryPath == string.Empty)
                return;
            if (Directory.Exists(directoryPath) == false)
            {
                Directory.CreateDirectory(directoryPath);
                // If the directory still does not exist, a second creation is tried before giving
                // up silently.
                if ((Directory.Exists(directoryPath) == false) && (Directory.CreateDirectory(directoryPath).Exists == false))
                    return;
            }
            if (File.Exists(path) == false)
            {
                // File.Create returns an open stream, which is closed at once so AppendText can
                // open the file afterwards.
                using (var sw = File.Create(path))
                {
                    sw.Close();
                }
                if (File.Exists(path) == false)
                    return;
            }
            // Text is written as given; the caller supplies any line ending.
            using (var appendFile = File.AppendText(path))
            {
                appendFile.Write(message);
                appendFile.Close();
            }
        }

        /// <summary>
        /// details are stored as the audit entry's description, e.g. why the user was added.
        /// </summary>
        public static void LogUserAdded(UserEntity user, string details = null)
        {
            if (user == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.AddUser,
                user.UserSecurity.Name,
                details);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogUserDeleted(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.DeleteUser,
                user.UserSecurity.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        public static void LogUserEdited(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.EditUser,
                user.UserSecurity.Name,
                null);
            // User edits, unlike adds and deletes, are skipped on the IsDVLSConsole application.
            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Password resets for custom users are audited under the user's security name.
        /// </summary>
        public static void LogUserResetPassword(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.ResetCustomUserPassword,
                user.UserSecurity.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Validation problems go to the server log as Business-category warnings, keyed by the
        /// message ID.
        /// </summary>
        public static void LogValidationError(ValidationLogMessage logMessage)
        {
            Kernel.ConnectionService.DataSource.Log.LogToServer(
                new LogServerInfo(logMessage.GetTitle(), logMessage.GetMessage(), LogMessageCategory.Business, LogMessageType.Warning, logMessage.ID));
        }

        /// <summary>
        /// The vault master password change is audited under the repository name.
        /// </summary>
        public static void LogVaultMasterPasswordChanged(RepositoryEntity repository)
        {
            if (repository == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                ConnectionLogMessage.DatabaseMasterPasswordChanged,
                repository.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Logs a VPN close; both the owning connection and the VPN connection may be null.
        /// </summary>
        public static void LogVPNClosed(Connection owner, Connection vpnConnection)
        {
            var ownerName = string.Empty;
            if (owner != null)
            {
                // The owner name is wrapped in parentheses with a leading space, e.g. "
                // (Server1)", and stays empty without an owner.
                ownerName = $" ({owner.NameExpanded})";
            }

            // This local line checks LogConnection directly instead of going through
            // WriteLocalLog, and goes to the same connection log file.
            if (Kernel.OptionService.Options.LogConnection == LogConnectionType.File)
            {
                var vpnName = string.Empty;
                if (vpnConnection != null)
                {
                    vpnName = vpnConnection.VPNName;
                }

                // E.g. "[date time] <close VPN text> Office VPN (Server1)".
                var errorEnd = $"[{FormatManager.FormatDate(DateTime.Now)} {FormatManager.FormatTime(DateTime.Now)}] {BusinessResources.ConnectionLogMessage_CloseVPN} {vpnName}{ownerName}\r\n";
                WriteToFile(Kernel.FileService.ConnectionLogFileName, errorEnd);
            }

            // With a null owner CanLogConnection returns true, so a VPN close without an owner can
            // still be logged.
            if (CanLogInDataSource == false || CanLogConnection(owner) == false)
            {
                return;
            }

            // The repository comes from the owner when present, else from the VPN connection, else
            // stays null.
            string repositoryID = null;
            if (owner != null)
            {
                repositoryID = owner.RepositoryID;
            }
            else if (vpnConnection != null)
            {
                repositoryID = vpnConnection.RepositoryID;
            }

            LogVPNClosed(new LogVPNClosedInfo(owner, Kernel.DataSourceService.DataSourceID, repositoryID));
        }

        /// <summary>
        /// Sends a VPN close online, or to OfflineManager when offline or on failure; a null entry
        /// is ignored.
        /// </summary>
        public static void LogVPNClosed(LogVPNClosedInfo logVPNClosedInfo)
        {
            if (logVPNClosedInfo == null)
            {
                return;
            }

            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogVPNClosed(logVPNClosedInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogVPNClosed(logVPNClosedInfo);
                }
            }
            catch
            {
                OfflineManager.LogVPNClosed(logVPNClosedInfo);
            }
        }

        /// <summary>
        /// The connection and its VPN settings are dereferenced without a null check, so both must
        /// be present.
        /// </summary>
        public static void LogVPNOpened(Connection connection)
        {
            if (Kernel.OptionService.Options.LogConnection == LogConnectionType.File)
            {
                var errorEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + "] " + BusinessResources.ConnectionLogMessage_OpenVPN + " " + connection.NameExpanded + " (" + connection.VPN.VPNName + ")\r\n";
                WriteToFile(Kernel.FileService.ConnectionLogFileName, errorEnd);
            }

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            LogVPNOpened(new LogVPNOpenedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID));
        }

        /// <summary>
        /// Same online, offline and fallback routing as the VPN close overload, without a null
        /// check on the entry.
        /// </summary>
        public static void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo)
        {
            try
            {
                if (OfflineManager.IsOffline == true)
                {
                    OfflineManager.LogVPNOpened(logVpnOpenedInfo);
                }
                else
                {
                    Kernel.ConnectionService.DataSource.Log.LogVPNOpened(logVpnOpenedInfo);
                }
            }
            catch
            {
                OfflineManager.LogVPNOpened(logVpnOpenedInfo);
            }
        }

        /// <summary>
        /// Appends text, creating the file when missing; any failure, such as a missing directory
        /// or a locked file, is swallowed and the text is lost.
        /// </summary>
        public static void WriteToFile(string fileName, string text)
        {
            try
            {
                File.AppendAllText(fileName, text);
            }
            catch
            {
            }
        }

        #region Private Methods

        /// <summary>
        /// Decides whether a connection's events may go to the data source log.
        /// </summary>
        private static bool CanLogConnection(Connection connection)
        {
            if (connection == null)
            {
                // A null connection is allowed, which lets connection-less closes and owner-less
                // VPN closes through.
                return true;
            }

            if (connection.IsDynamic == true)
            {
                // Dynamic connections are never logged to the data source.
                return false;
            }

            // Every non-private connection is allowed.
            if (Kernel.PrivateConnectionService.IsPrivateConnection(connection) == false)
            {
                return true;
            }

            // Private connections are logged only when the data source settings include private
            // vault logs.
            return Kernel.PrivateConnectionService.IsPrivateConnection(connection) == true && Kernel.DataSourceService.DataSourceSettings.IncludePrivateVaultLogs == true;
        }

        /// <summary>
        /// Hooked by Initialize; unhandled exceptions are logged and this handler swallows its own
        /// failures.
        /// </summary>
        private static void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject need not be an Exception; then ex is null, LogSilentError
                // returns false and nothing is written.
                var ex = e.ExceptionObject as Exception;

                // Thread aborts go only to the debug log, which needs the APP debug level; all
                // others become silent errors with ErrorService handling and the prompt.
                if (ex is System.Threading.ThreadAbortException)
                {
                    LogDebug(ex);
                }
                else
                {
                    LogSilentError(ex);
                }
            }
            catch
            {

            }
        }

        private static void OnLogSilentRaised(Exception ex)
        {
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the check and the call cannot cause a null invocation.
            var handler = LogSilentRaised;
            handler?.Invoke(ex);
        }

        /// <summary>
        /// Thread exception handler with the same filtering order as HandleException: disposed Icon
        /// to debug only, reentrant grid or foreign stack trace ignored, then LogError, offline
        /// switch, and finally the error dialog.
        /// </summary>
        private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
        {
            try
            {
                if (t.Exception is ObjectDisposedException && t.Exception.Message.Contains("Object name: 'Icon'."))
                {
                    var error = t.Exception.ToString();
                    if (Kernel.OptionService.Options.DisableStackTrace == true)
                    {
                        error = t.Exception.Message;
                    }
                    LogDebug(error);
                    return;
                }
                else if (t.Exception is InvalidOperationException && t.Exception.Message.Contains("Operation is not valid because it results in a reentrant call to the SetCurrentCellAddressCore function.")
                    || (t.Exception.StackTrace.Contains("Daldevel") == false))// This check is added in case the exception is not in Daldevel Code
                {
                    return;
                }
                else if (LogError(t.Exception) == true) return;
                else if (OfflineManager.GoOfflineFromException()) return;

                Kernel.UIService.ShowErrorDetailMessage(t.Exception);
            }
            catch (Exception ex)
            {
                try
                {
                    LogDebug(ex);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Localized type name of the connection, shown in parentheses in the local lines.
        /// </summary>
        private static string GetTypeName(Connection connection)
        {
            return Kernel.ConnectionTypeService.GetTypeName(connection);
        }

        /// <summary>
        /// Shared body of the attachment methods; the formatted line is both written locally and
        /// sent as the entry's text.
        /// </summary>
        private static void LogAttachmentMessage(ConnectionLogMessage connectionLogMessage, Connection connection, string attachmentName)
        {
            if (connection == null)
            {
                return;
            }

            // Order is action, attachment name, connection name, e.g. "<added> - 'notes.pdf'
            // (Server1)".
            var logOutput = string.Format("{0} - '{1}' ({2})", Kernel.LocalizationService.GetEnumText(connectionLogMessage), attachmentName, connection.NameExpanded);
            WriteLocalLog(logOutput);

            if (CanLogInDataSource == false || CanLogConnection(connection) == false)
            {
                return;
            }

            LogConnectionAttachmentUpdatedInfo logInfo = new LogConnectionAttachmentUpdatedInfo(connection, Kernel.DataSourceService.DataSourceID, connection.RepositoryID, logOutput);
            // Attachment changes are stored through the edit call, tagged with the attachment
            // message.
            Kernel.ConnectionService.DataSource.Log.LogConnectionEdited(logInfo, connectionLogMessage);
        }

        /// <summary>
        /// Shared body of the license audits; the serial is used as the entry's name.
        /// </summary>
        private static void LogLicense(DataSourceLicense license, ConnectionLogMessage logMessage)
        {
            if (license == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                logMessage,
                license.Serial,
                null);

            if (!Kernel.ApplicationService.IsDVLSConsole)
                Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Shared body of the repository audits; a null repository is ignored.
        /// </summary>
        private static void LogRepository(RepositoryEntity repository, ConnectionLogMessage logMessage)
        {
            if (repository == null)
            {
                return;
            }

            LogAdministrationAuditInfo logInfo = new LogAdministrationAuditInfo(
                Kernel.DataSourceService.DataSourceID,
                logMessage,
                repository.Name,
                null);
            Kernel.ConnectionService.DataSource.Log.LogAdministrationAudit(logInfo);
        }

        /// <summary>
        /// Core exception path: optional ErrorService handling, then event, then text; returns true
        /// only when ErrorService handled the exception.
        /// </summary>
        private static bool LogSilentError(Exception e, bool handleError, bool showPrompt = true)
        {
            if (e == null)
            {
                return false;
            }

            // A handled exception is neither raised to subscribers nor written.
            if (handleError && Kernel.ErrorService.HandleError(e))
            {
                return true;
            }

            // DisableStackTrace reduces the written text to the message.
            var errorEnd = e.ToString();
            if (Kernel.OptionService.Options.DisableStackTrace == true)
            {
                errorEnd = e.Message;
            }

            // Subscribers are notified before the text is written, and the text goes through
            // LogSilentError(string, bool) with the caller's prompt choice.
            OnLogSilentRaised(e);
            LogSilentError(errorEnd, showPrompt);

            return false;
        }

        /// <summary>
        /// Writes connection activity lines; they go to the connection log file only when the
        /// LogConnection option is File.
        /// </summary>
        private static void WriteLocalLog(string log)
        {
            if (Kernel.OptionService.Options.LogConnection != LogConnectionType.File)
                return;

            // Line shape: "[date time] text" followed by CR LF.
            string errorEnd = "[" + FormatManager.FormatDate(DateTime.Now) + " " + FormatManager.FormatTime(DateTime.Now) + "] " + log + "\r\n";
            WriteToFile(Kernel.FileService.ConnectionLogFileName, errorEnd);
        }

        #endregion Private Methods
    }
}
