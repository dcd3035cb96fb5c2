// Stands in for the Remote Desktop Manager Server's API wrapper (Daldevel.Server.ApiWrapper.RDMSWebClient): the
// JSON-over-HTTP client of the server's REST API. Each call is one request to a route under the server's "api/"
// address; the answer is the server's result envelope (Result, ErrorMessage, Data). HTTP failures come out as
// WebException (with the response, so that 401 and 503 can be told apart); with no server address, the call fails
// with an InvalidOperationException saying so. Nothing is answered locally.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Server.ApiWrapper.Models;
using Daldevel.Server.ApiWrapper.Models.Gateway;
using Daldevel.Server.ApiWrapper.Models.Pam.Dto;
using Daldevel.Server.Models;
using Daldevel.Server.Pam.Dto;
using Newtonsoft.Json;
using NextAction = Daldevel.Server.EntryNextAction.EntryNextAction;

namespace Daldevel.Server.ApiWrapper
{
    public class RDMSWebClient
    {
        private const string SessionHeader = "X-RDMS-Session";
        private const string ProfilerHeader = "X-RDMS-Profiler";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ContractResolver = new WritablePropertiesResolver(),
        };

        private X509Certificate2[] automaticCertificates;

        /// <param name="baseUrl">The server's API address (the server's address followed by /api/).</param>
        /// <param name="timeout">Minutes to wait for an answer.</param>
        public RDMSWebClient(string baseUrl, int timeout)
        {
            this.BaseUrl = NormalizeBaseUrl(baseUrl);
            this.Timeout = timeout > 0 ? timeout : 5;
        }

        public string BaseUrl { get; }

        /// <summary>Token of an Azure AD sign-in, sent as the bearer of each request.</summary>
        public string BearerToken { get; set; }

        /// <summary>A certificate sent for TLS client authentication (with ClientCertificateOption.Manual).</summary>
        public X509Certificate2 ClientCertificate { get; set; }

        public ClientCertificateOption ClientCertificateOption { get; set; } = ClientCertificateOption.Manual;

        /// <summary>Asks the server to return its profiler lines with the answers.</summary>
        public bool ProfilerEnabled { get; set; }

        /// <summary>The session opened by the last sign-in (sent with each request).</summary>
        public string SessionKey { get; set; }

        public int Timeout { get; }

        public bool UserCanceled { get; set; }

        /// <summary>Signs in with the credentials of the operating system's user (Negotiate/NTLM).</summary>
        public bool UseWindowsAuthentication { get; set; }

        #region Session

        public InfoDataEntity<LoginEntity> LoginWithPartial(string userName, LoginParameters parameters)
        {
            var result = this.Post<InfoDataEntity<LoginEntity>>("login/partial", new { UserName = userName, Parameters = parameters });
            if (result?.Data != null && !string.IsNullOrEmpty(result.Data.SessionKey))
            {
                this.SessionKey = result.Data.SessionKey;
            }

            return result;
        }

        public void LogOut()
        {
            try
            {
                this.Post<BaseResultEntity>("logout", null);
            }
            finally
            {
                this.SessionKey = null;
                this.BearerToken = null;
            }
        }

        public void KeepAlive() => this.Post<BaseResultEntity>("session/keepalive", null);

        public InfoDataEntity<bool> ValidateToken() => this.Get<InfoDataEntity<bool>>("session/validate");

        public InfoDataEntity<WebServerInfo> GetServerInformation() => this.Get<InfoDataEntity<WebServerInfo>>("server/information");

        public InfoDataEntity<string> GetServerTime(Guid check) => this.Get<InfoDataEntity<string>>("server/time/" + check);

        public InfoMultipleDataEntity<byte[]> GetServerVersions() => this.Get<InfoMultipleDataEntity<byte[]>>("server/versions");

        public InfoDataEntity<ServerDiagnostic> GetServerDiagnostic() => this.Get<InfoDataEntity<ServerDiagnostic>>("server/diagnostic");

        public void InvalidateCacheElement(ServerCacheElement cacheElement) => this.Post<BaseResultEntity>("server/cache/" + cacheElement + "/invalidate", null);

        public InfoDataEntity<bool> GetForcePublicIPValidation() => this.Get<InfoDataEntity<bool>>("server/force-public-ip-validation");

        public InfoDataEntity<AuthAnvilSettingsEntity> GetAuthAnvilSettings() => this.Get<InfoDataEntity<AuthAnvilSettingsEntity>>("server/authanvil");

        public InfoDataEntity<CustomUserPasswordPolicy> GetCustomUserPasswordPolicy() => this.Get<InfoDataEntity<CustomUserPasswordPolicy>>("server/password-policy");

        #endregion

        #region Account and two-factor

        public InfoDataEntity<AccountInfoEntity> GetAccountInfo() => this.Get<InfoDataEntity<AccountInfoEntity>>("account");

        public BaseResultEntity SaveAccount(SaveAccountInfoEntity accountInfo) => this.Post<BaseResultEntity>("account", accountInfo);

        public BaseResultEntity SaveAccount(UserProfileModel accountInfo) => this.Post<BaseResultEntity>("account/profile", accountInfo);

