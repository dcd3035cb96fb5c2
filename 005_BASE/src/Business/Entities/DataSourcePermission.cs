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
        public SecurityRoleOverride Override { get; set; }

        public string[] Roles { get; set; } = new string[0];
    }
}
