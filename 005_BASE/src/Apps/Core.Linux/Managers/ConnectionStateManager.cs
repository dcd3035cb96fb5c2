/*
 * Keeps an in-memory cache of the connection states reported by the data source (check-outs, edit
 * locks and running sessions) and answers questions about it for a given connection.
 * RefreshConnectionStates is the main entry point: it first marks this machine's closed sessions
 * as closed, then fetches every state, replaces the cache only when entry IDs or states differ,
 * releases expired check-outs and locks, and refreshes the main form and tree view. Assigning
 * ConnectionStateInformations also rebuilds a dictionary keyed by connection ID, which the Find
 * and Is lookups read. The policy methods resolve check-out, comment and offline settings from the
 * connection, its groups or the root connection.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Provides static methods that help in managing the state of connections in terms of operations and other important information.
    /// </summary>
    public static class ConnectionStateManager
    {
        #region Properties

        /// <summary>
        /// Per-connection view of the flat state array, rebuilt by the ConnectionStateInformations
        /// setter; one connection can map to several entries, for example a check-out and a running
        /// session. It stays null until the setter first runs, which is why every lookup tests it
        /// for null.
        /// </summary>
        private static Dictionary<Guid, ConnectionStateInformation[]> connectionStateInformationDictionary;

        /// <summary>
        /// Flat list of every state last accepted from the data source; only the
        /// ConnectionStateInformations setter should assign it, so the dictionary stays in step.
        /// </summary>
        private static ConnectionStateInformation[] connectionStateInformations;

        /// <summary>
        /// Number of cached entries in the CheckedOut state, across all users and machines; zero
        /// when connection states are not supported or nothing is cached.
        /// </summary>
        public static int CheckoutCount
        {
            get
            {
                if (!IsCheckoutSupported)
                {
                    return 0;
                }

                // Covers both a cache that has never been filled and the empty array
                // RefreshConnectionStates stores when states are unavailable.
                if (connectionStateInformations.IsNullOrEmpty())
                {
                    return 0;
                }

                // Counts entries rather than connections, so two CheckedOut entries for one
                // connection would count twice.
                var n = 0;
                foreach (var c in connectionStateInformations)
                {
                    if (c.State == ConnectionStateType.CheckedOut)
                    {
                        n++;
                    }
                }

                return n;
            }
        }

        /// <summary>
        /// Gets the information about the current check out states.
        /// </summary>
        public static ConnectionStateInformation[] ConnectionStateInformations
        {
            get
            {
                return connectionStateInformations;
            }
            // Every assignment rebuilds the lookup dictionary, so callers must always replace the
            // whole array rather than change its elements, or the dictionary will not see the
            // change.
            set
            {
                connectionStateInformations = value;
                // Null gives an empty dictionary rather than a null one, so after the first
                // assignment the lookups report "no state" instead of leaving early on the null
                // test.
                if (connectionStateInformations == null)
                {
                    connectionStateInformationDictionary = new Dictionary<Guid,ConnectionStateInformation[]>();
                    return;
                }

                using (DebugStopwatchManager.Create("CreateConnectionStateDictionary", true, ProfilerLevel.Profiler))
                {
                    // Groups entries by ConnectionID and keeps the original order inside each
                    // group, so FirstOrDefault in the lookups returns the earliest matching entry
                    // the data source sent.
                    connectionStateInformationDictionary = connectionStateInformations.GroupBy(c => c.ConnectionID, c => c).ToDictionary(k => k.Key, g => g.ToArray());
                }
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating if the check out is enabled.
        /// </summary>
        public static bool IsCheckoutSupported
        {
            get
            {
                return IsSupported;
            }
        }

        /// <summary>
        /// Gets a Boolean value indicating if the check out is enabled.
        /// </summary>
        public static bool IsSupported
        {
            get 
            {
                // Supported only when a data source exists and its state service reports support,
                // the data source settings allow connection states, and the private connection
                // service is not the current one; if any test fails the result is false.
                if (DataSourceService.DataSource != null && DataSourceService.DataSource.State.IsSupported)
                {
                    if (DataSourceService.DataSourceSettings.AllowConnectionStates)
                    {
                        if (!PrivateConnectionService.IsCurrent)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the current user lock edit.
        /// </summary>
        /// <param name="connectionStateInformation">The <see cref="ConnectionStateInformationDetail"/> to clear.</param>
        /// <returns>Returns a Boolean value indicating if the clear was successful.</returns>
        public static bool ClearCurrentUserLockEdit(ConnectionStateInformationDetail connectionStateInformation)
        {
            // Returns true only when this call actually asked the data source to release a lock;
            // every other case returns false without contacting the data source.
            if (connectionStateInformation == null)
            {
                return false;
            }

            // Only a LockEdit entry owned by the current user on this same machine is released, so
            // a lock held by the same user on another computer is left alone.
            if (connectionStateInformation.State == ConnectionStateType.LockEdit)
            {
                var userId = connectionStateInformation.UserID;
                if (userId == SecurityManager.UserInfoID)
                {
                    var machineName = connectionStateInformation.MachineName;
                    if (machineName == Environment.MachineName)
                    {
                        // The result is whatever the data source's ReleaseLockEdit reports; the
                        // local cache is not changed here and only updates on the next refresh.
                        return DataSourceService.DataSource.State.ReleaseLockEdit(connectionStateInformation.ConnectionID);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first CheckedOut entry for the connection, whoever holds it, or null when
        /// nothing is cached for it.
        /// </summary>
        public static ConnectionStateInformation FindCheckOutState(Connection connection, DebugStopwatch stopwatch = null)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            // Child connections share their parent's state, so the lookup always uses the parent's
            // ID; every other lookup except FindRunningState and IsAllowedOffline does the same.
            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return null;
            }

            return connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.CheckedOut);
        }

        /// <summary>
        /// Finds an edit lock held somewhere other than this session: by another user, or by the
        /// current user on a different machine.
        /// </summary>
        public static ConnectionStateInformation FindLockEditState(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return null;
            }

            return connectionStateInformationDictionary[connection.ID].FirstOrDefault(c =>
                                                                                        {
                                                                                            // The test rejects only an entry that has both the
                                                                                            // current user ID and this machine name; a change in
                                                                                            // either one counts as "elsewhere". For example, the
                                                                                            // same user locking from a second computer is
                                                                                            // returned here.
                                                                                            if (c.State ==
                                                                                                ConnectionStateType.LockEdit)
                                                                                            {
                                                                                                var userId = c.UserID;
                                                                                                if (userId !=
                                                                                                    SecurityManager
                                                                                                        .UserInfoID ||
                                                                                                    c.MachineName !=
                                                                                                    Environment
                                                                                                        .MachineName)
                                                                                                {
                                                                                                    return true;
                                                                                                }
                                                                                            }

                                                                                            return false;
                                                                                        });
        }

        /// <summary>
        /// Finds the first connection state which is not opened by the current user but on a different instance or computer.
        /// </summary>
        /// <param name="connection">The connection root.</param>
        /// <returns>Returns the <see cref="ConnectionStateInformation"/> which the connection is running elsewhere.</returns>
        public static ConnectionStateInformation FindRunningState(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return null;
            }

            return connectionStateInformationDictionary[connection.ID].FirstOrDefault(c =>
                                                                                        {
                                                                                            // Same "elsewhere" rule as FindLockEditState,
                                                                                            // applied to Running entries: another user, or the
                                                                                            // current user on another machine.
                                                                                            if (c.State ==
                                                                                                ConnectionStateType
                                                                                                    .Running)
                                                                                            {
                                                                                                var userId = c.UserID;
                                                                                                if (userId !=
                                                                                                    SecurityManager
                                                                                                        .UserInfoID ||
                                                                                                    c.MachineName !=
                                                                                                    Environment
                                                                                                        .MachineName)
                                                                                                {
                                                                                                    return true;
                                                                                                }
                                                                                            }

                                                                                            return false;
                                                                                        });
        }

        /// <summary>
        /// Gets a formatted check out tool tip.
        /// </summary>
        /// <param name="connection">The connection root.</param>
        /// <returns>Returns the formatted check out tool tip.</returns>
        public static string GetCheckOutToolTip(Connection connection)
        {
            // An empty string, not null, means there is nothing to show, so callers can bind the
            // result straight to a tooltip.
            var opened = FindCheckOutState(connection);

            if (opened == null)
            {
                return string.Empty;
            }

            // The resource string is filled with the holder's user name, looked up from the
            // entry's user ID, and the machine name stored in the entry.
            return string.Format(MsgResources.CheckOutByToolTip, UserManager.GetUserName(opened.UserID), opened.MachineName);
        }

        public static string GetLockEditToolTip(Connection connection)
        {
            // The tooltip is only built for a lock held elsewhere, since FindLockEditState ignores
            // this session's own locks.
            var lockEdit = FindLockEditState(connection);

            if (lockEdit == null)
            {
                return string.Empty;
            }

            return string.Format(MsgResources.LockEditByToolTip, UserManager.GetUserName(lockEdit.UserID), lockEdit.MachineName);
        }

        /// <summary>
        /// Gets a formatted running connection tool tip for the current connection.
        /// </summary>
        /// <returns>Returns the formatted running connection tool tip.</returns>
        public static string GetRunningToolTip(Connection connection)
        {
            // Empty unless another user or another machine is running the connection, as decided
            // by FindRunningState.
            var opened = FindRunningState(connection);

            if (opened == null)
            {
                return string.Empty;
            }

            return string.Format(MsgResources.RunningOnToolTip, UserManager.GetUserName(opened.UserID), opened.MachineName);
        }

        /// <summary>
        /// Scans the flat array rather than the dictionary, so it checks every connection and stops
        /// at the first CheckedOut entry whose user ID equals the one given.
        /// </summary>
        public static bool HasCheckedOutEntriesByUser(Guid? userId)
        {
            if (ConnectionStateInformations == null)
            {
                return false;
            }

            foreach (var state in ConnectionStateInformations)
            {
                if (state.State == ConnectionStateType.CheckedOut && state.UserID == userId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the offline permission; unlike the check-out methods it reads the connection's
        /// own setting even for a child and does not switch to the parent.
        /// </summary>
        public static bool IsAllowedOffline(Connection connection)
        {
            // With no root connection nothing can be inherited, so the answer is false whatever
            // the connection's own setting is.
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            switch (connection.Security.AllowOffline)
            {
                case AllowOffline.Allow:
                    return true;
                case AllowOffline.Disallow:
                    return false;
                // Only an explicit Disallow on the root blocks offline use; a root that is itself
                // Inherit or InheritedFromGroup lets this return true.
                case AllowOffline.Inherit:
                    return RootConnectionManager.RootConnection.Security.AllowOffline != AllowOffline.Disallow;
                case AllowOffline.InheritedFromGroup:
                {
                    // Walks the inherited groups from the last element back to the first; the
                    // first group with an explicit Allow or Disallow decides, and groups that only
                    // inherit, or null entries, are skipped.
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            switch (group.Security.AllowOffline)
                            {
                                case AllowOffline.Inherit:
                                    continue;
                                case AllowOffline.InheritedFromGroup:
                                    continue;
                                case AllowOffline.Allow:
                                    return true;
                                case AllowOffline.Disallow:
                                    return false;
                            }
                        }
                    }
                }
                    // Reached when no group gave an explicit value, so it falls through to the
                    // permissive default below.
                    break;
            }

            // The default here is permissive: unresolved settings allow offline use, while the
            // check-out methods below default to false.
            return true;
        }

        /// <summary>
        /// True only when the resolved check-out mode is Automatic, found on the parent connection,
        /// then its groups, or then the root.
        /// </summary>
        public static bool IsAutomaticCheckOut(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Automatic:
                    return true;
                case CheckOutMode.Inherit:
                    // Inherit compares the root's mode directly; a root set to anything but
                    // Automatic, including its own Inherit, gives false.
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Automatic;
                case CheckOutMode.InheritedFromGroup:
                {
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            // Any explicit group mode other than Automatic ends the search with
                            // false; only Inherit and InheritedFromGroup move on to the next
                            // group.
                            switch (group.Security.CheckOutMode)
                            {
                                case CheckOutMode.Inherit:
                                    continue;
                                case CheckOutMode.InheritedFromGroup:
                                    continue;
                                case CheckOutMode.Automatic:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                    break;
            }

            // If no group had an explicit mode, automatic check-out is treated as off.
            return false;
        }

        /// <summary>
        /// Answers from the cache; by default it first runs the expiry pass so an expired check-out
        /// is released before the answer is read.
        /// </summary>
        public static bool IsCheckedOut(Connection connection, bool checkExpired = true)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (checkExpired)
            {
                // DeleteIfExpired checks in expired entries at the data source; the full refresh
                // that reloads the cache only runs when the main form exists.
                if (DeleteIfExpired())
                {
                    if (UIService.FrmMain != null)
                    {
                        RefreshConnectionStates();
                    }
                }
            }

            // Any CheckedOut entry counts, including one held by the current user, so this means
            // "checked out by anyone".
            return FindCheckOutState(connection) != null;
        }

        /// <summary>
        /// Gets the Boolean value indicating if the specified entry is checked out by another user.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="checkLocally">Get the information from local data or over the network.</param>
        /// <returns>Returns a Boolean value indicating if the specified entry is checked out by another user.</returns>
        public static bool IsCheckedOutByOtherUser(Connection connection, bool checkLocally)
        {
            if (connection == null)
            {
                return false;
            }

            if (checkLocally)
            {
                return IsCheckedOutByOtherUserInLocalStates(connection);
            }

            return IsCheckedOutByOtherUserInDatabase(connection);
        }

        /// <summary>
        /// Gets the Boolean value indicating if the specified entry is checked out by another user.
        /// </summary>
        /// <param name="connectionStateInformationDetail">The connection state information detail.</param>
        /// <returns>Returns a Boolean value indicating if the specified entry is checked out by another user.</returns>
        public static bool IsCheckedOutByOtherUser(ConnectionStateInformation connectionStateInformationDetail)
        {
            // Returns true only for an entry held by a different user ID that has no expiry date
            // or whose expiry is still in the future; a null entry returns false.
            if (connectionStateInformationDetail != null)
            {
                var userId = connectionStateInformationDetail.UserID;
                // Only the user ID is compared, not the machine, so the current user's own
                // check-out from another computer returns false here.
                if (userId != SecurityManager.UserInfoID)
                {
                    var expirationDate = connectionStateInformationDetail.ExpirationDate;
                    // A null expiry date means the check-out never expires. An entry whose expiry
                    // is one minute past UtcNow returns false, as if it were free.
                    if (expirationDate > DateTime.UtcNow || expirationDate == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves whether a check-out needs a comment using the same order as the check-out mode:
        /// the parent connection, then its groups, then the root.
        /// </summary>
        public static bool IsCheckOutCommentRequired(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutCommentMode)
            {
                case CheckOutCommentMode.Required:
                    return true;
                case CheckOutCommentMode.NotRequired:
                    return false;
                case CheckOutCommentMode.Inherit:
                    // Only NotRequired on the root turns the comment off, so a root left on
                    // Inherit still requires it.
                    return RootConnectionManager.RootConnection.Security.CheckOutCommentMode != CheckOutCommentMode.NotRequired;
                case CheckOutCommentMode.InheritedFromGroup:
                {
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            switch (group.Security.CheckOutCommentMode)
                            {
                                case CheckOutCommentMode.Inherit:
                                    continue;
                                case CheckOutCommentMode.InheritedFromGroup:
                                    continue;
                                case CheckOutCommentMode.Required:
                                    return true;
                                default:
                                    // Any explicit group value other than Required, such as
                                    // NotRequired, ends the search with false.
                                    return false;
                            }
                        }
                    }
                }
                    break;
            }

            // When nothing resolves, a comment is required by default.
            return true;
        }

        /// <summary>
        /// Gets a Boolean value indicating if the current connection is checked out from the current user.
        /// </summary>
        /// <param name="connection">The connection root.</param>
        /// <returns>Returns a Boolean value indicating if the current connection is checked out from the current user.</returns>
        public static bool IsCheckOutFromCurrentUser(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Both the flat array and the dictionary are tested; after the setter has run they are
            // either both set or the array is null and the dictionary empty.
            if (ConnectionStateInformations == null)
            {
                return false;
            }

            if (connectionStateInformationDictionary == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return false;
            }

            return connectionStateInformationDictionary[connection.ID].Any(c =>
                                                                            {
                                                                                if (c.State == ConnectionStateType.CheckedOut)
                                                                                {
                                                                                    var userId = c.UserID;
                                                                                    if (userId == SecurityManager.UserInfoID)
                                                                                    {
                                                                                        var machineName = c.MachineName;
                                                                                        return machineName == Environment.MachineName;
                                                                                    }
                                                                                }

                                                                                return false;
                                                                            });
                
        }

        /// <summary>
        /// Check-out is mandatory only for a resolved Manual or Automatic mode; ManualWithOverride
        /// and NotSupported set directly on the connection mean it is optional.
        /// </summary>
        public static bool IsCheckOutRequired(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (connection.Security.CheckOutMode == CheckOutMode.NotSupported || connection.Security.CheckOutMode == CheckOutMode.ManualWithOverride)
            {
                return false;
            }

            // Delegates to the resolver, which also treats an inherited ManualWithOverride as not
            // required, because it accepts only Automatic or Manual.
            return IsManualOrAutomaticCheckOut(connection);
        }

        /// <summary>
        /// Only a check on the connection type: synchronization types and macro or script tools are
        /// excluded from check-out, whatever the security settings say.
        /// </summary>
        public static bool IsConnetionTypeAllowedForCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (ConnectionDefinitionManager.IsSyncType(connection))
            {
                return false;
            }

            if (SessionToolManager.IsMacroScriptTool(connection))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a Boolean value indicating if the current connection is locked for editing by another user.
        /// </summary>
        /// <param name="connection">The connection root.</param>
        /// <returns>Returns a Boolean value indicating if the current connection is locked for editing by another user.</returns>
        public static bool IsLockEditElsewhere(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Delegates to FindLockEditState, so a lock held by this user on this machine does not
            // count as elsewhere.
            return FindLockEditState(connection) != null;
        }

        /// <summary>
        /// Unlike IsManualOrAutomaticCheckOut, this treats both Manual and ManualWithOverride as
        /// manual, at every level of inheritance.
        /// </summary>
        public static bool IsManualCheckOut(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Manual:
                case CheckOutMode.ManualWithOverride:
                    return true;
                case CheckOutMode.Inherit:
                    // The root's mode is read twice; a root left on Inherit or InheritedFromGroup
                    // is not followed further and gives false.
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Manual || RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.ManualWithOverride;
                case CheckOutMode.InheritedFromGroup:
                {
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            switch (group.Security.CheckOutMode)
                            {
                                case CheckOutMode.Inherit:
                                    continue;
                                case CheckOutMode.InheritedFromGroup:
                                    continue;
                                case CheckOutMode.Manual:
                                case CheckOutMode.ManualWithOverride:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                    break;
            }

            return false;
        }

        /// <summary>
        /// True only when the resolved mode is NotSupported; with no root connection it returns
        /// false, which callers would read as "supported".
        /// </summary>
        public static bool IsNotSupportedCheckOut(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.NotSupported:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.NotSupported;
            // The group walk stops at the first explicit mode, so a group set to Manual above a
            // NotSupported group makes this return false.
            case CheckOutMode.InheritedFromGroup:
                {
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            switch (group.Security.CheckOutMode)
                            {
                                case CheckOutMode.Inherit:
                                    continue;
                                case CheckOutMode.InheritedFromGroup:
                                    continue;
                                case CheckOutMode.NotSupported:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when a required manual check-out has not been done; null, notes,
        /// credentials and macro or script tools always pass.
        /// </summary>
        public static bool IsRequiredCheckOutFulfilled(Connection connection)
        {
            if (connection == null)
            {
                return true;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (connection.ConnectionType == ConnectionType.Note || connection.ConnectionType == ConnectionType.Credential || SessionToolManager.IsMacroScriptTool(connection))
            {
                return true;
            }

            // Automatic mode counts as fulfilled even without a check-out, since the check-out is
            // not something the user must do first.
            if (IsCheckOutRequired(connection))
            {
                if (IsAutomaticCheckOut(connection))
                {
                    return true;
                }

                // The expiry pass is skipped here (checkExpired false), so this check never
                // contacts the data source or refreshes the UI.
                if (!IsCheckedOut(connection, false))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a Boolean value indicating if the current connection is opened on a different instance or computer.
        /// </summary>
        /// <param name="connection">The connection root.</param>
        /// <returns>Returns a Boolean value indicating if the current connection is opened on a different instance or computer.</returns>
        public static bool IsRunningElsewhere(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Child connections are not mapped to their parent here, because FindRunningState uses
            // the connection's own ID.
            return FindRunningState(connection) != null;
        }
        
        /// <summary>
        /// Locks the connection root for editing.
        /// </summary>
        public static void LockEdit(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Offline mode is tested before support so no data source call is made while offline.
            if (OfflineManager.IsOffline)
            {
                return;
            }

            if (!IsSupported)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            // Private connections never get a lock.
            if (connection.IsPrivate)
            {
                return;
            }

            // Connections that are not in the loaded connection list, for example ones that were
            // never saved, are skipped.
            if (ConnectionService.Connections.All(c => c.ID != connection.ID))
            {
                return;
            }

            // The cache is not updated here; the new lock appears only after the next
            // RefreshConnectionStates.
            DataSourceService.DataSource.State.LockEdit(connection);
        }

        /// <summary>
        /// Refreshes the check out states.
        /// </summary>
        public static void RefreshConnectionStates()
        {
            using (DebugStopwatchManager.Create("Connection States: Refresh", true, ProfilerLevel.Profiler))
            {
                // When states cannot be used, an empty array is stored rather than null, so the
                // setter builds an empty dictionary and every lookup returns "no state".
                if (!IsSupported || !ConnectionService.IsReady || !ConnectionService.DataSource.IsLogged)
                {
                    ConnectionStateInformations = new ConnectionStateInformation[0];
                    return;
                }

                // Runs before the fetch so that this machine's sessions that are no longer open
                // are marked closed at the data source first and are not read back as Running.
                ClearClosedRunning();

                TickManager.ResetTickCounter(typeof(ConnectionStateManager).Name);

                ConnectionStateInformation[] newConnectionStateInformations;
                using (var stopwatch = DebugStopwatchManager.Create("GetAllConnectionStates", true, ProfilerLevel.Profiler))
                {
                    // The returned array may be null; the change test below handles null on either
                    // side.
                    newConnectionStateInformations = ConnectionService.DataSource.State.GetAllConnectionStates();
                    stopwatch.Count = newConnectionStateInformations == null ? 0 : newConnectionStateInformations.Length;
                }

                // A change between null and non-null counts as a change by itself; two nulls count
                // as no change.
                var hasChange = ConnectionStateInformations == null && newConnectionStateInformations != null || ConnectionStateInformations != null && newConnectionStateInformations == null;
                using (DebugStopwatchManager.Create("HasChanges", true, ProfilerLevel.Profiler))
                {
                    if (!hasChange && ConnectionStateInformations != null && newConnectionStateInformations != null)
                    {
                        // A length difference sets hasChange before the loop, and the break at the
                        // top of the first pass then stops any indexing. For example, with 3 old
                        // and 2 new entries the loop exits at i = 0 instead of reading new[2].
                        hasChange = !(ConnectionStateInformations.Length == newConnectionStateInformations.Length);
                        for (var i = 0; i < ConnectionStateInformations.Length; i++)
                        {
                            if (hasChange)
                            {
                                break;
                            }

                            // Entries are compared by position on ConnectionID and State only, so
                            // a new user, machine or expiry for the same entry, or a reordered
                            // list, is not seen as a change.
                            if (newConnectionStateInformations[i].ConnectionID != ConnectionStateInformations[i].ConnectionID ||
                                newConnectionStateInformations[i].State != ConnectionStateInformations[i].State)
                            {
                                hasChange = true;
                            }
                        }
                    }
                }

                if (hasChange)
                {
                    // Going through the property setter rebuilds the dictionary along with the
                    // array.
                    ConnectionStateInformations = newConnectionStateInformations;
                }
                
                // The single | runs DeleteIfExpired every time, even when hasChange is already
                // true; a short-circuit || would skip the expiry pass whenever the list changed.
                if (DeleteIfExpired() | hasChange)
                {
                    // UI work is sent through ThreadManager, and guarded because the form or tree
                    // view may not exist yet or may already be closed.
                    ThreadManager.Invoke(() =>
                    {
                        if (UIService.FrmMain != null && UIService.CurrentTreeView != null)
                        {
                            UIService.FrmMain.SetControlStates();
                            UIService.CurrentTreeView.Refresh(true);
                        }
                    }, false, false);
                }
            }
        }
        
        public static void TickAutoRefresh()
        {
            // Does nothing more than a full refresh.
            RefreshConnectionStates();
        }

        /// <summary>
        /// Verifies check out to apply before launching connection.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns>true - Connection is good to launch.
        /// flase - abort connection launching.</returns>
        public static bool VerifyCheckOutBeforeAction(Connection connection)
        {
            // Checked out by another user. Return if action is not aborted.
            if (IsCheckedOutByOtherUser(connection, false) && SecurityManager.IsAdministrator)
            {
                if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXIsCheckedOutByAnotherUseDoYouStillWantToProceed, VariableManager.ReplaceVariables(connection.Name, connection))) != DialogResult.Yes)
                {
                    return false;
                }
            }

            // Required action but not checked out. Return if action is not aborted.
            if (!IsRequiredCheckOutFulfilled(connection))
            {
                if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXRequiresACheckOutDoYouWantToProceedByCheckingItOut, VariableManager.ReplaceVariables(connection.Name, connection))) != DialogResult.Yes)
                {
                    return false;
                }

                // The check-out result is not checked here, so the method returns true once the
                // user agrees.
                ActionService.CheckOut(connection);
            }

            // A null connection reaches this point as well, because both checks above treat null
            // as no obstacle.
            return true;
        }
        
        /// <summary>
        /// Checks in the connection specified.
        /// </summary>
        /// <param name="connection">The connection to check in.</param>
        private static void CheckIn(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!IsSupported)
            {
                return;
            }

            // The data source call runs before the log entry, so the log records a check-in only
            // once the call has returned without an exception.
            DataSourceService.DataSource.State.CheckIn(connection.ID);

            LogManager.LogConnectionCheckedIn(connection);
        }

        /// <summary>
        /// Deletes all values in the check out state dictionary if they have expired.
        /// </summary>
        private static bool DeleteIfExpired()
        {
            if (ConnectionStateInformations == null || ConnectionStateInformations.Length == 0)
            {
                return false;
            }

            // Works on a copy of the cached array, and removal goes from the end backwards so that
            // RemoveAt(i) does not shift the entries still to be visited.
            var states = ConnectionStateInformations.ToList();
            
            var hasChanged = false;

            for (var i = states.Count - 1; i >= 0; i--)
            {
                if (states.Count >= 1)
                {
                    // An entry with no expiry date never expires; Running entries are left alone
                    // even when expired, because the switch has no case for them.
                    if (states[i].ExpirationDate != null && states[i].ExpirationDate < DateTime.UtcNow)
                    {
                        switch (states[i].State)
                        {
                            case ConnectionStateType.CheckedOut:
                                // FindConnection may not find the connection; CheckIn then gets
                                // null and returns without contacting the data source.
                                CheckIn(ConnectionService.FindConnection(states[i].ConnectionID));
                                states.RemoveAt(i);
                                hasChanged = true;
                                break;
                            case ConnectionStateType.LockEdit:
                                DataSourceService.DataSource.State.ReleaseLockEdit(states[i].ConnectionID);
                                states.RemoveAt(i);
                                hasChanged = true;
                                break;
                        }
                    }
                }
            }

            return hasChanged;
        }

        private static bool IsCheckedOutByOtherUserInDatabase(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Queries the data source for this connection's check-out by its ID as a string; a
            // null result is read as "not checked out by another user".
            return IsCheckedOutByOtherUser(ConnectionService.DataSource.State.GetCheckOut(connection.ID.ToString(), true));
        }

        /// <summary>
        /// Gets the Boolean value indicating if the specified entry is checked out by another user.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>Returns a Boolean value indicating if the specified entry is checked out by another user.</returns>
        private static bool IsCheckedOutByOtherUserInLocalStates(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Before the cache is first filled there is nothing local to read, so the answer is
            // false and not an error.
            if (connectionStateInformationDictionary == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return false;
            }

            // Only the first CheckedOut entry is tested, so the result depends on which entry the
            // data source sent first for this connection.
            var checkout = connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.CheckedOut);
            return IsCheckedOutByOtherUser(checkout);
        }

        /// <summary>
        /// Resolves whether the mode makes check-out mandatory; only Automatic and Manual count, so
        /// ManualWithOverride and NotSupported give false at every level.
        /// </summary>
        private static bool IsManualOrAutomaticCheckOut(Connection connection)
        {
            if (connection == null || !RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Automatic:
                case CheckOutMode.Manual:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Automatic || RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Manual;
                case CheckOutMode.InheritedFromGroup:
                {
                    var groups = connection.GetInheritedGroups(true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group != null)
                        {
                            // Any explicit group mode other than Automatic or Manual ends the walk
                            // with false.
                            switch (group.Security.CheckOutMode)
                            {
                                case CheckOutMode.Inherit:
                                    continue;
                                case CheckOutMode.InheritedFromGroup:
                                    continue;
                                case CheckOutMode.Automatic:
                                case CheckOutMode.Manual:
                                    return true;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Clears the running states of this instance whose connections are no longer opened.
        /// </summary>
        private static void ClearClosedRunning()
        {
            using (DebugStopwatchManager.Create("ClearClosedRunning", true, ProfilerLevel.Profiler))
            {
                try
                {
                    if (ConnectionStateInformations == null || ConnectionStateInformations.Length == 0)
                    {
                        return;
                    }

                    var connectionStates = ConnectionStateInformations.ToList();

                    // Groups the opened sessions by connection ID so each state needs only one
                    // dictionary lookup; only whether a key exists is used.
                    var openConnectionDictionary = OpenedConnectionService.OpenedConnections.GroupBy(t => t.ConnectionID, r => r).ToDictionary(t => t.Key, r => r.ToArray());
                    var closedOnOtherComputer = false;

                    for (var i = connectionStates.Count - 1; i >= 0; i--)
                    {
                        if (!openConnectionDictionary.ContainsKey(connectionStates[i].ConnectionID))
                        {
                            var userId = connectionStates[i].UserID;
                            var machineName = connectionStates[i].MachineName;

                            // All three tests are needed: Running states from other users or other
                            // machines describe sessions this instance cannot see, so they are
                            // never closed here.
                            if (userId == SecurityManager.UserInfoID && connectionStates[i].State == ConnectionStateType.Running && machineName == Environment.MachineName)
                            {
                                DataSourceService.DataSource.State.MarkAsClosed(connectionStates[i].ConnectionID);
                                connectionStates.RemoveAt(i);

                                closedOnOtherComputer = true;
                            }
                        }
                    }

                    // The cache is replaced only when at least one entry was removed, which avoids
                    // rebuilding the dictionary for nothing.
                    if (closedOnOtherComputer)
                    {
                        ConnectionStateInformations = connectionStates.ToArray();
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged at debug level and swallowed, so
                    // RefreshConnectionStates still goes on to fetch the current states.
                    LogManager.LogDebug(e);
                }
            }
        }

        #endregion
    }
}
