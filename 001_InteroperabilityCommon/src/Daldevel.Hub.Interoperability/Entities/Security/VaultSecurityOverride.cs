/*
 * Security model for a vault. It starts from the stored permissions, or seeds one empty Permission
 * for each of seven vault rights when none exist, and reconciles users against the vault rights in
 * each user's SecurityRights role. It takes no override mode, so SecurityOverride keeps its
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security
{
    public class VaultSecurityOverride : HubSecurity
    {
        #region Properties
        /// <summary>
        /// The 7 vault rights seeded when no permissions are stored, the same keys as
        /// ManagerRole.VaultRights.
        /// </summary>
        private static List<SecurityRightDefinition> VaultSecurityRightDefinitions { get; set; } = new List<SecurityRightDefinition>
        {
            SecurityRightDefinition.ViewRightKey,
            SecurityRightDefinition.EditRightKey,
            SecurityRightDefinition.DeleteRightKey,
            SecurityRightDefinition.ViewSecurityRightKey,
            SecurityRightDefinition.EditSecurityRightKey,
            SecurityRightDefinition.ViewHistoryRightKey,
            SecurityRightDefinition.ViewLogsRightKey,
        };
        #endregion

        /// <summary>
        /// Seeding happens only for an empty array; a null array throws in the base constructor.
        /// </summary>
        public VaultSecurityOverride(AssetPermission[] assetPermissions, string[] securityRights) : base(assetPermissions, securityRights)
        {
            if (assetPermissions.Length == 0)
            {
                foreach (SecurityRightDefinition securityRightDefinition in VaultSecurityRightDefinitions)
                {
                    Permissions.Add(new Permission(securityRightDefinition));
                }
            }
        }

        /// <summary>
        /// Removes the user and then re-adds them only where their role's VaultRights contains the
        /// permission's right. For example, a Reader ends up in View, ViewSecurity and EditSecurity
        /// only. Removal matches by HubUser equality.
        /// </summary>
        public override void UpdateSecurityRights(HubUser user)
        {
            foreach (Permission permission in Permissions)
            {
                permission.Users.Remove(user);

                if (user.SecurityRights.VaultRights.Contains(permission.SecurityRightKey))
                {
                    permission.Users.Add(user);
                }
            }
        }

        /// <summary>
        /// Applies the single-user rule for each user under each permission.
        /// </summary>
        public override void UpdateSecurityRights(List<HubUser> users)
        {
            foreach (Permission permission in Permissions)
            {
                foreach (HubUser user in users)
                {
                    permission.Users.Remove(user);

                    if (user.SecurityRights.VaultRights.Contains(permission.SecurityRightKey))
                    {
                        permission.Users.Add(user);
                    }
                }
            }
        }
    }
}
