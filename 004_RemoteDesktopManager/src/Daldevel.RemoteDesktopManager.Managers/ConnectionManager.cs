/*
 * Holds the in-memory connection list for the current data source, along with the helpers that
 * reshape and maintain it. A connection filed under several groups is split into one copy per
 * group, and group entries that share a Group keep only the latest one. Other helpers log and back
 * up after a save, apply offline edits, and run an auto-refresh timer that redraws the main view.
 * They also decide how a session's close is logged. The shared static InternalConnectionList
 * caches an array and a group lookup, and both are dropped whenever the list is marked dirty, so
 * readers see fresh data after the next rebuild.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// Starts true and is read by ShowFirstLoadWaitInProgress to decide whether the loading
        /// wait dialog is shown.
        /// </summary>
        private static bool firstLoad = true;
        private static readonly InternalConnectionList connections = new InternalConnectionList();
        private static readonly DataSourceSettings emptyDataSourceSettings = new DataSourceSettings();
        /// <summary>
        /// Group name to weak reference, filled through SetConnectionThreadSafe; a WeakReference
        /// does not keep its connection alive.
        /// </summary>
        private static readonly Dictionary<string, WeakReference> groupsDictionary = new Dictionary<string, WeakReference>();
        /// <summary>
        /// With no SynchronizingObject set, this timer raises Elapsed on a thread-pool thread, so
        /// RefreshTimerOnTick hands the view refresh to ThreadManager.Invoke instead of touching
        /// the form directly.
        /// </summary>
        private static readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();
        private static readonly Dictionary<string, WeakReference> virtualGroupsDictionary = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Returns null for null input. Each non-null connection with more than one group that is
        /// not a shared template is replaced by one copy per allowed group, with GroupMain set to
        /// that group; all other connections pass through as they are. Null entries are dropped.
        /// Despite its name, toRemove is the output list.
        /// </summary>
        private static Connection[] ProcessMultiGroups(IEnumerable<Connection> connectionList)
        {
            if (connectionList == null)
                return null;

            var connections = connectionList.ToArray();
            var toRemove = new List<Connection>();
            // Pinned group entries from the same input, which IsGroupAllowed checks each candidate
            // group against.
            var groups = connections.Where(c => c.ConnectionType == ConnectionType.Group && c.IntelligentCacheAction == IntelligentCacheAction.Pinned).ToList();

            foreach (var connection in connections)
            {
                if (connection != null)
                {
                    if (connection.Groups.Length > 1 && !connection.SharedTemplate)
                    {
                        // ResetGroupName is set so each copy can take its own GroupMain below
                        // instead of keeping the source's group.
                        var copyparameters = new ConnectionCopyParameters { ResetGroupName = true };

                        foreach (var group in connection.Groups)
                        {
                            if (IsGroupAllowed(group, groups))
                            {
                                var cloneToAdd = connection.Copy(copyparameters);
                                cloneToAdd.GroupMain = group;
                                toRemove.Add(cloneToAdd);
                            }
                        }
                    }
                    else
                        toRemove.Add(connection);
                }
            }

            
            // Among non-template group entries sharing a Group value, only the most recently
            // updated survives. For example, two entries for the same group updated at 10:00 and
            // 11:00 leave the 11:00 one and drop the 10:00 one.
            var connectionsToRemove = toRemove.Where(c => c.ConnectionType == ConnectionType.Group && !c.SharedTemplate)
                .GroupBy(c => c.Group)
                .Select(g => g.OrderByDescending(c => c.UpdateDateTime).Skip(1))
                .SelectMany(x => x.ToArray()).ToList();

            if (connectionsToRemove.Count > 0)
            {
                // Listing the dropped duplicates is only worth the cost at the Arguments debug
                // level; the removal itself happens regardless.
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Arguments))
                {
                    connectionsToRemove.ForEach(c =>
                    {
                        LogManager.LogDebug($"Duplicate group {c.Name}({c.GroupDetails.GroupType}) [{c.ID}]", DebugLevel.Arguments);
                    });
                }

                connectionsToRemove.ForEach(h =>
                {
                    toRemove.Remove(h);
                });
            }


            return toRemove.ToArray();
        }

        /// <summary>
        /// Unknown returns at once, so it skips logging, the MRU list and the backup. Edit and
        /// EditPassword also log a permission change when PermissionChanged is set.
        /// </summary>
        private static void ProcessSaveResult(SaveConnectionLogResult result, Connection connection)
        {
            switch (result)
            {
                case SaveConnectionLogResult.Unknown:
                    return;
                case SaveConnectionLogResult.New:
                    LogManager.LogConnectionAdded(connection);
                    break;
                case SaveConnectionLogResult.Edit:
                    LogManager.LogConnectionEdited(connection);

                    if (connection.PermissionChanged)
                        LogManager.LogConnectionPermissionsChanged(connection);
                    break;
                case SaveConnectionLogResult.Password:
                    LogManager.LogConnectionPasswordChanged(connection);
                    break;
                case SaveConnectionLogResult.EditPassword:
                    LogManager.LogConnectionEdited(connection);
                    LogManager.LogConnectionPasswordChanged(connection);

                    if (connection.PermissionChanged)
                        LogManager.LogConnectionPermissionsChanged(connection);
                    break;
            }

            // The only case kept out of the MRU list is a newly created connection that has a
            // CreationSource.
            if (string.IsNullOrEmpty(connection.CreationSource) || result != SaveConnectionLogResult.New)
                MRUConnectionManager.Add(connection);

            // The backup gets the root connection first, followed by every loaded connection,
            // together with EntryCount.
            var conList = new List<Connection> { RootConnectionManager.RootConnection };
            conList.AddRange(Connections);
            BackupManager.Backup(DataSource, conList.ToArray(), EntryCount);
        }

        private static void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Disabling the timer here means it fires once per StartRefreshTimer call rather than
            // repeating while a refresh is queued.
            refreshTimer.Enabled = false;

            if (Kernel.UIService.FrmMain == null)
                return;

            ThreadManager.Invoke(() => Kernel.UIService.FrmMain.RefreshView(force: false), true);
        }

        /// <summary>
        /// Delegates to the overload that works on the raw list, and marks the wrapper dirty only
        /// when that overload reports a removal, so its caches survive a no-op.
        /// </summary>
        private static void RemoveConnectionsInGroup(Connection connectionGroup, InternalConnectionList result, bool dispose = false)
        {
            if (RemoveConnectionsInGroup(connectionGroup, result.List, dispose))
                result.MarkAsDirty();
        }

        private static void ReSortConnections()
        {
            // Inside a data-source batch, or when the list is already dirty, there is nothing to
            // do; otherwise marking dirty makes the next Sort reorder it.
            if (DataSource.IsInBatch || connections.IsDirty)
                return;

            connections.MarkAsDirty();
        }

        /// <summary>
        /// Does nothing unless the app is offline and offline editing is allowed. A connection not
        /// created offline is stamped with the current Windows user and time and flagged Edited
        /// before it is synced.
        /// </summary>
        private static void SaveOfflineEdit(BaseConnectionDataSource connectionDataSource, Connection connection, bool refreshTree)
        {
            if (!OfflineManager.IsOffline)
                return;

            if (OfflineManager.AllowOfflineEdit)
            {
                if (connection.OfflineAction != OfflineAction.New)
                {
                    connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                    connection.UpdateDateTime = DateTime.Now;
                    connection.OfflineAction = OfflineAction.Edited;
                }

                OfflineManager.SyncWithOffline(connection, connectionDataSource);
                OpenedConnectionManager.UpdateConnectionInfo(connection);

                // A result of more than one entry means the connection spans several groups. For a
                // connection in groups A and B, every loaded entry with its ID is removed and
                // disposed, and the two copies are added. A single result leaves the list
                // untouched.
                var final = ProcessMultiGroups(new[] { connection });
                if (final != null && final.Length > 1)
                {
                    var toRemove = connections.List.Where(c => c.ID == connection.ID).ToArray();
                    connections.RemoveAll(c => c.ID == connection.ID);
                    toRemove.ForEach(d=> { d.Dispose(); });

                    connections.AddRange(final);
                }

                // A deletion is applied by reloading the whole list from the offline store instead
                // of patching it.
                if (connection.OfflineAction == OfflineAction.Deleted)
                    LoadConnectionsFromOffline(DataSourceManager.DataSource, true);

                ReSortConnections();
                OfflineManager.MergeOfflineChanges();

                if (refreshTree)
                    Kernel.UIService.FrmMain.LoadAllConnectionView(true);
            }
        }

        /// <summary>
        /// A null dictionary is ignored. An existing entry for groupName is replaced, and locking
        /// on the dictionary itself serializes writers that use this method.
        /// </summary>
        private static void SetConnectionThreadSafe(Dictionary<string, WeakReference> dictionary, string groupName, Connection connection)
        {
            if (dictionary == null)
                return;

            lock (dictionary)
            {
                if (dictionary.ContainsKey(groupName))
                    dictionary.Remove(groupName);

                dictionary.Add(groupName, new WeakReference(connection));
            }
        }

        /// <summary>
        /// WebRepo and RDMO sources never get the wait dialog. Otherwise the dialog is shown only
        /// while firstLoad is set, and the return value tells the caller whether it was shown.
        /// </summary>
        private static bool ShowFirstLoadWaitInProgress()
        {
            if (DataSource.DataSourceType == DataSourceType.WebRepo || DataSource.DataSourceType == DataSourceType.RDMO)
                return false;

            bool result = false;

            if (firstLoad)
            {
                result = true;
                Kernel.UIService.ShowWaitProgress(string.Format(MsgResources.LoadingSessionsFromDataSourceX, DataSource.Name), 1000);
            }

            return result;
        }

        private static void StartRefreshTimer()
        {
            if (!DataSource.IsAutoRefreshSupported)
                return;

            // Intervals are in seconds with a floor of 30. For example, an AutoRefreshInterval of
            // 10 becomes 30, giving a timer interval of 30000 ms.
            int reafreshInterval = DataSource.AutoRefreshInterval;

            if (reafreshInterval < 30)
                reafreshInterval = 30;

            ThreadManager.Invoke(() =>
            {
                try
                {
                    refreshTimer.Enabled = false;
                    refreshTimer.Interval = reafreshInterval * 1000;
                    // Unsubscribing before subscribing keeps exactly one handler attached however
                    // many times this runs.
                    refreshTimer.Elapsed -= RefreshTimerOnTick;
                    refreshTimer.Elapsed += RefreshTimerOnTick;
                    refreshTimer.Enabled = true;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex, onlyOnceOnLine: true);
                }
            }, false, false);
        }

        /// <summary>
        /// Falls back to External for null input, for connections excluded from opened sessions,
        /// and when no live embedded or external session can be found. A still-open embedded result
        /// uses the embedded mode for its type and subtype.
        /// </summary>
        private static ConnectionLogCloseMode SupportLogClose(Connection connection, ConnectionResult connectionResult)
        {
            if (connection == null || connectionResult == null || connection.ExludeFromOpenedSession)
                return ConnectionLogCloseMode.External;

            EmbeddedConnectionResult embeddedConnectionResult = connectionResult as EmbeddedConnectionResult;

            if (embeddedConnectionResult != null && !embeddedConnectionResult.IsClosed)
                return ConnectionTypeManager.SupportLogCloseEmbedded(connection.ConnectionType, connection.ConnectionSubType);

            // external?
            try
            {
                // A live external process that is not this application's own process uses the
                // external mode. Reading HasExited or Id on a Process can throw, which is why
                // failures are logged and fall through to External.
                if (connectionResult.Process != null && !connectionResult.Process.HasExited && connectionResult.Process.Id != SystemManager.Process.Id)
                    return ConnectionTypeManager.SupportLogCloseExternal(connection.ConnectionType, connection.ConnectionSubType);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, onlyOnceOnLine: true);
            }

            return ConnectionLogCloseMode.External;
        }

        private static void SyncOfflineEdits(List<OfflineChange> offlineEdits)
        {
            // Runs only when there are edits to sync and the manager is ready. If the user
            // cancels, the connections are cleared and IsReady and loadedDataSourceID are reset,
            // leaving nothing loaded.
            if (offlineEdits != null && IsReady)
            {
                try
                {
                    OfflineManager.SyncOfflineChanges(offlineEdits, confirm: true);
                }
                catch (UserCancelConnectionException)
                {
                    ClearConnections(true);
                    IsReady = false;
                    loadedDataSourceID = null;
                }
            }
        }

        private static Connection TransformConnection(Connection connection)
        {
            // When no descriptor exists for the type and subtype, the connection is used
            // unchanged.
            var descriptor = ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType);

            if (descriptor == null)
                return connection;
            else
                return descriptor.TransformBeforeConnect(connection);
        }

        private static bool ValidatePolicies()
        {
            return true;
        }

        private static bool ValidateRDMODataSource(BaseConnectionDataSource connectionDataSource)
        {
            // Non-RDMO sources fail validation. Without the enterprise edition, Enterprise and Pro
            // subscriptions are rejected after a message is shown.
            RDMOConnectionDataSource rdmoConnectionDataSource = connectionDataSource as RDMOConnectionDataSource;
            if (rdmoConnectionDataSource == null)
                return false;

            if (!RegistrationManager.IsEnterpriseEdition &&
                (rdmoConnectionDataSource.SubscriptionType == RDMOSubscriptionType.Enterprise ||
                rdmoConnectionDataSource.SubscriptionType == RDMOSubscriptionType.Pro))
            {
                RegistrationManager.ShowFeatureNotSupported(string.Format(MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition, RegistrationManager.EnterpriseLabel));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps a List&lt;Connection&gt; with lazily built caches: an array and a group lookup.
        /// Every mutation sets IsDirty, which clears both caches and marks the list unsorted until
        /// Sort runs.
        /// </summary>
        internal class InternalConnectionList
        {
            private readonly List<Connection> list = new List<Connection>();

            private Connection[] array;
            private Dictionary<string, Connection> groups;

            public int Count => list.Count;

            public Dictionary<string, Connection> GroupsCached
            {
                get
                {
                    if (groups == null)
                    {
                        try
                        {
                            // Keyed by GroupMain, holding the first group entry found for each
                            // key. The fallback snapshots the whole list before filtering, because
                            // enumerating a List<T> that changes during enumeration throws.
                            groups = list.Where(c => c.ConnectionType == ConnectionType.Group).ToList().GroupBy(t => t.GroupMain, r => r)
                                .ToDictionary(t => t.Key, f => f.FirstOrDefault());
                        }
                        catch
                        {
                            groups = list.ToList().Where(c => c.ConnectionType == ConnectionType.Group).GroupBy(t => t.GroupMain, r => r)
                                 .ToDictionary(t => t.Key, f => f.FirstOrDefault());
                        }
                    }

                    return groups;
                }
            }

            /// <summary>
            /// IsDirty is the inverse of IsSorted. Setting it true drops both caches; setting it
            /// false drops nothing, which is why Sort clears the array itself.
            /// </summary>
            internal bool IsDirty
            {
                get => !IsSorted;
                private set
                {
                    if (value)
                    {
                        array = null;
                        groups = null;
                    }

                    IsSorted = !value;
                }
            }

            protected internal List<Connection> List => list;

            private bool IsSorted { get; set; }

            public void Add(Connection connection)
            {
                if (connection == null)
                    return;

                list.Add(connection);

                IsDirty = true;
            }

            public void AddRange(Connection[] connections)
            {
                if (connections == null || connections.Length == 0)
                    return;

                list.AddRange(connections);

                IsDirty = true;
            }

            public void Clear()
            {
                list.Clear();

                IsDirty = true;
            }

            public void MarkAsDirty()
            {
                IsDirty = true;
            }

            public void Remove(Connection connection)
            {
                if (connection == null)
                    return;

                list.Remove(connection);

                IsDirty = true;
            }

            /// <summary>
            /// Goes through List, the same underlying list, and marks the wrapper dirty even when
            /// nothing matched.
            /// </summary>
            public void RemoveAll(Predicate<Connection> match)
            {
                List.RemoveAll(match);

                IsDirty = true;
            }

            /// <summary>
            /// An empty list only refreshes counts and returns without changing the sorted flag. A
            /// sorted list is skipped unless forceSort is set. After sorting, the cached array is
            /// cleared because its order is stale.
            /// </summary>
            public void Sort(bool forceSort = false)
            {
                if (list.Count == 0)
                {
                    SetCounts();
                    return;
                }

                if (IsSorted && !forceSort)
                    return;

                SortConnections(list);

                array = null;

                IsDirty = false;
            }

            /// <summary>
            /// Returns the same cached array instance to every caller until the list changes or is
            /// re-sorted.
            /// </summary>
            public Connection[] ToArray()
            {
                if (array == null)
                    array = list.ToArray();

                return array;
            }
        }
    }
}
