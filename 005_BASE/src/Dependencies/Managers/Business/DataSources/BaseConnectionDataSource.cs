using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.IO;
using System.Security;
using Daldevel.Analytics.EventInfos.DataSource;
using Daldevel.Resources;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System.Text;
using PasswordManagerAccess.RoboForm;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Represents a data source.
    /// </summary>
    public abstract class BaseConnectionDataSource : IConnectionDataSource, IImageItem, IDisposable
    {

        /// <summary>
        /// These are 8-byte bounds for connection cache versions. MinVersion is also the value
        /// returned when no version is known.
        /// </summary>
        public static readonly byte[] MaxVersion = { 255, 255, 255, 255, 255, 255, 255, 255 };
        public static readonly byte[] MinVersion = { 0, 0, 0, 0, 0, 0, 0, 0 };
        private string connectionCacheId;
        private byte[] connectionCacheVersion;
        private SecureString connectionPassword;
        private int isInBatchCount;
        private bool isOffline;
        private bool isReady;
        private Connection[] protectedGroups;
        private string repositoryId;
        private SessionCachingType sessionCachingType;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseConnectionDataSource" /> class.
        /// </summary>
        protected BaseConnectionDataSource()
        {
            // These run first and call virtual setters, so overrides of DBID or SessionCachingType
            // execute before any derived constructor body.
            InitializeVirtuals();
            Name = string.Empty;
            OfflineVersion = -1;
            ID = Guid.NewGuid();
            PersonalDataSourceID = Guid.Empty;
            LockUICode = string.Empty;
            VersionStamp = string.Empty;
            VPN = new VPNConnection();
            // The Create*SubDataSource factories are virtual and run during base construction.
            // Overrides must not depend on state set in a derived constructor body.
            CreateSubConnection();
            UserSettings = new DataSourceUserSettings();
            Filters = new DataSourceFilters();
            // This sets all three AllowOffline flags to true through the OfflineMode setter. Their
            // own DefaultValue attributes do not apply because those flags are never serialized.
            OfflineMode = OfflineMode.Edit;
            AllowCustomImage = DefaultBoolean.No;
            TwoFactorInfo = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.None };
            PrivateVaultConnectionType = PrivateVaultConnectionType.None;
            PrivateVaultFileName = string.Empty;
            PrivateVaultPromptForMasterKeyPassword = true;
            BackupDirectory = string.Empty;
            BackupFileName = string.Empty;
            BackupConnectionType = BackupConnectionType.None;
            SafeBackupMasterkey = string.Empty;
            OnlineBackupDataSourceName = string.Empty;
            Duo = string.Empty;
            DuoApiHostname = string.Empty;
            RepositoryID = string.Empty;
            RemoteCommandMode = RemoteCommandMode.Blocked;
            LastKnownOfflineMode = OfflineMode.NotAvailable;
            BeforeConnectVPNFileName = string.Empty;
            BeforeConnectVPNDomain = string.Empty;
            BeforeConnectVPNPassword = string.Empty;
            BeforeConnectVPNUsername = string.Empty;

        }

        /// <summary>
        /// Gets the data source category.
        /// </summary>
        /// <value>The data source category.</value>
        [XmlIgnore]
        public abstract DataSourceCategory DataSourceCategory { get; }

        /// <summary>
        /// Gets the type of the data source.
        /// </summary>
        /// <value>The type of the data source.</value>
        public abstract DataSourceType DataSourceType { get; }

        /// <summary>
        /// Gets the data source usage.
        /// </summary>
        /// <value>The data source usage.</value>
        public abstract DataSourceUsage DataSourceUsage { get; }

        /// <summary>
        /// Gets the dashboard image.
        /// </summary>
        [XmlIgnore]
        public virtual Core.Graphics.IImage DashboardImageLarge => ImageResources.DashboardDataSourcesLarge;

        /// <summary>
        /// Gets the name of the SVG.
        /// </summary>
        /// <value>The name of the SVG.</value>
        public abstract string SvgName { get; }

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public abstract string TypeName { get; }

        /// <summary>
        /// Gets the large image.
        /// </summary>
        /// <value>The large image.</value>
        public virtual Core.Graphics.IImage ImageLarge => ImageResources.GetSvgLargeImage(SvgName);

        /// <summary>
        /// Gets the small image.
        /// </summary>
        /// <value>The small image.</value>
        public virtual Core.Graphics.IImage ImageSmall => ImageResources.GetSvgSmallImage(SvgName);

        /// <summary>
        /// The explicit interface image is always the small image.
        /// </summary>
        Core.Graphics.IImage IImageItem.Image => ImageSmall;

        /// <summary>
        /// Gets or sets the type of the allow custom image.
        /// </summary>
        /// <value>The type of the allow custom image.</value>
        [DefaultValue(DefaultBoolean.No)]
        public DefaultBoolean AllowCustomImage { get; set; }

        public virtual bool AllowCustomImageDefaultValue => true;

        public virtual bool AllowDataSourceSettingsHistory => false;

        /// <summary>
        /// Gets or sets the type of the allow offline.
        /// </summary>
        /// <value>The type of the allow offline.</value>
        [DefaultValue(true)]
        public bool AllowOfflineCaching { get; set; }

        /// <summary>
        /// Gets or sets the type of the allow offline edit.
        /// </summary>
        /// <value>The type of the allow offline edit.</value>
        [DefaultValue(false)]
        public bool AllowOfflineEdit { get; set; }

        /// <summary>
        /// Gets or sets the type of the allow offline.
        /// </summary>
        /// <value>The type of the allow offline.</value>
        [DefaultValue(false)]
        public bool AllowOfflineMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to always ask for database password.
        /// </summary>
        /// <value><c>true</c> if always ask for password; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// Gets or sets the attachment.
        /// </summary>
        /// <value>The attachment.</value>
        [XmlIgnore]
        public AttachmentSubDataSource Attachment { get; private set; }

        public virtual bool AttachmentHistorySupported => false;

        [DefaultValue("")]
        public string AuthAnvilHost { get; set; }

        [DefaultValue("")]
        public string AuthAnvilSiteId { get; set; }

        /// <summary>
        /// Gets a value indicating whether [authentication with active directory].
        /// </summary>
        /// <value><c>true</c> if [authentication with active directory]; otherwise, <c>false</c>.</value>
        public virtual bool AuthenticationWithActiveDirectory => false;

        /// <summary>
        /// Gets a value indicating whether [authentication with azure AD].
        /// </summary>
        /// <value><c>true</c> if [authentication with azure AD]; otherwise, <c>false</c>.</value>
        public virtual bool AuthenticationWithAzureAD => false;

        /// <summary>
        /// Gets or sets a value indicating whether to automatically go offline.
        /// </summary>
        /// <value><c>true</c> if automatically going offline; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool AutoGoOffline { get; set; }

        /// <summary>
        /// Gets or sets the type of the automatic refresh.
        /// </summary>
        /// <value>The type of the automatic refresh.</value>
        [DefaultValue(0)]
        public int AutoRefreshInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to [backup confirmed].
        /// </summary>
        /// <value><c>true</c> if [backup confirmed]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool BackupConfirmed { get; set; }

        /// <summary>
        /// Gets or sets the type of the backup connection.
        /// </summary>
        /// <value>The type of the backup connection.</value>
        [DefaultValue(BackupConnectionType.None)]
        public BackupConnectionType BackupConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the backup directory.
        /// </summary>
        /// <value>The backup directory.</value>
        [DefaultValue("")]
        public string BackupDirectory { get; set; }

        public virtual bool BackupEnabled => false;

        /// <summary>
        /// Gets or sets the name of the backup file.
        /// </summary>
        /// <value>The name of the backup file.</value>
        [DefaultValue("")]
        public string BackupFileName { get; set; }

        /// <summary>
        /// Gets or sets the backup master key.
        /// </summary>
        /// <value>The backup master key.</value>
        [XmlIgnore]
        public string BackupMasterkey
        {
            get
            {
                // Empty ciphertext reads as empty without calling decrypt. Null or empty plaintext
                // is stored as empty, so empty round-trips unchanged.
                if (string.IsNullOrEmpty(SafeBackupMasterkey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeBackupMasterkey, Key());
            }
            set => SafeBackupMasterkey = string.IsNullOrEmpty(value) ? string.Empty : BusinessManager.EncryptionService.EncryptBasic(value, Key());
        }

        [DefaultValue(DataSourceVPNType.None)]
        public DataSourceVPNType BeforeConnectDataSourceVPNType { get; set; }

        /// <summary>
        /// Gets or sets the domain of BeforeConnect VPN.
        /// </summary>
        [DefaultValue("")]
        public string BeforeConnectVPNDomain { get; set; }

        /// <summary>
        /// Gets or sets the filename of BeforeConnect VPN.
        /// </summary>
        [DefaultValue("")]
        public string BeforeConnectVPNFileName { get; set; }

        [DefaultValue(false)]
        public bool BeforeConnectVPNOverrideCredentials { get; set; }

        /// <summary>
        /// Get or set the password of the BeforeConnect VPN.
        /// </summary>
        [XmlIgnore]
        public string BeforeConnectVPNPassword
        {
            get
            {
                // Empty ciphertext returns empty without decrypting. The setter stores empty for
                // null or empty input.
                if (string.IsNullOrEmpty(SafeBeforeConnectVPNPassword))
                {
                    return string.Empty;
                }

                return EncryptionManager.DecryptBasic(SafeBeforeConnectVPNPassword, Key());
            }
            set => SafeBeforeConnectVPNPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
        }

        /// <summary>
        /// Gets or sets the username of BeforeConnect VPN.
        /// </summary>
        [DefaultValue("")]
        public string BeforeConnectVPNUsername { get; set; }

        /// <summary>
        /// Caching needs both type support and the Intelligent session mode. Either one missing
        /// disables the cache ID and the cache version.
        /// </summary>
        public virtual bool CachingEnabled => SupportIntelligentCaching && SessionCachingType == SessionCachingType.Intelligent;

        public virtual ClearTextPasswordMode ClearTextPasswordMode => ClearTextPasswordMode.Allowed;

        /// <summary>
        /// Gets or sets the identifier of the connection cache.
        /// </summary>
        /// <value>The identifier of the connection cache.</value>
        [XmlIgnore]
        public string ConnectionCacheID
        {
            get
            {
                // With caching disabled, callers always get an empty ID, whatever was stored.
                if (CachingEnabled)
                {
                    return connectionCacheId;
                }
                return String.Empty;
            }

            // Null or empty generates a fresh GUID, so resetting the cache also changes the stored
            // cache ID rather than emptying it.
            set => connectionCacheId = string.IsNullOrEmpty(value) ? Guid.NewGuid().ToString() : value;
        }

        /// <summary>
        /// Gets or sets the connection cache version.
        /// </summary>
        /// <value>The connection cache version.</value>
        [XmlIgnore]
        public byte[] ConnectionCacheVersion
        {
            get
            {
                // MinVersion stands for "no cached version" both when caching is off and when
                // nothing has been set yet.
                if (!CachingEnabled)
                {
                    return MinVersion;
                }

                if (connectionCacheVersion == null)
                {
                    return MinVersion;
                }

                return connectionCacheVersion;
            }

            set => connectionCacheVersion = value;
        }

        [XmlIgnore]
        public List<Tuple<Connection, bool>> ConnectionsResult { get; set; }

        public virtual DateTime CurrentTimezoneTime
        {
            get
            {
                // avoid some issues with our datasource
                if (ConnectionManager.DataSource.ID == ID)
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ConnectionManager.DataSourceSettings.SelectedTimeZone);
                }

                // While offline, the local machine time is used, not the time zone from settings.
                if (OfflineManager.IsOffline)
                {
                    return DateTime.Now;
                }

                return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, GetDataSourceSettings().SelectedTimeZone);
            }
        }

        public virtual DateTime CurrentUtcTime => DateTime.UtcNow;

        /// <summary>
        /// Gets the database version.
        /// </summary>
        /// <value>The database version.</value>
        [XmlIgnore]
        public virtual int DatabaseVersion
        {
            get
            {
                // While offline, going online, not ready or without an upgrader, the offline
                // engine's stored version is used. IsGoingOnline is read from the active data
                // source, not from this instance.
                if (OfflineManager.IsOffline)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                if (ConnectionManager.DataSource.IsGoingOnline)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                if(!DataSourceManager.IsReady)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                if (Upgrader == null)
                {
                    return OfflineEngine.DatabaseVersion;
                }

                var baseConnectionDataSource = Upgrader.DatabaseVersion;

                // The offline engine's copy is kept in sync with the upgrader, so a later offline
                // read reports the last online version.
                if (OfflineEngine.DatabaseVersion != baseConnectionDataSource)
                {
                    OfflineEngine.DatabaseVersion = baseConnectionDataSource;
                }

                return baseConnectionDataSource;
            }
        }

        [DefaultValue("")]
        public virtual string DBID { get; set; }

        [XmlIgnore]
        public virtual bool DefaultSettingsRequired => true;

        public virtual string Description => ToString();

        [DefaultValue(false)]
        public bool DisableLock { get; set; }

        [DefaultValue(false)]
        public bool DisableRevealPassword { get; set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName => Name;

        /// <summary>
        /// Gets the display text.
        /// </summary>
        /// <value>The display text.</value>
        public string DisplayText => ToString();

        [DefaultValue("")]
        public string Duo { get; set; }

        [DefaultValue("")]
        public string DuoApiHostname { get; set; }

        [XmlIgnore]
        public string DuoIntegrationKey
        {
            get
            {
                // Empty ciphertext returns empty without decrypting. The setter stores empty for
                // null or empty input.
                if (string.IsNullOrEmpty(SafeDuoIntegrationKey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeDuoIntegrationKey, Key());
            }
            set => SafeDuoIntegrationKey = string.IsNullOrEmpty(value) ? string.Empty : BusinessManager.EncryptionService.EncryptBasic(value, Key());
        }

        [XmlIgnore]
        public string DuoSecretKey
        {
            get
            {
                // Empty ciphertext returns empty without decrypting. The setter stores empty for
                // null or empty input.
                if (string.IsNullOrEmpty(SafeDuoSecretKey))
                {
                    return string.Empty;
                }
                return BusinessManager.EncryptionService.DecryptBasic(SafeDuoSecretKey, Key());
            }
            set => SafeDuoSecretKey = string.IsNullOrEmpty(value) ? string.Empty : BusinessManager.EncryptionService.EncryptBasic(value, Key());
        }

        [DefaultValue("")]
        public string DuoUsername { get; set; }

        [XmlIgnore]
        public DynamicSubDataSource Dynamic { get; private set; }

        public DataSourceFilters Filters { get; set; }

        public virtual bool ForceSecureFieldsWhenAvailable => false;

        /// <summary>
        /// Gets or sets the google authenticator.
        /// </summary>
        /// <value>The google authenticator.</value>
        [DefaultValue("")]
        public string GoogleAuthenticator { get; set; }

        /// <summary>
        /// Gets or sets the handbook.
        /// </summary>
        /// <value>The handbook.</value>
        [XmlIgnore]
        public HandbookSubDataSource Handbook { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [has prompted for master key].
        /// </summary>
        /// <value><c>true</c> if [has prompted for master key]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public bool HasPromptedForMasterKey { get; set; }

        /// <summary>
        /// Gets a value indicating whether [has two factor configured].
        /// </summary>
        /// <value><c>true</c> if [has two factor configured]; otherwise, <c>false</c>.</value>
        public bool HasTwoFactorConfigured => TwoFactorInfo != null && TwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None;

        /// <summary>
        /// Gets or sets a value indicating whether this instance has verified prompt for offline mode.
        /// </summary>
        /// <value><c>true</c> if this instance has verified prompt for offline mode; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool HasVerifiedPromptForOfflineMode { get; set; }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public virtual Guid ID { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>The information.</value>
        [XmlIgnore]
        public InformationSubDataSource Information { get; private set; }

        public virtual bool IsAccessRequestSupported => false;

        public virtual bool IsAdvancedDataSource => false;

        /// <summary>
        /// Gets a value indicating whether this instance is authenticated.
        /// </summary>
        /// <value><c>true</c> if this instance is authenticated; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public virtual bool IsAuthenticated => DataSourceAuthenticationManager.IsAuthenticated(this);

        public virtual bool IsAuthenticateSupported => false;

        /// <summary>
        /// Auto refresh counts as supported only for a positive interval, so zero disables it.
        /// </summary>
        public virtual bool IsAutoRefreshSupported => AutoRefreshInterval > 0;

        public virtual bool IsConnectionDataSource => true;

        public virtual bool IsCustomOffline => false;

        public virtual bool IsCustomOfflineModeAvailable => false;

        public virtual bool IsDataSourceSettingsSupported => true;

        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        public virtual bool IsDeprecated => false;

        public virtual bool IsDisableSqlUserManagementSupported => false;

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsDisposed { get; private set; }

        public virtual bool IsDuplicateFolderRemovalSupported => false;

        public virtual bool IsEnterpriseDataSource => DataSourceUsage == DataSourceUsage.Enterprise;

        public virtual bool IsExpired => false;

        /// <summary>
        /// Gets or sets a value indicating whether [is going online].
        /// </summary>
        /// <value><c>true</c> if [is going online]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsGoingOnline { get; set; }

        /// <summary>
        /// True while at least one BeginBatch has not been matched by an EndBatch.
        /// </summary>
        public bool IsInBatch => isInBatchCount > 0;

        public virtual bool IsIndexRebuildSupported => false;

        /// <summary>
        /// Gets a value indicating whether this instance is internal.
        /// </summary>
        /// <value><c>true</c> if this instance is internal; otherwise, <c>false</c>.</value>
        public virtual bool IsInternal => false;

        public virtual bool IsLimitedMode => false;

        /// <summary>
        /// Live means this instance is currently in the data source manager's list.
        /// </summary>
        public bool IsLive => DataSourceManager.DataSources.Contains(this);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is logged.
        /// </summary>
        /// <value><c>true</c> if this instance is logged; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public virtual bool IsLogged { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is offline.
        /// </summary>
        /// <value><c>true</c> if this instance is offline; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsOffline
        {
            get => isOffline;

            set
            {
                var original = isOffline;

                isOffline = value;
                // Going offline forces ready. Going back online assigns false, which the sticky
                // IsReady setter ignores.
                IsReady = value; //Force to be ready when going offline

                // OfflineChanged runs only on an actual transition, not when the same value is
                // assigned again.
                if (original != value)
                {
                    OfflineChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is offline cache dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is offline cache dirty; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsOfflineCacheDirty { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is offline initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is offline initialized; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsOfflineInitialized { get; set; }

        public virtual bool IsPrivateVaultFavoritesSupported => true;

        [DefaultValue(false)]
        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ready.
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public virtual bool IsReady
        {
            // Ready is also true while logged in, regardless of the stored flag.
            get => isReady || IsLogged;

            // OR-assignment makes readiness sticky: once true, assigning false has no effect on
            // the stored flag.
            set => isReady |= value;
        }

        public bool IsSecuritySupported => Security.IsSupported;

        public virtual bool IsServerBackupSupported => false;

        public bool IsTwoFactorAvailable => TwoFactorInfo.IsAvailable;

        public bool IsTwoFactorLocked
        {
            get
            {
                // Once two-factor has been validated, or when no two-factor info exists, the data
                // source is never reported as locked.
                if(IsTwoFactorChecked)
                {
                    return false;
                }

                if (TwoFactorInfo == null)
                {
                    return false;
                }

                return TwoFactorInfo.IsAvailable;
            }
        }

        [DefaultValue(OfflineMode.NotAvailable)]
        public OfflineMode LastKnownOfflineMode { get; set; }

        [XmlIgnore]
        public string LastSystemMessage { get; set; }

        /// <summary>
        /// Gets or sets the UI lock code.
        /// </summary>
        /// <value>The UI lock code.</value>
        [DefaultValue("")]
        public string LockUICode { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        [XmlIgnore]
        public LogSubDataSource Log { get; private set; }

        public virtual bool MasterPasswordEnabled => false;

        /// <summary>
        /// Gets or sets the MRU.
        /// </summary>
        /// <value>The MRU.</value>
        [XmlIgnore]
        public MRUSubDataSource MRU { get; private set; }

        public virtual bool MustResolveSensitiveProperties => false;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [DefaultValue("")]
        public string Name { get; set; }

        /// <summary>
        /// Example: "DataSource" followed by the DataSourceType enum name. The default image file
        /// names append "Large.png" or "Small.png" to it.
        /// </summary>
        public virtual string NameID => "DataSource" + DataSourceType;

        /// <summary>
        /// Gets the offline engine.
        /// </summary>
        /// <value>The offline engine.</value>
        public BaseOfflineEngine OfflineEngine => OfflineManager.GetOfflineEngine(this);

        /// <summary>
        /// Gets or sets the type of the offline.
        /// </summary>
        /// <value>The type of the offline.</value>
        public OfflineMode OfflineMode
        {
            get
            {
                // Precedence is override, then Edit, then View, then Cache, then None. The highest
                // enabled flag wins even if a lower flag is false.
                if (OfflineModeOverride != OfflineMode.NotAvailable)
                {
                    return OfflineModeOverride;
                }

                if (AllowOfflineEdit)
                {
                    return OfflineMode.Edit;
                }

                if (AllowOfflineMode)
                {
                    return OfflineMode.View;
                }

                if (AllowOfflineCaching)
                {
                    return OfflineMode.Cache;
                }

                return OfflineMode.None;
            }

            set
            {
                // Each level also turns on every lower level, so the flags always read back as the
                // same mode. Values outside these four cases, such as NotAvailable, leave the
                // flags unchanged.
                switch (value)
                {
                    case OfflineMode.None:
                        AllowOfflineCaching = false;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.Cache:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = false;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.View:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = false;
                        break;
                    case OfflineMode.Edit:
                        AllowOfflineCaching = true;
                        AllowOfflineMode = true;
                        AllowOfflineEdit = true;
                        break;
                }
            }
        }

        public SecureString OfflinePassword
        {
            get
            {
                // The derived password is cached until ResetOfflinePassword. With
                // OfflineSecurity.None nothing is cached and null is returned each time.
                if (connectionPassword != null)
                {
                    return connectionPassword;
                }

                switch (OptionManager.Options.OfflineSecurity)
                {
                    case OfflineSecurity.AllDataSources:
                        // The hash input depends on the machine name and the data source ID.
                        // Example: machine "PC01" with ID g hashes "PC01" followed by g, so the
                        // same cache on another machine gets a different password.
                        connectionPassword = EncryptionManager.CreateHash(DefaultSecurity).ToSecureString();
                        break;
                    case OfflineSecurity.SpecificDataSources:
                        // The offline manager password is prepended to the machine name and ID
                        // before hashing, so changing that password changes this value.
                        connectionPassword = (EncryptionManager.CreateHash(OfflineManager.Password.FromSecureString() + DefaultSecurity)).ToSecureString();
                        break;
                    case OfflineSecurity.None:
                        break;
                }

                return connectionPassword;
            }
        }

        /// <summary>
        /// Gets or sets the offline version.
        /// </summary>
        /// <value>The offline version.</value>
        [XmlIgnore]
        public int OfflineVersion { get; set; }

        /// <summary>
        /// Gets or sets the name of the online backup data source.
        /// </summary>
        /// <value>The name of the online backup data source.</value>
        [DefaultValue("")]
        public string OnlineBackupDataSourceName { get; set; }

        /// <summary>
        /// Gets or sets the password history.
        /// </summary>
        /// <value>The password history.</value>
        [XmlIgnore]
        public PasswordHistorySubDataSource PasswordHistory { get; private set; }

        public Guid PersonalDataSourceID { get; set; }

        [DefaultValue(PingOnlineMethod.None)]
        public PingOnlineMethod PingOnlineMethod { get; set; }

        /// <summary>
        /// Gets or sets the type of the private vault.
        /// </summary>
        /// <value>The type of the private vault.</value>
        [DefaultValue(PrivateVaultConnectionType.None)]
        public PrivateVaultConnectionType PrivateVaultConnectionType { get; set; }

        public BaseConnectionDataSource PrivateVaultDataSource { get; set; }

        /// <summary>
        /// Gets or sets the name of the private vault file.
        /// </summary>
        /// <value>The name of the private vault file.</value>
        [DefaultValue("")]
        public string PrivateVaultFileName { get; set; }

        /// <summary>
        /// Gets or sets the private vault master key.
        /// </summary>
        /// <value>The private vault master key.</value>
        [XmlIgnore]
        public SecureString PrivateVaultMasterKey { get; set; }

        /// <summary>
        /// Gets or sets the private vault password.
        /// </summary>
        /// <value>The private vault password.</value>
        [XmlIgnore]
        public virtual string PrivateVaultMasterKeyPassword
        {
            get
            {
                // Empty ciphertext returns empty without decrypting. The setter stores empty for
                // null or empty input.
                if (string.IsNullOrEmpty(SafePrivateVaultMasterKeyPassword))
                {
                    return string.Empty;
                }

                return EncryptionManager.DecryptBasic(SafePrivateVaultMasterKeyPassword, Key());
            }
            set => SafePrivateVaultMasterKeyPassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key());
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is private vault mode.
        /// </summary>
        /// <value><c>true</c> if this instance is private vault mode; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool PrivateVaultMode { get; set; }

        [XmlIgnore]
        public BaseConnectionDataSource PrivateVaultParentDataSource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to [prompt for master key password].
        /// </summary>
        /// <value><c>true</c> if [prompt for master key password]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        public bool PrivateVaultPromptForMasterKeyPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [prompt for offline mode].
        /// </summary>
        /// <value><c>true</c> if [prompt for offline mode]; otherwise, <c>false</c>.</value>
        [DefaultValue(false)]
        public virtual bool PromptForOfflineMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [protect with fingerprint].
        /// </summary>
        [DefaultValue(false)]
        public bool ProtectWithFingerprint { get; set; }

        [DefaultValue(RemoteCommandMode.Blocked)]
        public RemoteCommandMode RemoteCommandMode { get; set; }

        /// <summary>
        /// Gets or sets the repository.
        /// </summary>
        public RepositoryEntity Repository { get; set; }

        /// <summary>
        /// Gets or sets the repository ID.
        /// </summary>
        /// <value>The repository ID.</value>
        [DefaultValue("")]
        public virtual string RepositoryID
        {
            // Never returns null: an unset repository ID reads as empty.
            get => repositoryId ?? string.Empty;

            set => repositoryId = value;
        }

        /// <summary>
        /// Gets or sets the safe backup masterkey.
        /// </summary>
        /// <value>The safe backup masterkey.</value>
        [DefaultValue("")]
        public string SafeBackupMasterkey { get; set; }

        /// <summary>
        /// Gets or sets the safe password of BeforeConnect VPN.
        /// </summary>
        [DefaultValue("")]
        public string SafeBeforeConnectVPNPassword { get; set; }

        [DefaultValue("")]
        public string SafeDuoIntegrationKey { get; set; }

        [DefaultValue("")]
        public string SafeDuoSecretKey { get; set; }

        /// <summary>
        /// Gets or sets the private vault password encrypted.
        /// </summary>
        /// <value>The private vault password encrypted.</value>
        [DefaultValue("")]
        public string SafePrivateVaultMasterKeyPassword { get; set; }

        /// <summary>
        /// Gets or sets the security.
        /// </summary>
        /// <value>The security.</value>
        [XmlIgnore]
        public SecuritySubDataSource Security { get; private set; }

        [DefaultValue(SessionCachingType.Intelligent)]
        public virtual SessionCachingType SessionCachingType
        {
            get
            {
                // A stored UnlockedSession always reads back as Intelligent, so Assign and caching
                // checks never see UnlockedSession.
                if (sessionCachingType == SessionCachingType.UnlockedSession)
                {
                    return SessionCachingType.Intelligent;
                }

                return sessionCachingType;
            }

            set => sessionCachingType = value;
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        [XmlIgnore]
        public StateSubDataSource State { get; private set; }

        public virtual string SubTypeValue => string.Empty;

        public virtual bool SupportBackup => false;

        public virtual bool SupportDatabaseDiagnostic => false;

        public virtual bool SupportDataSourceInfoHtml => false;

        public virtual bool SupportDisablingDefaultTemplateEditing => true;

        public virtual bool SupportDocumentationTabVisibility => true;

        public virtual bool SupportDynamicRootCreation => true;

        public virtual bool SupportEntryExpiringNotification => false;

        public virtual bool SupportHandbookPageSummaries => false;

        public virtual bool SupportIntelligentCaching => false;

        public virtual bool SupportLastUsageLogs => false;

        public virtual bool SupportLogOff => false;

        public virtual bool SupportMasterKey => false;

        public virtual bool SupportMultiVaultSearch => false;

        public virtual bool SupportOfflineMode => false;

        public virtual bool SupportOverrideConnectionCredentialsWithPAM => false;

        public virtual bool SupportPackDataSource => false;

        public virtual bool SupportPAM => false;

        public virtual bool SupportPAMApproval => false;

        public virtual bool SupportPingOnline => false;

        public virtual bool SupportRecordingServer => false;

        public virtual bool SupportRemoteCommandsThroughDataSource => false;

        public virtual bool SupportRemoteTRPRecording => false;

        public virtual bool SupportReports => true;

        public virtual bool SupportRoamingSettings => false;

        public virtual bool SupportsChildGroupRename => false;

        public virtual bool SupportServerCacheReset => false;

        public virtual bool SupportTimeBasedAccess => false;

        public virtual bool SupportUserTimeBasedAccess => false;

        public virtual bool SupportValidateToken => false;

        public virtual bool SupportVirtualFolders => true;

        /// <summary>
        /// Gets or sets the todo.
        /// </summary>
        /// <value>The todo.</value>
        [XmlIgnore]
        public TodoSubDataSource Todo { get; private set; }

        public TwoFactorInfo TwoFactorInfo { get; set; }

        [XmlIgnore]
        public DatabaseUpdater Upgrader { get; protected set; }

        [XmlIgnore]
        public virtual bool UserCancelled { get; set; }

        /// <summary>
        /// Gets or sets the user settings.
        /// </summary>
        /// <value>The user settings.</value>
        public DataSourceUserSettings UserSettings { get; set; }

        /// <summary>
        /// Gets or sets the version stamp.
        /// </summary>
        /// <value>The version stamp.</value>
        [DefaultValue("")]
        public string VersionStamp { get; set; }

        /// <summary>
        /// Gets or sets the VPN.
        /// </summary>
        /// <value>The VPN.</value>
        public VPNConnection VPN { get; set; }

        [DefaultValue("")]
        public string Yubikey { get; set; }

        /// <summary>
        /// Gets the default large image file name.
        /// </summary>
        /// <value>The default large image file name.</value>
        protected string DefaultLargeImageFileName => FileManager.GetImageNameFromDefaultDirectory(NameID + "Large.png");

        /// <summary>
        /// Gets the default small image file name.
        /// </summary>
        /// <value>The default small image file name.</value>
        protected string DefaultSmallImageFileName => FileManager.GetImageNameFromDefaultDirectory(NameID + "Small.png");

        protected bool IsTwoFactorChecked { get; set; }

        protected virtual OfflineMode OfflineModeOverride => OfflineMode.NotAvailable;

        /// <summary>
        /// Gets the default security.
        /// </summary>
        /// <value>The default security.</value>
        private string DefaultSecurity => $"{Environment.MachineName}{ID}";

        /// <summary>
        /// Deletes the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public abstract bool DeleteConnection(Connection connection);

        /// <summary>
        /// Gets the connections.
        /// </summary>
        /// <returns></returns>
        public abstract Connection[] GetConnections();

        /// <summary>
        /// Saves the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns></returns>
        public abstract bool? SaveConnection(Connection connection);

        /// <summary>
        /// Creates the private vault data source.
        /// </summary>
        /// <returns></returns>
        public virtual BaseConnectionDataSource CreatePrivateVaultDataSource()
        {
            return Kernel.DataSourceService.CreatePrivateVaultXmlDataSource();
        }

        /// <summary>
        /// Adds or update a license.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns></returns>
        public virtual SaveDataRowResult AddOrUpdateLicense(DataSourceLicense license)
        {
            var dataSourceSettings = GetDataSourceSettings();
            var licenses = dataSourceSettings.Licenses.ToList();
            // Licenses are matched by ID. An existing one is removed and the new one appended, so
            // the result reports Updated or Inserted.
            var result = licenses.Any(l => l.ID == license.ID);

            if(result)
            {
                ArrayUtils.Remove(licenses, l => l.ID == license.ID);
            }

            licenses.Add(license);
            dataSourceSettings.Licenses = licenses.ToArray();
            
            // The base SaveLicense returns NotImplemented, so here the result is always Failed
            // unless a derived type saves licenses.
            if (SaveLicense(licenses.ToArray()).Result != SaveResult.Success)
            {
                return SaveDataRowResult.Failed;
            }

            // Settings are refreshed only after a successful save.
            ConnectionManager.RefreshDataSourceSettings();
            return result ? SaveDataRowResult.Updated : SaveDataRowResult.Inserted;
        }

        /// <summary>
        /// Called when [selected].
        /// </summary>
        public virtual void AfterSelect()
        {
        }

        /// <summary>
        /// Allows the offline.
        /// </summary>
        /// <param name="offlineMode">The offline mode.</param>
        /// <returns></returns>
        public bool AllowOffline(OfflineMode offlineMode = OfflineMode.Cache)
        {
            // Every term is ANDed into one mask: policy, support (Edit or None), repository
            // permission (Edit or None) and the configured mode. The result must still equal the
            // requested mode, so a single None term makes any non-empty request fail. Edit serves
            // as the all-permitting mask for the support and repository terms.
            return (PolicyManager.Policy.OfflineMode & (SupportOfflineMode ? OfflineMode.Edit : OfflineMode.None) &
                                  (Repository == null || Repository.IsAllowedOffline ? OfflineMode.Edit : OfflineMode.None) &
                                  OfflineMode & offlineMode) == offlineMode;
        }

        public virtual void ApproveAccessRequest(Guid id, string message, DateTime? expirationDate)
        {
        }

        /// <summary>
        /// Copies this instance's settings into the target, not the other way round. A null target
        /// is a no-op.
        /// </summary>
        public virtual void Assign(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            // The target takes this instance's ID, which replaces the new GUID its constructor
            // generated.
            dataSource.ID = ID;
            dataSource.IsDefault = IsDefault;
            dataSource.AlwaysAskForPassword = AlwaysAskForPassword;
            dataSource.LockUICode = LockUICode;
            dataSource.VersionStamp = VersionStamp;
            dataSource.IsReadOnly = IsReadOnly;
            dataSource.Name = Name;
            dataSource.AllowOfflineCaching = AllowOfflineCaching;
            dataSource.AllowCustomImage = AllowCustomImage;
            dataSource.AllowOfflineEdit = AllowOfflineEdit;
            dataSource.AllowOfflineMode = AllowOfflineMode;
            dataSource.AutoGoOffline = AutoGoOffline;
            dataSource.PingOnlineMethod = PingOnlineMethod;
            dataSource.PromptForOfflineMode = PromptForOfflineMode;
            dataSource.AutoRefreshInterval = AutoRefreshInterval;
            dataSource.HasPromptedForMasterKey = HasPromptedForMasterKey;
            dataSource.PrivateVaultConnectionType = PrivateVaultConnectionType;
            dataSource.PrivateVaultFileName = PrivateVaultFileName;
            // Secrets are copied through their plaintext properties, so the target re-encrypts
            // them with its own setters.
            dataSource.PrivateVaultMasterKeyPassword = PrivateVaultMasterKeyPassword;
            dataSource.PrivateVaultPromptForMasterKeyPassword = PrivateVaultPromptForMasterKeyPassword;
            // Reference-type settings are cloned so that the two instances do not share mutable
            // objects. Null stays null.
            dataSource.PrivateVaultDataSource = PrivateVaultDataSource == null ? null : PrivateVaultDataSource.Clone();
            dataSource.BackupConfirmed = BackupConfirmed;
            dataSource.OnlineBackupDataSourceName = OnlineBackupDataSourceName;
            dataSource.BackupFileName = BackupFileName;
            dataSource.BackupDirectory = BackupDirectory;
            dataSource.BackupMasterkey = BackupMasterkey;
            dataSource.BackupConnectionType = BackupConnectionType;
            dataSource.SessionCachingType = SessionCachingType;
            dataSource.DisableRevealPassword = DisableRevealPassword;
            dataSource.DisableLock = DisableLock;
            dataSource.VPN = VPN == null ? null : VPN.Clone();
            dataSource.Filters = Filters == null ? null : Filters.Clone();
            dataSource.TwoFactorInfo = TwoFactorInfo == null ? null : TwoFactorInfo.Clone();
            dataSource.DuoIntegrationKey = DuoIntegrationKey;
            dataSource.DuoSecretKey = DuoSecretKey;
            dataSource.DuoApiHostname = DuoApiHostname;
            dataSource.DuoUsername = DuoUsername;
            dataSource.AuthAnvilHost = AuthAnvilHost;
            dataSource.AuthAnvilSiteId = AuthAnvilSiteId;
            dataSource.RepositoryID = RepositoryID;
            dataSource.RemoteCommandMode = RemoteCommandMode;
            dataSource.ProtectWithFingerprint = ProtectWithFingerprint;
            dataSource.PersonalDataSourceID = PersonalDataSourceID;
            dataSource.IsOfflineCacheDirty = IsOfflineCacheDirty;
            dataSource.BeforeConnectVPNFileName = BeforeConnectVPNFileName;
            dataSource.BeforeConnectVPNUsername = BeforeConnectVPNUsername;
            dataSource.BeforeConnectVPNDomain = BeforeConnectVPNDomain;
            dataSource.BeforeConnectVPNPassword = BeforeConnectVPNPassword;
            dataSource.BeforeConnectVPNOverrideCredentials = BeforeConnectVPNOverrideCredentials;
            dataSource.BeforeConnectDataSourceVPNType = BeforeConnectDataSourceVPNType;
            dataSource.UserSettings = UserSettings == null ? null : UserSettings.Clone();
        }

        public virtual bool Authenticate()
        {
            return true;
        }

        /// <summary>
        /// Starts a backup of the data source.
        /// </summary>
        public virtual void BackupNow()
        {
        }

        public virtual Connection[] BeforeImportFromFile(Connection[] connections)
        {
            return connections;
        }

        /// <summary>
        /// Called when [unselected].
        /// </summary>
        public virtual void BeforeUnselect()
        {
        }

        /// <summary>
        /// Begins the batch.
        /// </summary>
        public virtual void BeginBatch()
        {
            // Each BeginBatch must be paired with an EndBatch. IsInBatch stays true until the
            // count returns to zero.
            isInBatchCount++;
            BackupManager.BeginBatch();
        }

        public virtual bool CanMigrateDataSource()
        {
            return true;
        }

        public virtual void ClearCredentials()
        {
            DuoUsername = string.Empty;
        }

        public virtual void ClearSecurityProvider()
        {
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public BaseConnectionDataSource Clone()
        {
            // The new instance is built through the runtime type's parameterless constructor, then
            // filled by Assign.
            var dataSource = Create();

            if (dataSource == null)
            {
                return null;
            }

            Assign(dataSource);
            return dataSource;
        }

        public virtual object ConvertVersionFromBytes(byte[] bytes)
        {
            return bytes;
        }

        public virtual byte[] ConvertVersionToBytes(object value)
        {
            // Anything that is not a byte array, including null, maps to MinVersion.
            return value as byte[] ?? MinVersion;
        }

        public virtual void CreateAccessRequest(AccessRequestEntity accessRequest)
        {
        }

        /// <summary>
        ///     Creates the reported data.
        /// </summary>
        /// <returns></returns>
        public virtual string CreateDataSourceAnalysis()
        {
            var builder = new StringBuilder();

            // The report describes the active data source and the connection manager's state, not
            // necessarily this instance.
            builder.AppendLine("Data source ID:              " + ConnectionManager.DataSource.ID);
            builder.AppendLine("Repository ID:               " + RepositoryManager.RepositoryID);
            builder.AppendLine("Data source type:            " + ConnectionManager.DataSource.TypeName);
            builder.AppendLine("Data source size:            " + FormatManager.FormatByteToString(GetDataSourceSize()));
            builder.AppendLine("Data source settings size:   " + FormatManager.FormatByteToString(GetDataSourceSettingSize()));
            builder.AppendLine("User specific settings size: " + FormatManager.FormatByteToString(GetUserSpecificSettingSize()));
            builder.AppendLine("Connection protocol:         " + (ConnectionManager.DataSource.Security.IsConnectionSecured ? $"{ConnectionManager.DataSource.Security.ConnectionProtocol} - {UIResources.lblSecured}" : ConnectionManager.DataSource.Security.ConnectionProtocol));

            var offline = OfflineManager.AllowOffline(OfflineMode.View).ToString();

            // Both branches append the same mode and engine text. Nothing is added when neither
            // View nor Cache is allowed.
            if (OfflineManager.AllowOffline(OfflineMode.View))
            {
                offline += " (" + OfflineManager.OfflineMode + " - " + OfflineManager.OfflineEngineType + ")";
            }
            else if (OfflineManager.AllowOffline(OfflineMode.Cache))
            {
                offline += " (" + OfflineManager.OfflineMode + " - " + OfflineManager.OfflineEngineType + ")";
            }

            // Start of generic
            var service = Kernel.ConnectionService.Instance;

            builder.AppendLine("Offline:                     " + offline);
            builder.AppendLine("Allow connection states:     " + ConnectionManager.DataSourceSettings.AllowConnectionStates);
            builder.AppendLine(string.Empty);
            builder.AppendLine($"Repositories:     {ConnectionManager.DataSource.Security.GetRepositoryCount(),5}");
            builder.AppendLine($"Entries/Items:    {ConnectionManager.Connections.Length,5}/{service.ItemCount}");
            builder.AppendLine($"  Sessions:       {service.SessionCount,5}");
            builder.AppendLine($"  Data entries:   {service.DataEntryCount,5}");
            builder.AppendLine($"  Credentials:    {service.CredentialCount,5}");
            builder.AppendLine($"  Sub connections:{service.SubConnectionCount,5}");
            builder.AppendLine($"  Documents:      {service.DocumentCount,5}");
            builder.AppendLine($"  Contacts:       {service.ContactCount,5}");

            // Sub connections are part of the subtotal.
            var subTotal = service.SessionCount + service.DataEntryCount + service.CredentialCount + service.SubConnectionCount + service.DocumentCount + service.ContactCount;

            builder.AppendLine($"  -->Sub total:   {subTotal,5}");
            builder.AppendLine(string.Empty);
            builder.AppendLine($"  Session tools:  {service.SessionScriptToolCount,5}");
            builder.AppendLine($"  Folders:        {service.GroupCount,5}");

            // Sub connections are subtracted again here. Example: 10 sessions, 5 data entries, 3
            // credentials, 2 sub connections, 1 document, 0 contacts give a subtotal of 21. With 4
            // tools and 6 folders the total is 21+4+6-2 = 29.
            var total = subTotal + service.SessionScriptToolCount + service.GroupCount - service.SubConnectionCount;

            builder.AppendLine($"  --> Total:      {total,5}");
            builder.AppendLine(string.Empty);
            builder.AppendLine($"Virtual folders:        {GroupConnectionTypeManager.VirtualGroupCount,5}");
            builder.AppendLine($"Custom images:          {GetCustomImageCount(),5}");
            builder.AppendLine($"RTF notes:              {GetRTFNoteCount(),5}");
            builder.AppendLine(string.Empty);
            builder.AppendLine($"Connection client version:  0x{ConnectionManager.DataSource.ConnectionCacheVersion.ToHex()}");

            if (ConnectionManager.DataSource.IsAdvancedDataSource)
            {
                var serverVersions = ConnectionManager.DataSource.GetServerVersions();

                // Server and history versions are printed only when exactly two version arrays
                // come back.
                if (!ArrayUtils.IsNullOrEmpty(serverVersions) && serverVersions.Length == 2)
                {
                    builder.AppendLine($"Connection server version:  0x{serverVersions[0].ToHex()}");
                    builder.AppendLine($"Connection history version: 0x{serverVersions[1].ToHex()}");
                }
            }

            // End of generic

            return builder.ToString();
        }

        public virtual bool DeleteDataSourceSettingHistory(int historyId)
        {
            return false;
        }

        public virtual bool DeleteLicense(DataSourceLicense license)
        {
            var dataSourceSettings = GetDataSourceSettings();
            var licenses = dataSourceSettings.Licenses.ToList();

            // An unknown ID makes FirstOrDefault return null, and removing null leaves the list
            // unchanged. Settings are still saved.
            licenses.Remove(licenses.FirstOrDefault(l => l.ID == license.ID));
            dataSourceSettings.Licenses = licenses.ToArray();

            if (SaveLicense(licenses.ToArray()).Result != SaveResult.Success)
            {
                return false;
            }

            // Users lose the license only after the settings save succeeded.
            Security.DeleteLicenseFromUsers(license);

            ConnectionManager.RefreshDataSourceSettings();
            return true;
        }

        /// <summary>
        /// Deletes the password template.
        /// </summary>
        /// <param name="template">The template.</param>
        public virtual void DeletePasswordTemplate(PasswordConfiguration template)
        {
            var dataSourceSettings = GetEditDataSourceSettings();
            // Templates are matched by Name, and only the first match is removed. Settings are
            // saved even when nothing matched.
            var idx = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == template.Name);

            if (idx >= 0)
            {
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(idx);
            }

            SaveDataSourceSettings(dataSourceSettings);

            ConnectionManager.RefreshDataSourceSettings();
        }

        public virtual void DenyAccessRequest(Guid id, string message)
        {
        }

        public virtual void DisableDataSourcePassword()
        {
        }

        public virtual void Dispose()
        {
            // The disposed flag is set first. Owned settings are released, and the private vault
            // data source is disposed and detached.
            IsDisposed = true;
            UserSettings = null;
            Filters = null;
            TwoFactorInfo = null;
            VPN = null;

            PrivateVaultDataSource?.Dispose();
            PrivateVaultDataSource = null;
        }

        /// <summary>
        /// Ends the batch.
        /// </summary>
        public virtual void EndBatch()
        {
            // Batches nest through the counter. An unbalanced EndBatch clamps at zero but is still
            // forwarded to BackupManager.
            isInBatchCount--;

            if (isInBatchCount < 0)
            {
                isInBatchCount = 0;
            }

            BackupManager.EndBatch();
        }

        public virtual void ExecuteBatchRemoteCommands(RemoteCommandBatchContext batch)
        {
            if (batch == null)
            {
                return;
            }

            batch.ExecuteAll();
        }

        public virtual T ExecuteRemoteCommand<T, U>(string commandName, ConnectionContext context, U parameter)
        {
            return RemoteCommandDispatcher.ExecuteCommand<T, U>(commandName, context, parameter);
        }

        public void ExtractProtectedGroups(Connection[] connectionsWithProtectedGroups, Connection[] connections)
        {
            // Protected groups are the secure groups present in the full list but missing, by ID,
            // from the visible list. They are cleared first so that an early return never leaves a
            // previous result behind.
            protectedGroups = null;

            //If no connections, then we return secure groups

            if (connectionsWithProtectedGroups == null)
            {
                connectionsWithProtectedGroups = new Connection[0];
            }

            // With no visible connections, every secure group in the full list counts as
            // protected.
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                protectedGroups = connectionsWithProtectedGroups.Where(c => c.ConnectionType == ConnectionType.SecureGroup).ToArray();

                return;
            }

            // This left join keeps only rows with no match (p == null), which makes it an
            // anti-join. Example: a full list {A secure, B secure, C} with a visible list {A, C}
            // gives {B}.
            protectedGroups = (from c in connectionsWithProtectedGroups
                               join r in connections on c.ID equals r.ID into ps
                               from p in ps.DefaultIfEmpty()
                               where p == null && c.ConnectionType == ConnectionType.SecureGroup
                               select c).ToArray();
        }

        public virtual AccessRequestEntity GetAccessRequest(Guid id)
        {
            return null;
        }

        public virtual AccessRequestEntity[] GetAccessRequests()
        {
            return null;
        }

        /// <summary>
        /// Gets the backup job.
        /// </summary>
        /// <returns></returns>
        public virtual BackupJobEntity GetBackupJob()
        {
            return null;
        }

        public virtual TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            return null;
        }

        public virtual string GetClearTextPassword(Connection connection)
        {
            return string.Empty;
        }

        public virtual string GetConnectionErrorMessage(Exception exception, bool includeGenericMessage = true)
        {
            // The message can be null for a null exception or an aggregate without messages, and
            // the formatting still proceeds with it.
            string message = GetExceptionMessage(exception);

            if (!includeGenericMessage)
            {
                return message;
            }

            return string.Format(MsgResources.TheCurrentDatasourceIsUnavailableX, message);
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[0];
        }

        public virtual Connection[] GetConnectionsWithMultiVaultFilter(Repository[] repositories, MultiVaultSearchItemParameters parameters)
        {
            return new Connection[0];
        }

        public virtual ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
        {
            return new ConnectionType[0];
        }

        public virtual ConnectionType[] GetConnectionTypes(Repository[] repositories)
        {
            return new ConnectionType[0];
        }

        public virtual BackupLogEntity[] GetDatabaseBackupLogs(BackupJobEntity backupJobEntity)
        {
            return null;
        }

        /// <summary>
        /// Gets the name of the data source file.
        /// </summary>
        /// <returns></returns>
        public virtual string GetDataSourceFileName()
        {
            return null;
        }

        public virtual DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return null;
        }

        public virtual string GetDataSourceSettingHistoryData(int historyID)
        {
            return null;
        }

        public virtual DataSourceSettings GetDataSourceSettings()
        {
            return new DataSourceSettings { SecurityProviderName = NoSecurityProvider.ProviderName };
        }

        /// <summary>
        /// Gets the diagnostic data RAW.
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetDiagnosticDataRAW()
        {
            return null;
        }

        public virtual DataSourceSettings GetEditDataSourceSettings()
        {
            return GetDataSourceSettings();
        }

        public virtual string GetErrorMessageInformation()
        {
            return string.Empty;
        }

        public virtual DataSourceEventInfo GetEventInfo(int numberOfConnections)
        {
            return new DataSourceEventInfo(DataSourceType.ToString(), numberOfConnections);
        }

        public virtual EditionMigrationFileInformation GetMigrationInformation()
        {
            return null;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetOfflineValues()
        {
            return null;
        }

        public virtual IPermissionsProvider GetPermissionsProvider()
        {
            // A clone is returned, so edits through the provider take effect only via
            // SavePermissions.
            return GetEditDataSourceSettings().Clone();
        }

        public virtual TwoFactorInfo GetResolvedTwoFactorInfo()
        {
            if (TwoFactorInfo == null)
            {
                return null;
            }

            // Serializing, replacing variables and deserializing yields a resolved copy; the
            // stored TwoFactorInfo is left unchanged. Variables resolve against an empty
            // Connection.
            return Managers.SerializationManager.LoadObjectFromString<TwoFactorInfo>(VariableManager.ReplaceVariables(Managers.SerializationManager.SaveObjectToString(TwoFactorInfo), false, true, new Connection()), false);
        }

        /// <summary>
        /// Gets the secure connection groups.
        /// </summary>
        /// <returns></returns>
        public virtual Connection[] GetSecureConnectionGroups()
        {
            var connections = ConnectionManager.Connections;

            return connections?.Where(c => c.IsSecureGroup).ToArray();
        }

        public virtual byte[][] GetServerVersions()
        {
            return null;
        }

        /// <summary>
        /// Gets the user roaming settings.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="cacheId">The cache identifier.</param>
        /// <returns></returns>
        public virtual string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            return null;
        }

        public virtual bool HandleLoadError(Exception ex)
        {
            return ErrorManager.HandleError(ex);
        }

        public bool HasConnectionOverridesChanged()
        {
            // Without security support or a current user, overrides never count as changed.
            if (!Security.IsSupported)
            {
                return false;
            }

            // Both sides are compared as 32-bit hash strings, case-insensitively.
            var hash = Security.GetConnectionOverridesHash();

            //Special case. We never encoutered a case with CUO.
            if (string.IsNullOrEmpty(hash))
            {
                LogManager.LogDebug("Connection override is null or empty");
                // An empty stored hash becomes the hash of an empty string, so a user with no
                // overrides (null becomes "") compares equal.
                hash = StringUtils.GetHashCode32(string.Empty).ToString();
            }

            var user = Security.GetUser();

            if (user == null)
            {
                return false;
            }

            return string.Compare(StringUtils.GetHashCode32(user.UserAccount.ConnectionOverrides ?? string.Empty).ToString(), hash, StringComparison.InvariantCultureIgnoreCase) != 0;
        }

        /// <summary>
        /// Determines whether security has changed.
        /// </summary>
        /// <returns></returns>
        public virtual bool HasSecurityChanged()
        {
            return true;
        }

        /// <summary>
        /// Determines whether session has changed.
        /// </summary>
        /// <returns></returns>
        public virtual bool HasSessionChanged()
        {
            // Only private vault mode counts as a session change here.
            return PrivateVaultMode;
        }

        public virtual bool IndexRebuild(int index)
        {
            return true;
        }

        public virtual bool Initialize()
        {
            return true;
        }

        public Connection[] InjectProtectedGroups(Connection[] connections)
        {
            //Le connections sont null ou vide
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                // The input array itself is returned, not a copy, whenever there is nothing to
                // inject.
                return connections;
            }

            if (ArrayUtils.IsNullOrEmpty(protectedGroups))
            {
                return connections;
            }

            var ret = connections.ToList();
            // Groups are appended at the end, and only when no entry with the same ID is already
            // present, so calling this twice never duplicates a group.
            foreach (var group in protectedGroups)
            {
                if (!ret.Any(t => t.ID == group.ID))
                {
                    ret.Add(group);
                }
            }

            return ret.ToArray();
        }

        public virtual IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            return null;
        }

        /// <summary>
        /// Loads the engine data.
        /// </summary>
        public virtual void LoadEngineData()
        {
            // Nothing is loaded for a data source without an offline engine.
            if (!OfflineManager.HasEngine(this))
            {
                return;
            }

            // All three loads run inside the disabler scope, which is disposed even if one of them
            // throws.
            using (new AllowOfflineCheckDisabler())
            {
                // Offline context already set here since ConnectionManager.DataSource can't be set to two different object... PendingOfflineDataSource
                ConnectionManager.LoadDataSourceSettingsFromOffline(this);

                OfflineManager.LoadSecurity(ConnectionManager.DataSource);

                LoadConnectionCache();
            }
        }

        public virtual void LockAccessRequest(Guid id)
        {
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <param name="goOfflineDisabler"></param>
        /// <returns></returns>
        public virtual bool LogError(Exception e, bool goOfflineDisabler = true)
        {
            // When goOfflineDisabler is true, logging runs inside a GoOfflineDisabler scope that
            // is disposed even if logging throws.
            if (!goOfflineDisabler)
            {
                return LogManager.LogError(e);
            }
            using (new GoOfflineDisabler())
            {
                return LogManager.LogError(e);
            }
        }

        public virtual void Login()
        {
            IsLogged = true;
        }

        public virtual void Logoff(bool resetCredentials = true)
        {
            // The cache is reset before the BeforeLogoff hook and the manager logoff, so the hook
            // already sees an empty cache ID and MinVersion.
            ResetConnectionCache();
            BeforeLogoff();
            // Clearing the flag means two-factor must be validated again after the next login.
            IsTwoFactorChecked = false;
            DataSourceAuthenticationManager.Logoff(this);
        }

        public virtual void Migrate()
        {
        }

        public virtual bool MigrateStandardEdition()
        {
            return false;
        }

        public virtual void OfflineCacheDirty(BaseConnectionDataSource original)
        {
            if (IsOfflineCacheDirty)
            {
                return;
            }

            IsOfflineCacheDirty = true;

            // The dirty flag stays set when any listed setting differs from the original, and is
            // cleared only when none differ. Once set, it is never cleared here.
            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
            {
                return;
            }

            if (original.AlwaysAskForPassword != AlwaysAskForPassword)
            {
                return;
            }

            if (original.OfflineMode != OfflineMode)
            {
                return;
            }

            if (original.SessionCachingType != SessionCachingType)
            {
                return;
            }

            if (OriginalCompare(original.RepositoryID, RepositoryID))
            {
                return;
            }

            IsOfflineCacheDirty = false;
        }

        public virtual bool PingOnline()
        {
            return true;
        }

        /// <summary>
        /// Prepares the index rebuild.
        /// </summary>
        /// <returns></returns>
        public virtual string[] PrepareIndexRebuild()
        {
            return null;
        }

        public virtual bool PromptForTwoFactorBeforeGoingOffline()
        {
            // Passes true so that only a fresh two-factor validation allows going offline, not an
            // earlier unlock in this session.
            if (UnlockTwoFactor(true))
            {
                return true;
            }

            return false;
        }

        public virtual void RemoveDuplicateFolders()
        {
        }

        public virtual bool ReSaveConnections(Connection[] connections, DataSourceSettings dataSourceSettings)
        {
            return SaveConnections(connections);
        }

        public virtual void ResetConnectionCache()
        {
            ConnectionCacheID = string.Empty;
            ConnectionCacheVersion = MinVersion;
            // Protected groups depend on the last fetched list, so they are dropped along with the
            // cache ID and the version.
            protectedGroups = null;
        }

        public virtual void ResetCredentialCache()
        {
        }

        public void ResetOfflinePassword()
        {
            // Call this after the offline security option or the offline manager password changes.
            // Otherwise the old cached value keeps being returned.
            connectionPassword = null;
        }

        public virtual void ResetServerInfoCache()
        {
        }

        public virtual void ResolvePasswords(Connection connection)
        {
        }

        public virtual void ResolvePasswords(Connection connection, AttachmentItem attachmentItem)
        {
        }

        public virtual string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            return value;
        }

        public virtual string ResolvePassword(string password)
        {
            return password;
        }

        public virtual string ResolveSensitiveOrPassword(Connection connection, PasswordHistory passwordHistory)
        {
            return passwordHistory.Password;
        }

        public virtual void ResolveSensitives(Connection connection)
        {
        }

        public virtual bool? RestoreConnections(Connection[] connections)
        {
            return false;
        }

        public virtual void RestUserCache()
        {
            Security?.ResetUserCache();
        }

        /// <summary>
        /// Save the BackupJob of the datasource.
        /// </summary>
        /// <param name="backupJobEntity">The BackupJobEntity</param>
        /// <returns></returns>
        public virtual BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            return new SaveInfoEntity(SaveResult.NotImplemented);
        }

        public virtual bool? SaveConnectionCustomOffline(Connection connection)
        {
            return true;
        }

        public virtual void SaveConnectionOverrides(string content)
        {
        }

        public virtual bool SaveConnections(Connection[] connections)
        {
            if (connections == null)
            {
                return false;
            }

            // Saving stops at the first null result. A false result still counts as success.
            // Earlier saves are not undone, a null array returns false and an empty one returns
            // true.
            foreach (var connection in connections)
            {
                if (!SaveConnection(connection).HasValue)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
        }

        /// <summary>
        /// Save a password template.
        /// </summary>
        /// <param name="passwordConfiguration">The new password configuration.</param>
        /// <param name="add">true if adding new configuration, false if we edit current configuration</param>
        /// <returns>The ID of the configuration</returns>
        public virtual string SavePasswordTemplate(PasswordConfiguration passwordConfiguration, bool add)
        {
            var dataSourceSettings = GetEditDataSourceSettings();
            // Matching is by Name, not ID. An edited template moves to the end of the list, and
            // the add flag does not change this.
            var idx = dataSourceSettings.PasswordConfigurationTemplates.FindIndex(t => t.Name == passwordConfiguration.Name);

            if (idx >= 0)
            {
                dataSourceSettings.PasswordConfigurationTemplates.RemoveAt(idx);
            }

            dataSourceSettings.PasswordConfigurationTemplates.Add(passwordConfiguration);

            SaveDataSourceSettings(dataSourceSettings);

            ConnectionManager.RefreshDataSourceSettings();

            return passwordConfiguration.ID;
        }

        public virtual void SavePermissions(IPermissionsProvider permissionsProvider)
        {
            var dataSourceSettings = GetEditDataSourceSettings();

            dataSourceSettings.Permissions = permissionsProvider.Permissions;

            // Permissions are applied to security before the settings are saved.
            Security?.ApplyPermissions(dataSourceSettings.Permissions, null);

            SaveDataSourceSettings(dataSourceSettings);

            ConnectionManager.RefreshDataSourceSettings();
        }

        /// <summary>
        /// Saves the user roaming settings.
        /// </summary>
        /// <param name="settingType">Type of the setting.</param>
        /// <param name="cacheId">The cache identifier.</param>
        /// <param name="data">The data.</param>
        public virtual void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
        }

        public virtual void SaveUserSettings()
        {
        }

        public virtual void SetDefaultSettings()
        {
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="values">The values.</param>
        public virtual void SetOfflineValues(List<string> values)
        {
        }

        /// <summary>
        /// The three AllowOffline flags are never written out; they persist only through
        /// OfflineMode, whose setter rebuilds them on load.
        /// </summary>
        public bool ShouldSerializeAllowOfflineCaching()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineEdit()
        {
            return false;
        }

        public bool ShouldSerializeAllowOfflineMode()
        {
            return false;
        }

        public bool ShouldSerializeFilters()
        {
            // Filters are written only when they hold departments or filters.
            return Filters != null && (Filters.HasDepartments || Filters.HasFilters);
        }

        public virtual bool ShouldSerializeOfflineMode()
        {
            // Edit is skipped because the constructor already sets Edit. A file without an
            // OfflineMode element therefore loads as Edit.
            return OfflineMode != OfflineMode.Edit;
        }

        public bool ShouldSerializePersonalDataSourceID()
        {
            // The personal data source ID is written only for advanced data sources, and only when
            // it is set.
            return IsAdvancedDataSource && PersonalDataSourceID != Guid.Empty;
        }

        public bool ShouldSerializePrivateVaultDataSource()
        {
            // The private vault data source is written only for the local file connection type.
            return PrivateVaultConnectionType == PrivateVaultConnectionType.LocalFile;
        }

        public virtual bool ShouldSerializeTwoFactorInfo()
        {
            if (TwoFactorInfo == null)
            {
                return false;
            }

            // TwoFactorInfo is omitted when it serializes to an empty element, meaning every
            // member is at its default.
            return !SerializationUtils.SaveObjectToString(TwoFactorInfo).Contains("<TwoFactorInfo />");
        }

        public bool ShouldSerializeUserSettings()
        {
            // User settings are written only when they are present and not empty.
            return UserSettings != null && !UserSettings.IsEmpty;
        }

        public bool ShouldSerializeVPN()
        {
            // The VPN is written only in local file mode.
            return VPN.Mode == VPNMode.LocalFile;
        }

        public virtual void Tick()
        {
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (IsOffline)
            {
                // The offline label is appended to the name, and a null name shows as empty.
                return (Name ?? string.Empty) + " (" + UIResources.lblOffline + ")";
            }

            return (Name ?? string.Empty);
        }

        public virtual void UnlockAccessRequest(Guid id)
        {
        }

        public virtual bool UnlockTwoFactor(bool ignoreTwoFactorChecked = false)
        {
            // A successful validation sets the flag. A failed one keeps any earlier success unless
            // ignoreTwoFactorChecked is true, in which case only this attempt counts. Example:
            // checked earlier, fails now, ignore=false gives true; ignore=true gives false.
            if (TwoFactorManager.ValidateDataSourceMode(GetResolvedTwoFactorInfo(), this))
            {
                IsTwoFactorChecked = true;
            }
            else if(ignoreTwoFactorChecked)
            {
                return false;
            }

            return IsTwoFactorChecked;
        }

        public virtual void UpdateAccessRequestStatus(Guid id, AccessRequestStatus status)
        {
        }

        public virtual bool ValidateToken()
        {
            return true;
        }

        public virtual bool VersionEqual(byte[] version)
        {
            // This compares contents, not references. The argument must not be null, because
            // SequenceEqual rejects a null sequence.
            return ConnectionCacheVersion.SequenceEqual(version);
        }

        protected static bool CanMigrateStandardFile(string source, string destination)
        {
            // The source must exist under the local application data folder of the application's
            // subdirectory with "Free" removed, and the destination must not exist yet.
            if (!File.Exists(source))
            {
                return false;
            }

            var original = VariableManager.ExpandEnvironmentVariables(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationManager.Descriptor.LocalApplicationSubDirectory.Replace("Free", string.Empty)));

            // The prefix comparison is case-sensitive, so a source path differing only in letter
            // case is rejected.
            if (!source.StartsWith(original))
            {
                return false;
            }

            if (File.Exists(destination))
            {
                return false;
            }

            return true;
        }

        protected static void DoAdd(List<Connection> list, Connection connection)
        {
            // Null lists and null connections are ignored rather than added.
            if (list == null)
            {
                return;
            }

            if (connection == null)
            {
                return;
            }

            list.Add(connection);
        }

        protected static bool DoRemove(List<Connection> list, Connection connection)
        {
            if (list == null)
            {
                return false;
            }

            if (connection == null)
            {
                return false;
            }

            // Every entry with the same ID is removed. The result is true when at least one entry
            // was removed, and false for a null list or connection.
            var count = list.RemoveAll(i => i.ID == connection.ID);
            return count > 0;
        }

        protected static bool OriginalCompare(string original, string saved)
        {
            // Returns true when the values differ, treating null and empty as equal. Example:
            // (null, "") gives false, ("a", "b") gives true.
            return (original ?? string.Empty) != (saved ?? string.Empty);
        }

        protected static bool OriginalCompare(SecureString original, SecureString saved)
        {
            return OriginalCompare(original.FromSecureString(), saved.FromSecureString());
        }

        protected virtual void BeforeLogoff()
        {
        }

        protected BaseConnectionDataSource Create()
        {
            // This needs a public parameterless constructor on the concrete type. Without one,
            // Activator throws MissingMethodException.
            return Activator.CreateInstance(GetType()) as BaseConnectionDataSource;
        }

        /// <summary>
        /// Creates the attachment sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual AttachmentSubDataSource CreateAttachmentSubDataSource()
        {
            return new AttachmentSubDataSource();
        }

        /// <summary>
        /// Creates the dynamic sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual DynamicSubDataSource CreateDynamicSubDataSource()
        {
            return new DynamicSubDataSource();
        }

        /// <summary>
        /// Creates the handbook sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual HandbookSubDataSource CreateHandbookSubDataSource()
        {
            return new HandbookSubDataSource();
        }

        /// <summary>
        /// Creates the information sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual InformationSubDataSource CreateInformationSubDataSource()
        {
            return new InformationSubDataSource();
        }

        /// <summary>
        /// Creates the log sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual LogSubDataSource CreateLogSubDataSource()
        {
            return new LogSubDataSource();
        }

        /// <summary>
        /// Creates the MRU sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual MRUSubDataSource CreateMRUSubDataSource()
        {
            return new MRUSubDataSource();
        }

        /// <summary>
        /// Creates the password history data source.
        /// </summary>
        /// <returns></returns>
        protected virtual PasswordHistorySubDataSource CreatePasswordHistorySubDataSource()
        {
            return new PasswordHistorySubDataSource();
        }

        /// <summary>
        /// Creates the security sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new SecuritySubDataSource();
        }

        /// <summary>
        /// Creates the state sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual StateSubDataSource CreateStateSubDataSource()
        {
            return new StateSubDataSource();
        }

        /// <summary>
        /// Creates the todo sub data source.
        /// </summary>
        /// <returns></returns>
        protected virtual TodoSubDataSource CreateTodoSubDataSource()
        {
            return new TodoSubDataSource();
        }

        protected void DoChangeRepository(RepositoryEntity repo)
        {
            // The IDs are captured now, so the deferred work uses the repository and data source
            // current at call time.
            var repoID = repo.ID;
            var dataSourceID = ConnectionManager.DataSource.ID;

            ThreadManager.Push(() =>
            {
                // The data source is looked up again by ID when the work runs, and nothing happens
                // if it is no longer in the options.
                var dataSource = OptionManager.Options.DataSourceList.FirstOrDefault(d => d.ID == dataSourceID);

                if (dataSource == null)
                {
                    return;
                }

                dataSource.RepositoryID = repoID.ToString();

                // Options are saved before switching the repository, and the UI is refreshed last.
                OptionManager.SaveOptions(true);
                RepositoryManager.ChangeRepository(repoID);
                UIManager.FrmMain.RefreshRepositories();
                UIManager.RefreshView();
            }, 100);
        }

        /// <summary>
        /// Loads the connection cache.
        /// </summary>
        protected virtual void LoadConnectionCache()
        {
            // The cache ID and version are taken from the offline engine only when cache mode is
            // allowed, an engine exists, its cache ID is non-empty and the cache has not expired.
            // Otherwise the current values stay.
            if (!OfflineManager.AllowOffline(this, OfflineMode.Cache, true))
            {
                return;
            }

            if (OfflineEngine == null)
            {
                return;
            }

            if (OfflineEngine.CacheID == Guid.Empty)
            {
                return;
            }

            if (OfflineEngine.IsExpired)
            {
                return;
            }

            ConnectionCacheID = OfflineEngine.CacheID.ToString();
            ConnectionCacheVersion = OfflineEngine.Version;
        }

        protected virtual void OfflineChanged()
        {
        }

        protected virtual BaseResultEntity SaveLicense(DataSourceLicense[] licenses)
        {
            return new SaveInfoEntity(SaveResult.NotImplemented);
        }

        /// <summary>
        /// Gets the custom image count.
        /// </summary>
        /// <returns></returns>
        private static int GetCustomImageCount()
        {
            var count = 0;

            foreach (var connection in ConnectionManager.Connections)
            {
                if (connection.HasImage)
                {
                    count++;
                }
            }

            return count;
        }

        private static long GetDataSourceSettingSize()
        {
            return SerializationManager.SaveObjectToBytes(ConnectionManager.DataSourceSettings).Length;
        }

        /// <summary>
        /// Gets the data source size.
        /// </summary>
        /// <returns></returns>
        private static long GetDataSourceSize()
        {
            // The size reported is that of a temporary export file, which is deleted after its
            // size is read.
            var file = FileManager.TempDirectory + "test.rdm";

            ImportExportManager.ExportToRDMFile(file, ConnectionManager.Connections, false, false, false, null, false);

            var size = FileUtils.GetFileSize(file);

            File.Delete(file);

            return size;
        }

        /// <summary>
        /// Gets the RTF note count.
        /// </summary>
        /// <returns></returns>
        private static int GetRTFNoteCount()
        {
            var count = 0;

            foreach (var connection in ConnectionManager.Connections)
            {
                // An entry with an RTF description is counted once, even if it is also an RTF
                // secure note.
                if (!string.IsNullOrEmpty(connection.DescriptionRtf))
                {
                    count++;
                    continue;
                }

                // Only notepad-style secure note data entries with non-empty RTF count here.
                if (connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.HasType(DataEntryConnectionType.SecureNote) && connection.DataEntry.SecureNoteType == SecureNoteType.Notepad && !string.IsNullOrEmpty(connection.DataEntry.SecureNoteRtf))
                {
                    count++;
                }
            }

            return count;
        }

        private static long GetUserSpecificSettingSize()
        {
            var settings = ConnectionOverrideManager.ConnectionUserOverridesSaverString;

            // With no user overrides, the size is reported as 0.
            if (settings == null)
            {
                return 0;
            }

            return SerializationManager.SaveObjectToBytes(settings).Length;
        }

        private static string Key()
        {
            // Every Safe* property is encrypted and decrypted with this value. Changing it makes
            // previously stored Safe* values unreadable.
            return "{ENCRYPTION-KEY-PLACEHOLDER}";
        }

        private void CreateSubConnection()
        {
            // A factory may return null to leave a sub data source absent. Parent is set only on
            // non-null instances.
            Attachment = CreateAttachmentSubDataSource();

            if (Attachment != null)
            {
                Attachment.Parent = this;
            }

            Dynamic = CreateDynamicSubDataSource();

            if (Dynamic != null)
            {
                Dynamic.Parent = this;
            }

            Information = CreateInformationSubDataSource();

            if (Information != null)
            {
                Information.Parent = this;
            }

            Log = CreateLogSubDataSource();

            if (Log != null)
            {
                Log.Parent = this;
            }

            Security = CreateSecuritySubDataSource();

            if (Security != null)
            {
                Security.Parent = this;
            }

            State = CreateStateSubDataSource();

            if (State != null)
            {
                State.Parent = this;
            }

            Todo = CreateTodoSubDataSource();

            if (Todo != null)
            {
                Todo.Parent = this;
            }

            Handbook = CreateHandbookSubDataSource();

            if (Handbook != null)
            {
                Handbook.Parent = this;
            }

            MRU = CreateMRUSubDataSource();

            if (MRU != null)
            {
                MRU.Parent = this;
            }

            PasswordHistory = CreatePasswordHistorySubDataSource();

            if (PasswordHistory != null)
            {
                PasswordHistory.Parent = this;
            }
        }

        private string GetExceptionMessage(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            // AggregateExceptions are flattened recursively. Non-empty messages are joined with
            // newlines, and null is returned if none remain.
            if (!(exception is AggregateException aggregateException))
            {
                return exception.Message;
            }

            var messages = new List<string>();

            foreach (var e in aggregateException.InnerExceptions)
            {
                var message = GetExceptionMessage(e);
                if (!string.IsNullOrEmpty(message))
                {
                    messages.Add(message);
                }
            }

            if (ArrayUtils.IsNullOrEmpty(messages))
            {
                return null;
            }

            // Example: an aggregate of "a" and an inner aggregate of "b" and "" gives "a", a
            // newline, then "b".
            return messages.Aggregate((p, n) => p + Environment.NewLine + n);
        }

        private void InitializeVirtuals()
        {
            DBID = string.Empty;
            SessionCachingType = SessionCachingType.Intelligent;
        }

        #region Nested type: EditionMigrationFileInformation

        /// <summary>
        /// Class that holds information for migration file.
        /// </summary>
        public class EditionMigrationFileInformation
        {
            public EditionMigrationFileInformation(BaseConnectionDataSource dataSource)
            {
                Datasource = dataSource;
            }

            /// <summary>
            /// Gets or sets the datasource.
            /// </summary>
            /// <value>The datasource.</value>
            public BaseConnectionDataSource Datasource { get; set; }

            /// <summary>
            /// Gets or sets the file destination.
            /// </summary>
            /// <value>The destination.</value>
            public string Destination { get; set; }

            /// <summary>
            /// Gets a value indicating whether this instance is conflicted.
            /// </summary>
            /// <value><c>true</c> if this instance is conflicted; otherwise, <c>false</c>.</value>
            public bool IsConflicted => File.Exists(Destination);

            /// <summary>
            /// Gets or sets the file source.
            /// </summary>
            /// <value>The source.</value>
            public string Source { get; set; }

            public virtual void Migrate()
            {
            }
        }

        #endregion
    }
}
