/*
 * Describes what the users, roles, vaults and permissions part of a data source can do and answers
 * queries about them; this base version supports almost nothing. Every capability flag is false
 * except IsAllowShortcutSupported, queries return empty arrays, an empty table, null or true,
 * saves report SaveDataRowResult.None or false, and updates do nothing. The few members with
 * logic, GetRepository, GetRepositoryCount, GetUser(Guid) and GetConnectionOverridesHash, are
 * built on other virtual members, so a derived data source that overrides GetRepositories,
 * GetUsers or GetUser gets them working without more code. ValidateUserName only rejects blank
 * names, and ValidateOfflinePassword accepts everything unless overridden.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Users, roles, vaults and permissions of a data source. The base is a data source without security
    /// (a single local user): nothing is supported and the queries answer empty.
    /// </summary>
    public partial class SecuritySubDataSource : SubDataSource
    {
        /// <summary>
        /// Empty in the base, which has no server to connect to.
        /// </summary>
        public virtual string ConnectionProtocol => string.Empty;

        /// <summary>
        /// The operating system account running the program, not a data source user; a derived
        /// class can report its own login instead.
        /// </summary>
        public virtual string CurrentLoggedUserName => Environment.UserName;

        /// <summary>While true, a failure to save the user's data is not reported (set by UserSaveFailedCommandsDisabler).</summary>
        public bool DisableSaveFailedCommands { get; set; }

        /// <summary>
        /// Capability flags: every one from here through IsWindowsAuthenticationSupported is false
        /// except IsAllowShortcutSupported, so shortcuts stay allowed even without security.
        /// </summary>
        public virtual bool IsActiveDirectoryRoleSupported => false;

        public virtual bool IsAdministratorChangePasswordAllowed => false;

        public virtual bool IsAllowShortcutSupported => true;

        public virtual bool IsConnectionSecured => false;

        public virtual bool IsContainedDatabaseUserSupported => false;

        public virtual bool IsCreateDatabaseLoginSupported => false;

        public virtual bool IsCustomRoleSupported => false;

        public virtual bool IsDisableUserSupported => false;

        public virtual bool IsFixSqlLoginSupported => false;

        public virtual bool IsGetRepositoryNameSupported => false;

        public virtual bool IsHasAccessSupported => false;

        public virtual bool IsLicensesSupported => false;

        public virtual bool IsLoginEmailSupported => false;

        public virtual bool IsMaximumUserReached => false;

        public virtual bool IsOfflinePasswordValidationSupported => false;

        public virtual bool IsPrivateVaultDatabaseSupported => false;

        public virtual bool IsPrivateVaultSupported => false;

        public virtual bool IsRepositoryAccessServerSide => false;

        public virtual bool IsRepositorySupported => false;

        public virtual bool IsRepositorySwitchSupported => false;

        public virtual bool IsRoleSupported => false;

        public virtual bool IsSecurityGroupSupported => false;

        public virtual bool IsSecurityHistorySupported => false;

        public virtual bool IsSQLWindowsAuthenticationSupported => false;

        /// <summary>
        /// Separate from the finer flags around it; a derived class has to turn on each flag it
        /// honours, not only this one.
        /// </summary>
        public virtual bool IsSupported => false;

        public virtual bool IsTlsOptionSupported => false;

        public virtual bool IsTransferRepositorySupported => false;

        public virtual bool IsTwoFactorServerSideSupported => false;

        public virtual bool IsTwoFactorSupported => false;

        public virtual bool IsUnlockUsersSupported => false;

        public virtual bool IsUserAccountSupported => false;

        public virtual bool IsUserEmailInviteSupported => false;

        public virtual bool IsUserLicenceTypeModeSupported => false;

        public virtual bool IsUserMustChangePasswordAtNextLogonSupported => false;

        public virtual bool IsUserProfileJobTitleSupported => false;

        public virtual bool IsUserProfilePhoneNumbersSupported => false;

        public virtual bool IsUserProfileSupported => false;

        public virtual bool IsUserRenameSupported => false;

        public virtual bool IsUserSupported => false;

        public virtual bool IsWindowsAuthenticationSupported => false;

        /// <summary>Shown when the offline password cannot be checked against the server.</summary>
        public virtual string OfflinePasswordValidationWarning => string.Empty;

        /// <summary>Applies data source permissions to the users' security (servers keep them per user); the base has none.</summary>
        public virtual void ApplyPermissions(DataSourcePermission[] permissions, UserEntity user)
        {
        }

        /// <summary>
        /// Deletions and single-user actions report false, meaning nothing was done.
        /// </summary>
        public virtual bool DeleteGroupInfo(Guid groupInfoID) => false;

        /// <summary>Takes a licence away from the users it was given to.</summary>
        public virtual void DeleteLicenseFromUsers(DataSourceLicense license)
        {
        }

        public virtual bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID) => false;

        public virtual bool DeleteRole(RoleEntity role) => false;

        public virtual bool FixSqlLogin(UserEntity user) => false;

        /// <summary>
        /// A new, column-less table named UserGroupInfos on each call, so callers can read its Rows
        /// without a null check.
        /// </summary>
        public virtual DataTable GetAllUserGroupInfos() => new DataTable("UserGroupInfos");

        /// <summary>
        /// The null-conditional chain yields null when there is no current user or no user account,
        /// which in the base is always the case because GetUser returns null.
        /// </summary>
        public virtual string GetConnectionOverrides() => GetUser()?.UserAccount?.ConnectionOverrides;

        public virtual string GetConnectionOverridesHash()
        {
            string overrides = GetConnectionOverrides();
            // Null passes through instead of being hashed; otherwise the 32-bit hash is returned
            // as decimal text, so equal overrides give equal strings that a caller can compare.
            return overrides == null ? null : Daldevel.Utils.StringUtils.GetHashCode32(overrides).ToString();
        }

        public virtual GroupInfoEntity[] GetGroupInfos() => new GroupInfoEntity[0];

        public virtual GroupInfoEntity[] GetGroupInfos(Guid userInfoId) => new GroupInfoEntity[0];

        public virtual string GetPrivateConnectionCacheID() => null;

        public virtual string GetPrivateConnections() => null;

        /// <summary>
        /// includeDefault asks for the default repository as well; the base returns an empty array
        /// either way.
        /// </summary>
        public virtual RepositoryEntity[] GetRepositories(bool includeDefault = false) => new RepositoryEntity[0];

        public virtual RepositoryEntity GetRepository(string repositoryID)
        {
            // Searches with the default repository included. Guid.ToString() gives lowercase
            // hyphenated text and the comparison ignores case, so an upper-case ID still matches,
            // but one in braces or without hyphens does not; no match returns null.
            foreach (RepositoryEntity repository in GetRepositories(true))
            {
                if (string.Equals(repository.ID.ToString(), repositoryID, StringComparison.OrdinalIgnoreCase))
                {
                    return repository;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts the default repository too, and costs a full GetRepositories call each time.
        /// </summary>
        public virtual int GetRepositoryCount() => GetRepositories(true).Length;

        public virtual RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId) => new RepositoryAssignmentEntity[0];

        public virtual RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId) => new RepositoryAssignmentEntity[0];

        public virtual RoleAssignment[] GetRoleAssignments(Guid roleId) => new RoleAssignment[0];

        public virtual RoleEntity[] GetRoles() => new RoleEntity[0];

        public virtual SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId) => new SecurityGroupAssignment[0];

        public virtual TwoFactorInfo GetTwoFactorInfo(Guid userInfoID) => null;

        /// <summary>
        /// Null means there is no logged-in data source user; GetConnectionOverrides relies on
        /// this.
        /// </summary>
        public virtual UserEntity GetUser() => null;

        public virtual UserEntity GetUser(Guid userID)
        {
            // Returns the first user whose UserSecurity.ID equals userID; null entries and users
            // without UserSecurity are skipped instead of throwing.
            foreach (UserEntity user in GetUsers())
            {
                if (user?.UserSecurity != null && user.UserSecurity.ID == userID)
                {
                    return user;
                }
            }

            return null;
        }

        public virtual Guid[] GetUserGroupInfos() => new Guid[0];

        public virtual Guid[] GetUserGroupInfos(Guid userInfoID) => new Guid[0];

        public virtual string GetUserInfoHistoryData(int historyID) => null;

        public virtual UserEntity[] GetUsers() => new UserEntity[0];

        public virtual string[] GetUsersLocked() => new string[0];

        /// <summary>
        /// True, consistent with GetRepositories returning nothing in the base.
        /// </summary>
        public virtual bool IsRepositoryEmpty(Guid repositoryID) => true;

        public virtual bool ResetPassword(UserEntity user, string newPassword) => false;

        /// <summary>Forgets the users read from the data source, so that they are read again.</summary>
        public virtual void ResetUserCache()
        {
        }

        /// <summary>
        /// Saves change nothing and report SaveDataRowResult.None.
        /// </summary>
        public virtual SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo) => SaveDataRowResult.None;

        public virtual void SavePersonalConnections(string content)
        {
        }

        public virtual SaveDataRowResult SaveRepository(RepositoryEntity repository) => SaveDataRowResult.None;

        public virtual SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement) => SaveDataRowResult.None;

        public virtual bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo) => false;

        public virtual SaveDataRowResult SaveUser(UserEntity user, bool isNew, string password, SaveUserInfoAdvancedCustomData advancedData) => SaveDataRowResult.None;

        public virtual void SaveUserSettings()
        {
        }

        public virtual void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
        }

        public virtual ServerUserType[] SupportedServerUserTypes() => new ServerUserType[0];

        public virtual SaveDataRowResult UnlockUsers(string[] users) => SaveDataRowResult.None;

        public virtual void UpdateLicenseUsers(string serial, LicenseAssignmentEntity[] itemList)
        {
        }

        public virtual void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
        }

        public virtual void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList)
        {
        }

        public virtual void UpdateRoleUsers(Guid roleId, RoleAssignment[] itemList)
        {
        }

        public virtual void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments)
        {
        }

        public virtual bool UpdateUserName(UserEntity user) => false;

        /// <summary>Checks the offline security info against what the server holds for the user.</summary>
        public virtual bool ValidateOfflinePassword(SecurityInfo securityInfo) => true;

        /// <summary>
        /// Only blank names fail: null, "" and "   " are rejected, anything else passes whatever
        /// the authentication kind or isNew.
        /// </summary>
        public virtual bool ValidateUserName(string userName, bool isWindowsAuthentication, bool isNew) => !string.IsNullOrWhiteSpace(userName);

        /// <summary>Address of the server's web page that manages users or groups.</summary>
        protected virtual string GetWebUIUrl(SecurityManagementOpenMode mode) => null;

        /// <summary>Details of a user saved for the first time: whether to create a login, and its kind.</summary>
        public class SaveUserInfoAdvancedCustomData
        {
            /// <summary>
            /// Both values are fixed at construction; the properties have no setters, so one
            /// instance describes one save.
            /// </summary>
            public SaveUserInfoAdvancedCustomData(bool createLogin, bool isWindowsAuthentication)
            {
                CreateLogin = createLogin;
                IsWindowsAuthentication = isWindowsAuthentication;
            }

            public bool CreateLogin { get; }

            public bool IsWindowsAuthentication { get; }
        }
    }
}
