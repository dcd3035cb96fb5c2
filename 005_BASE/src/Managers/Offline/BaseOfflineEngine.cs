/*
 * Shared logic of the offline cache engines; storage is left to the abstract Do members that each
 * engine implements. Named properties go through GetProperty and SetProperty, which keep the
 * values already read or written per name until ClearEngine or OfflineUnloaded empties them. Cache
 * id, version and expiration are loaded on first read, each behind its own loaded flag. Offline
 * edits are kept together with the entry's earlier serialized form, which ReApplyToOffline carries
 * forward and RollbackChanges writes back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Local cache of a data source (one file per data source and vault) that lets it be used offline: the entries
    /// with their pending offline changes, meta data (cache id, version, expiration) and named properties
    /// (security info, vault, private vault, user overrides). Engines (SQLite, compound file) hold the storage.
    /// </summary>
    public abstract class BaseOfflineEngine
    {
        private const string PropertyDatabaseVersion = "DatabaseVersion";
        private const string PropertyOfflineHash = "OfflineHash";
        private const string PropertyOfflineUserName = "OfflineUserName";
        private const string PropertyPrivateConnections = "PrivateConnections";
        private const string PropertyPrivateConnectionCacheID = "PrivateCacheID";
        private const string PropertyPrivateConnectionCacheIDOriginal = "PrivateCacheIDOrig";
        private const string PropertyRepository = "Repository";
        private const string PropertySecurityInfo = "SecurityInfo";
        private const string PropertyUser = "User";
        private const string PropertyUserOverrides = "UserOverrides";
        private const string PropertyUserOverridesHash = "UserOverridesHash";
        private const string PropertyUserOverridesHashOriginal = "UserOverridesHashOrig";
        private const string PropertyWebServerInfo = "WebServerInfo";

        /// <summary>
        /// Values read from or written to the file, by property name, null values included. Every
        /// access locks on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, string> propertyCache = new Dictionary<string, string>();
        /// <summary>
        /// Nesting depth of BeginBatch and EndBatch calls. The batch lasts until the depth falls
        /// back to zero.
        /// </summary>
        private int batchCount;
        private Guid cacheID;
        private bool cacheIDLoaded;
        private DateTime? expiration;
        private bool expirationLoaded;
        private byte[] version;
        private bool versionLoaded;

        protected BaseOfflineEngine(BaseConnectionDataSource dataSource)
        {
            DataSource = dataSource;
        }

        public BaseConnectionDataSource DataSource { get; set; }

        /// <summary>The engine of the data source's shared meta data (not of one vault).</summary>
        public bool IsMeta { get; set; }

        public bool IsInBatch => batchCount > 0;

        public Guid CacheID
        {
            get
            {
                // The flag is set before loading, so with no file the id stays Guid.Empty and the
                // file is not checked again until ClearEngine resets the flag.
                if (!cacheIDLoaded)
                {
                    cacheIDLoaded = true;
                    if (Exists)
                    {
                        DoLoadCacheID();
                    }
                }

                return cacheID;
            }

            set
            {
                // Setting the id marks it as loaded, so a later read returns this value instead of
                // reading the file over it.
                cacheIDLoaded = true;
                cacheID = value;
            }
        }

        public byte[] Version
        {
            get
            {
                if (!versionLoaded)
                {
                    versionLoaded = true;
                    if (Exists)
                    {
                        DoLoadVersion();
                    }
                }

                // With no version stored (no file, or nothing loaded), the data source's minimum
                // version is returned.
                return version ?? BaseConnectionDataSource.MinVersion;
            }

            set
            {
                versionLoaded = true;
                version = value;
            }
        }

        public int DatabaseVersion
        {
            // Stored as invariant-culture text; missing or unparsable text reads as 0.
            get => int.TryParse(GetProperty(PropertyDatabaseVersion), out int value) ? value : 0;
            set => SetProperty(PropertyDatabaseVersion, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public bool Exists => File.Exists(OfflineFileName);

        public bool IsExpired
        {
            get
            {
                if (!expirationLoaded)
                {
                    // Read only once. A read that fails is logged and counts as no expiration, as
                    // a missing file does, and with no expiration the cache is not expired.
                    expirationLoaded = true;
                    try
                    {
                        expiration = Exists ? DoGetExpiration() : null;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogDebug(ex);
                        expiration = null;
                    }
                }

                // Expired only when a date is stored and it is already past in local time.
                return expiration.HasValue && expiration.Value < DateTime.Now;
            }
        }

        /// <summary>The cache file: in the offline folder, one folder per data source, one file per vault (or the meta file).</summary>
        public virtual string OfflineFileName
        {
            get
            {
                // Reading the name creates the data source's folder when it is missing, so engines
                // can create the file at this path right away.
                string directory = Path.Combine(Kernel.FileService.OfflineDataDirectory, DataSource.ID.ToString());
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // The vault id is lower-cased so that one vault maps to one file. For example, no
                // vault id gives Offline_Default.db, and the meta engine gives Offline_META.db.
                string suffix = IsMeta ? "META" : (string.IsNullOrEmpty(DataSource.RepositoryID) ? "Default" : DataSource.RepositoryID.ToLowerInvariant());
                return Path.Combine(directory, "Offline_" + suffix + FileExtension);
            }
        }

        protected virtual string FileExtension => ".db";

        public virtual bool HasOfflineSessionChanges => false;

        /// <summary>
        /// Compares the current hash with the one kept at load. Null and empty count as equal, so
        /// two missing values are no change.
        /// </summary>
        public bool HasOfflineUserSpecificSettingsChanges => !string.Equals(UserOverridesHash ?? string.Empty, UserOverridesHashOriginal ?? string.Empty, StringComparison.Ordinal);

        /// <summary>
        /// The same test for the private vault cache ids, ignoring case.
        /// </summary>
        public bool HasOfflinePrivateVaultChanges => !string.Equals(PrivateConnectionCacheID ?? string.Empty, PrivateConnectionCacheIDOriginal ?? string.Empty, StringComparison.OrdinalIgnoreCase);

        public bool HasOfflineChanges => HasOfflineSessionChanges || HasOfflineUserSpecificSettingsChanges || HasOfflinePrivateVaultChanges;

        /// <summary>True when the cache holds at least one entry to open offline.</summary>
        public virtual bool HasSessions => Exists && !IsExpired && LoadConnectionsFromOfflineFile().Any();

        public string OfflineHash { get => GetProperty(PropertyOfflineHash); set => SetProperty(PropertyOfflineHash, value); }

        public string OfflineUserName { get => GetProperty(PropertyOfflineUserName); set => SetProperty(PropertyOfflineUserName, value); }

        public string PrivateConnections { get => GetProperty(PropertyPrivateConnections); set => SetProperty(PropertyPrivateConnections, value); }

        public string PrivateConnectionCacheID { get => GetProperty(PropertyPrivateConnectionCacheID); set => SetProperty(PropertyPrivateConnectionCacheID, value); }

        public string PrivateConnectionCacheIDOriginal { get => GetProperty(PropertyPrivateConnectionCacheIDOriginal); set => SetProperty(PropertyPrivateConnectionCacheIDOriginal, value); }

        /// <summary>The data source's vault (RepositoryEntity) serialized.</summary>
        public string Repository { get => GetProperty(PropertyRepository); set => SetProperty(PropertyRepository, value); }

        public string UserOverrides { get => GetProperty(PropertyUserOverrides); set => SetProperty(PropertyUserOverrides, value); }

        public string UserOverridesHash { get => GetProperty(PropertyUserOverridesHash); set => SetProperty(PropertyUserOverridesHash, value); }

        public string UserOverridesHashOriginal { get => GetProperty(PropertyUserOverridesHashOriginal); set => SetProperty(PropertyUserOverridesHashOriginal, value); }

        public SecurityInfo SecurityInfoObject
        {
            get => LoadObject<SecurityInfo>(PropertySecurityInfo);
            set => SaveObject(PropertySecurityInfo, value);
        }

        public WebServerInfo WebServerInfo
        {
            get => LoadObject<WebServerInfo>(PropertyWebServerInfo);
            set => SaveObject(PropertyWebServerInfo, value);
        }

        /// <summary>The user logged in when the cache was saved, used while offline.</summary>
        public UserEntity User
        {
            get => LoadObject<UserEntity>(PropertyUser);
            set => SaveObject(PropertyUser, value);
        }

        internal abstract string ConnectionString { get; }

        public void Add(IEnumerable<Connection> connections)
        {
            if (connections == null)
            {
                return;
            }

            // Null entries are dropped, and the sequence is read into a list once before the
            // engine sees it.
            DoAdd(connections.Where(c => c != null).ToList());
        }

        public abstract void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData);

        public void BeginBatch()
        {
            // Calls nest: each BeginBatch needs its own EndBatch.
            batchCount++;
        }

        public void EndBatch()
        {
            // Extra EndBatch calls stop at zero instead of going negative.
            if (batchCount > 0)
            {
                batchCount--;
            }
        }

        /// <summary>Forgets what was read from the file, so that the next reads go to the file again.</summary>
        public virtual void ClearEngine()
        {
            lock (propertyCache)
            {
                propertyCache.Clear();
            }

            cacheIDLoaded = false;
            versionLoaded = false;
            expirationLoaded = false;
            // With these values reset, a missing file then reads as no id, no version and no
            // expiration.
            cacheID = Guid.Empty;
            version = null;
            expiration = null;
        }

        public abstract void ClearOfflineFile(bool saveChanges);

        public abstract string DoGetProperty(string propertyName);

        public abstract void DoInitialize(bool force = false);

        public abstract void DoSetProperty(string propertyName, string value);

        public abstract string GetDataSourceSettings();

        public string GetOriginalData(Connection connection)
        {
            // A null entry gives null without reaching the engine.
            return connection == null ? null : DoGetOriginalData(connection);
        }

        public string GetProperty(string propertyName)
        {
            lock (propertyCache)
            {
                if (propertyCache.TryGetValue(propertyName, out string cached))
                {
                    return cached;
                }
            }

            // With no file, null is returned and not cached, so once the file exists the property
            // is read from it.
            if (!Exists)
            {
                return null;
            }

            // The engine is initialized before each file read. The read runs outside the lock, so
            // two threads may both read the same name, and the last one fills the cache.
            Initialize();
            string value = DoGetProperty(propertyName);
            lock (propertyCache)
            {
                propertyCache[propertyName] = value;
            }

            return value;
        }

        public void Initialize(bool force = false)
        {
            DoInitialize(force);
        }

        public IEnumerable<Connection> LoadConnectionsFromOfflineFile()
        {
            using (DebugStopwatch stopwatch = DebugStopwatchManager.Create("ReadFromOffline"))
            {
                Initialize();
                // A null result from the engine becomes an empty list. The list is built inside
                // the using block, so the whole read happens before the stopwatch object is
                // disposed.
                return (DoLoadConnectionsFromOfflineFile(stopwatch) ?? new Connection[0]).Where(c => c != null).ToList();
            }
        }

        /// <summary>The cache is no more the current one (disconnected): free the file.</summary>
        public virtual void OfflineUnloaded()
        {
            // The cache is cleared before resources are released, so nothing read from the
            // released file stays in memory.
            ClearEngine();
            ReleaseResources();
        }

        /// <summary>Writes offline edits (again) into the cache, keeping what each entry was before the edit.</summary>
        public void ReApplyToOffline(List<OfflineChange> changes)
        {
            if (changes == null)
            {
                return;
            }

            foreach (OfflineChange change in changes.Where(c => c.Offline != null))
            {
                // The earlier form is the live entry when there is one, otherwise the original the
                // cache already holds. This way reapplying an edit keeps the form from before the
                // edit instead of taking the edited one as the original.
                string original = change.Live != null ? SerializeConnection(change.Live) : GetOriginalData(change.Offline);
                AddOrUpdate(change.Offline, change.Offline.OfflineAction, original);
            }
        }

        public abstract void ReleaseResources();

        public void Remove(Connection connection)
        {
            if (connection != null)
            {
                DoRemove(connection);
            }
        }

        /// <summary>Undoes offline edits: entries go back to what they were before, added ones are removed.</summary>
        public void RollbackChanges(List<OfflineChange> changes)
        {
            if (changes == null)
            {
                return;
            }

            foreach (OfflineChange change in changes.Where(c => c.Offline != null))
            {
                string original = GetOriginalData(change.Offline);
                Connection originalConnection = null;
                // An added entry has no earlier form to go back to, so its original is not read.
                if (!string.IsNullOrEmpty(original) && change.Offline.OfflineAction != OfflineAction.Add)
                {
                    var information = new DatabaseConnectionInformation { Data = original };
                    information.DeserializeData(false);
                    originalConnection = information.Connection;
                }

                // Added entries, entries with no stored original and originals that do not
                // deserialize are removed from the cache.
                if (originalConnection == null)
                {
                    DoRemove(change.Offline);
                }
                else
                {
                    // The original is written back as a plain cached entry, with a null offline
                    // action and null original data.
                    AddOrUpdate(originalConnection, null, null);
                }
            }
        }

        public abstract void SavePassword(string connectionString, SecureString password);

        /// <summary>Flushes the cache to its file; engines that write at once have nothing to do.</summary>
        public virtual void SaveConnections()
        {
        }

        public void SetPrivateVault(string privateConnections, string cacheID, string cacheIDOriginal)
        {
            // Three separate property writes; each goes to the engine and then to the cache.
            PrivateConnections = privateConnections;
            PrivateConnectionCacheID = cacheID;
            PrivateConnectionCacheIDOriginal = cacheIDOriginal;
        }

        public void SetProperty(string propertyName, string value)
        {
            // The engine is written before the cache, so if the write throws, the cache keeps the
            // old value.
            DoSetProperty(propertyName, value);
            lock (propertyCache)
            {
                propertyCache[propertyName] = value;
            }
        }

        public void SetUserOverrides(string userOverrides, string hash, string hashOriginal)
        {
            // The hash and its original are the pair that HasOfflineUserSpecificSettingsChanges
            // compares.
            UserOverrides = userOverrides;
            UserOverridesHash = hash;
            UserOverridesHashOriginal = hashOriginal;
        }

        public void SetVersion(byte[] rollbackVersion)
        {
            // Only the engine's stored version changes; the loaded Version field stays as it is
            // until ClearEngine.
            DoSetVersion(rollbackVersion);
        }

        internal abstract void DoAdd(List<Connection> connections);

        internal abstract DateTime? DoGetExpiration();

        internal abstract string DoGetOriginalData(Connection connection);

        internal abstract IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline);

        internal abstract void DoRemove(Connection connection);

        internal abstract void DoSetVersion(byte[] rollbackVersion);

        internal abstract List<OfflineChange> GetOfflineEdits();

        internal abstract void InitializeDatabase();

        internal abstract void UpdateDataSourceSettings();

        internal virtual void UpdateOffline(DateTime expirationDate)
        {
            expiration = expirationDate;
            // Keeps the new expiration in memory and marks it as loaded, so IsExpired uses it
            // without reading the file.
            expirationLoaded = true;
        }

        protected abstract void DoLoadCacheID();

        protected abstract void DoLoadVersion();

        /// <summary>The entry as the cache stores it: its XML without credentials kept elsewhere.</summary>
        protected static string SerializeConnection(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            SerializationMode mode = connection.SerializationMode;
            try
            {
                // Only the Default mode is switched to Database for this call; any other mode
                // stays as the caller set it.
                if (mode == SerializationMode.Default)
                {
                    connection.SerializationMode = SerializationMode.Database;
                }

                return SerializationManager.SaveObjectToString(connection);
            }
            finally
            {
                // The caller's mode is put back even when serialization throws.
                connection.SerializationMode = mode;
            }
        }

        private T LoadObject<T>(string propertyName) where T : class
        {
            string text = GetProperty(propertyName);
            // Missing or empty text, including what SaveObject writes for null, reads as null.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                return SerializationManager.LoadObjectFromString<T>(text);
            }
            catch (Exception ex)
            {
                // Text that cannot be parsed is logged and read as null instead of throwing.
                LogManager.LogDebug(ex);
                return null;
            }
        }

        private void SaveObject(string propertyName, object value)
        {
            // Stored as the serialized text that LoadObject parses; null becomes empty text.
            SetProperty(propertyName, value == null ? string.Empty : SerializationManager.SaveObjectToString(value));
        }
    }
}
