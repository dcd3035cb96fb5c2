/*
 * Holds every application setting in one object that XmlSerializer reads and writes: properties
 * with initializers keep those values when the file lacks their element, and ShouldSerialize
 * methods choose between the plain and the encrypted forms of the data sources and two-factor
 * keys. The encrypted properties work both ways: while the master key is known, their getters
 * encrypt the current values; otherwise they pass back the text read from the file. Their setters
 * keep that text and decrypt it into the plain properties when a key is present. The offline
 * password and the Lucid tokens use their own encryption helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// The application options, saved as XML in the settings file of the user's configuration folder (see
    /// <see cref="OptionManager"/>). When the options are protected by the application master password
    /// (<see cref="ApplicationPasswordEncrypt"/>), the data sources and the two-factor keys are written encrypted with
    /// the master key and read back once the password has been given.
    /// </summary>
    [XmlRoot("Option")]
    public class Option : IOption
    {
        /// <summary>
        /// The DataSourceList setter swaps null for an empty list, so the array views below can
        /// always call ToArray.
        /// </summary>
        private SortableBindingList<BaseConnectionDataSource> dataSourceList = new SortableBindingList<BaseConnectionDataSource>();
        /// <summary>
        /// The encrypted text exactly as read from the file; it is written back unchanged while the
        /// master key is unknown, so the protected data sources survive a save made before the
        /// password is given.
        /// </summary>
        private string[] encryptedDataSources;
        /// <summary>
        /// Same role as encryptedDataSources, for each of the three two-factor keys.
        /// </summary>
        private string encryptedTwoFactorDuo;
        private string encryptedTwoFactorGoogleAuthenticator;
        private string encryptedTwoFactorYubiKey;

        /// <summary>
        /// Initializers act as defaults: XmlSerializer builds the object first and only sets the
        /// elements present in the file, so a file without this element leaves it true.
        /// </summary>
        public bool AllowTabArrangement { get; set; } = true;

        public bool AllowTabUndocking { get; set; } = true;

        /// <summary>
        /// Decides which form is saved: when true, only the Encrypted members are written and the
        /// plain data sources and two-factor keys are left out (see the ShouldSerialize methods).
        /// </summary>
        public bool ApplicationPasswordEncrypt { get; set; }
        public bool AutoCloseTabOnDisconnect { get; set; }
        public bool AutoFocusDashboard { get; set; } = true;
        public bool AutoFocusItemOnTabSelect { get; set; }
        public bool AutoFocusTabOnItemSelect { get; set; }
        public bool AutoLockOnIdle { get; set; }
        public bool AutoLockOnMinimize { get; set; }
        public int AutoLockTimeOut { get; set; } = 15;
        public bool AutomaticallyOpenFileLocationAfterSessionRecording { get; set; }
        public int BatchOpenWaitInterval { get; set; } = 1;
        public bool CaseSensitiveFilter { get; set; }
        public bool CheckCheckedOutConnectionOnClose { get; set; } = true;
        public bool CheckForUpdateAtStartup { get; set; } = true;
        public bool CheckForUpdateIncludeBeta { get; set; }
        public AutoUpdateType CheckForUpdateType { get; set; }
        public string CheckForUpdateVersionToSkip { get; set; } = string.Empty;
        public bool CheckOpenedConnectionOnClose { get; set; } = true;
        public bool ClearFilterOnOpenConnection { get; set; }
        public bool CollapseOnClose { get; set; }
        public int CommandLineCodePage { get; set; }
        public bool ConfirmExit { get; set; }
        public bool ConfirmOnDragAndDropMove { get; set; } = true;
        public ConnectionConstructorType ConnectionConstructorType { get; set; }
        /// <summary>
        /// Array and list options start empty rather than null, so a fresh options object can be
        /// enumerated at once.
        /// </summary>
        public string[] ConnectionStatusReportSelectedStatusIDs { get; set; } = new string[0];
        public bool ContextMenuIncludeProperties { get; set; }
        public ConnectionCopyParameters CopyOptionParameters { get; set; } = new ConnectionCopyParameters();
        public bool CopyOptionResolveVariables { get; set; }
        public CredentialCopyOptionMode CredentialCopyOption { get; set; }
        public string CurrentLanguage { get; set; } = string.Empty;
        public DebugLevel DebugLevel { get; set; }
        public CredentialEntryAction DefaultCredentialEntryAction { get; set; }
        public DisplayMonitor DefaultDisplayMonitor { get; set; }
        public FtpApplication DefaultFtpApplication { get; set; }
        public GroupEntryAction DefaultGroupEntryAction { get; set; }
        public WebBrowserApplication DefaultLogMeInApplication { get; set; }
        public string DefaultMD5Hash { get; set; } = string.Empty;
        public bool DefaultOpenEmbedded { get; set; } = true;
        /// <summary>
        /// Object-valued options are created up front, so a file without their element still yields
        /// an object.
        /// </summary>
        public ProxySettings DefaultProxy { get; set; } = new ProxySettings();
        public VNCType DefaultVNCApplication { get; set; }
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; set; } = VNCSelectDisplayMode.Display;
        public WebBrowserApplication DefaultWebBrowserApplication { get; set; }
        public List<string> DeleteOnStartUp { get; set; } = new List<string>();
        public bool DisableAutoUpdate { get; set; }
        public bool DisableDragAndDrop { get; set; }
        public bool DisableExecuteTypingMacroBalloon { get; set; }
        public bool DisableHttpLinker { get; set; }
        public bool DisableHttpLinkerPrivateVault { get; set; }
        public bool DisableLicensesWarnings { get; set; }
        public bool DisableLockFileMenu { get; set; }
        public bool DisableLogoffConfirmationMessage { get; set; }
        public bool DisableMultiThreadLoading { get; set; }
        public bool DisableOfflineMultiThread { get; set; }
        public bool DisableSmartAutoExpandFilter { get; set; }
        public bool DisableStackTrace { get; set; }
        public bool DontShowFreeUpgradePeriodOver { get; set; }
        public string DuplicateEntrySuffix { get; set; } = " - Copy";
        public bool EditionSelected { get; set; }
        public bool EnableOfflineReadWriteLocks { get; set; }
        public string EncryptionInfo { get; set; } = string.Empty;
        /// <summary>
        /// Matched by IsExludedType without regard to case.
        /// </summary>
        public string[] ExcludedTypes { get; set; } = new string[0];
        public bool FavoriteApplyFilter { get; set; }
        public bool FavoriteShowSubConnections { get; set; } = true;
        public bool FilterIgnoreDiacriticalMarks { get; set; } = true;
        public int FilterMaxItem { get; set; } = 10;
        public NavigationFilterMode FilterMode { get; set; }
        public bool FilterTreeListOnlyOnEnterKeySearchOption { get; set; }
        public DefaultBoolean ForceLocalhostWithDynamicPort { get; set; }
        public bool ForceShowSessionListAtStartup { get; set; }
        public FreeRDPCodecLevel FreeRDPCodecLevel { get; set; }
        public FreeRDPGatewayTransport FreeRDPGatewayTransport { get; set; } = FreeRDPGatewayTransport.Http;
        public string GoogleAuthenticatorAccountNameOverride { get; set; } = string.Empty;
        public bool IncludeAddressInFilter { get; set; }
        public bool IncludeAlternateHostInFilter { get; set; }
        public bool IncludeCellInFilter { get; set; }
        public bool IncludeCityInFilter { get; set; }
        public bool IncludeCompanyInFilter { get; set; }
        public bool IncludeContactNameInFilter { get; set; }
        public bool IncludeContactReferenceInFilter { get; set; }
        public bool IncludeContactsInFilter { get; set; } = true;
        public bool IncludeCountryInFilter { get; set; }
        public bool IncludeCredentialsInFilter { get; set; } = true;
        public bool IncludeCustomerNumberInFilter { get; set; }
        public bool IncludeDataEntryInFilter { get; set; } = true;
        public bool IncludeDescriptionInFilter { get; set; } = true;
        public bool IncludeDocumentsInFilter { get; set; } = true;
        public bool IncludeDomainInFilter { get; set; }
        public bool IncludeEmailInFilter { get; set; }
        public bool IncludeFaxInFilter { get; set; }
        public bool IncludeGroupContentInFilter { get; set; }
        public bool IncludeGroupInFilter { get; set; }
        public bool IncludeHostInFilter { get; set; } = true;
        public bool IncludeInformationDomainInFilter { get; set; }
        public bool IncludeInformationIPInFilter { get; set; }
        public bool IncludeInformationNotesInFilter { get; set; }
        public bool IncludeInformationSiteInFilter { get; set; }
        public bool IncludeKeywordInFilter { get; set; } = true;
        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }
        public bool IncludePhoneInFilter { get; set; }
        public bool IncludeSerialInFilter { get; set; }
        public bool IncludeServiceTagInFilter { get; set; }
        public bool IncludeSessionToolsInFilter { get; set; } = true;
        public bool IncludeSessionsInFilter { get; set; } = true;
        public bool IncludeShortcutsInFilter { get; set; } = true;
        public bool IncludeStateInFilter { get; set; }
        public bool IncludeSubConnectionsInFilter { get; set; } = true;
        public bool IncludeSyncInFilter { get; set; } = true;
        public bool IncludeTypeInFilter { get; set; }
        public bool IncludeUrlInFilter { get; set; } = true;
        public bool IncludeUserNameInFilter { get; set; } = true;
        public bool IncludeVPNInFilter { get; set; } = true;
        public bool IncludeWorkPhoneInFilter { get; set; }
        public bool IncludeZipCodeInFilter { get; set; }
        public JumpDisplayClue JumpDisplayClue { get; set; }
        public int KeePassDelay { get; set; } = 500;
        public bool LastPassIsDesktopMode { get; set; }
        public LastPassTwoFactorAuthenticationTrustMode LastPassTwoFactorTrustMode { get; set; }
        public LinuxUITheme LinuxTheme { get; set; }
        public bool LoadCredentialsInSessions { get; set; }
        public bool LoadSessionToolInSessions { get; set; }
        public bool LoadSubConnectionInTreeView { get; set; }
        public LocalLogRecordType LocalLogRecord { get; set; } = LocalLogRecordType.File;
        public LogConnectionType LogConnection { get; set; }
        public int LogMeInProcessTime { get; set; } = 5000;
        public int MRUMaxItem { get; set; } = 10;
        public int MRUPasswordPatternMaxItem { get; set; } = 10;
        public bool MultiOpenConnectionWarning { get; set; } = true;
        public int MultiOpenConnectionWarningCount { get; set; } = 10;
        public bool NewTwoFactorUpgrade { get; set; }
        public int NotificationExpiringDays { get; set; } = 30;
        public int NotificationExpiringPassportDays { get; set; } = 90;
        public int NotificationExpiringSoftwareRenewalDays { get; set; } = 30;
        public int NotificationExpiringWarrantyDays { get; set; } = 30;
        public OfflineEngineType OfflineEngineType { get; set; }
        public OfflineSecurity OfflineSecurity { get; set; }
        public int OpenedConnectionAutoRefreshInterval { get; set; } = 5000;
        public string OptionMigrationVersion { get; set; } = string.Empty;
        public List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; } = new List<PasswordConfiguration>();
        public OptionPasswordGenerator PasswordGenerator { get; set; } = new OptionPasswordGenerator();
        public PingConnectionMethod PingConnectionMethod { get; set; }
        public int PingTimeout { get; set; } = 1000;
        public bool PromptForCredentialsOnEmptyPrivateVaultSearchResult { get; set; } = true;
        public bool PromptForOfflineAccess { get; set; }
        public List<string> QuickConnect { get; set; } = new List<string>();
        public string QuickConnectType { get; set; } = "RDP";
        public string RDMOUrl { get; set; } = string.Empty;
        public string RDMOUserName { get; set; } = string.Empty;
        public ApplicationIntegrationMode RDPApplicationIntegrationMode { get; set; }
        /// <summary>
        /// The custom RDP size defaults to 1024 wide by 768 high, set over this line and the next.
        /// </summary>
        public int RDPCustomHeight { get; set; } = 768;
        public int RDPCustomWidth { get; set; } = 1024;
        /// <summary>The RDP client program to use instead of the one found (empty: found).</summary>
        public string RDPApplicationPathOverride { get; set; } = string.Empty;

        public bool RDPDisableExternalSessionPasswordAutoFill { get; set; }
        public ConnectionDisplayMode RDPDisplayMode { get; set; }
        public DisplayMonitor RDPDisplayMonitor { get; set; }
        public ScreenSize RDPDisplaySize { get; set; }
        public string RDPKeyboardLayout { get; set; } = string.Empty;
        public bool RDPLogOffDisableOnMultipleSelection { get; set; }
        public RDPLogOffMacroType RDPLogOffMacroType { get; set; } = RDPLogOffMacroType.StartMenu;
        public RDPLogOffMethod RDPLogOffMethod { get; set; }
        public bool RDPLogOffWhenDisconnecting { get; set; }
        public bool RDPOpenPromptCredentialHandleByHost { get; set; }
        public RDPScreenSizingMode RDPScreenSizingMode { get; set; }
        public DefaultBoolean RDPSendInputAsUnicode { get; set; } = DefaultBoolean.False;
        public bool ReOpenLastDatasource { get; set; }
        public string RegistrationEmail { get; set; } = string.Empty;
        public string RegistrationName { get; set; } = string.Empty;
        public string RegistrationSerial { get; set; } = string.Empty;
        public OptionReport[] ReportsArray { get; set; } = new OptionReport[0];
        public RepositoryLocation RepositoryLocation { get; set; }
        public bool ResolvePMProURLIntoIPAddress { get; set; } = true;
        /// <summary>
        /// The terminal palette as #RRGGBB hex strings: eight normal and eight bright colours, then
        /// cursor and default foreground and background pairs.
        /// </summary>
        public string SSHTerminalColorBrightBlack { get; set; } = "#7F7F7F";
        public string SSHTerminalColorBrightBlue { get; set; } = "#5C5CFF";
        public string SSHTerminalColorBrightCyan { get; set; } = "#00FFFF";
        public string SSHTerminalColorBrightGreen { get; set; } = "#00FF00";
        public string SSHTerminalColorBrightMagenta { get; set; } = "#FF00FF";
        public string SSHTerminalColorBrightRed { get; set; } = "#FF0000";
        public string SSHTerminalColorBrightWhite { get; set; } = "#FFFFFF";
        public string SSHTerminalColorBrightYellow { get; set; } = "#FFFF00";
        public string SSHTerminalColorCursorBackground { get; set; } = "#FFFFFF";
        public string SSHTerminalColorCursorForeground { get; set; } = "#000000";
        public string SSHTerminalColorDefaultBackground { get; set; } = "#000000";
        public string SSHTerminalColorDefaultForeground { get; set; } = "#E5E5E5";
        public string SSHTerminalColorNormalBlack { get; set; } = "#000000";
        public string SSHTerminalColorNormalBlue { get; set; } = "#0000EE";
        public string SSHTerminalColorNormalCyan { get; set; } = "#00CDCD";
        public string SSHTerminalColorNormalGreen { get; set; } = "#00CD00";
        public string SSHTerminalColorNormalMagenta { get; set; } = "#CD00CD";
        public string SSHTerminalColorNormalRed { get; set; } = "#CD0000";
        public string SSHTerminalColorNormalWhite { get; set; } = "#E5E5E5";
        public string SSHTerminalColorNormalYellow { get; set; } = "#CDCD00";
        public bool SaveViewPasswordMaskPasswordState { get; set; }
        public ScreenConnectVersion ScreenConnectVersion { get; set; }
        public bool SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult { get; set; }
        public ShortcutOverlayMode ShortcutOverlayMode { get; set; }
        public bool ShowDeprecatedDataSource { get; set; }
        /// <summary>How long a search of services (external vaults, directories) may take, in milliseconds.</summary>
        public int ServicesSearchTimeout { get; set; } = 5000;

        public bool ShowSessionSectionPane { get; set; } = true;

        public bool ShowTabsOnUndockedWindows { get; set; } = true;
        public bool ShowTopSectionPane { get; set; } = true;
        public bool ShowTreeViewGroupLast { get; set; }
        public int StartupDelay { get; set; }
        public StartupFormState StartupFormState { get; set; }
        public int SynchronizerAutomaticRefreshTimer { get; set; } = 60;
        public bool SynchronizerEnableExecution { get; set; } = true;
        public bool SynchronizerForceAutomaticRefresh { get; set; }
        /// <summary>
        /// The templates have no ShouldSerialize pair and no encrypted form, so they are always
        /// saved as plain XML.
        /// </summary>
        public SortableBindingList<Connection> Templates { get; set; } = new SortableBindingList<Connection>();
        public TerminalConnection Terminal { get; set; } = new TerminalConnection();
        public TerminalCopyMode TerminalCopyMode { get; set; }
        public bool TreeViewHideExpiredEntries { get; set; }
        public bool UseClassicDashboardOverview { get; set; }
        public bool UseConnectionLoaderManager { get; set; }
        public bool UseDefaultRegistration { get; set; } = true;
        public bool UseDefaultSort { get; set; }
        public bool UseLegacyFavorites { get; set; }
        public OptionVariable[] VariablesArray { get; set; } = new OptionVariable[0];

        /// <summary>Several instances of the application may run at once (read from the file before start).</summary>
        [XmlAttribute]
        public bool AllowMultiInstance { get; set; }

        /// <summary>The day the program first started for the user (the trial counts from it).</summary>
        public DateTime? FirstStartDate { get; set; }

        /// <summary>Read from the file before start (see <see cref="OptionManager.IsDpiAwareEnabled"/>).</summary>
        public bool DisableHDPIAutoScaling { get; set; } = true;

        /// <summary>The application master password, known once given (never saved).</summary>
        [XmlIgnore]
        public SecureString ApplicationPassword { get; set; }

        /// <summary>The configured data sources.</summary>
        [XmlIgnore]
        public SortableBindingList<BaseConnectionDataSource> DataSourceList
        {
            get => dataSourceList;
            // A null assignment, which a missing array or a failed deserialization can cause,
            // becomes an empty list.
            set => dataSourceList = value ?? new SortableBindingList<BaseConnectionDataSource>();
        }

        /// <summary>
        /// A copy made on each read; changing the array does not change the list.
        /// </summary>
        [XmlIgnore]
        public BaseConnectionDataSource[] DataSources => DataSourceList.ToArray();

        /// <summary>The data sources as saved when the options are not encrypted.</summary>
        [XmlArray("DataSources")]
        public BaseConnectionDataSource[] SerializedDataSources
        {
            get => DataSourceList.ToArray();
            // Both this member and the encrypted one fill the same list through DataSourceList.
            set => DataSourceList = value?.ToSortableBindingList();
        }

        /// <summary>The data sources encrypted with the master key. Setting it decrypts them when the key is known.</summary>
        public string[] EncryptedDataSources
        {
            // When encrypting, the whole list is serialized to one string and encrypted into a
            // single-element array, which DecryptFirst reads back. Otherwise the file text is
            // returned, which is null when the file had none.
            get => IsEncrypting ? new[] { AdvancedEncryptionManager.EncryptWithMasterkey(SerializationManager.SaveObjectToString(DataSourceList.ToArray())) } : encryptedDataSources;
            set
            {
                // Stored before decrypting, so the text can be saved back unchanged if it cannot
                // be decrypted yet.
                encryptedDataSources = value;
                string plain = DecryptFirst(value);
                // Null means there is no key or no text: the current list stays as it is and only
                // the raw text is kept.
                if (plain != null)
                {
                    // If deserialization gives null, the DataSourceList setter turns the list into
                    // an empty one.
                    DataSourceList = ((BaseConnectionDataSource[])SerializationManager.LoadObjectFromString(plain, typeof(BaseConnectionDataSource[])))?.ToSortableBindingList();
                }
            }
        }

        /// <summary>The encrypted data sources as read from the file.</summary>
        [XmlIgnore]
        public string[] EncryptedDataSourcesPlain => encryptedDataSources ?? new string[0];

        public string EncryptedTwoFactorDuo
        {
            // Evaluated at each save: it encrypts the current plain key when possible, else it
            // hands back the file text so the protected key is not lost.
            get => IsEncrypting ? AdvancedEncryptionManager.EncryptWithMasterkey(TwoFactorDuo) : encryptedTwoFactorDuo;
            // The assignment inside the call stores the file text first; if it cannot be
            // decrypted, the plain key keeps its current value instead of being cleared.
            set => TwoFactorDuo = DecryptTwoFactor(encryptedTwoFactorDuo = value) ?? TwoFactorDuo;
        }

        [XmlIgnore]
        public string EncryptedTwoFactorDuoPlain => encryptedTwoFactorDuo;

        public string EncryptedTwoFactorGoogleAuthenticator
        {
            get => IsEncrypting ? AdvancedEncryptionManager.EncryptWithMasterkey(TwoFactorGoogleAuthenticator) : encryptedTwoFactorGoogleAuthenticator;
            // Same pattern as the Duo key: store the raw text, then decrypt into the plain key or
            // leave it as it is.
            set => TwoFactorGoogleAuthenticator = DecryptTwoFactor(encryptedTwoFactorGoogleAuthenticator = value) ?? TwoFactorGoogleAuthenticator;
        }

        [XmlIgnore]
        public string EncryptedTwoFactorGoogleAuthenticatorPlain => encryptedTwoFactorGoogleAuthenticator;

        public string EncryptedTwoFactorYubiKey
        {
            get => IsEncrypting ? AdvancedEncryptionManager.EncryptWithMasterkey(TwoFactorYubiKey) : encryptedTwoFactorYubiKey;
            // Same pattern as the Duo key.
            set => TwoFactorYubiKey = DecryptTwoFactor(encryptedTwoFactorYubiKey = value) ?? TwoFactorYubiKey;
        }

        [XmlIgnore]
        public string EncryptedTwoFactorYubiKeyPlain => encryptedTwoFactorYubiKey;

        /// <summary>
        /// Saved as is; each token is encrypted with the master key when it is stored, so the list
        /// needs no ShouldSerialize pair.
        /// </summary>
        public List<LucidRefreshToken> LucidRefreshTokens { get; set; } = new List<LucidRefreshToken>();

        /// <summary>The offline password (see <see cref="OfflineSecurity"/>), kept in memory.</summary>
        [XmlIgnore]
        public SecureString OfflinePassword
        {
            // An empty saved value gives the shared empty secure string without decrypting;
            // otherwise the text is decrypted with a key built from the current user and computer
            // names.
            get => string.IsNullOrEmpty(SafeOfflinePassword) ? StringUtils.EmptySecureString : EncryptionManager.DecryptBasic(SafeOfflinePassword, OfflinePasswordKey).ToSecureString();
            set
            {
                string plain = value.FromSecureString();
                // An empty password is saved as an empty string rather than encrypted, and the
                // getter above maps that back to an empty secure string.
                SafeOfflinePassword = string.IsNullOrEmpty(plain) ? string.Empty : EncryptionManager.EncryptBasic(plain, OfflinePasswordKey);
            }
        }

        /// <summary>The offline password as saved.</summary>
        public string SafeOfflinePassword { get; set; } = string.Empty;

        /// <summary>
        /// Plain two-factor keys: saved only when the options are not encrypted, and otherwise
        /// filled by the Encrypted setters.
        /// </summary>
        public string TwoFactorDuo { get; set; } = string.Empty;

        public string TwoFactorGoogleAuthenticator { get; set; } = string.Empty;

        public string TwoFactorYubiKey { get; set; } = string.Empty;

        /// <summary>True while saving would encrypt: the options are protected and the master key is known.</summary>
        private bool IsEncrypting => ApplicationPasswordEncrypt && AdvancedEncryptionManager.Masterkey != null;

        /// <summary>
        /// For example, user u1 on computer pc gives u1@pc, so a saved offline password must be
        /// read back under the same user and computer names.
        /// </summary>
        private static string OfflinePasswordKey => Environment.UserName + "@" + Environment.MachineName;

        public void AddLucidRefreshToken(string username, string refreshToken)
        {
            // Any token for that user, compared ignoring case, is removed first, so adding
            // replaces it; an empty token only removes it.
            LucidRefreshTokens.RemoveAll(t => string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(refreshToken))
            {
                // Encrypted with the master key current at that moment; RekeyLucidRefreshTokens
                // moves the tokens when the key changes.
                LucidRefreshTokens.Add(LucidRefreshToken.Create(username, refreshToken, AdvancedEncryptionManager.Masterkey));
            }
        }

        public string GetLucidRefreshToken(string username)
        {
            // Null when the user has no token; otherwise the token is decrypted with the current
            // master key.
            return LucidRefreshTokens.FirstOrDefault(t => string.Equals(t.UserName, username, StringComparison.OrdinalIgnoreCase))?.GetToken(AdvancedEncryptionManager.Masterkey);
        }

        /// <summary>Encrypts the saved sign-in tokens again, from the old master key (null: none) to the new one.</summary>
        public void RekeyLucidRefreshTokens(byte[] oldKey, byte[] newKey)
        {
            // Loops over a copy because tokens may be removed from the list during the loop.
            foreach (LucidRefreshToken token in LucidRefreshTokens.ToArray())
            {
                string plain = token.GetToken(oldKey);
                // A token the old key cannot open is dropped instead of being stored again under
                // the new key.
                if (plain == null)
                {
                    LucidRefreshTokens.Remove(token);
                    continue;
                }

                token.SetToken(plain, newKey);
            }
        }

        /// <summary>True when the debug log records messages of the given level (see <see cref="DebugLevel"/>).</summary>
        public bool IsDebugLevel(DebugLevel level)
        {
            // Levels compare by enum value: a level passes when it is at or below the configured
            // one, and None on either side gives false.
            return DebugLevel != DebugLevel.None && level != DebugLevel.None && level <= DebugLevel;
        }

        /// <summary>True when the entry type is hidden by the options.</summary>
        public bool IsExludedType(string typeID)
        {
            // An empty type id is never excluded, and a null ExcludedTypes counts as an empty
            // list.
            return !string.IsNullOrEmpty(typeID) && (ExcludedTypes ?? new string[0]).Any(t => string.Equals(t, typeID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeX before writing X; these pairs write each of the
        /// data sources and two-factor keys in exactly one form, plain or encrypted, by
        /// ApplicationPasswordEncrypt.
        /// </summary>
        public bool ShouldSerializeSerializedDataSources() => !ApplicationPasswordEncrypt;

        public bool ShouldSerializeTwoFactorDuo() => !ApplicationPasswordEncrypt;

        public bool ShouldSerializeTwoFactorGoogleAuthenticator() => !ApplicationPasswordEncrypt;

        public bool ShouldSerializeTwoFactorYubiKey() => !ApplicationPasswordEncrypt;

        /// <summary>
        /// The encrypted forms are written whenever the option is on, even without the key; their
        /// getters then return the file text unchanged.
        /// </summary>
        public bool ShouldSerializeEncryptedDataSources() => ApplicationPasswordEncrypt;

        public bool ShouldSerializeEncryptedTwoFactorDuo() => ApplicationPasswordEncrypt;

        public bool ShouldSerializeEncryptedTwoFactorGoogleAuthenticator() => ApplicationPasswordEncrypt;

        public bool ShouldSerializeEncryptedTwoFactorYubiKey() => ApplicationPasswordEncrypt;

        private static string DecryptFirst(string[] values)
        {
            // No key yet, or nothing saved: null tells the setter to leave the list alone.
            if (values == null || values.Length == 0 || string.IsNullOrEmpty(values[0]) || AdvancedEncryptionManager.Masterkey == null)
            {
                return null;
            }

            // Only the first element is read, matching the single-element array the getter writes.
            return AdvancedEncryptionManager.DecryptWithMasterkey(values[0]);
        }

        private static string DecryptTwoFactor(string value)
        {
            // The same checks as DecryptFirst, on one string; null makes the setters keep the
            // current plain key.
            if (string.IsNullOrEmpty(value) || AdvancedEncryptionManager.Masterkey == null)
            {
                return null;
            }

            return AdvancedEncryptionManager.DecryptWithMasterkey(value);
        }
    }
}
