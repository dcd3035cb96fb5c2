/*
 * Security model for a single entry. It starts from the permissions stored on the asset, or, when
 * there are none, seeds one empty Permission for every entry right in a fixed list.
 * UpdateSecurityRights then reconciles users against each permission, using the entry rights in
 * each user's SecurityRights role. SecurityOverride is taken from the constructor and later flows
 * out through the base class's ToAssetElementSecurity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security
{
    public class EntrySecurityOverride : HubSecurity
    {
        #region Properties
        /// <summary>
        /// The 16 entry rights seeded when the asset has no permissions. This list is static and
        /// shared by all instances, and ManagerRole.EntryRights covers the same 16 keys.
        /// </summary>
        private static List<SecurityRightDefinition> EntrySecurityRightDefinitions { get; set; } = new List<SecurityRightDefinition>
        {
            SecurityRightDefinition.ViewRightKey,
            SecurityRightDefinition.AddRightKey,
            SecurityRightDefinition.EditRightKey,
            SecurityRightDefinition.DeleteRightKey,
            SecurityRightDefinition.UsePasswordRightKey,
            SecurityRightDefinition.ViewPasswordRightKey,
            SecurityRightDefinition.ViewPasswordHistoryKey,
            SecurityRightDefinition.ClearPasswordHistoryKey,
            SecurityRightDefinition.ViewSecurityRightKey,
            SecurityRightDefinition.EditSecurityRightKey,
            SecurityRightDefinition.ViewAttachmentsRightKey,
            SecurityRightDefinition.ManageAttachmentsRightKey,
            SecurityRightDefinition.ViewHandbookRightKey,
            SecurityRightDefinition.ManageHandbookRightKey,
            SecurityRightDefinition.ViewLogsRightKey,
            SecurityRightDefinition.ViewHistoryRightKey
        };
        #endregion

        /// <summary>
        /// The base constructor runs first and copies any existing permissions. A null
        /// assetPermissions array throws there, before this body runs. Seeding happens only when
        /// the array is empty, so stored permissions are never mixed with the defaults.
        /// </summary>
        public EntrySecurityOverride(AssetPermission[] assetPermissions, string[] securityRights, SecurityRoleOverride securityOverride) : base(assetPermissions, securityRights)
        {
            SecurityOverride = securityOverride;

            if (assetPermissions.Length == 0)
            {
                foreach (SecurityRightDefinition securityRightDefinition in EntrySecurityRightDefinitions)
                {
                    Permissions.Add(new Permission(securityRightDefinition));
                }
            }
        }

        /// <summary>
        /// For each permission, the user is removed and then added again only if their role grants
        /// that right. For example, a Contributor is re-added to View but not to
        /// ClearPasswordHistory. Remove relies on HubUser equality, and since HubUser declares no
        /// Equals, that is reference equality. A user whose SecurityRights is null throws.
        /// </summary>
        public override void UpdateSecurityRights(HubUser user)
        {
            foreach (Permission permission in Permissions)
            {
                permission.Users.Remove(user);

                if (user.SecurityRights.EntryRights.Contains(permission.SecurityRightKey))
                {
                    permission.Users.Add(user);
                }
            }
        }

        /// <summary>
        /// Applies the single-user rule for every user under every permission, with permissions in
        /// the outer loop.
        /// </summary>
        public override void UpdateSecurityRights(List<HubUser> users)
        {
            foreach (Permission permission in Permissions)
            {
                foreach (HubUser user in users)
                {
                    permission.Users.Remove(user);

                    if (user.SecurityRights.EntryRights.Contains(permission.SecurityRightKey))
                    {
                        permission.Users.Add(user);
                    }
                }
            }
        }
    }
}
