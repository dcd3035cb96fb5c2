using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The security of one data source as the management windows see it: its users, roles, security groups and
    /// vaults. SecurityManager.DefaultManager serves the current data source; another data source can have its own.
    /// </summary>
    public interface ISecurityManager
    {
        bool UseLegacySecurity { get; }

        bool DeleteGroupInfo(Guid groupInfoID);

        GroupInfoEntity[] GetAllGroupInfos();

        DataSourceLicense[] GetLicenses();

        RepositoryEntity[] GetAllRepositories();

        RoleEntity[] GetAllRoles(bool useCache = true);

        IEnumerable<UserListItem> GetUsersList(bool useCache);

        void LogGroupAdded(GroupInfoEntity groupInfo);

        void LogGroupDeleted(GroupInfoEntity groupInfo);

        void LogGroupEdited(GroupInfoEntity groupInfo);

        SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo);
    }
}
