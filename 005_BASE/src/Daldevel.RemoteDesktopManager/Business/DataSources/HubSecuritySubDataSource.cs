/*
 * Security sub data source for a Hub connection data source. Its flags declare support for
 * repositories (vaults), users and custom roles, and not for security groups, so every group query
 * returns an empty array. Shared vaults, the current user and the user list come from
 * DaldevelHubDataSourceManager using the parent's ID. After a handled ApiException these return
 * null. GetWebUIUrl maps management modes to Hub administration pages under the parent's HubHost.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Hub.Clients;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubSecuritySubDataSource : SecuritySubDataSource
    {
        public override bool IsCustomRoleSupported => true;

        public override bool IsPrivateVaultDatabaseSupported => true;

        public override bool IsPrivateVaultSupported => true;
        
        public override bool IsRepositoryAccessServerSide => true;

        public override bool IsRepositorySupported => true;

        public override bool IsRepositorySwitchSupported => true;

        public override bool IsSecurityGroupSupported => false;

        public override bool IsSupported => true;

        public override bool IsTransferRepositorySupported => true;

        public override bool IsUserSupported => true;

        public override GroupInfoEntity[] GetGroupInfos()
        {
            return new GroupInfoEntity[0];
        }

        public override GroupInfoEntity[] GetGroupInfos(Guid userInfoId)
        {
            return new GroupInfoEntity[0];
        }

        public override RepositoryEntity[] GetRepositories(bool includeDefault = false)
        {
            // Returns the active shared vaults as repositories.
            try { return DaldevelHubDataSourceManager.GetActiveSharedVaults(Parent.ID); }
            catch (ApiException e) { HandleApiException(e); }
            return null;
        }

        public override UserEntity GetUser()
        {
            try { return DaldevelHubDataSourceManager.GetCurrentUser(Parent.ID); }
            catch (ApiException e) { HandleApiException(e); }
            return null;
        }

        public override UserEntity[] GetUsers()
        {
            try { return DaldevelHubDataSourceManager.GetUsers(Parent.ID).ToArray(); }
            catch (ApiException e) { HandleApiException(e); }
            return null;
        }

        public override Guid[] GetUserGroupInfos(Guid userInfoID)
        {
            return new Guid[]{ };
        }

        public override Guid[] GetUserGroupInfos()
        {
            return new Guid[] { };
        }

        protected override string GetWebUIUrl(SecurityManagementOpenMode mode)
        {
            // Only a HubConnectionDataSource parent has HubHost; any other parent gives no URL.
            if(!(Parent is HubConnectionDataSource connectionDataSource))
            {
                return null;
            }

            string url = connectionDataSource.HubHost;
            url += connectionDataSource.HubHost.EndsWith("/") ? string.Empty : "/";
            url += "administration/";
            switch (mode)
            {
                case SecurityManagementOpenMode.Users:
                    return url + "vaults";
                case SecurityManagementOpenMode.UsersManagement:
                    return url + "users";
                case SecurityManagementOpenMode.GroupManagement:
                    return url + "groups";
                default:
                    // Any other mode has no Hub page and returns null.
                    return null;
            }
        }

        private void HandleApiException(ApiException e)
        {
            // Without a handler on the parent, the exception is dropped and the caller sees null.
            if (Parent is IHubApiExceptionHandler hubApiExceptionHandler)
            {
                hubApiExceptionHandler.HandleApiException(e);
            }
        }
    }
}
