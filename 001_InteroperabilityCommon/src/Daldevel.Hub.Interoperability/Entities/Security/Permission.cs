/*
 * One security right together with the users and roles granted it. It is built either empty from a
 * right definition, for seeding defaults, or from an asset permission, whose users are wrapped as
 * new HubUser objects.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security
{
    public class Permission
    {
        #region Properties
        /// <summary>
        /// As in HubSecurity, this attribute does not set the field; it starts at the enum's zero
        /// value.
        /// </summary>
        [DefaultValue(SecurityRoleOverride.Default)]
        public SecurityRoleOverride SecurityOverride;
        public SecurityRightDefinition SecurityRightKey { get; set; }
        public List<HubUser> Users { get; set; } = new List<HubUser>();
        /// <summary>
        /// Null unless the permission came from an AssetPermission.
        /// </summary>
        public AssetRoleID[] Roles;
        #endregion

        /// <summary>
        /// Starts with an empty user list and null Roles.
        /// </summary>
        public Permission(SecurityRightDefinition securityRightDefinition)
        {
            SecurityRightKey = securityRightDefinition;
        }

        /// <summary>
        /// Each AssetUserID becomes a new HubUser, so these objects are never the same instances
        /// that callers pass to UpdateSecurityRights. A null Users array throws.
        /// </summary>
        public Permission(AssetPermission assetPermission)
        {
            SecurityRightKey = SecurityRightDefinition.GetSecurityRightDefinition(assetPermission.SecurityRightKey);
            foreach (AssetUserID assetUserId in assetPermission.Users)
            {
                Users.Add(new HubUser(assetUserId));
            }

            Roles = assetPermission.Roles;
        }
    }
}
