/*
 * Queues, coalesces and runs backups of a data source's connections through whichever backup
 * descriptor matches that data source, and restores connections from backup history. Backup
 * serializes a filtered snapshot into a pending Task, keeping at most one automatic task per data
 * source, and starts a 10-second timer; timer_Tick drains the queue and runs each task through
 * ProcessTask via ThreadManager.Invoke. BeginBatch and EndBatch keep a nesting counter that
 * suppresses automatic backups; closing the outermost batch backs up the root connection and every
 * connection in one call. BackupForce and ForcePendingBackup bypass the timer and run tasks
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.IO;
using System.Timers;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class BackupManager
    {
        #region Class

        /// <summary>
        /// Pending backup holding the connections already serialized to a string, so later edits to
        /// the live objects do not change what is backed up.
        /// </summary>
        private class Task
        {
            #region Constructors

            public Task(string connections, BaseConnectionDataSource dataSource, int entryCount, int itemCount, bool manualBackup)
            {
                this.Connections = connections;
                // Only the ID is kept; ProcessTask looks the data source up again by this ID when
                // the task runs.
                this.DataSourceID = dataSource.ID;
                this.ManualBackup = manualBackup;
                this.EntryCount = entryCount;
                this.ItemCount = itemCount;
            }

            #endregion

            #region Properties

            public string Connections { get; set; }
            public Guid DataSourceID { get; private set; }
            public int EntryCount { get; set; }
            public int ItemCount { get; set; }
            public bool ManualBackup { get; private set; }

            #endregion
        }

        #endregion

        #region Variables

        /// <summary>
        /// Searched in insertion order by Current and Find, so the first descriptor with a matching
        /// BackupConnectionType wins.
        /// </summary>
        private static readonly List<BackupDescriptor> descriptors = new List<BackupDescriptor>();
        private static readonly List<Task> tasks = new List<Task>();

        /// <summary>
        /// Debounce timer: each tick disables it, so it fires once per Start.
        /// </summary>
        private static readonly Timer timer = new Timer();

        /// <summary>
        /// Nesting depth of BeginBatch calls; while above zero, Backup does nothing.
        /// </summary>
        private static int beginBatchCount = 0;

        #endregion

        #region Constructors

        static BackupManager()
        {
            OnlineBackupDescriptor = new OnlineBackupDescriptor();
            FileExportBackupDescriptor = new FileExportBackupDescriptor();
            NoBackupDescriptor = new NoBackupDescriptor();
            HtmlExportBackupDescriptor = new HtmlExportBackupDescriptor();

            descriptors.Add(OnlineBackupDescriptor);
            descriptors.Add(FileExportBackupDescriptor);
            descriptors.Add(NoBackupDescriptor);
            descriptors.Add(HtmlExportBackupDescriptor);

            timer.Enabled = false;
            timer.Elapsed += timer_Tick;
            // 10,000 ms, so changes made within ten seconds of the start are folded into one
            // backup.
            timer.Interval = 10000;
        }

        private static void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the tick acts as a one-shot; the next Backup call restarts it.
            timer.Enabled = false;

            // Snapshot then clear, so Backup calls made while the tasks run start a new queue
            // instead of changing the list being walked.
            Task[] list = tasks.ToArray();
            tasks.Clear();

            ThreadManager.Invoke((Action)delegate
            {
                foreach (Task task in list)
                    ProcessTask(task);
            }, false, false);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Resolves the descriptor for the active data source's BackupConnectionType, falling back
        /// to NoBackupDescriptor when there is no data source or no descriptor matches.
        /// </summary>
        public static BackupDescriptor Current
        {
            get
            {
                if (DataSourceManager.DataSource == null)
                    return NoBackupDescriptor;

                foreach (BackupDescriptor descriptor in descriptors)
                {
                    if (DataSourceManager.DataSource.BackupConnectionType == descriptor.BackupConnectionType)
                        return descriptor;
                }

                return NoBackupDescriptor;
            }
        }

        public static string DestinationName
        {
            get
            {
                if (!IsConfigured)
                    return string.Empty;

                return Current.DestinationName;
            }
        }

        public static FileExportBackupDescriptor FileExportBackupDescriptor { get; set; }

        public static bool HasPendingBackups
        {
            get { return tasks.Count > 0; }
        }

        public static HtmlExportBackupDescriptor HtmlExportBackupDescriptor { get; private set; }

        /// <summary>
        /// The state properties form a chain: configured requires supported, connected requires
        /// configured and expired requires connected, so each one is false whenever an earlier one
        /// is.
        /// </summary>
        public static bool IsConfigured
        {
            get { return IsSupported && Current.IsConfigured; }
        }

        public static bool IsConnected
        {
            get { return IsConfigured && Current.IsConnected; }
        }

        public static bool IsExpired
        {
            get { return IsConnected && Current.IsExpired; }
        }

        public static bool IsSupported
        {
            get { return Current.IsSupported; }
        }

        public static NoBackupDescriptor NoBackupDescriptor { get; private set; }

        public static OnlineBackupDescriptor OnlineBackupDescriptor { get; private set; }

        #endregion

        #region Methods
        /// <summary>
        /// Queues an automatic backup; it is skipped when backup is not configured, the array is
        /// null or empty, or a batch is open.
        /// </summary>
        public static void Backup(BaseConnectionDataSource dataSource, Connection[] connections, int entryCount)
        {
            if (!IsConfigured)
                return;

            if (ArrayUtils.IsNullOrEmpty(connections))
                return;

            if (beginBatchCount > 0)
                return;

            // Keeps shortcut roots and non-shortcut connections and drops other shortcuts; for
            // example, three connections where one is a non-root shortcut give ItemCount 2.
            connections = connections.Where(s => s.IsShortcutRoot || !s.IsShortcut).ToArray();

            string objString = SerializationManager.SaveObjectToString(connections);

            bool updated = false;
            // Coalesces with an existing automatic task for the same data source so only the
            // latest snapshot is kept; manual tasks are never overwritten.
            foreach (Task task in tasks)
            {
                if (task.DataSourceID == dataSource.ID && !task.ManualBackup)
                {
                    updated = true;
                    task.Connections = objString;
                    task.EntryCount = entryCount;
                    task.ItemCount = connections.Length;
                    break;
                }
            }

            if (!updated)
                tasks.Add(new Task(objString, dataSource, entryCount, connections.Length, false));

            timer.Start();
        }

        /// <summary>
        /// Same filtering and serialization as Backup, but ignores any open batch and runs the task
        /// at once as a manual backup.
        /// </summary>
        public static void BackupForce(BaseConnectionDataSource dataSource, Connection[] connections, int entryCount)
        {
            if (!IsConfigured)
                return;

            if (ArrayUtils.IsNullOrEmpty(connections))
                return;

            connections = connections.Where(s => s.IsShortcutRoot || !s.IsShortcut).ToArray();

            Task task = new Task(SerializationManager.SaveObjectToString(connections), dataSource, entryCount, connections.Length, true);
            ProcessTask(task);
        }

        public static void BeginBatch()
        {
            ++beginBatchCount;
        }

        /// <summary>
        /// The descriptor's Backup returns false on failure, which is reported to the user as an
        /// error message.
        /// </summary>
        private static void ProcessTask(Task task)
        {
            if (!Current.Backup(DataSourceManager.FindDataSourceByDataSourceID(task.DataSourceID.ToString()), task.Connections, task.EntryCount, task.ItemCount, task.ManualBackup))
                UIService.ShowErrorMessage(MsgResources.BackupFailed, false);
        }

        /// <summary>
        /// Decrements but never below zero, and backs up whenever the count is zero afterwards,
        /// including a call with no matching BeginBatch. For example, Begin, Begin, End leaves 1
        /// and backs up nothing; the second End reaches 0 and backs up.
        /// </summary>
        public static void EndBatch()
        {
            if (beginBatchCount > 0)
                --beginBatchCount;

            if (beginBatchCount == 0)
            {
                // The root connection goes first, followed by every connection held by
                // ConnectionManager.
                List<Connection> toBackup = new List<Connection> { RootConnectionManager.RootConnection };
                toBackup.AddRange(ConnectionManager.Connections);
                Backup(ConnectionManager.DataSource, toBackup.ToArray(), ConnectionManager.EntryCount);
            }
        }

        public static bool EnsureReady()
        {
            return Current.EnsureReady();
        }

        public static BackupDescriptor Find(BackupConnectionType backupType)
        {
            foreach (BackupDescriptor descriptor in descriptors)
            {
                if (descriptor.BackupConnectionType == backupType)
                    return descriptor;
            }

            return null;
        }

        /// <summary>
        /// Runs every queued task on the calling thread, then empties the queue; if the timer is
        /// still running, its tick later finds nothing to do.
        /// </summary>
        public static void ForcePendingBackup()
        {
            foreach (var task in tasks)
            {
                ProcessTask(task);
            }

            tasks.Clear();
        }

        public static bool Restore(string historyId)
        {
            if (!CanRestore())
                return false;

            // A null result from the descriptor means the restore failed, and the current
            // connections are left untouched.
            Connection[] connections = Current.Restore(historyId, null);

            if (connections == null)
                return false;

            ConnectionManager.RestoreConnections(connections);
            return true;
        }

        /// <summary>
        /// Restores a history entry into a newly created SQLite data source and makes it the active
        /// one.
        /// </summary>
        public static bool RestoreToNewDatasource(string dataSourceName, string historyId, string name)
        {
            if (!CanRestore())
                return false;

            Connection[] connections = Current.Restore(historyId, dataSourceName);

            if (connections == null)
                return false;

            // The database file is first named "<name>.db" in the default data source directory.
            SQLiteConnectionDataSource dataSource = new SQLiteConnectionDataSource { Name = name, Database = Path.Combine(FileManager.DataSourceDefaultDirectory, name + ".db") };
            if (File.Exists(dataSource.DatabasePathExpanded))
            {
                // On a name clash the history ID is padded to five digits; for example, name
                // "Prod" and historyId "42" give "Prod-00042.db".
                name = string.Format("{0}-{1}{2}", name, historyId.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0'), ".db");
                dataSource.Database = Path.Combine(FileManager.DataSourceDefaultDirectory, name);
            }

            // If that file exists too, random GUID file names are tried until one is free.
            while (File.Exists(dataSource.DatabasePathExpanded))
            {
                dataSource.Database = Path.Combine(FileManager.DataSourceDefaultDirectory, string.Format("{0}{1}", Guid.NewGuid(), ".db"));
            }

            dataSource.Initialize();
            OptionManager.Options.DataSourceList.Add(dataSource);
            OptionManager.SaveOptions(false);
            UIService.RefreshDataSources();

            // The new data source is found again by ID among ConnectionManager's data sources
            // after it is saved in the options; if it cannot be found, false is returned and
            // nothing is restored.
            BaseConnectionDataSource newDataSource = ConnectionManager.DataSources.FirstOrDefault(ds => ds.ID == dataSource.ID);

            if (newDataSource == null)
                return false;
            
            ConnectionManager.DataSource = newDataSource;
            ConnectionManager.RestoreConnections(connections);
            return true;
        }

        /// <summary>
        /// Unlike the other restore paths, this does not call CanRestore. It writes the restored
        /// connections to a file protected by masterKey instead of a data source.
        /// </summary>
        public static bool RestoreToSecureRdmFile(string dataSourceName, string historyId, SecureString masterKey)
        {
            Connection[] connections = Current.Restore(historyId, dataSourceName);

            if (connections == null)
                return false;
            // For example, historyId "42" gives "Restore-00042" followed by the application's
            // default extension; invalid characters are then replaced.
            string fileName = string.Format("Restore-{0}{1}", historyId.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0'), ApplicationManager.Descriptor.DefaultExtension);
            fileName = FileManager.ReplaceInvalidChars(fileName);
            var res = false;
            UIService.ShowSavePanel(ApplicationManager.Descriptor.DefaultFilter, fileName, false, true, (string returnedFileName) =>
            {
                if (!string.IsNullOrEmpty(returnedFileName))
                {
                    ImportExportManager.ExportToRDMFile(returnedFileName, connections, true, false, false, masterKey, false);
                    res = true;
                }
            }, false);
            // True only if the save-panel callback ran with a non-empty file name before
            // ShowSavePanel returned.
            return res;
        }

        /// <summary>
        /// Restoring needs a configured backup whose connection has not expired.
        /// </summary>
        private static bool CanRestore()
        {
            if (!IsConfigured)
                return false;

            if (IsExpired)
                return false;

            return true;
        }
        #endregion
    }
}
