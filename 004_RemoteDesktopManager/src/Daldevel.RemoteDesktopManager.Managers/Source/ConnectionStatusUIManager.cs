/*
 * Gates opening a session behind checks that each show a message and return false to stop it, and
 * lets users set or edit a session's status. ProcessStatus is the entry point. It runs
 * ProcessConnectionState for offline and check-out rules, then ProcessTimeBasedAccess for allowed
 * days and hours, then the session's own status flags. Time rules come from
 * ResolveTimeBasedUsageSettings, which falls back to inherited groups through
 * FindConfiguredTimeBasedGroup when the session inherits its days. StatusClick and StatusEdit
 * write the status fields onto editable sessions, save each one and refresh the view once at the
 * end.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionStatusUIManager
    {
        /// <summary>
        /// Returns true when the session may proceed, and false after showing a warning. Checks run
        /// in a fixed order: offline rules for the credential entry and then the session,
        /// check-outs held by other users, and finally whether a required check-out is in place.
        /// Passing requiresCheckOut false suppresses only the automatic check-out attempt, not the
        /// requirement test.
        /// </summary>
        public static bool ProcessConnectionState(Connection connection, bool requiresCheckOut = true)
        {
            // A session that ConnectionManager cannot find by ID passes without any check.
            if (ConnectionManager.FindConnection(connection.ID) == null)
            {
                return true;
            }

            // When this is null, every credential-entry check below is skipped.
            var credentialConnection = CredentialTypeManager.GetInheritedCredentialConnection(connection);
            // Offline checks come first and need no data source state, so they can refuse a
            // session before that state is consulted.
            if (credentialConnection != null && !ConnectionStateManager.IsAllowedOffline(credentialConnection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(Properties.MsgResources.CantDoTheSelectedActionOnASessionLinkedToTheCredentialEntryXWhileInOfflineMode, VariableManager.ReplaceVariables(credentialConnection.Name, credentialConnection)));
                return false;
            }

            if (!ConnectionStateManager.IsAllowedOffline(connection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(Properties.MsgResources.CantDoTheSelectedActionOnXWhileInOfflineMode, VariableManager.ReplaceVariables(connection.Name, connection)));
                return false;
            }

            if (credentialConnection != null && ConnectionStateManager.IsCheckOutRequired(credentialConnection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(Properties.MsgResources.CantOpenASessionUsingTheCredentialEntryXInOfflineModeWhenACheckOutIsRequired, VariableManager.ReplaceVariables(credentialConnection.Name, credentialConnection)));
                return false;
            }

            if (ConnectionStateManager.IsCheckOutRequired(connection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(Properties.MsgResources.CantOpenXInOfflineModeWhenACheckOutIsRequired, VariableManager.ReplaceVariables(connection.Name, connection)));
                return false;
            }

            // Without check-out state support in the data source, only the offline rules above
            // apply and the session is allowed.
            if (!DataSourceManager.DataSource.State.IsSupported)
            {
                return true;
            }

            if (credentialConnection != null)
            {
                // Check-outs are looked up by the ID's string form. A credential entry checked out
                // by another user blocks the session even when the session itself is free.
                var checkOut = ConnectionManager.DataSource.State.GetCheckOut(credentialConnection.ID.ToString());
                if (ConnectionStateManager.IsCheckedOutByOtherUser(checkOut))
                {
                    UIService.ShowWarningMessage(string.Format(Properties.MsgResources.TheCredentialEntryXIsCurrentlyCheckedOutByY, VariableManager.ReplaceVariables(credentialConnection.Name, credentialConnection), checkOut.CreationLoggedUserName));
                    return false;
                }
            }

            var connectionCheckOut = ConnectionManager.DataSource.State.GetCheckOut(connection.ID.ToString());
            if (ConnectionStateManager.IsCheckedOutByOtherUser(connectionCheckOut))
            {
                UIService.ShowWarningMessage(string.Format(Properties.MsgResources.TheSessionXIsCurrentlyCheckedOutByY, VariableManager.ReplaceVariables(connection.Name, connection), connectionCheckOut.CreationLoggedUserName));
                return false;
            }

            // A check-out that exists but is not another user's skips the requirement tests below,
            // so it already satisfies them.
            if (connectionCheckOut == null)
            {
                if (credentialConnection != null && !ConnectionStateManager.IsRequiredCheckOutFulfilled(credentialConnection))
                {
                    UIService.ShowWarningMessage(string.Format(Properties.MsgResources.TheCredentialEntryXRequiresACheckOut, VariableManager.ReplaceVariables(credentialConnection.Name, credentialConnection)));
                    return false;
                }

                // Automatic check-out runs only online and only when the caller asks for it. It
                // happens before the requirement test below, so that test sees its outcome.
                if (ConnectionStateManager.IsAutomaticCheckOut(connection) && !OfflineManager.IsOffline && requiresCheckOut)
                {
                    ActionService.CheckOut(connection);
                }

                if (!ConnectionStateManager.IsRequiredCheckOutFulfilled(connection))
                {
                    UIService.ShowWarningMessage(string.Format(Properties.MsgResources.TheSessionXRequiresACheckOut, VariableManager.ReplaceVariables(connection.Name, connection)));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for a null session and stops at the first failing gate: connection state,
        /// then time-based access, then status flags. The status step can still return true after a
        /// prompt, because warning and default statuses ask the user to confirm instead of
        /// refusing.
        /// </summary>
        public static bool ProcessStatus(Connection connection, bool requiresCheckOut = true)
        {
            if (connection == null)
            {
                return false;
            }

            if (!ProcessConnectionState(connection, requiresCheckOut))
            {
                return false;
            }

            if (!ProcessTimeBasedAccess(connection))
            {
                return false;
            }

            // Fast path: a session with none of the five status flags opens without any message.
            if (ConnectionStatusManager.IsDisabled(connection) == false
              && ConnectionStatusManager.IsLocked(connection, SecurityManager.CurrentLoggedUserName, SecurityManager.IsAdministrator) == false
              && ConnectionStatusManager.IsWarning(connection) == false
              && ConnectionStatusManager.IsExpired(connection) == false
              && ConnectionStatusManager.IsDefault(connection) == false)
            {
                return true;
            }

            // Only these cases block or prompt. An expired session passes when the settings allow
            // use after expiration, and a default status with an empty message passes silently;
            // both reach the final return true.
            if (ConnectionStatusManager.IsDisabled(connection)
              || ConnectionStatusManager.IsLocked(connection, SecurityManager.CurrentLoggedUserName, SecurityManager.IsAdministrator)
              || ConnectionStatusManager.IsWarning(connection)
              || ConnectionStatusManager.IsExpired(connection) && !DataSourceManager.DataSourceSettings.EnableConnectionAfterExpiration
              || !string.IsNullOrEmpty(connection.StatusMessage) && ConnectionStatusManager.IsDefault(connection))
            {
                var message = connection.StatusMessage;

                // Falls back to a generic text built from the status name when no message was
                // stored.
                if (string.IsNullOrEmpty(message))
                {
                    message = string.Format(Properties.MsgResources.ThisSessionCantBeOpenedWithTheStatus, ConnectionStatusManager.GetConnectionStatusText(connection.Status));
                }

                if (ConnectionStatusManager.IsLocked(connection))
                {
                    message = message + "\r\n\r\n" + Properties.MsgResources.LockedBy + connection.StatusLockedBy;
                }

                // A default status asks for confirmation and returns the user's choice. It is
                // tested before the warning branch, so it takes precedence.
                if (ConnectionStatusManager.IsDefault(connection))
                {
                    return UIService.ShowOKCancelConfirmationMessage(message);
                }

                // Statuses that are not warnings refuse outright; a warning status lets the user
                // go on by pressing OK.
                if (!ConnectionStatusManager.IsWarning(connection))
                {
                    UIService.ShowWarningMessage(message);
                    return false;
                }

                return UIService.ShowOKCancelWarningMessage(message) == System.Windows.Forms.DialogResult.OK;
            }

            return true;
        }

        /// <summary>
        /// Applies the chosen status to each editable session, skipping password links and sessions
        /// the user cannot edit. Edit rights on the first session gate the whole action. The
        /// message prompt is shown once, for the first eligible session, and its answer is reused
        /// for the rest. Cancelling there returns before any session has been saved and without a
        /// refresh.
        /// </summary>
        public static void StatusClick(ConnectionStatusDescriptor connectionStatusDescriptor, Connection[] connections)
        {
            if (connections.IsNullOrEmpty())
            {
                return;
            }

            if (!SecurityManager.EnableEdit(connections[0]))
            {
                return;
            }

            if (connectionStatusDescriptor == null)
            {
                return;
            }
            string newStatusMessage = null;
            foreach (var connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.PasswordLink)
                {
                    continue;
                }

                if (!SecurityManager.EnableEdit(connection))
                {
                    continue;
                }

                // This descriptor wipes status, message and lock owner without prompting for a
                // message.
                if (connectionStatusDescriptor.ID == "{B299F468-BC24-43cb-9417-4FEDFC813E7C}") // clear status
                {
                    connection.Status = string.Empty;
                    connection.StatusMessage = string.Empty;
                    connection.StatusLockedBy = string.Empty;
                }
                else
                {
                    if (newStatusMessage == null)
                    {
                        var messageResult = UIService.ShowConnectionStatusMessage(connection, ConnectionStatusManager.GetConnectionStatusDefaultMessage(connectionStatusDescriptor.ID));
                        if (messageResult.Canceled)
                        {
                            return;
                        }
                        newStatusMessage = messageResult.Message;
                    }
                    connection.Status = connectionStatusDescriptor.ID;
                    connection.StatusMessage = newStatusMessage;
                    // Only a Locked behavior records the current user; other statuses leave
                    // StatusLockedBy at its previous value.
                    if (connectionStatusDescriptor.Behavior == ConnectionStatusBehavior.Locked)
                    {
                        connection.StatusLockedBy = SecurityManager.CurrentLoggedUserName;
                    }
                }
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
            }
            UIService.RefreshView();
        }

        /// <summary>
        /// Edits only the message, prompting once per eligible session with its current text.
        /// Cancelling skips that session without stopping the loop.
        /// </summary>
        public static void StatusEdit(Connection[] connections)
        {
            if (connections.IsNullOrEmpty())
            {
                return;
            }

            foreach (var connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.PasswordLink)
                {
                    continue;
                }

                if (!SecurityManager.EnableEdit(connection))
                {
                    continue;
                }

                var messageResult = UIService.ShowConnectionStatusMessage(connection, connection.StatusMessage);
                if (messageResult.Canceled)
                {
                    continue;
                }

                connection.StatusMessage = messageResult.Message;
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
            }
            UIService.RefreshView();
        }

        /// <summary>
        /// Walks groups backward from startIndex and returns the first non-null group whose days
        /// are neither inherited nor unrestricted, so unrestricted groups are passed over.
        /// startIndex is left on the returned group, or at -1 when none is found, which lets the
        /// caller resume below it.
        /// </summary>
        private static Connection FindConfiguredTimeBasedGroup(ref int startIndex, Connection[] groups)
        {
            while (startIndex > -1)
            {
                var group = groups[startIndex];

                if (group != null &&
                    group.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.InheritDays &&
                    group.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.Unrestricted)
                {
                    return group;
                }

                startIndex--;
            }

            return null;
        }

        private static bool ProcessTimeBasedAccess(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Administrators bypass time-based limits entirely.
            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            // Offline, the local clock is used; online, the data source's CurrentUtcTime decides.
            bool access = TimeBasedConnectionUsageManager.HasAccess(
                ResolveTimeBasedUsageSettings(connection),
                DataSourceManager.DataSourceSettings.ToTimeBasedUsageSettings(),
                OfflineManager.IsOffline ? System.DateTime.UtcNow : DataSourceManager.DataSource.CurrentUtcTime,
                OfflineManager.IsOffline);
            if (!access)
            {
                UIService.ShowErrorMessage(string.Format(Properties.MsgResources.XCannotBeOpenedAtThisTime, connection.Name));
            }
            return access;
        }

        /// <summary>
        /// Settings on the session win when its days are not inherited. Otherwise, days come from
        /// the configured group found scanning from the end of the inherited list toward its start.
        /// If those settings inherit hours, the hours and times come from the next configured group
        /// further toward the start. Example: with three groups where index 2 inherits and index 1
        /// is configured, days come from group 1, index drops to 0, and only group 0 is searched
        /// for hours.
        /// </summary>
        private static TimeBasedUsageSettings ResolveTimeBasedUsageSettings(Connection connection)
        {
            if (connection.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.InheritDays)
            {
                return connection.Security.ToTimeBasedUsageSettings();
            }

            var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
            // Stays a default instance when no group is configured; the first search then leaves
            // index at -1, so the hours search finds nothing.
            var settings = new TimeBasedUsageSettings();
            var index = groups.Length - 1;

            var group = FindConfiguredTimeBasedGroup(ref index, groups);
            if (group != null)
            {
                settings = group.Security.ToTimeBasedUsageSettings();
                // Stepping past the found group keeps the hours search from returning that same
                // group.
                index--;
            }

            if (settings.TimeBasedUsageHours == TimeBasedConnectionUsageHours.InheritHours)
            {
                group = FindConfiguredTimeBasedGroup(ref index, groups);

                if (group != null)
                {
                    var examineSettings = group.Security.ToTimeBasedUsageSettings();
                    settings.TimeBasedUsageHours = examineSettings.TimeBasedUsageHours;
                    settings.TimeBasedUsageStartTime = examineSettings.TimeBasedUsageStartTime;
                    settings.TimeBasedUsageEndTime = examineSettings.TimeBasedUsageEndTime;
                }
            }

            return settings;
        }
    }
}
