using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Who may use one data-source-wide right: allowed, denied, inherited, or given to some roles.</summary>
    [Serializable]
    public class DataSourcePermission
    {
        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleDataSourceRight Right { get; set; }

        /// <summary>The roles (or user ids) given the right when <see cref="Override"/> names roles.</summary>
        public string[] Roles { get; set; } = new string[0];
    }

    /// <summary>The answer to "who may use this data-source-wide right".</summary>
    public class PermissionDataSourceSecurityRoleInfo
    {
        public PermissionDataSourceSecurityRoleInfo()
        {
        }

        public PermissionDataSourceSecurityRoleInfo(SecurityRoleDataSourceRight right)
        {
            this.Right = right;
        }

        public SecurityRoleOverride Override { get; set; }

        public SecurityRoleDataSourceRight Right { get; set; }

        public string[] Roles { get; set; } = new string[0];
    }

    /// <summary>What holds data-source-wide permissions (the data source settings, the root entry).</summary>
    public interface IPermissionsProvider
    {
        DataSourcePermission[] Permissions { get; }

        PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right);

        void SetPermissions(PermissionDataSourceSecurityRoleInfo info);
    }
}
