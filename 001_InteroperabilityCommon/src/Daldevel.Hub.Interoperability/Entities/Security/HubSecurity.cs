/*
 * Abstract base shared by the vault and entry security overrides. It holds the permissions, the
 * rights keys and the override mode, and converts them back into the asset model's security
 * objects. The constructor parses the incoming asset permissions and right keys. Derived classes
 * may seed default permissions and update user membership, and then ToAssetRepositorySecurity or
 * ToAssetElementSecurity exports the result, keeping only permissions that have users or roles.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security
{
    public abstract class HubSecurity
    {
        #region Properties
        /// <summary>
        /// DefaultValueAttribute is only metadata for serializers and designers. The field still
        /// starts at the enum's zero value unless it is assigned.
        /// </summary>
        [DefaultValue(SecurityRoleOverride.Default)]
        public SecurityRoleOverride SecurityOverride;
        public List<SecurityRightDefinition> SecurityRightKeys { get; set; }
        public List<Permission> Permissions { get; set; } = new List<Permission>();
        #endregion

        public abstract void UpdateSecurityRights(HubUser user);
        public abstract void UpdateSecurityRights(List<HubUser> users);

        #region AssetRepositorySecurity Conversion

        /// <summary>
        /// Each asset permission becomes a Permission. An empty array leaves Permissions empty so
        /// that derived constructors can seed defaults. Every key in securityRights is resolved
        /// through GetSecurityRightDefinition, and a null securityRights throws.
        /// </summary>
        protected HubSecurity(AssetPermission[] assetPermissions, string[] securityRights)
        {
            if (assetPermissions.Length > 0)
            {
                foreach (var assetPermission in assetPermissions)
                {
                    Permissions.Add(new Permission(assetPermission));
                }
            }

            SecurityRightKeys = new List<SecurityRightDefinition>();
            foreach (var securityRightKey in securityRights)
            {
                SecurityRightKeys.Add(SecurityRightDefinition.GetSecurityRightDefinition(securityRightKey));
            }
        }

        /// <summary>
        /// Returns a AssetRepositorySecurity object created from this object
        /// </summary>
        /// <returns></returns>
        public AssetRepositorySecurity ToAssetRepositorySecurity()
        {
            // Unlike ToAssetElementSecurity, this export does not carry SecurityOverride.
            var assetPermissions = ToAssetPermissions(Permissions);
            
            // Keys go back to strings through ToString, which mirrors the parsing done in the
            // constructor.
            var securityRightKeys = SecurityRightKeys.Select(
                securityRightKey => securityRightKey.ToString()).ToArray();
            
            var assetRepositorySecurity = new AssetRepositorySecurity(assetPermissions)
            {
                SecurityRightKeys = securityRightKeys
            };

            return assetRepositorySecurity;
        }

        /// <summary>
        /// Returns the AssetElementSecurity object created from this object
        /// </summary>
        /// <returns></returns>
        public AssetElementSecurity ToAssetElementSecurity()
        {
            var assetPermissions = ToAssetPermissions(Permissions);
            
            var securityRightKeys = SecurityRightKeys.Select(
                securityRightKey => securityRightKey.ToString()).ToArray();
            
            // Element security also carries this object's SecurityOverride.
            var assetRepositorySecurity = new AssetElementSecurity(assetPermissions)
            {
                SecurityRightKeys = securityRightKeys,
                SecurityOverride = SecurityOverride
            };

            return assetRepositorySecurity;
        }

        /// <summary>
        /// Converts a list of Permission into an array of AssetPermission
        /// </summary>
        /// <param name="permissions"></param>
        /// <returns></returns>
        private AssetPermission[] ToAssetPermissions(List<Permission> permissions)
        {
            // Keeps only permissions with at least one user or a non-empty Roles array; a null
            // Roles counts as none through the ?. operator. For example, 16 seeded entry
            // permissions with nobody assigned export as an empty array. Each exported permission
            // is stamped Inherit whatever its own SecurityOverride is.
            AssetPermission[] assetPermissions = Permissions.Where(p => p.Users.Count > 0 || p.Roles?.Any() == true).Select(permission => new AssetPermission
                {
                    SecurityRightKey = permission.SecurityRightKey.ToString(),
                    Roles = permission.Roles,
                    SecurityOverride = SecurityRoleOverride.Inherit,
                    Users = permission.Users.Select(user => user.ToAssetUserId()).ToArray()
                })
                .ToArray();
            
            return assetPermissions;
        }
        #endregion
    }
}
