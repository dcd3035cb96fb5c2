using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The opened sessions, in tabs or outside the main window (an external process per session), each followed by a
    /// <see cref="ConnectionWatcher"/>: when the session or its process ends it leaves the list and its log entry is closed.
    /// The views of the sessions in tabs are known to the embedded view service.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static readonly List<ConnectionWatcher> watchers = new List<ConnectionWatcher>();
        private static readonly object sync = new object();

        /// <summary>Raised when a session is added to or leaves the list.</summary>
        public static event EventHandler OpenedConnectionsChanged;

        /// <summary>The opened sessions view is the one shown in the navigation pane.</summary>
        public static bool IsCurrent { get; set; }

        /// <summary>The entry of the last session opened (until cleared).</summary>
        public static Connection LastOpenConnection { get; private set; }

        public static OpenedConnection[] OpenedConnections
        {
            get
            {
                lock (sync)
                {
                    return watchers.Where(w => !w.IsClosed).Select(w => new OpenedConnection(w.ConnectionID, w.ConnectionResult.Connection?.NameExpanded ?? string.Empty, w.ConnectionResult.StartTime)).ToArray();
                }
            }
        }

        public static void AddOpenedConnection(ConnectionWatcher watcher)
        {
            if (watcher == null)
            {
                return;
            }

            lock (sync)
            {
                watchers.Add(watcher);
            }

            LastOpenConnection = watcher.ConnectionResult.Connection;
            watcher.Closed += OnWatcherClosed;
            if (watcher.IsClosed)
            {
                OnWatcherClosed(watcher, EventArgs.Empty);
                return;
            }

            OpenedConnectionsChanged?.Invoke(null, EventArgs.Empty);
        }

        public static void ClearLastOpenConnection()
        {
            LastOpenConnection = null;
        }

        /// <summary>Ends the sessions opened from the entry (external processes and tabs).</summary>
        public static void Close(Guid connectionId)
        {
            foreach (ConnectionWatcher watcher in FindAll(connectionId))
            {
                watcher.Close();
            }

            var embedded = ServiceContainer.TryResolve<IEmbeddedViewService>();
            Connection connection = Kernel.ConnectionService.FindConnection(connectionId.ToString());
            var view = connection != null ? embedded?.GetEmbeddedView(connection) : null;
            view?.ConnectionResult?.Close();
        }

        public static ConnectionWatcher Find(Guid connectionId)
        {
            return FindAll(connectionId).FirstOrDefault();
        }

        public static ConnectionWatcher FindByConnectionType(Guid connectionId, ConnectionType connectionType)
        {
            return FindAll(connectionId).FirstOrDefault(w => w.ConnectionType == connectionType);
        }

        /// <summary>Brings the session opened from the entry to the front: its tab, or its window (external sessions, through wmctrl).</summary>
        public static bool Focus(Guid connectionId, ConnectionType connectionType, string group)
        {
            ConnectionWatcher watcher = FindByConnectionType(connectionId, connectionType) ?? Find(connectionId);
            if (watcher?.ConnectionResult is EmbeddedConnectionResult)
            {
                return ServiceContainer.TryResolve<IEmbeddedViewService>()?.FocusEmbeddedView(watcher.ConnectionResult.Connection) ?? false;
            }

            Process process = watcher?.ConnectionResult.Process;
            if (process == null)
            {
                return false;
            }

            try
            {
                string windows = Run("wmctrl", "-lp");
                foreach (string line in (windows ?? string.Empty).Split('\n'))
                {
                    string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 2 && parts[2] == process.Id.ToString())
                    {
                        Run("wmctrl", "-i -a " + parts[0]);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            return false;
        }

        /// <summary>The sessions of the given type opened from the given entries.</summary>
        public static ConnectionWatcher[] GetOpenedConnectionsFromConnections(Connection[] connections, ConnectionType connectionType)
        {
            var ids = new HashSet<Guid>((connections ?? new Connection[0]).Where(c => c != null).Select(c => c.ID));
            lock (sync)
            {
                return watchers.Where(w => !w.IsClosed && ids.Contains(w.ConnectionID) && w.ConnectionType == connectionType).ToArray();
            }
        }

        public static bool IsOpened(Connection connection)
        {
            return connection != null && (Find(connection.ID) != null || IsOpenedEmbedded(connection));
        }

        public static bool IsOpenedEmbedded(Connection connection)
        {
            var embedded = ServiceContainer.TryResolve<IEmbeddedViewService>();
            return connection != null && embedded?.GetEmbeddedView(connection) != null;
        }

        /// <summary>After an entry was saved: the opened sessions of the entry show its new settings.</summary>
        public static void UpdateConnectionInfo(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            foreach (ConnectionWatcher watcher in FindAll(connection.ID))
            {
                watcher.ConnectionResult.Connection = connection;
            }
        }

        /// <summary>Drops the sessions that ended and tells the views the list changed.</summary>
        public static void UpdateOpenedConnections()
        {
            lock (sync)
            {
                watchers.RemoveAll(w => w.IsClosed);
            }

            OpenedConnectionsChanged?.Invoke(null, EventArgs.Empty);
        }

        private static ConnectionWatcher[] FindAll(Guid connectionId)
        {
            lock (sync)
            {
                return watchers.Where(w => w.ConnectionID == connectionId && !w.IsClosed).ToArray();
            }
        }

        private static void OnWatcherClosed(object sender, EventArgs e)
        {
            var watcher = (ConnectionWatcher)sender;
            lock (sync)
            {
                if (!watchers.Remove(watcher))
                {
                    return;
                }
            }

            Connection connection = watcher.ConnectionResult.Connection;
            try
            {
                if (connection != null)
                {
                    int activeTime = (int)(DateTime.Now - watcher.ConnectionResult.StartTime).TotalSeconds;
                    LogManager.LogConnectionClosed(new LogConnectionClosedInfo(watcher.ConnectionResult.ID.ToString(), watcher.DataSourceID,
                        connection.RepositoryID, connection, null, false, activeTime));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            OpenedConnectionsChanged?.Invoke(null, EventArgs.Empty);
        }

        private static string Run(string fileName, string arguments)
        {
            var start = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(5000);
                return output;
            }
        }
    }
}