        public BaseResultEntity ChangePassword(Guid changePasswordID, string newPassword) => this.Post<BaseResultEntity>("account/password/" + changePasswordID, new { NewPassword = newPassword });

        public BaseResultEntity ChangePassword(string oldPassword, string newPassword) => this.Post<BaseResultEntity>("account/password", new { OldPassword = oldPassword, NewPassword = newPassword });

        public InfoDataEntity<UserEntity> GetCurrentUser(LoginParameters parameters) => this.Post<InfoDataEntity<UserEntity>>("account/user", parameters);

        public BaseResultEntity SaveUserSettings(string xml) => this.Post<BaseResultEntity>("account/settings", new { Settings = xml });

        public InfoDataEntity<UserRoamingSettingModel> GetUserRoamingSettings(UserRoamingSettingType settingType, string cacheId) =>
            this.Get<InfoDataEntity<UserRoamingSettingModel>>("account/roaming-settings/" + settingType + Query("cacheId", cacheId));

        public BaseResultEntity SaveUserRoamingSetting(UserRoamingSettingModel roamingSetting) => this.Post<BaseResultEntity>("account/roaming-settings", roamingSetting);

        public InfoDataEntity<string> GetPersonnalConnectionCacheID() => this.Get<InfoDataEntity<string>>("account/private-vault/cache-id");

        public InfoDataEntity<string> GetPersonnalConnections() => this.Get<InfoDataEntity<string>>("account/private-vault");

        public BaseResultEntity SavePersonnalConnections(string content) => this.Post<BaseResultEntity>("account/private-vault", new { Content = content });

        public InfoDataEntity<string> GetConnectionOverridesHash() => this.Get<InfoDataEntity<string>>("account/connection-overrides/hash");

        public BaseResultEntity SaveConnectionOverride(ConnectionOverrideInfoEntity connectionOverride) => this.Post<BaseResultEntity>("account/connection-overrides", connectionOverride);

        public InfoMultipleDataEntity<TwoFactorAuthenticationType> GetTwoFactorSupportedType() => this.Get<InfoMultipleDataEntity<TwoFactorAuthenticationType>>("twofactor/types");

        public InfoDataEntity<int> GetTwoFactorEmailInterval() => this.Get<InfoDataEntity<int>>("twofactor/email-interval");

        public InfoDataEntity<TwoFactorInfo> GetEncrypted2FAInfo(Guid userSecurityEntityID) => this.Get<InfoDataEntity<TwoFactorInfo>>("twofactor/" + userSecurityEntityID);

        public InfoDataEntity<TwoFactorEntity> GetBaseUserTwoFactorEntity(Guid userInfoId, TwoFactorAuthenticationType type) =>
            this.Get<InfoDataEntity<TwoFactorEntity>>("twofactor/" + userInfoId + "/entity/" + type);

        public BaseResultEntity SaveTwoFactorInfo(TwoFactorInfo twoFactorInfo) => this.Post<BaseResultEntity>("twofactor", twoFactorInfo);

