/*
 * Answers the security questions of the current data source by forwarding each call to the
 * program's static managers. It holds no state of its own. The only logic is to give defaults when
 * no data source settings are loaded.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The security of the current data source, through the program's security managers.</summary>
    public class CurrentDataSourceSecurityManager : ISecurityManager
    {
        /// <summary>
        /// False when no data source settings are loaded.
        /// </summary>
        public bool UseLegacySecurity => DataSourceManager.DataSourceSettings?.UseLegacySecurity ?? false;

        public bool DeleteGroupInfo(Guid groupInfoID) => GroupInfoManager.DeleteGroupInfo(groupInfoID);

        public GroupInfoEntity[] GetAllGroupInfos() => GroupInfoManager.GetAllGroupInfos();

        public RepositoryEntity[] GetAllRepositories() => RepositoryManager.GetAllRepositories();

        public RoleEntity[] GetAllRoles(bool useCache = true) => RoleManager.GetAllRoles();

        /// <summary>
        /// An empty array when the settings or their license list are null, so callers can
        /// enumerate the result without a null check.
        /// </summary>
        public DataSourceLicense[] GetLicenses() => DataSourceManager.DataSourceSettings?.Licenses ?? new DataSourceLicense[0];

        public IEnumerable<UserListItem> GetUsersList(bool useCache) => UserManager.GetUsersList(useCache);

        public void LogGroupAdded(GroupInfoEntity groupInfo) => LogManager.LogGroupAdded(groupInfo);

        public void LogGroupDeleted(GroupInfoEntity groupInfo) => LogManager.LogGroupDeleted(groupInfo);

        public void LogGroupEdited(GroupInfoEntity groupInfo) => LogManager.LogGroupEdited(groupInfo);

        public SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo) => GroupInfoManager.SaveGroupInfo(groupInfo);
    }
}
