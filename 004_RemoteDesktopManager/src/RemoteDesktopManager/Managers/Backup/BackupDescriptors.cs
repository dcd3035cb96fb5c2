/*
 * Backs up the entries of a data source, handed over as serialized XML, in the way chosen by the
 * data source's BackupConnectionType, with one descriptor subclass per way. Each descriptor tells
 * whether it applies to the current data source, where its output goes and how to write it. The
 * file export writes one UTF-8 file per backup, named from a base name and a time stamp, and
 * encrypts it when the data source has a backup master key. Its Restore finds that file again by
 * the same name pattern, decrypts it with the same key and deserializes it. The HTML export
 * rewrites one readable table per data source, and the file and HTML exports catch write errors,
 * log them and return false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A way of backing up the entries of a data source (see <see cref="BackupManager"/>).</summary>
    public abstract class BackupDescriptor
    {
        protected BackupDescriptor(BackupConnectionType backupConnectionType, string name)
        {
            BackupConnectionType = backupConnectionType;
            Name = name;
        }

        public BackupConnectionType BackupConnectionType { get; }

        /// <summary>Where the backups of the current data source go.</summary>
        public virtual string DestinationName => string.Empty;

        /// <summary>
        /// Configured only when the current data source (DataSourceManager.DataSource) selected
        /// this same backup type; with no current data source it is false.
        /// </summary>
        public virtual bool IsConfigured => CurrentDataSource != null && CurrentDataSource.BackupConnectionType == BackupConnectionType;

        /// <summary>
        /// Connected follows configured unless overridden; the online descriptor forces false, so
        /// its EnsureReady returns false too.
        /// </summary>
        public virtual bool IsConnected => IsConfigured;

        public virtual bool IsExpired => false;

        public virtual bool IsSupported => true;

        public string Name { get; }

        protected static BaseConnectionDataSource CurrentDataSource => DataSourceManager.DataSource;

        /// <summary>Backs up the entries (XML) of the data source; false when it failed.</summary>
        public abstract bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup);

        public virtual bool EnsureReady()
        {
            return IsConnected;
        }

        /// <summary>The entries of a backup (null when they cannot be read back).</summary>
        public virtual Connection[] Restore(string historyId, string dataSourceName)
        {
            // Only the file export overrides this, so every other way returns null and cannot be
            // read back.
            return null;
        }

        /// <summary>Checks the backup settings of the data source being edited.</summary>
        public virtual bool ValidateDataSource(BaseConnectionDataSource dataSource)
        {
            return dataSource != null;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class NoBackupDescriptor : BackupDescriptor
    {
        public NoBackupDescriptor() : base(BackupConnectionType.NoBackup, "None")
        {
        }

        /// <summary>
        /// Never configured even when selected, while Backup below reports success without writing
        /// anything, so a backup run with no backup chosen does not count as a failure.
        /// </summary>
        public override bool IsConfigured => false;

        public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            return true;
        }
    }

    /// <summary>Backs up to files of a folder, one per backup (named after the data source and the time), encrypted when a key is set.</summary>
    public class FileExportBackupDescriptor : BackupDescriptor
    {
        /// <summary>
        /// Fourteen digits with second precision, so two backups of one data source in the same
        /// second get the same file name and the later one overwrites the earlier.
        /// </summary>
        private const string TimeFormat = "yyyyMMddHHmmss";

        public FileExportBackupDescriptor() : base(BackupConnectionType.RDM, "File export")
        {
        }

        /// <summary>
        /// The folder that GetDirectory picks for the current data source; empty when there is
        /// none.
        /// </summary>
        public override string DestinationName => CurrentDataSource == null ? string.Empty : GetDirectory(CurrentDataSource);

        public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            // No data source or empty XML counts as a failure and writes nothing.
            if (dataSource == null || string.IsNullOrEmpty(connections))
            {
                return false;
            }

            try
            {
                string directory = GetDirectory(dataSource);
                Directory.CreateDirectory(directory);
                // Invariant culture keeps the stamp in plain digits whatever the user's locale, so
                // Restore can match it as an ordinal suffix.
                string fileName = Path.Combine(directory, GetBaseName(dataSource) + "-" + DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture) + ".rdm");
                string key = dataSource.BackupMasterkey;
                byte[] content = Encoding.UTF8.GetBytes(connections);
                // Restore decrypts with the key the data source holds at restore time, so it must
                // be the key used here.
                File.WriteAllBytes(fileName, string.IsNullOrEmpty(key) ? content : EncryptionManager.EncryptBasic(content, key));
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return false;
            }
        }

        /// <summary>The entries of the backup file whose time stamp is <paramref name="historyId"/>.</summary>
        public override Connection[] Restore(string historyId, string dataSourceName)
        {
            // Reads from the current data source; the dataSourceName argument plays no part in
            // finding the file.
            BaseConnectionDataSource dataSource = CurrentDataSource;
            if (dataSource == null || string.IsNullOrEmpty(historyId))
            {
                return null;
            }

            string directory = GetDirectory(dataSource);
            // Lists the files that start with the base name and a dash, then takes the first whose
            // name, without its extension, ends with "-" followed by historyId, that is, the
            // fourteen-digit stamp written by Backup.
            string file = Directory.Exists(directory)
                ? Directory.GetFiles(directory, GetBaseName(dataSource) + "-*.rdm").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).EndsWith("-" + historyId, StringComparison.Ordinal))
                : null;
            // A missing folder or no matching file gives null.
            if (file == null)
            {
                return null;
            }

            // Unlike Backup, there is no try here: read, decrypt and deserialize errors reach the
            // caller.
            byte[] content = File.ReadAllBytes(file);
            string key = dataSource.BackupMasterkey;
            string xml = Encoding.UTF8.GetString(string.IsNullOrEmpty(key) ? content : EncryptionManager.DecryptBasic(content, key));
            return SerializationManager.LoadObjectFromString<Connection[]>(xml, true);
        }

        public override bool ValidateDataSource(BaseConnectionDataSource dataSource)
        {
            // Requires an explicit folder, although GetDirectory would fall back to a Backups
            // folder under the application home.
            return dataSource != null && !string.IsNullOrWhiteSpace(dataSource.BackupDirectory);
        }

        private static string GetBaseName(BaseConnectionDataSource dataSource)
        {
            // Base name order: the backup file name without its extension, else the data source
            // name, else its ID; characters invalid in file names are then replaced.
            string name = string.IsNullOrWhiteSpace(dataSource.BackupFileName) ? dataSource.Name : Path.GetFileNameWithoutExtension(dataSource.BackupFileName);
            return FileManager.ReplaceInvalidChars(string.IsNullOrEmpty(name) ? dataSource.ID.ToString() : name);
        }

        private static string GetDirectory(BaseConnectionDataSource dataSource)
        {
            return string.IsNullOrWhiteSpace(dataSource.BackupDirectory)
                ? Path.Combine(FileManager.ApplicationHomeDirectory, "Backups")
                : FileManager.GetFullPath(dataSource.BackupDirectory);
        }
    }

    /// <summary>Writes an HTML list of the entries to the backup folder.</summary>
    public class HtmlExportBackupDescriptor : BackupDescriptor
    {
        public HtmlExportBackupDescriptor() : base(BackupConnectionType.HtmlExport, "HTML export")
        {
        }

        public override string DestinationName => CurrentDataSource?.BackupDirectory ?? string.Empty;

        public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            // Deserialized before the try, so a parse error here is not caught; a null result
            // returns false.
            Connection[] entries = SerializationManager.LoadObjectFromString<Connection[]>(connections, true);
            if (dataSource == null || entries == null)
            {
                return false;
            }

            try
            {
                var html = new StringBuilder();
                html.AppendLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(dataSource.Name) + "</title></head><body>");
                html.AppendLine("<h1>" + WebUtility.HtmlEncode(dataSource.Name) + "</h1><table><tr><th>Name</th><th>Folder</th><th>Type</th><th>Host</th></tr>");
                // Skips the root entry and sorts by folder, then name; every cell is HTML-encoded.
                foreach (Connection entry in entries.Where(e => e.ConnectionType != ConnectionType.RootConnection).OrderBy(e => e.Group).ThenBy(e => e.Name))
                {
                    html.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                        WebUtility.HtmlEncode(entry.Name), WebUtility.HtmlEncode(entry.Group), WebUtility.HtmlEncode(entry.ConnectionTypeName), WebUtility.HtmlEncode(entry.Host)));
                }

                html.AppendLine("</table></body></html>");
                // Same folder rule as the file export's GetDirectory.
                string directory = string.IsNullOrWhiteSpace(dataSource.BackupDirectory) ? Path.Combine(FileManager.ApplicationHomeDirectory, "Backups") : FileManager.GetFullPath(dataSource.BackupDirectory);
                Directory.CreateDirectory(directory);
                // One file per data source name, overwritten on each backup, written as UTF-8
                // without a byte order mark.
                File.WriteAllText(Path.Combine(directory, FileManager.ReplaceInvalidChars(dataSource.Name) + ".html"), html.ToString(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return false;
            }
        }
    }

    /// <summary>
    /// The online backup service of the vendor. It is not part of this program: its stand-in accepts no connection,
    /// so the backup is reported as failed.
    /// </summary>
    public class OnlineBackupDescriptor : BackupDescriptor
    {
        public OnlineBackupDescriptor() : base(BackupConnectionType.OnlineBackup, "Online backup")
        {
        }

        public override string DestinationName => CurrentDataSource?.OnlineBackupDataSourceName ?? string.Empty;

        public override bool IsConnected => false;

        public override bool Backup(BaseConnectionDataSource dataSource, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            // Every online backup is logged and reported as failed.
            LogManager.LogInfo("Online backup: the online backup service is not available.");
            return false;
        }

        public override bool ValidateDataSource(BaseConnectionDataSource dataSource)
        {
            // Checks only that an online data source name is set.
            return dataSource != null && !string.IsNullOrWhiteSpace(dataSource.OnlineBackupDataSourceName);
        }
    }
}