        public BaseResultEntity SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo) => this.Post<BaseResultEntity>("twofactor/" + Escape(userSecurityEntityID), twoFactorInfo);

        public BaseResultEntity Validate2fa(TwoFactorInfo twoFactorInfo) => this.Post<BaseResultEntity>("twofactor/validate", twoFactorInfo);

        public BaseResultEntity SetResetTwoFactor(string userID, bool resetTwoFactor) => this.Post<BaseResultEntity>("twofactor/" + Escape(userID) + "/reset", new { Reset = resetTwoFactor });

        public InfoDataEntity<string[]> GenerateAlternateBackupCodes() => this.Post<InfoDataEntity<string[]>>("twofactor/backup-codes", null);

        public InfoDataEntity<bool> GenerateSendAlternateEmailValidationCode() => this.Post<InfoDataEntity<bool>>("twofactor/alternate-email/code", null);

        public BaseResultEntity SendValidationCodeEmail() => this.Post<BaseResultEntity>("twofactor/email/code", null);

        public BaseResultEntity SendValidationCodeEmail(string receipient, string secretKey) => this.Post<BaseResultEntity>("twofactor/email/code", new { Recipient = receipient, SecretKey = secretKey });

        public BaseResultEntity SendValidationCodeEmail(Guid userID, string receipient, string secretKey) =>
            this.Post<BaseResultEntity>("twofactor/email/code", new { UserID = userID, Recipient = receipient, SecretKey = secretKey });

        public InfoDataEntity<Message> SendValidationCodeSms() => this.Post<InfoDataEntity<Message>>("twofactor/sms/code", null);

        public InfoDataEntity<Message> SendValidationCodeSms(string receipient, string secretKey) => this.Post<InfoDataEntity<Message>>("twofactor/sms/code", new { Recipient = receipient, SecretKey = secretKey });

        public InfoDataEntity<Message> SendValidationCodeSms(Guid userID, string receipient, string secretKey) =>
            this.Post<InfoDataEntity<Message>>("twofactor/sms/code", new { UserID = userID, Recipient = receipient, SecretKey = secretKey });

        public InfoMultipleDataEntity<DuoDevice> GetDuoDevices(string username) => this.Get<InfoMultipleDataEntity<DuoDevice>>("twofactor/duo/devices" + Query("username", username));

        public InfoMultipleDataEntity<DuoDevice> GetDuoDevicesFromBody(string username) => this.Post<InfoMultipleDataEntity<DuoDevice>>("twofactor/duo/devices", new { UserName = username });

        public InfoDataEntity<bool> SafeNetValidation(string accountName, string passCode) => this.Post<InfoDataEntity<bool>>("twofactor/safenet/validate", new { AccountName = accountName, PassCode = passCode });

        #endregion

        #region Entries

        public InfoDataEntity<DataSourceSettingsEntity> GetData(DataOptionsEntity options) => this.Post<InfoDataEntity<DataSourceSettingsEntity>>("connections/data", options);

        public InfoDataEntity<CacheValues> GetConnectionCacheIDAndVersion(string dataSourceID) => this.Get<InfoDataEntity<CacheValues>>("datasources/" + Escape(dataSourceID) + "/cache");

        public InfoDataEntity<byte[]> GetMaxSessionVersion(string dataSourceID) => this.Get<InfoDataEntity<byte[]>>("datasources/" + Escape(dataSourceID) + "/version");

        public SaveInfoEntity SaveConnection(ConnectionInfoEntity connection) => this.Post<SaveInfoEntity>("connections", connection);

        public BaseResultEntity SaveConnections(ConnectionInfoEntity[] connectionInfos) => this.Post<BaseResultEntity>("connections/batch", connectionInfos);

        public DeleteInfoEntity DeleteConnection(string connectionID) => this.Delete<DeleteInfoEntity>("connections/" + Escape(connectionID));

        public InfoMultipleDataEntity<ConnectionInfoEntity> GetConnectionsWithMultiVaultFilter(Guid[] repositoryIDs, MultiVaultSearchItemParameters searchParameters) =>
            this.Post<InfoMultipleDataEntity<ConnectionInfoEntity>>("connections/search", new { RepositoryIDs = repositoryIDs, Parameters = searchParameters });

        public InfoMultipleDataEntity<ConnectionType> GetConnectionTypes(Guid[] repositoryIDs) => this.Post<InfoMultipleDataEntity<ConnectionType>>("connections/types", repositoryIDs);

        public InfoDataEntity<EntrySummary> GetCredentialTree(Guid repositoryId) => this.Get<InfoDataEntity<EntrySummary>>("repositories/" + repositoryId + "/credentials/tree");

        public InfoDataEntity<byte[]> GetCredentialEntryDetails(Guid connectionId) => this.Get<InfoDataEntity<byte[]>>("connections/" + connectionId + "/credentials");

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistory(Guid connectionID) => this.Get<InfoMultipleDataEntity<ConnectionHistoryEntity>>("connections/" + connectionID + "/history");

        public InfoDataEntity<string> GetHistoryData(Guid connectionID, int historyID) => this.Get<InfoDataEntity<string>>("connections/" + connectionID + "/history/" + historyID);

        public InfoMultipleDataEntity<ConnectionHistoryEntity> GetHistoryDeleted() => this.Get<InfoMultipleDataEntity<ConnectionHistoryEntity>>("connections/history/deleted");

        public BaseResultEntity DeleteHistory(Guid? connectionID, int? historyID, DateTime? date) =>
            this.Post<BaseResultEntity>("connections/history/delete", new { ConnectionID = connectionID, HistoryID = historyID, Date = date });

        public BaseResultEntity EntriesDeleteHistory(Guid? connectionID, int? historyID, DateTime? date) =>
            this.Post<BaseResultEntity>("entries/history/delete", new { ConnectionID = connectionID, HistoryID = historyID, Date = date });

        public BaseResultEntity TruncateHistory(DateTime date) => this.Post<BaseResultEntity>("connections/history/truncate", new { Date = date });

        public InfoMultipleDataEntity<ConnectionStateInformation> GetAllConnectionStates() => this.Get<InfoMultipleDataEntity<ConnectionStateInformation>>("connections/states");

        public BaseResultEntity CheckOut(Guid connectionID, string comment, DateTime? expirationDate) =>
            this.Post<BaseResultEntity>("connections/" + connectionID + "/checkout", new { Comment = comment, ExpirationDate = expirationDate });

        public BaseResultEntity CheckIn(Guid connectionID) => this.Post<BaseResultEntity>("connections/" + connectionID + "/checkin", null);

        public InfoDataEntity<ConnectionStateInformationDetail> GetCheckOut(Guid connectionID) => this.Get<InfoDataEntity<ConnectionStateInformationDetail>>("connections/" + connectionID + "/checkout");

        public BaseResultEntity LockEdit(Guid connectionID) => this.Post<BaseResultEntity>("connections/" + connectionID + "/lock", null);

        public BaseResultEntity ReleaseLockEdit(Guid connectionID) => this.Delete<BaseResultEntity>("connections/" + connectionID + "/lock");

        public InfoDataEntity<ConnectionStateInformationDetail> GetLockEdit(Guid connectionID) => this.Get<InfoDataEntity<ConnectionStateInformationDetail>>("connections/" + connectionID + "/lock");

        public InfoMultipleDataEntity<TodoEntity> GetTodoData(RDMSTodoFilter todoFilter) => this.Post<InfoMultipleDataEntity<TodoEntity>>("todos/search", todoFilter);

        public BaseResultEntity SaveTodo(TodoEntity todo) => this.Post<BaseResultEntity>("todos", todo);

        #endregion

        #region Attachments, handbook, recordings

        public InfoMultipleDataEntity<AttachmentItem> GetAttachments(string connectionID) => this.Get<InfoMultipleDataEntity<AttachmentItem>>("connections/" + Escape(connectionID) + "/attachments");

        public InfoMultipleDataEntity<AttachmentItem> GetPrivateAttachments(string connectionID, string privateAttachmentType) =>
            this.Get<InfoMultipleDataEntity<AttachmentItem>>("connections/" + Escape(connectionID) + "/attachments/private/" + Escape(privateAttachmentType));

        public InfoDataEntity<string> GetEmbeddedAttachment(string connectionID, string privateAttachmentType) =>
            this.Get<InfoDataEntity<string>>("connections/" + Escape(connectionID) + "/attachments/embedded/" + Escape(privateAttachmentType));

        public BaseResultEntity SaveAttachment(AttachmentItem attachment) => this.Post<BaseResultEntity>("attachments", attachment);

        public BaseResultEntity DeleteAttachment(AttachmentItem attachment) => this.Post<BaseResultEntity>("attachments/delete", attachment);

        public InfoDataEntity<byte[]> DownloadAttachmentDocument(Guid attachmentID) => this.Get<InfoDataEntity<byte[]>>("attachments/" + attachmentID + "/document");

        public BaseResultEntity UploadAttachmentDocument(Guid attachmentID, byte[] data) => this.Post<BaseResultEntity>("attachments/" + attachmentID + "/document", new { Data = data });

        public InfoDataEntity<RecordingFile> DownloadRecording(Guid recordingId) => this.Get<InfoDataEntity<RecordingFile>>("recordings/" + recordingId);

        public InfoMultipleDataEntity<ConnectionHandbookPage> GetConnectionHandbookPages(Guid connectionID) => this.Get<InfoMultipleDataEntity<ConnectionHandbookPage>>("connections/" + connectionID + "/handbook");

        public InfoDataEntity<ConnectionHandbookPage> GetConnectionHandbookPage(Guid connectionID, Guid pageID) => this.Get<InfoDataEntity<ConnectionHandbookPage>>("connections/" + connectionID + "/handbook/" + pageID);

        public InfoMultipleDataEntity<ConnectionHandbookPageHistory> GetConnectionHandbookPagesHistory(Guid connectionID) =>
            this.Get<InfoMultipleDataEntity<ConnectionHandbookPageHistory>>("connections/" + connectionID + "/handbook/history");

        public InfoDataEntity<ConnectionHandbookPage> CreateConnectionHandbookPage(ConnectionHandbookPage page) => this.Post<InfoDataEntity<ConnectionHandbookPage>>("handbook", page);

        public InfoDataEntity<ConnectionHandbookPage> UpdateConnectionHandbookPage(ConnectionHandbookPage page) => this.Put<InfoDataEntity<ConnectionHandbookPage>>("handbook/" + Escape(page?.ID), page);

        public BaseResultEntity UpdateConnectionHandbookPageSummaries(ConnectionHandbookPageSummary[] summaries) => this.Put<BaseResultEntity>("handbook/summaries", summaries);

        public DeleteInfoEntity DeleteConnectionHandbookPage(Guid pageID) => this.Delete<DeleteInfoEntity>("handbook/" + pageID);

        public DeleteInfoEntity DeleteConnectionHandbookHistory(string historyID) => this.Delete<DeleteInfoEntity>("handbook/history/" + Escape(historyID));

        public InfoMultipleDataEntity<ConnectionHandbookPage> GetHandbookPagesWithDataFilter(string filter) => this.Get<InfoMultipleDataEntity<ConnectionHandbookPage>>("handbook" + Query("filter", filter));

        public InfoMultipleDataEntity<ConnectionHandbookPage> SearchHandbookPages(string filter) => this.Post<InfoMultipleDataEntity<ConnectionHandbookPage>>("handbook/search", new { Filter = filter });

        #endregion

        #region Logs

        public BaseResultEntity AddLogEntry(ConnectionLogEntity logEntry) => this.Post<BaseResultEntity>("logs", logEntry);

        public BaseResultEntity UpdateLogEntry(ConnectionLogEntity logEntry) => this.Put<BaseResultEntity>("logs/" + logEntry?.ID, logEntry);

        public BaseResultEntity UpdateLogEntryEnd(ConnectionLogEntity logEntry) => this.Put<BaseResultEntity>("logs/" + logEntry?.ID + "/end", logEntry);

        public InfoMultipleDataEntity<ConnectionLogEntity> GetLogEntries(LogFilterEntity logFilter) => this.Post<InfoMultipleDataEntity<ConnectionLogEntity>>("logs/search", logFilter);

        public InfoMultipleDataEntity<ConnectionLogEntity> GetAdministrationLogs(LogAdministrationFilter logFilter) => this.Post<InfoMultipleDataEntity<ConnectionLogEntity>>("logs/administration/search", logFilter);

        public InfoDataEntity<bool> DeleteConnectionLogs(DeleteConnectionLogFilter filter) => this.Post<InfoDataEntity<bool>>("logs/delete", filter);

        public InfoDataEntity<string> GetConnectionLogsBackup(DeleteConnectionLogFilter filter) => this.Post<InfoDataEntity<string>>("logs/backup", filter);

        public InfoMultipleDataEntity<ConnectionLastUsageEntity> GetConnectionLastUsageLog() => this.Get<InfoMultipleDataEntity<ConnectionLastUsageEntity>>("logs/last-usage");

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnections() => this.Get<InfoMultipleDataEntity<ConnectionLogEntity>>("logs/opened");

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnectionsAllVaults() => this.Get<InfoMultipleDataEntity<ConnectionLogEntity>>("logs/opened/all-vaults");

        public InfoMultipleDataEntity<ConnectionLogEntity> GetOpenedConnectionInfo(Guid connectionID) => this.Get<InfoMultipleDataEntity<ConnectionLogEntity>>("logs/opened/" + connectionID);

        public BaseResultEntity MarkAsClosed(Guid connectionID) => this.Post<BaseResultEntity>("logs/" + connectionID + "/close", null);

        public BaseResultEntity MarkAsClosedRunnings(Guid connectionID) => this.Post<BaseResultEntity>("logs/opened/" + connectionID + "/close", null);

        public InfoMultipleDataEntity<LoginAttemptEntity> GetLoginAttempt(LoginAttemptFilterEntity filter) => this.Post<InfoMultipleDataEntity<LoginAttemptEntity>>("logs/login-attempts", filter);

        public InfoMultipleDataEntity<LogMessageEntity> GetLogMessages(LogServerFilter filter) => this.Post<InfoMultipleDataEntity<LogMessageEntity>>("logs/server", filter);

        public InfoMultipleDataEntity<string> GetLogProfilers() => this.Get<InfoMultipleDataEntity<string>>("logs/profilers");

        public InfoMultipleDataEntity<string> GetMachineNames() => this.Get<InfoMultipleDataEntity<string>>("logs/machine-names");

        public InfoMultipleDataEntity<string> GetLoggedUserNames() => this.Get<InfoMultipleDataEntity<string>>("logs/user-names");

        #endregion

        #region Data source

        public InfoDataEntity<DataSourceInfoEntity> GetDataSourceInfo() => this.Get<InfoDataEntity<DataSourceInfoEntity>>("datasource");

        /// <summary>The data source settings; the server keeps them serialized (XML) and they are read back here.</summary>
        public InfoDataEntity<DataSourceSettings> GetDataSourceSettings(bool forEdit)
        {
            var result = this.Get<InfoDataEntity<string>>("datasource/settings" + Query("edit", forEdit ? "true" : "false"));
            return Convert(result, text => string.IsNullOrEmpty(text) ? null : SerializationManager.LoadObjectFromString<DataSourceSettings>(text));
        }

        public BaseResultEntity SaveDataSourceSettings(DataSourceSettingsEntity dataSourceSettings) => this.Post<BaseResultEntity>("datasource/settings", dataSourceSettings);

        public InfoMultipleDataEntity<DataSourceSettingHistoryEntity> GetDataSourceSettingHistories() => this.Get<InfoMultipleDataEntity<DataSourceSettingHistoryEntity>>("datasource/settings/history");

        public InfoDataEntity<string> GetDataSourceSettingHistoryData(int historyID) => this.Get<InfoDataEntity<string>>("datasource/settings/history/" + historyID);

        public DeleteInfoEntity DeleteDataSourceSettingHistory(int historyID) => this.Delete<DeleteInfoEntity>("datasource/settings/history/" + historyID);

        public InfoDataEntity<DataSourcePermissionModel> GetDataSourcePermissions() => this.Get<InfoDataEntity<DataSourcePermissionModel>>("datasource/permissions");

        public BaseResultEntity SaveDataSourcePermissions(DataSourcePermissionModel model) => this.Post<BaseResultEntity>("datasource/permissions", model);

        public BaseResultEntity SaveLicenses(DataSourceLicense[] licenses) => this.Post<BaseResultEntity>("datasource/licenses", licenses);

        public BaseResultEntity SaveLicenseUsers(LicenseAssignmentEntity[] licenseAssigment) => this.Post<BaseResultEntity>("datasource/licenses/users", licenseAssigment);

        public InfoDataEntity<string> CreatePasswordConfiguration(PasswordConfiguration passwordConfiguration) => this.Post<InfoDataEntity<string>>("password-templates", passwordConfiguration);

        public BaseResultEntity UpdatePasswordConfiguration(PasswordConfiguration passwordConfiguration) => this.Put<BaseResultEntity>("password-templates/" + Escape(passwordConfiguration?.ID), passwordConfiguration);

        public BaseResultEntity DeletePasswordConfiguration(PasswordConfiguration configuration) => this.Delete<BaseResultEntity>("password-templates/" + Escape(configuration?.ID));

        public void BackupNow() => this.Post<BaseResultEntity>("backup/run", null);

        public InfoDataEntity<BackupJobEntity> GetBackupJob() => this.Get<InfoDataEntity<BackupJobEntity>>("backup/job");

        public BaseResultEntity SaveBackupJob(BackupJobEntity backupJob) => this.Post<BaseResultEntity>("backup/job", backupJob);

        public InfoMultipleDataEntity<BackupLogEntity> GetDatabaseBackupLogs(string backupLogId) => this.Get<InfoMultipleDataEntity<BackupLogEntity>>("backup/logs" + Query("id", backupLogId));

        #endregion

        #region Vaults

        public InfoMultipleDataEntity<RepositoryEntity> GetRepositories() => this.Get<InfoMultipleDataEntity<RepositoryEntity>>("repositories");

        public InfoDataEntity<RepositoryEntity> GetRepository(Guid repositoryID) => this.Get<InfoDataEntity<RepositoryEntity>>("repositories/" + repositoryID);

        public InfoDataEntity<string> GetRepositoryName(Guid repositoryID) => this.Get<InfoDataEntity<string>>("repositories/" + repositoryID + "/name");

        public InfoDataEntity<bool> IsRepositoryEmpty(Guid repositoryID) => this.Get<InfoDataEntity<bool>>("repositories/" + repositoryID + "/empty");

        public BaseResultEntity SaveRepository(RepositoryEntity repository) => this.Post<BaseResultEntity>("repositories", repository);

        public BaseResultEntity DeleteRepository(Guid repositoryId, Guid? newRepositoryID) =>
            this.Delete<BaseResultEntity>("repositories/" + repositoryId + (newRepositoryID.HasValue ? Query("moveTo", newRepositoryID.Value.ToString()) : string.Empty));

        public InfoMultipleDataEntity<RepositoryAssignmentEntity> GetRepositoryRoles(Guid repositoryId) => this.Get<InfoMultipleDataEntity<RepositoryAssignmentEntity>>("repositories/" + repositoryId + "/roles");

        public InfoMultipleDataEntity<RepositoryAssignmentEntity> GetRepositoryUsers(Guid repositoryId) => this.Get<InfoMultipleDataEntity<RepositoryAssignmentEntity>>("repositories/" + repositoryId + "/users");

        public BaseResultEntity SaveRepositoryRoles(Guid repositoryId, RepositoryAssignmentEntity[] rolesAssigment) => this.Post<BaseResultEntity>("repositories/" + repositoryId + "/roles", rolesAssigment);

        public BaseResultEntity SaveRepositoryUsers(Guid repositoryId, RepositoryAssignmentEntity[] usersAssigment) => this.Post<BaseResultEntity>("repositories/" + repositoryId + "/users", usersAssigment);

        #endregion

        #region Users, roles, security groups

        public InfoMultipleDataEntity<UserEntity> GetUsers() => this.Get<InfoMultipleDataEntity<UserEntity>>("users");

        public InfoMultipleDataEntity<UserListItem> GetUsersList() => this.Get<InfoMultipleDataEntity<UserListItem>>("users/list");

        public InfoDataEntity<UserEntity> GetUser(Guid userId) => this.Get<InfoDataEntity<UserEntity>>("users/" + userId);

        public InfoMultipleDataEntity<string> GetUserNames() => this.Get<InfoMultipleDataEntity<string>>("users/names");

        public InfoMultipleDataEntity<string> GetUsersLocked() => this.Get<InfoMultipleDataEntity<string>>("users/locked");

        public BaseResultEntity UnlockUsers(string[] users) => this.Post<BaseResultEntity>("users/unlock", users);

        public InfoMultipleDataEntity<Guid> GetUsersWithSubscription() => this.Get<InfoMultipleDataEntity<Guid>>("users/subscriptions");

        public InfoMultipleDataEntity<UserInfoTemplate> GetUserTemplates() => this.Get<InfoMultipleDataEntity<UserInfoTemplate>>("users/templates");

        public InfoMultipleDataEntity<ServerUserType> SupportedServerUserTypes() => this.Get<InfoMultipleDataEntity<ServerUserType>>("users/types");

        public BaseResultEntity AddUser(UserEntity user, string password) => this.Post<BaseResultEntity>("users/new", new { User = user, Password = password });

        public BaseResultEntity SaveUser(UserEntity user, SaveUserElement saveElement) => this.Post<BaseResultEntity>("users" + Query("elements", saveElement.ToString()), user);

        public BaseResultEntity UpdateUserName(UserEntity user) => this.Post<BaseResultEntity>("users/name", user);

        public BaseResultEntity ResetPassword(UserEntity user, string newPassword) => this.Post<BaseResultEntity>("users/password", new { User = user, NewPassword = newPassword });

        public BaseResultEntity DeleteUserInfo(Guid id) => this.Delete<BaseResultEntity>("users/" + id);

        public InfoMultipleDataEntity<UserInfoHistoryEntity> GetUserInfoHistories(Guid userInfoID) => this.Get<InfoMultipleDataEntity<UserInfoHistoryEntity>>("users/" + userInfoID + "/history");

        public InfoDataEntity<string> GetUserInfoHistoryData(int historyID) => this.Get<InfoDataEntity<string>>("users/history/" + historyID);

        public BaseResultEntity DeleteUserInfoHistory(int historyID) => this.Delete<BaseResultEntity>("users/history/" + historyID);

        public InfoMultipleDataEntity<Guid> GetUserGroupInfos(Guid userInfoId) => this.Get<InfoMultipleDataEntity<Guid>>("users/" + userInfoId + "/groups");

        public InfoMultipleDataEntity<RoleEntity> GetRoles() => this.Get<InfoMultipleDataEntity<RoleEntity>>("roles");

        public BaseResultEntity SaveRole(RoleEntity role, SaveRoleElement saveElement) => this.Post<BaseResultEntity>("roles" + Query("elements", saveElement.ToString()), role);

        public BaseResultEntity DeleteRoleInfo(Guid id) => this.Delete<BaseResultEntity>("roles/" + id);

        public InfoMultipleDataEntity<RoleAssignment> GetRoleAssignments(Guid roleId) => this.Get<InfoMultipleDataEntity<RoleAssignment>>("roles/" + roleId + "/assignments");

        public BaseResultEntity SaveRoleAssignments(Guid roleId, RoleAssignment[] assignments) => this.Post<BaseResultEntity>("roles/" + roleId + "/assignments", assignments);

        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfos() => this.Get<InfoMultipleDataEntity<GroupInfoEntity>>("groups");

        public InfoMultipleDataEntity<GroupInfoEntity> GetGroupInfos(Guid userInfoId) => this.Get<InfoMultipleDataEntity<GroupInfoEntity>>("groups" + Query("userId", userInfoId.ToString()));

        public InfoMultipleDataEntity<string> GetGroupNames() => this.Get<InfoMultipleDataEntity<string>>("groups/names");

        public BaseResultEntity SaveGroupInfo(string originalName, GroupInfoEntity groupInfo) => this.Post<BaseResultEntity>("groups" + Query("originalName", originalName), groupInfo);

        public BaseResultEntity DeleteGroupInfo(Guid securityGroupId) => this.Delete<BaseResultEntity>("groups/" + securityGroupId);

        public InfoMultipleDataEntity<GroupInfoHistoryEntity> GetGroupInfoHistories(Guid groupInfoID) => this.Get<InfoMultipleDataEntity<GroupInfoHistoryEntity>>("groups/" + groupInfoID + "/history");

        public InfoDataEntity<string> GetGroupInfoHistoryData(int historyID) => this.Get<InfoDataEntity<string>>("groups/history/" + historyID);

        public BaseResultEntity DeleteGroupInfoHistory(int historyID) => this.Delete<BaseResultEntity>("groups/history/" + historyID);

        public InfoMultipleDataEntity<SecurityGroupAssignment> GetSecurityGroupAssignments(Guid securityGroupId) =>
            this.Get<InfoMultipleDataEntity<SecurityGroupAssignment>>("groups/" + securityGroupId + "/assignments");

        public BaseResultEntity SaveSecurityGroupAssignments(Guid securityGroupId, SecurityGroupAssignment[] assigments) =>
            this.Post<BaseResultEntity>("groups/" + securityGroupId + "/assignments", assigments);

        #endregion

        #region Remote commands, gateways, PAM

        public InfoMultipleDataEntity<RemoteCommandDefinition> GetRemoteCommandDefinitions() => this.Get<InfoMultipleDataEntity<RemoteCommandDefinition>>("remote-commands");

        public InfoDataEntity<RemoteCommandDefinition> GetRemoteCommandDefinition(string commandName) => this.Get<InfoDataEntity<RemoteCommandDefinition>>("remote-commands/" + Escape(commandName));

        public InfoDataEntity<RemoteCommandResult> ExecuteRemoteCommand(string commandName, RemoteCommandInput input) => this.Post<InfoDataEntity<RemoteCommandResult>>("remote-commands/" + Escape(commandName), input);

        public InfoDataEntity<RemoteCommandBatchResult> ExecuteBatchRemoteCommands(RemoteCommandBatchInput input) => this.Post<InfoDataEntity<RemoteCommandBatchResult>>("remote-commands/batch", input);

        public InfoMultipleDataEntity<GatewaySummary> GetDaldevelGateways(bool includeHealth) => this.Get<InfoMultipleDataEntity<GatewaySummary>>("gateways" + Query("health", includeHealth ? "true" : "false"));

        public InfoDataEntity<GatewayHealth> CheckGatewayHealth(Guid gatewayId) => this.Get<InfoDataEntity<GatewayHealth>>("gateways/" + gatewayId + "/health");

        public InfoDataEntity<TokenContainer> GenerateGatewayToken(Guid connectionId) => this.Post<InfoDataEntity<TokenContainer>>("gateways/token", new { ConnectionID = connectionId });

        public InfoDataEntity<PamCheckout> CheckoutPamCredential(PamCheckout checkout) => this.Post<InfoDataEntity<PamCheckout>>("pam/checkouts", checkout);

        public SaveResult PamCheckin(Guid userID, Guid pamCredentialID)
        {
            BaseResultEntity result = this.Post<BaseResultEntity>("pam/credentials/" + pamCredentialID + "/checkin", new { UserID = userID });
            return result?.Result ?? SaveResult.Error;
        }

        public InfoDataEntity<PamCheckout[]> GetActivePendingPamCheckouts() => this.Get<InfoDataEntity<PamCheckout[]>>("pam/checkouts/pending");

        public InfoDataEntity<BrokeringTreeItem> GetPamBrokeringTree() => this.Get<InfoDataEntity<BrokeringTreeItem>>("pam/brokering/tree");

        public InfoDataEntity<PamCredentialForBrokering> GetPamCredentialsForBrokeringById(Guid credentialID) => this.Get<InfoDataEntity<PamCredentialForBrokering>>("pam/brokering/credentials/" + credentialID);

        public InfoDataEntity<NextAction> GetPamNextAction(Guid connectionID) => this.Get<InfoDataEntity<NextAction>>("pam/connections/" + connectionID + "/next-action");

        public InfoDataEntity<SecureString> GetPamPassword(Guid credentialID)
        {
            var result = this.Get<InfoDataEntity<string>>("pam/credentials/" + credentialID + "/password");
            return Convert(result, ToSecureString);
        }

        #endregion

        #region Transport

        private T Get<T>(string route) where T : class => this.Send<T>("GET", route, null);

        private T Post<T>(string route, object body) where T : class => this.Send<T>("POST", route, body);

        private T Put<T>(string route, object body) where T : class => this.Send<T>("PUT", route, body);

        private T Delete<T>(string route) where T : class => this.Send<T>("DELETE", route, null);

        private T Send<T>(string method, string route, object body) where T : class
        {
            if (string.IsNullOrEmpty(this.BaseUrl))
            {
                throw new InvalidOperationException("The Remote Desktop Manager Server has no valid address (http:// or https://).");
            }

            var request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(this.BaseUrl), route));
            request.Method = method;
            request.Accept = "application/json";
            request.Timeout = request.ReadWriteTimeout = this.Timeout * 60 * 1000;
            request.UseDefaultCredentials = this.UseWindowsAuthentication;

            if (!string.IsNullOrEmpty(this.BearerToken))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + this.BearerToken;
            }

            if (!string.IsNullOrEmpty(this.SessionKey))
            {
                request.Headers[SessionHeader] = this.SessionKey;
            }

            if (this.ProfilerEnabled)
            {
                request.Headers[ProfilerHeader] = "true";
            }

            this.AddClientCertificates(request);

            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonSettings));
                request.ContentType = "application/json; charset=utf-8";
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            else if (method != "GET" && method != "DELETE")
            {
                request.ContentLength = 0;
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }

        private void AddClientCertificates(HttpWebRequest request)
        {
            if (this.ClientCertificateOption == ClientCertificateOption.Manual)
            {
                if (this.ClientCertificate != null)
                {
                    request.ClientCertificates.Add(this.ClientCertificate);
                }

                return;
            }

            if (this.automaticCertificates == null)
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                try
                {
                    store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                    this.automaticCertificates = store.Certificates.Cast<X509Certificate2>().Where(c => c.HasPrivateKey && IsForClientAuthentication(c)).ToArray();
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    this.automaticCertificates = new X509Certificate2[0];
                }
                finally
                {
                    store.Close();
                }
            }

            request.ClientCertificates.AddRange(this.automaticCertificates);
        }

        private static bool IsForClientAuthentication(X509Certificate2 certificate)
        {
            var usages = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>().FirstOrDefault();
            return usages == null || usages.EnhancedKeyUsages.Cast<System.Security.Cryptography.Oid>().Any(o => o.Value == "1.3.6.1.5.5.7.3.2");
        }

        private static InfoDataEntity<TOut> Convert<TIn, TOut>(InfoDataEntity<TIn> source, Func<TIn, TOut> convert)
        {
            if (source == null)
            {
                return null;
            }

            return new InfoDataEntity<TOut>
            {
                Result = source.Result,
                ErrorMessage = source.ErrorMessage,
                DetailedErrorMessage = source.DetailedErrorMessage,
                Data = source.Data == null ? default(TOut) : convert(source.Data),
            };
        }

        private static SecureString ToSecureString(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }

        private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

        private static string Query(string name, string value) => string.IsNullOrEmpty(value) ? string.Empty : "?" + name + "=" + Escape(value);

        /// <summary>An absolute http(s) address ending with '/', with doubled slashes of the path made single; null when not valid.</summary>
        private static string NormalizeBaseUrl(string url)
        {
            url = (url ?? string.Empty).Trim();
            int scheme = url.IndexOf("://", StringComparison.Ordinal);
            if (scheme <= 0)
            {
                return null;
            }

            string address = url.Substring(0, scheme + 3) + Regex.Replace(url.Substring(scheme + 3), "/{2,}", "/");
            if (!address.EndsWith("/", StringComparison.Ordinal))
            {
                address += "/";
            }

            return Uri.TryCreate(address, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Length > 0 ? address : null;
        }

        #endregion

        /// <summary>Sends only the properties that can be set back (values computed by the objects stay out of the requests); the
        /// bodies made as anonymous objects are sent whole.</summary>
        private sealed class WritablePropertiesResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
            {
                Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
                if (!property.Writable && member is System.Reflection.PropertyInfo && !member.DeclaringType.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
                {
                    property.ShouldSerialize = _ => false;
                }

                return property;
            }
        }
    }
}
