/*
 * Connects the application to a server data source through an RDMSWebApiClient that is built on
 * first use. The settings kept with the data source configure that client: address, user name,
 * encrypted password, authentication choices and client certificate. Login opens a session that
 * sets LoginInfo and IsLogged. The entry, settings, history, roaming, backup and two-factor
 * members then forward their calls to the client. Entries are serialized in Database mode and
 * encrypted by the security provider on the way out, and decrypted and deserialized in batches on
 * the way in. The client and the cached server information are not serialized and are rebuilt or
 * asked again on demand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Server.Models;
using Daldevel.Server.Pam.Dto;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source kept by a Remote Desktop Manager Server, reached through its REST API (<see cref="RDMSWebApiClient"/>).
    /// The user signs in with a name and password (asked when not kept, or when the data source says to ask), with
    /// the operating system's account, or with Azure AD; entries, settings, users and vaults are read from and saved
    /// to the server. Entries travel serialized and encrypted by the data source's security provider, like in the
    /// database data sources.
    /// </summary>
    [Serializable]
    public class RDMSConnectionDataSource : BaseConnectionDataSource, IRDMSConnectionDataSource
    {
        /// <summary>What the server address starts as in a new data source.</summary>
        public const string DefaultServerName = "https://";

        /// <summary>
        /// The fixed key given to EncryptBasic and DecryptBasic for Password; changing it would
        /// leave SafePassword values saved earlier unreadable.
        /// </summary>
        private const string PasswordKey = "{RDMS-PASSWORD-KEY}";

        /// <summary>
        /// Not serialized: built on first use by WebApiClient and kept with this instance.
        /// </summary>
        [NonSerialized]
        private RDMSWebApiClient client;

        /// <summary>
        /// Not serialized: the cached answer of ServerInfo, cleared when Server changes or by
        /// ResetServerInfoCache.
        /// </summary>
        [NonSerialized]
        private WebServerInfo serverInfo;

        /// <summary>
        /// Backing fields kept so that their setters can pass the value on to a client that already
        /// exists.
        /// </summary>
        private ClientCertificateAuthentication clientCertificateAuthentication;
        private string clientCertificateThumbprint;
        private string server;

        public RDMSConnectionDataSource()
        {
            // Goes through the Server setter, which clears serverInfo; client is still null here,
            // so nothing is reset.
            Server = string.Empty;
            UserName = string.Empty;
            SafePassword = string.Empty;
            ClientCertificateThumbprint = string.Empty;
            // CanShowOffline is XmlIgnore, so an instance built by XmlSerializer keeps the true
            // set by this constructor.
            CanShowOffline = true;
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Server;

        public override DataSourceType DataSourceType => DataSourceType.DatabaseServer;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Enterprise;

        public override string SvgName => "DPS";

        public override string TypeName => "Remote Desktop Manager Server";

        /// <summary>
        /// The address also serves as the description shown for the data source.
        /// </summary>
        public override string Description => Server;

        #region Settings (saved with the data source)

        /// <summary>The server's address (http:// or https://); another address means another server to ask.</summary>
        [DefaultValue("")]
        public string Server
        {
            get => server;
            set
            {
                // Assigning the same address keeps the cached information and the client's web
                // client as they are.
                if (server == value)
                {
                    return;
                }

                server = value;
                // A different address makes the cached server information stale: the next
                // ServerInfo read asks the new server, and an existing client resets its web
                // client.
                serverInfo = null;
                client?.ResetWebClient();
            }
        }

        [DefaultValue("")]
        public string UserName { get; set; }

        [XmlIgnore]
        public string Password
        {
            // An empty SafePassword reads as empty without decrypting, and an empty password is
            // stored as empty text; other values round-trip through basic encryption with
            // PasswordKey.
            get => string.IsNullOrEmpty(SafePassword) ? string.Empty : EncryptionManager.DecryptBasic(SafePassword, PasswordKey);
            set => SafePassword = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, PasswordKey);
        }

        /// <summary>
        /// The encrypted form of Password; it is what gets serialized, since Password itself is
        /// XmlIgnore.
        /// </summary>
        [DefaultValue("")]
        public string SafePassword { get; set; }

        [DefaultValue(false)]
        public bool PromptForUserName { get; set; }

        [DefaultValue(false)]
        public bool PromptForPassword { get; set; }

        [DefaultValue(false)]
        public bool UseAzureADAuthentication { get; set; }

        [DefaultValue(false)]
        public bool UseWindowsAuthentication { get; set; }

        [DefaultValue(ClientCertificateAuthentication.None)]
        public ClientCertificateAuthentication ClientCertificateAuthentication
        {
            get => clientCertificateAuthentication;
            // Pushed only to a client that already exists; a client created later copies the value
            // in WebApiClient.
            set
            {
                clientCertificateAuthentication = value;
                if (client != null)
                {
                    client.ClientCertificateAuthentication = value;
                }
            }
        }

        [DefaultValue("")]
        public string ClientCertificateThumbprint
        {
            get => clientCertificateThumbprint;
            set
            {
                // Like ClientCertificateAuthentication, it reaches only an existing client here; a
                // later client reads it when built.
                clientCertificateThumbprint = value;
                if (client != null)
                {
                    client.ClientCertificateThumbprint = value;
                }
            }
        }

        #endregion

        #region State

        /// <summary>Whether going offline may be offered when the server cannot be reached (false for a data source only used to resolve credentials).</summary>
        [XmlIgnore]
        public bool CanShowOffline { get; set; }

        /// <summary>
        /// Reading Client builds the web API client if needed.
        /// </summary>
        [XmlIgnore]
        public IRDMSClient Client => WebApiClient;

        /// <summary>Set by the server's answer to a sign-in: the user has a second factor to give.</summary>
        [XmlIgnore]
        public bool IsTwoFactorServerRequired { get; set; }

        /// <summary>The session opened by the last sign-in; null while signed out.</summary>
        [XmlIgnore]
        public RDMSLoginInfo LoginInfo { get; private set; }

        /// <summary>
        /// Login sets LoginInfo and IsLogged together before the second-factor check, and Logoff
        /// clears both.
        /// </summary>
        [XmlIgnore]
        public bool LoggedOn => IsLogged && LoginInfo != null;

        /// <summary>What the server says about itself, asked once (Failed, with the reason, when it could not be asked).</summary>
        [XmlIgnore]
        public WebServerInfo ServerInfo
        {
            get
            {
                // Asked only while the cache is empty, so an answer marked Failed stays until
                // Server changes or ResetServerInfoCache clears it.
                if (serverInfo == null)
                {
                    try
                    {
                        // A null answer is turned into a failure carrying an
                        // InvalidOperationException, so callers test Failed rather than null.
                        serverInfo = WebApiClient.GetServerInformation() ?? WebServerInfo.FromException(new InvalidOperationException("The server did not describe itself."));
                    }
                    catch (Exception exception)
                    {
                        serverInfo = WebServerInfo.FromException(exception);
                    }
                }

                return serverInfo;
            }
        }

        /// <summary>A sign-in made only to check the settings (the data source window's test).</summary>
        [XmlIgnore]
        public bool TestLoginMode { get; set; }

        private RDMSWebApiClient WebApiClient
        {
            get
            {
                if (client == null)
                {
                    // The new client points back at this data source and gets the current
                    // certificate settings, because the property setters update only a client that
                    // already exists.
                    client = new RDMSWebApiClient { DataSource = this, ClientCertificateThumbprint = ClientCertificateThumbprint };
                    client.ClientCertificateAuthentication = ClientCertificateAuthentication;
                }

                return client;
            }
        }

        #endregion

        #region Capabilities

        public override bool AllowDataSourceSettingsHistory => true;

        public override bool AuthenticationWithActiveDirectory => UseWindowsAuthentication;

        /// <summary>The server accepts Azure AD sign-ins when it has an Azure AD application.</summary>
        public override bool AuthenticationWithAzureAD => !ServerInfo.Failed && !string.IsNullOrEmpty(ServerInfo.AzureADClientID);

        public override bool IsServerBackupSupported => true;

        public override bool SupportHandbookPageSummaries => true;

        public override bool SupportLogOff => true;

        public override bool SupportMultiVaultSearch => true;

        /// <summary>
        /// Going offline is supported only when CanShowOffline allows it.
        /// </summary>
        public override bool SupportOfflineMode => CanShowOffline;

        public override bool SupportPAM => true;

        public override bool SupportPingOnline => true;

        public override bool SupportRecordingServer => true;

        public override bool SupportRoamingSettings => true;

        public override bool SupportServerCacheReset => true;

        public override bool SupportValidateToken => true;

        #endregion

        #region Sign-in

        /// <summary>Windows (Negotiate) authentication is used when chosen and Azure AD is not.</summary>
        public bool GetWindowsAuthentication()
        {
            // Azure AD takes precedence: with both UseWindowsAuthentication and
            // UseAzureADAuthentication true, this gives false.
            return UseWindowsAuthentication && !UseAzureADAuthentication;
        }

        public override void Login()
        {
            // The parameterless sign-in uses the kept credentials.
            Login(true);
        }

        /// <summary>
        /// Signs in unless already signed in. With <paramref name="useSavedCredentials"/>, the kept user name and
        /// password are used when there are some; otherwise (or when the data source says to ask) the user is asked.
        /// Throws UserCancelConnectionException when the user cancels and RDMSLoginException when the server refuses.
        /// </summary>
        public void Login(bool useSavedCredentials)
        {
            // SelectRepository calls Login before listing vaults; an open session makes that call
            // do nothing.
            if (IsLogged && LoginInfo != null)
            {
                return;
            }

            RDMSWebApiClient webApiClient = WebApiClient;
            if (webApiClient.UserCanceled)
            {
                // The user cancelled a sign-in of this session: nothing is asked again until signed out.
                throw new UserCancelConnectionException();
            }

            // Called on the client before any credential is read or asked.
            webApiClient.PrepareLogin();

            string userName = UserName;
            string password = Password;

            // The Azure AD sign-in happens inside LoginAzure with the kept user name; an empty
            // result, or a cancel flag set during it, counts as a cancellation.
            if (UseAzureADAuthentication)
            {
                if (string.IsNullOrEmpty(webApiClient.LoginAzure(userName)) || webApiClient.UserCanceled)
                {
                    throw new UserCancelConnectionException();
                }
            }
            else if (!GetWindowsAuthentication())
            {
                // Example: with a kept name and password and no prompt flags, Login(true) asks
                // nothing while Login(false) always shows the window; an empty name or password
                // always asks. Windows and Azure AD sign-ins skip this block.
                bool ask = !useSavedCredentials || PromptForUserName || PromptForPassword || string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password);
                if (ask)
                {
                    // A prompt flag blanks the matching field so that the kept value is not
                    // offered.
                    IUserLoginResult answer = UIService.Instance.ShowUserLogin(PromptForUserName ? string.Empty : userName, string.Empty, PromptForPassword ? string.Empty : password);
                    if (answer == null || answer.Cancel)
                    {
                        // Recording the cancel on the client is what the check at the top of Login
                        // reads.
                        webApiClient.UserCanceled = true;
                        throw new UserCancelConnectionException();
                    }

                    userName = answer.UserName;
                    password = answer.Password;
                }
            }

            // Azure AD and Windows sign-ins also reach this call, with the kept name and password.
            RDMSLoginInfo info = webApiClient.Login(userName, new LoginParameters { Password = password });
            // Expired passwords still count as a sign-in, so the session opens; any other result,
            // or no answer, is a refusal.
            bool accepted = info != null && (info.Result == ServerLoginResult.Successful || info.Result == ServerLoginResult.PasswordExpired || info.Result == ServerLoginResult.MasterPasswordExpired);
            if (!accepted)
            {
                IsLogged = false;
                LoginInfo = null;
                // The server's own message is used when it gave one.
                throw new RDMSLoginException(string.IsNullOrEmpty(info?.ErrorMessage) ? "The server refused the sign-in." : info.ErrorMessage);
            }

            // Signed in from here on, so that the calls below reuse the session instead of signing in again.
            LoginInfo = info;
            IsLogged = true;
            // A second factor that is required, or merely configured, must be given.
            IsTwoFactorServerRequired = info.TwoFactorEntity != null && (info.TwoFactorEntity.IsRequired || info.TwoFactorEntity.IsConfigured);

            // A second factor not given or not valid signs out without clearing the kept password,
            // and is reported as a cancellation.
            if (IsTwoFactorServerRequired && !ValidateServerTwoFactor(info))
            {
                Logoff(false);
                throw new UserCancelConnectionException();
            }

            // Set only after the whole sign-in, second factor included, has passed.
            IsReady = true;

            // The name typed in the window is kept for next time only for a plain
            // name-and-password sign-in without PromptForUserName; the password is not saved here.
            if (!PromptForUserName && !UseAzureADAuthentication && !GetWindowsAuthentication())
            {
                UserName = userName;
            }
        }

        public override void Logoff(bool resetCredentials = true)
        {
            // Only an existing client is told to sign out, so a Logoff before any use creates
            // none.
            if (client != null)
            {
                client.LogOff();
                client.ResetWebClient();
            }

            IsLogged = false;
            LoginInfo = null;
            IsTwoFactorServerRequired = false;
            (Security as RDMSSecuritySubDataSource)?.ResetUserCache();

            // A data source that asks for the password forgets it on sign-out; with
            // PromptForPassword false, the kept password stays.
            if (resetCredentials && PromptForPassword)
            {
                Password = string.Empty;
            }

            // The base class runs last, after this class's session state is cleared.
            base.Logoff(resetCredentials);
        }

        public override void ResetServerInfoCache()
        {
            // The next ServerInfo read asks the server again.
            serverInfo = null;
        }

        public override bool ValidateToken()
        {
            return WebApiClient.ValidateToken();
        }

        public override bool PingOnline()
        {
            try
            {
                // SERVERVERSION asks only for versions; the other method refreshes the server
                // information, so a ping also updates ServerInfo for later reads. Any exception
                // counts as offline.
                if (PingOnlineMethod == PingOnlineMethod.SERVERVERSION)
                {
                    return WebApiClient.GetServerVersions() != null;
                }

                ResetServerInfoCache();
                return !ServerInfo.Failed;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception);
                return false;
            }
        }

        /// <summary>Asks the user's second factor, as the server keeps it for the user, and checks it.</summary>
        private bool ValidateServerTwoFactor(RDMSLoginInfo info)
        {
            // The user id is needed to ask the server for the user's second-factor settings;
            // without it, none are asked for.
            Guid? userID = info.User?.UserSecurity?.ID;
            TwoFactorInfo twoFactor = userID.HasValue ? WebApiClient.GetTwoFactorInfo(userID.Value.ToString()) : null;
            if (twoFactor == null)
            {
                // Without second-factor settings, the sign-in passes only when the factor was
                // configured but not required.
                return !info.TwoFactorEntity.IsRequired;
            }

            // Stored on the data source before TwoFactorManager checks it.
            TwoFactorInfo = twoFactor;
            return TwoFactorManager.ValidateServerMode(twoFactor);
        }

        #endregion

        #region Entries

        public override Connection[] GetConnections()
        {
            // Asks for the whole vault named by RepositoryID; no answer gives an empty array
            // rather than null.
            DataSourceSettingsEntity data = WebApiClient.GetData(null, null, RepositoryID);
            if (data == null)
            {
                return new Connection[0];
            }

            // Each server row becomes a DatabaseConnectionInformation, the shape the database data
            // sources decrypt, so one decryption path serves both.
            var rows = (data.Connections ?? new ConnectionInfoEntity[0]).Select(c => new DatabaseConnectionInformation
            {
                ConnectionID = c.ID,
                Value = c.Data,
                RepositoryID = c.RepositoryID?.ToString(),
            }).ToList();

            Connection[] connections = DatabaseConnectionInformation.DecryptAndDeserializeData(this, rows) ?? new Connection[0];
            // The rows hold the encrypted data and are disposed once the connections are built.
            rows.ForEach(r => r.Dispose());
            return connections;
        }

        public override bool? SaveConnection(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // A null connection gives null, neither success nor failure; a refusal is logged
            // silently with the server's message and gives false.
            BaseResultEntity result = WebApiClient.SaveConnection(ToEntity(connection));
            if (result == null || result.Result != SaveResult.Success)
            {
                LogManager.LogSilentError(string.Format("The server did not save {0}: {1}", connection.Name, result?.ErrorMessage));
                return false;
            }

            return true;
        }

        public override bool SaveConnections(Connection[] connections)
        {
            // Nothing to save counts as success.
            if (connections == null || connections.Length == 0)
            {
                return true;
            }

            // All entries go in one request, so the result is for the batch as a whole.
            BaseResultEntity result = WebApiClient.SaveConnections(connections.Select(ToEntity).ToArray());
            return result != null && result.Result == SaveResult.Success;
        }

        public override bool DeleteConnection(Connection connection)
        {
            return connection != null && WebApiClient.DeleteConnection(connection);
        }

        public override Connection[] GetConnectionsWithMultiVaultFilter(Guid[] vaultIDs, MultiVaultSearchItemParameters parameters)
        {
            // Same decryption path as GetConnections, over the entries matching the vault filter.
            ConnectionInfoEntity[] found = WebApiClient.GetConnectionsWithMultiVaultFilter(vaultIDs, parameters) ?? new ConnectionInfoEntity[0];
            var rows = found.Select(c => new DatabaseConnectionInformation { ConnectionID = c.ID, Value = c.Data, RepositoryID = c.RepositoryID?.ToString() }).ToList();
            Connection[] connections = DatabaseConnectionInformation.DecryptAndDeserializeData(this, rows) ?? new Connection[0];
            rows.ForEach(r => r.Dispose());
            return connections;
        }

        public override ConnectionType[] GetConnectionTypes(Guid[] vaultIDs)
        {
            return WebApiClient.GetConnectionTypes(vaultIDs) ?? new ConnectionType[0];
        }

        /// <summary>The credential entries of a vault as a tree (for choosing one).</summary>
        public EntrySummary GetCredentialTree(Guid repositoryID)
        {
            return WebApiClient.GetCredentialsTree(repositoryID);
        }

        public CredentialEntryDetails GetCredentialEntryDetails(Guid connectionId)
        {
            return WebApiClient.GetCredentialEntryDetails(connectionId);
        }

        /// <summary>
        /// Signs in and lets the user choose one of the server's vaults (the only one, when there is one); null when
        /// the server has none or the user cancels.
        /// </summary>
        public RepositoryEntity SelectRepository()
        {
            Login(true);

            RepositoryEntity[] repositories = WebApiClient.GetRepositories() ?? new RepositoryEntity[0];
            // Zero vaults gives null, and a single vault is returned without showing the window.
            if (repositories.Length <= 1)
            {
                return repositories.FirstOrDefault();
            }

            // The vault the data source uses now is preselected by a case-insensitive id match; it
            // is null when it is not in the list.
            RepositoryEntity current = repositories.FirstOrDefault(r => string.Equals(r.IDString, RepositoryID, StringComparison.OrdinalIgnoreCase));
            ISelectRepositoryResult answer = UIService.Instance.ShowSelectRepository(repositories, current);
            return answer == null || answer.Canceled ? null : answer.Repository;
        }

        public PamCheckout[] GetActivePendingPamCheckouts()
        {
            return WebApiClient.GetActivePendingPamCheckouts();
        }

        private ConnectionInfoEntity ToEntity(Connection connection)
        {
            // The entry's own serialization mode is saved and restored in finally, so Database
            // mode applies only to this serialization, even if it throws.
            SerializationMode mode = connection.SerializationMode;
            string data;
            try
            {
                connection.SerializationMode = SerializationMode.Database;
                data = SerializationManager.SaveObjectToString(connection);
            }
            finally
            {
                connection.SerializationMode = mode;
            }

            // An entry without a vault id is filed in the data source's current vault; text that
            // is not a Guid sends no vault id.
            string repository = string.IsNullOrEmpty(connection.RepositoryID) ? RepositoryID : connection.RepositoryID;
            // The security provider encrypts the serialized text together with this data source
            // and the entry's ID.
            return new ConnectionInfoEntity
            {
                ID = connection.ID,
                Name = connection.Name,
                GroupName = connection.Group,
                ConnectionType = connection.ConnectionType.ToString(),
                RepositoryID = Guid.TryParse(repository, out Guid repositoryID) ? repositoryID : (Guid?)null,
                Data = SecurityProviderManager.Provider.Encrypt(this, connection.ID, data),
            };
        }

        #endregion

        #region Data source settings and server-side features

        public override DataSourceSettings GetDataSourceSettings()
        {
            return GetDataSourceSettings(RepositoryID);
        }

        /// <summary>The data source settings the server gives with the entries of a vault.</summary>
        public DataSourceSettings GetDataSourceSettings(string repositoryID)
        {
            // The settings come with the vault's data; no answer, empty settings text or text that
            // does not deserialize falls back to the base class's settings.
            DataSourceSettingsEntity data = WebApiClient.GetData(null, null, repositoryID);
            if (data == null || string.IsNullOrEmpty(data.Data))
            {
                return base.GetDataSourceSettings();
            }

            return SerializationManager.LoadObjectFromString<DataSourceSettings>(data.Data) ?? base.GetDataSourceSettings();
        }

        public override DataSourceSettings GetEditDataSourceSettings()
        {
            // The editable settings from the server, or else those of the current vault.
            return WebApiClient.GetEditDataSourceSettings() ?? GetDataSourceSettings();
        }

        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            if (dataSourceSettings == null)
            {
                return;
            }

            // The same save-and-restore of the serialization mode as in ToEntity.
            SerializationMode mode = dataSourceSettings.SerializationMode;
            string data;
            try
            {
                dataSourceSettings.SerializationMode = SerializationMode.Database;
                data = SerializationManager.SaveObjectToString(dataSourceSettings);
            }
            finally
            {
                dataSourceSettings.SerializationMode = mode;
            }

            // Saved under this data source's ID; unlike entries, a refusal here throws, with the
            // server's message when there is one.
            BaseResultEntity result = WebApiClient.SaveDataSourceSettings(new DataSourceSettingsEntity { ID = ID, Data = data });
            if (result == null || result.Result != SaveResult.Success)
            {
                throw new InvalidOperationException(string.IsNullOrEmpty(result?.ErrorMessage) ? "The server did not save the data source settings." : result.ErrorMessage);
            }
        }

        public override DataSourceSettingHistoryEntity[] GetDataSourceSettingHistories()
        {
            return WebApiClient.GetDataSourceSettingHistories();
        }

        public override string GetDataSourceSettingHistoryData(int historyID)
        {
            return WebApiClient.GetDataSourceSettingHistoryData(historyID);
        }

        public override bool DeleteDataSourceSettingHistory(int historyId)
        {
            return WebApiClient.DeleteDataSourceSettingHistory(historyId);
        }

        public override string GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId)
        {
            // Only the data text of the answer is returned; no answer gives null.
            return WebApiClient.GetUserRoamingSettings(settingType, cacheId)?.Data;
        }

        public override void SaveUserRoamingSettings(UserRoamingSettingType settingType, string cacheId, string data)
        {
            WebApiClient.SaveUserRoamingSetting(new Daldevel.Server.ApiWrapper.Models.UserRoamingSettingModel { SettingType = settingType, CacheID = cacheId, Data = data });
        }

        public override byte[][] GetServerVersions()
        {
            return WebApiClient.GetServerVersions();
        }

        public override void BackupNow()
        {
            WebApiClient.BackupNow();
        }

        public override BackupJobEntity GetBackupJob()
        {
            return WebApiClient.GetBackupJob();
        }

        public override BaseResultEntity SaveBackupJob(BackupJobEntity backupJobEntity)
        {
            return WebApiClient.SaveBackupJob(backupJobEntity);
        }

        public override TwoFactorEntity GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType twoFactorAuthenticationType)
        {
            return WebApiClient.GetBaseUserTwoFactorEntity(userInfoId, twoFactorAuthenticationType);
        }

        #endregion

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            // Copies from this instance onto the given one, which is the target, and copies this
            // class's settings only when the target is of this type too.
            if (dataSource is RDMSConnectionDataSource rdms)
            {
                rdms.Server = Server;
                rdms.UserName = UserName;
                // Copied in its stored, encrypted form, without decrypting.
                rdms.SafePassword = SafePassword;
                rdms.PromptForUserName = PromptForUserName;
                rdms.PromptForPassword = PromptForPassword;
                rdms.UseAzureADAuthentication = UseAzureADAuthentication;
                rdms.UseWindowsAuthentication = UseWindowsAuthentication;
                // Set through the properties, so an existing client of the target also gets the
                // certificate settings; setting Server above also drops the target's cached server
                // information when the address differs.
                rdms.ClientCertificateAuthentication = ClientCertificateAuthentication;
                rdms.ClientCertificateThumbprint = ClientCertificateThumbprint;
                rdms.CanShowOffline = CanShowOffline;
            }
        }

        public override string ToString()
        {
            // The address is used when the data source has no name.
            return string.IsNullOrEmpty(Name) ? Server : Name;
        }

        protected override LogSubDataSource CreateLogSubDataSource()
        {
            return new RDMSLogSubDataSource();
        }

        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            // Logoff's ResetUserCache call reaches the security part only because it is created as
            // an RDMSSecuritySubDataSource here.
            return new RDMSSecuritySubDataSource();
        }
    }
}
