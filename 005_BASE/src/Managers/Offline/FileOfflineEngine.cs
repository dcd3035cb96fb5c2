using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Offline cache kept in one file: the entries (with their state before offline edits), the named properties
    /// and the meta data, as an XML document rewritten on each change. The compound-file engines (OpenMCDF and
    /// OpenMCDFv2, the default) use this store.
    /// </summary>
    public class FileOfflineEngine : BaseOfflineEngine
    {
        /// <summary>
        /// One lock guards both the cached document and the file. Load and Save must only be called
        /// while holding it.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// This is the in-memory copy of the file. Changes edit it and Save then rewrites the whole
        /// file; null means the next Load reads the file again.
        /// </summary>
        private OfflineCacheDocument document;

        public FileOfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource)
        {
        }

        public override bool HasOfflineSessionChanges
        {
            get
            {
                lock (sync)
                {
                    // Offline actions are stored as enum names. A record counts as a pending
                    // change when it is marked Add, Edit or Delete.
                    return Load().Connections.Any(c => c.OfflineAction == OfflineAction.Add.ToString() || c.OfflineAction == OfflineAction.Edit.ToString() || c.OfflineAction == OfflineAction.Delete.ToString());
                }
            }
        }

        protected override string FileExtension => ".cache";

        internal override string ConnectionString => OfflineFileName;

        public override void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData)
        {
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                // There is one record per ID, so this replaces any earlier record rather than
                // adding a second one.
                doc.Connections.RemoveAll(c => c.ID == connection.ID);
                doc.Connections.Add(new OfflineCacheConnection
                {
                    ID = connection.ID,
                    Data = SerializeConnection(connection.Copy(null)),
                    OriginalData = originalData,
                    OfflineAction = offlineAction?.ToString(),
                });
                Save(doc);
            }
        }

        public override void ClearOfflineFile(bool saveChanges)
        {
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                // Only the entries and the version are dropped. Properties, settings, CacheID and
                // expiration stay.
                doc.Connections.Clear();
                doc.Version = null;
                Save(doc);
            }
        }

        public override string DoGetProperty(string propertyName)
        {
            lock (sync)
            {
                return Load().Properties.FirstOrDefault(p => p.Key == propertyName)?.Value;
            }
        }

        public override void DoInitialize(bool force = false)
        {
            lock (sync)
            {
                // Forcing drops the cached copy so the file is read again.
                if (force)
                {
                    document = null;
                }

                // An empty file is written so later loads and the file name have a file behind
                // them.
                if (!File.Exists(OfflineFileName))
                {
                    Save(new OfflineCacheDocument());
                }

                DataSource.IsOfflineInitialized = true;
            }
        }

        public override void DoSetProperty(string propertyName, string value)
        {
            // Properties are kept only in full offline mode and never for a custom offline.
            // Otherwise the value is dropped without notice.
            if (DataSource.IsCustomOffline || !DataSource.AllowOffline(OfflineMode.Full))
            {
                return;
            }

            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                doc.Properties.RemoveAll(p => p.Key == propertyName);
                // A value set to null reads back as an empty string, while a property never set
                // reads back as null.
                doc.Properties.Add(new OfflineCacheProperty { Key = propertyName, Value = value ?? string.Empty });
                Save(doc);
            }
        }

        public override string GetDataSourceSettings()
        {
            lock (sync)
            {
                return Load().Settings;
            }
        }

        public override void ReleaseResources()
        {
            lock (sync)
            {
                document = null;
            }
        }

        /// <summary>The file is protected by the file system's rights; a password is not applied to it.</summary>
        public override void SavePassword(string connectionString, SecureString password)
        {
        }

        internal override void DoAdd(List<Connection> connections)
        {
            // An empty list, or a mode other than full offline, writes nothing.
            if (connections == null || connections.Count == 0 || !DataSource.AllowOffline(OfflineMode.Full))
            {
                return;
            }

            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                var ids = new HashSet<Guid>(connections.Select(c => c.ID));
                doc.Connections.RemoveAll(c => ids.Contains(c.ID));
                // Replaced records lose any OriginalData they had, so DoGetOriginalData then falls
                // back to their Data.
                doc.Connections.AddRange(connections.Select(c => new OfflineCacheConnection
                {
                    ID = c.ID,
                    Data = SerializeConnection(c.Copy(null)),
                    OfflineAction = c.ShouldSerializeOfflineAction() ? c.OfflineAction.ToString() : null,
                }));
                Save(doc);
            }
        }

        internal override DateTime? DoGetExpiration()
        {
            lock (sync)
            {
                return Load().Expiration;
            }
        }

        internal override string DoGetOriginalData(Connection connection)
        {
            lock (sync)
            {
                OfflineCacheConnection item = Load().Connections.FirstOrDefault(c => c.ID == connection.ID);
                // Without a recorded original state, the current data stands in as the original.
                return item == null ? null : item.OriginalData ?? item.Data;
            }
        }

        internal override IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline)
        {
            List<DatabaseConnectionInformation> list;
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                // Loading also refreshes Version and CacheID from the file.
                Version = doc.Version;
                CacheID = doc.CacheID;
                list = doc.Connections
                    .Where(c => c.OfflineAction != OfflineAction.Delete.ToString())
                    .Select(c => new DatabaseConnectionInformation { ConnectionID = c.ID, Data = c.Data })
                    .ToList();
            }

            // Deserialization runs outside the lock. A null result gives an empty list.
            return DatabaseConnectionInformation.DeserializeData(list) ?? new Connection[0];
        }

        internal override void DoRemove(Connection connection)
        {
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                // The file is rewritten only when something was removed.
                if (doc.Connections.RemoveAll(c => c.ID == connection.ID) > 0)
                {
                    Save(doc);
                }
            }
        }

        internal override void DoSetVersion(byte[] rollbackVersion)
        {
            // The data source and the engine take the version first, then it is written to the
            // file.
            DataSource.ConnectionCacheVersion = rollbackVersion;
            Version = rollbackVersion;
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                doc.Version = rollbackVersion;
                Save(doc);
            }
        }

        internal override List<OfflineChange> GetOfflineEdits()
        {
            List<DatabaseConnectionInformation> list;
            lock (sync)
            {
                list = Load().Connections
                    .Where(c => c.OfflineAction == OfflineAction.Add.ToString() || c.OfflineAction == OfflineAction.Edit.ToString() || c.OfflineAction == OfflineAction.Delete.ToString())
                    .Select(c => new DatabaseConnectionInformation { ConnectionID = c.ID, Data = c.Data })
                    .ToList();
            }

            // Entries that fail to deserialize come back null and are dropped.
            return (DatabaseConnectionInformation.DeserializeData(list) ?? new Connection[0])
                .Where(c => c != null)
                .Select(c => new OfflineChange { Offline = c, OriginalXml = GetOriginalData(c) })
                .ToList();
        }

        internal override void InitializeDatabase()
        {
            DoInitialize();
        }

        internal override void UpdateDataSourceSettings()
        {
            DataSourceSettings dataSourceSettings = Kernel.ConnectionService.DataSourceSettings;
            string settings;
            try
            {
                // The settings are written in FullSync mode. The finally puts the mode back to
                // Database, whatever it was before, even if serialization throws.
                dataSourceSettings.SerializationMode = SerializationMode.FullSync;
                settings = SerializationManager.SaveObjectToString(dataSourceSettings);
            }
            finally
            {
                dataSourceSettings.SerializationMode = SerializationMode.Database;
            }

            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                doc.Settings = settings;
                Save(doc);
            }
        }

        internal override void UpdateOffline(DateTime expiration)
        {
            // The base runs first; the CacheID and Version written below are read after it.
            base.UpdateOffline(expiration);
            // Unlike UpdateDataSourceSettings, the settings are serialized in their current mode.
            string settings = SerializationManager.SaveObjectToString(Kernel.ConnectionService.DataSourceSettings);
            lock (sync)
            {
                OfflineCacheDocument doc = Load();
                doc.CacheID = CacheID;
                doc.Version = Version;
                doc.Expiration = expiration;
                doc.Settings = settings;
                Save(doc);
            }
        }

        protected override void DoLoadCacheID()
        {
            lock (sync)
            {
                CacheID = Load().CacheID;
            }
        }

        protected override void DoLoadVersion()
        {
            lock (sync)
            {
                Version = Load().Version;
            }
        }

        private OfflineCacheDocument Load()
        {
            // The cached copy is returned, so later changes to the file are seen only after
            // ReleaseResources or a forced initialize.
            if (document != null)
            {
                return document;
            }

            string fileName = OfflineFileName;
            if (!File.Exists(fileName))
            {
                // A missing file gives an empty document that is cached but not written. The first
                // Save creates the file.
                return document = new OfflineCacheDocument();
            }

            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    document = (OfflineCacheDocument)new XmlSerializer(typeof(OfflineCacheDocument)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                // An unreadable file is logged and rethrown. The cache stays null, so the next
                // Load tries the file again.
                LogManager.LogDebug(ex);
                throw;
            }

            return document;
        }

        private void Save(OfflineCacheDocument doc)
        {
            // The cache takes the document before writing, so if the write fails, memory holds
            // changes the file lacks.
            document = doc;
            string fileName = OfflineFileName;
            // The XML is written to a side file first, so a failed write leaves the old file
            // whole. A leftover .tmp is overwritten by the next Save.
            string temp = fileName + ".tmp";
            using (FileStream stream = File.Create(temp))
            {
                new XmlSerializer(typeof(OfflineCacheDocument)).Serialize(stream, doc);
            }

            if (File.Exists(fileName))
            {
                // File.Replace needs an existing target, and File.Move fails on one, hence the two
                // paths.
                File.Replace(temp, fileName, null);
            }
            else
            {
                File.Move(temp, fileName);
            }
        }
    }

    /// <summary>The compound-file offline engine (first format).</summary>
    public class OpenMCDFOfflineEngine : FileOfflineEngine
    {
        public OpenMCDFOfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource)
        {
        }
    }

    /// <summary>The compound-file offline engine (second format, the default).</summary>
    public class OpenMCDFv2OfflineEngine : FileOfflineEngine
    {
        public OpenMCDFv2OfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource)
        {
        }
    }

    /// <summary>Content of an offline cache file.</summary>
    [XmlRoot("OfflineCache")]
    public class OfflineCacheDocument
    {
        public Guid CacheID { get; set; }

        /// <summary>
        /// XmlSerializer writes the bytes as base64.
        /// </summary>
        public byte[] Version { get; set; }

        public DateTime? Expiration { get; set; }

        public string Settings { get; set; }

        /// <summary>
        /// The lists start empty so that both a new document and a file lacking the element give
        /// lists, never null.
        /// </summary>
        public List<OfflineCacheConnection> Connections { get; set; } = new List<OfflineCacheConnection>();

        public List<OfflineCacheProperty> Properties { get; set; } = new List<OfflineCacheProperty>();
    }

    public class OfflineCacheConnection
    {
        public Guid ID { get; set; }

        public string Data { get; set; }

        public string OriginalData { get; set; }

        /// <summary>
        /// This holds the OfflineAction enum name, or null when there is none.
        /// </summary>
        public string OfflineAction { get; set; }
    }

    public class OfflineCacheProperty
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
