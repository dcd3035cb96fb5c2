using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Users, roles, security groups and vaults of a Remote Desktop Manager Server: every read and change goes to the
    /// server. The users and the users' second factors read are kept until reset (sign-out, change of the factor).
    /// </summary>
    public class RDMSSecuritySubDataSource : SecuritySubDataSource
    {
        /// <summary>
        /// Holds the second factors by user info ID. Every access takes a lock on this dictionary.
        /// A null read from the server is stored too and returned until the next reset.
        /// </summary>
        private readonly Dictionary<Guid, TwoFactorInfo> twoFactorInfos = new Dictionary<Guid, TwoFactorInfo>();
        /// <summary>
        /// Null means not yet read. The field is not locked.
        /// </summary>
        private UserEntity[] users;

        /// <summary>
        /// The cast throws if Parent is another type. A null Parent gives null, which the ?. checks
        /// below handle.
        /// </summary>
        private RDMSConnectionDataSource DataSource => (RDMSConnectionDataSource)Parent;

        private IRDMSClient Client => DataSource.Client;

        public override string ConnectionProtocol => Uri.TryCreate(DataSource?.Server, UriKind.Absolute, out Uri uri) ? uri.Scheme : string.Empty;

        /// <summary>
        /// Falls back from the signed-in user's name, to the data source's user name, to the base
        /// class value.
        /// </summary>
        public override string CurrentLoggedUserName => DataSource?.LoginInfo?.User?.UserSecurity?.Name ?? DataSource?.UserName ?? base.CurrentLoggedUserName;

        public override bool IsConnectionSecured => ConnectionProtocol == Uri.UriSchemeHttps;

        public override bool IsGetRepositoryNameSupported => true;

        public override bool IsPrivateVaultSupported => true;

        public override bool IsRepositoryAccessServerSide => true;

        public override bool IsRepositorySupported => true;

        public override bool IsRepositorySwitchSupported => true;

        public override bool IsRoleSupported => true;

        public override bool IsSecurityGroupSupported => true;

        public override bool IsSecurityHistorySupported => true;

        public override bool IsSupported => true;

        public override bool IsTwoFactorServerSideSupported => true;

        public override bool IsTwoFactorSupported => true;

        public override bool IsUnlockUsersSupported => true;

        public override bool IsUserAccountSupported => true;

        public override bool IsUserProfileSupported => true;

        public override bool IsUserSupported => true;

        /// <summary>Forgets the second factors read, so that the next check reads them from the server.</summary>
        public void ResetCachedUserTwoFactorInfo()
        {
            lock (twoFactorInfos)
            {
                twoFactorInfos.Clear();
            }
        }

        /// <summary>
        /// Clears both caches, so the next reads of users and of second factors go to the server.
        /// </summary>
        public override void ResetUserCache()
        {
            users = null;
            ResetCachedUserTwoFactorInfo();
        }

        #region Users

        public override UserEntity GetUser() => DataSource?.LoginInfo?.User;

        public override UserEntity[] GetUsers()
        {
            // The first call reads from the server and every later call returns the same array
            // until reset. A null reply is cached as an empty array.
            return users ?? (users = Client.GetUsers() ?? new UserEntity[0]);
        }

        public override string[] GetUsersLocked() => Client.GetUsersLocked() ?? new string[0];

        public override SaveDataRowResult UnlockUsers(string[] userNames) => ToRowResult(Client.UnlockUsers(userNames), false);

        public override SaveDataRowResult SaveUser(UserEntity user, bool isNew, string password, SaveUserInfoAdvancedCustomData advancedData)
        {
            // A new user is added together with its password. An existing user is saved with all
            // its elements.
            BaseResultEntity result = isNew ? Client.AddUser(user, password) : Client.SaveUser(user, SaveUserElement.All);
            // The cache is dropped whether or not the save succeeded.
            users = null;
            return ToRowResult(result, isNew);
        }

        public override bool UpdateUserName(UserEntity user)
        {
            // The cache is dropped before the call, so it is refetched even when the rename fails.
            users = null;
            return IsSuccess(Client.UpdateUserName(user));
        }

        public override bool ResetPassword(UserEntity user, string newPassword) => Client.ResetPassword(user, newPassword);

        public override string GetUserInfoHistoryData(int historyID) => Client.GetUserInfoHistoryData(historyID);

        public override Guid[] GetUserGroupInfos(Guid userInfoID) => Client.GetUserGroupInfos(userInfoID) ?? new Guid[0];

        public override Guid[] GetUserGroupInfos()
        {
            Guid? id = GetUser()?.UserSecurity?.ID;
            // Returns an empty array when no user is signed in.
            return id.HasValue ? GetUserGroupInfos(id.Value) : new Guid[0];
        }

        public override ServerUserType[] SupportedServerUserTypes() => Client.SupportedServerUserTypes() ?? new ServerUserType[0];

        public override TwoFactorInfo GetTwoFactorInfo(Guid userInfoID)
        {
            // The lock is not held during the server call, so concurrent first reads may each call
            // the server. The later result overwrites the earlier one.
            lock (twoFactorInfos)
            {
                if (twoFactorInfos.TryGetValue(userInfoID, out TwoFactorInfo cached))
                {
                    return cached;
                }
            }

            TwoFactorInfo info = Client.GetTwoFactorInfo(userInfoID.ToString());
            lock (twoFactorInfos)
            {
                twoFactorInfos[userInfoID] = info;
            }

            return info;
        }

        public override bool SaveTwoFactorInfo(string userSecurityEntityID, TwoFactorInfo twoFactorInfo)
        {
            bool saved = IsSuccess(Client.SaveTwoFactorInfo(userSecurityEntityID, twoFactorInfo));
            // Clears the whole cache, not just this user's entry, and does so even when the save
            // failed.
            ResetCachedUserTwoFactorInfo();
            return saved;
        }

        public override void SetResetTwoFactor(string userID, bool resetTwoFactor)
        {
            Client.SetResetTwoFactor(userID, resetTwoFactor);
            // Cleared after the call, so the next check reads the new state from the server.
            ResetCachedUserTwoFactorInfo();
        }

        public override void UpdateLicenseUsers(string serial, LicenseAssignmentEntity[] itemList) => Client.SaveLicenseUsers(itemList);

        #endregion

        #region Roles and security groups

        public override RoleEntity[] GetRoles() => Client.GetRoles() ?? new RoleEntity[0];

        /// <summary>
        /// On success this always reports Updated, never Inserted.
        /// </summary>
        public override SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement) => ToRowResult(Client.SaveRole(role, saveElement), false);

        /// <summary>
        /// Returns false without calling the server when role or role.UserSecurity is null.
        /// </summary>
        public override bool DeleteRole(RoleEntity role) => role?.UserSecurity != null && IsSuccess(Client.DeleteRoleInfo(role.UserSecurity.ID));

        public override RoleAssignment[] GetRoleAssignments(Guid roleId) => Client.GetRoleAssignments(roleId) ?? new RoleAssignment[0];

        public override void UpdateRoleUsers(Guid roleId, RoleAssignment[] itemList) => Client.SaveRoleAssignments(roleId, itemList);

        public override GroupInfoEntity[] GetGroupInfos() => Client.GetGroupInfos() ?? new GroupInfoEntity[0];

        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId) => Client.GetGroupInfosByUserInfoId(userInfoId) ?? new GroupInfoEntity[0];

        public override SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            // Reads the groups from the server again to find the stored name by ID. With no match,
            // the group counts as new: it is sent under its own name and reported as Inserted.
            string originalName = GetGroupInfos().FirstOrDefault(g => g.ID == groupInfo?.ID)?.Name;
            return ToRowResult(Client.SaveGroupInfo(originalName ?? groupInfo?.Name, groupInfo), originalName == null);
        }

        public override bool DeleteGroupInfo(Guid groupInfoID) => IsSuccess(Client.DeleteGroupInfo(groupInfoID));

        public override SecurityGroupAssignment[] GetSecurityGroupAssignments(Guid securityGroupId) => Client.GetSecurityGroupAssignments(securityGroupId) ?? new SecurityGroupAssignment[0];

        public override void UpdateSecurityGroupUsers(Guid securityGroupId, IEnumerable<SecurityGroupAssignment> assignments) =>
            Client.SaveSecurityGroupsAssignments(securityGroupId, assignments?.ToArray() ?? new SecurityGroupAssignment[0]);

        #endregion

        #region Vaults

        public override RepositoryEntity[] GetRepositories(bool includeDefault = false) => Client.GetRepositories() ?? new RepositoryEntity[0];

        public override RepositoryEntity GetRepository(string repositoryID) =>
            Guid.TryParse(repositoryID, out Guid id) ? Client.GetRepository(id) : base.GetRepository(repositoryID);

        public override SaveDataRowResult SaveRepository(RepositoryEntity repository) => ToRowResult(Client.SaveRepository(repository), false);

        public override bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID) => IsSuccess(Client.DeleteRepository(repositoryID, newRepositoryID));

        public override bool IsRepositoryEmpty(Guid repositoryID) => Client.IsRepositoryEmpty(repositoryID);

        public override RepositoryAssignmentEntity[] GetRepositoryRoles(Guid repositoryId) => Client.GetRepositoryRoles(repositoryId) ?? new RepositoryAssignmentEntity[0];

        public override RepositoryAssignmentEntity[] GetRepositoryUsers(Guid repositoryId) => Client.GetRepositoryUsers(repositoryId) ?? new RepositoryAssignmentEntity[0];

        public override void UpdateRepositoryRoles(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList) =>
            Client.SaveRepositoryRoles(repositoryId, itemList?.ToArray() ?? new RepositoryAssignmentEntity[0]);

        public override void UpdateRepositoryUsers(Guid repositoryId, IEnumerable<RepositoryAssignmentEntity> itemList) =>
            Client.SaveRepositoryUsers(repositoryId, itemList?.ToArray() ?? new RepositoryAssignmentEntity[0]);

        #endregion

        #region Private vault and overrides

        public override string GetPrivateConnectionCacheID() => Client.GetPersonalConnectionCacheID();

        public override string GetPrivateConnections() => Client.GetPersonalConnections();

        public override void SavePersonalConnections(string content) => Client.SavePersonalConnections(content);

        public override string GetConnectionOverridesHash() => Client.GetConnectionOverridesHash();

        #endregion

        /// <summary>
        /// A null result counts as a failure.
        /// </summary>
        private static bool IsSuccess(BaseResultEntity result) => result != null && result.Result == SaveResult.Success;

        /// <summary>
        /// Success maps to Inserted or Updated depending on isNew. A null or failed result maps to
        /// Fail.
        /// </summary>
        private static SaveDataRowResult ToRowResult(BaseResultEntity result, bool isNew)
        {
            if (!IsSuccess(result))
            {
                return SaveDataRowResult.Fail;
            }

            return isNew ? SaveDataRowResult.Inserted : SaveDataRowResult.Updated;
        }
    }
}
