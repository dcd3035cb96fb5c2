/*
 * Reads, caches and looks up security roles through the security data source that SecurityManager
 * exposes, and passes role deletes and saves on to that source. GetAllRoles keeps one static role
 * array tagged with the connection's cache ID, and every lookup by ID or name goes through it. A
 * role change is therefore seen only after ResetCache or a change of that ID. A missing or
 * unsupported data source gives empty results rather than an error.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RoleManager
    {
        /// <summary>
        /// Last fetched role array and the connection cache ID it was fetched under; ResetCache
        /// clears both together.
        /// </summary>
        private static RoleEntity[] getRolesCache;
        private static string getRolesCacheID;

        private static SecuritySubDataSource SecurityDataSource => SecurityManager.SecurityDataSource;

        public static bool DeleteRole(RoleEntity role)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            return SecurityDataSource.DeleteRole(role);
        }

        public static string[] GetAllRoleNames()
        {
            return GetAllRoles().Select(r => r.UserSecurity.Name).ToArray();
        }

        public static RoleEntity[] GetAllRoles()
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
            {
                return new RoleEntity[0];
            }

            // The cache is reused only when a connection cache ID exists and equals the one stored
            // at fetch time, so an empty ID forces a fetch on every call.
            if (getRolesCache != null && !string.IsNullOrEmpty(Kernel.ConnectionService.DataSource.ConnectionCacheID) && getRolesCacheID == Kernel.ConnectionService.DataSource.ConnectionCacheID)
            {
                // A shallow clone: callers may reorder or replace items in their array without
                // touching the cache, but the RoleEntity objects are shared.
                return (RoleEntity[])getRolesCache.Clone();
            }

            getRolesCache = SecurityDataSource.GetRoles();
            // A null fetch leaves the cache null and the stored ID unchanged, so the next call
            // fetches again.
            if (getRolesCache == null)
            {
                return new RoleEntity[0];
            }

            getRolesCacheID = Kernel.ConnectionService.DataSource.ConnectionCacheID;

            return (RoleEntity[])getRolesCache.Clone();
        }

        public static RoleEntity GetRole(string roleID)
        {
            if (string.IsNullOrEmpty(roleID))
            {
                return null;
            }

            RoleEntity[] roles = GetAllRoles();
            return FindRoleByID(roleID, roles);
        }

        public static string GetRoleName(string roleID)
        {
            // An empty ID gives an empty string here, while an ID with no matching role gives
            // null.
            if (string.IsNullOrEmpty(roleID))
            {
                return string.Empty;
            }

            RoleEntity[] roles = GetAllRoles();
            var role = FindRoleByID(roleID, roles);
            return role != null? role.UserSecurity.Name : null;
        }

        public static string[] GetRoleNames(string[] roleIDs)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(roleIDs))
            {
                return Daldevel.Utils.ArrayUtils.Empty;
            }

            var result = new System.Collections.Generic.List<string>();
            RoleEntity[] roles = GetAllRoles();
            // IDs with no matching role are skipped, so the result can be shorter than roleIDs and
            // its positions need not line up with them.
            foreach (var r in roleIDs)
            {
                RoleEntity role = FindRoleByID(r, roles);
                if (role != null)
                {
                    result.Add(role.UserSecurity.Name);
                }
            }

            return result.ToArray();
        }

        public static void ResetCache()
        {
            getRolesCache = null;
            getRolesCacheID = null;
        }

        public static bool RoleExists(RoleEntity role)
        {
            if (role == null)
            {
                return false;
            }

            // Names are compared after ToLower, so a role whose name differs only in letter case
            // counts as existing.
            return GetAllRoles().Any(r => r.UserSecurity.Name.ToLower() == role.UserSecurity.Name.ToLower());
        }

        public static bool DuplicateExists(string name, string existingID, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            // The role whose ID equals existingID is left out, so keeping the same name on the
            // role being edited is not a duplicate; existingID must parse as a GUID or the Guid
            // constructor throws.
            return manager.GetAllRoles(false).Any(
                d => d.UserSecurity.ID != new Guid(existingID) && d.UserSecurity.Name.ToUpper() == name.ToUpper());
        }

        public static SaveDataRowResult SaveRole(RoleEntity role, Guid[] userGroupInfos, SaveRoleElement saveElement)
        {
            if (SecurityDataSource == null)
            {
                return SaveDataRowResult.Failed;
            }

            return SecurityDataSource.SaveRole(role, userGroupInfos, saveElement);
        }

        private static RoleEntity FindRoleByID(string customRoleId, RoleEntity[] roles)
        {
            // The ID must parse as a GUID; a malformed string makes the Guid constructor throw a
            // FormatException, and callers screen out only null or empty IDs.
            Guid id = new Guid(customRoleId);
            return roles.FirstOrDefault(r => r.UserSecurity.ID == id);
        }
    }
}
