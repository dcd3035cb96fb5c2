/*
 * Reads and writes group infos through the security data source and keeps two static caches, one
 * for all group infos and one for the current user's group infos. Each cache stores the data
 * source's ConnectionCacheID at fetch time and is reused only while that ID is non-empty and
 * unchanged. Cached entries are handed out as clones, so callers can edit them without touching
 * the cached arrays. SetSecurityInfo seeds the role list and the all-groups cache, and ResetCache
 * drops both caches. The SecurityDataSource property turns a missing data source into null, so the
 * methods that use it fall back to null, false, an empty array or DbLocked.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using System;
using System.Data;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupInfoManager
    {
        #region Variables

        private const string TABLE_NAME = "Table";

        private static GroupInfoEntity[] getGroupInfosByUserCache;//stores cache of groupInfos per user so that new request don't need to be processed
        private static string getGroupInfosByUserCacheID;//we keep track of the connection cache ID to ensure the cache is still valid

        private static GroupInfoEntity[] getGroupInfosCache;//stores cache of groupInfos so that new request don't need to be processed
        private static string getGroupInfosCacheID;//we keep track of the connection cache ID to ensure the cache is still valid

        #endregion Variables

        #region Properties

        /// <summary>
        /// Group IDs held as strings, set by SetSecurityInfo; for a non-administrator current user
        /// they limit what GetGroupInfos returns, and GetOfflineUserGroupInfos parses them into
        /// GUIDs.
        /// </summary>
        public static string[] GroupInfoRole { get; internal set; }

        /// <summary>
        /// Null when no connection data source is loaded; each access reads the kernel again, so
        /// two reads in one method can differ.
        /// </summary>
        private static Business.DataSources.SecuritySubDataSource SecurityDataSource
        {
            get
            {
                if (Kernel.ConnectionService.DataSource == null)
                {
                    return null;
                }

                return Kernel.ConnectionService.DataSource.Security;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Builds an empty table named by TABLE_NAME with ID, Description and Name columns; no rows
        /// are filled here.
        /// </summary>
        public static DataTable CreateGroupInfoDataTable()
        {
            DataTable table = new DataTable(TABLE_NAME)
            {
                Columns =
                {
                    { "ID", typeof(Guid) },
                    { "Description", typeof(string) },
                    { "Name", typeof(string) },
                }
            };
            return table;
        }

        public static bool DeleteGroupInfo(Guid groupInfoID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            return SecurityDataSource.DeleteGroupInfo(groupInfoID);
        }

        /// <summary>
        /// A cache hit needs a non-empty ConnectionCacheID equal to the stored one. Any exception
        /// is logged and turned into null.
        /// </summary>
        public static GroupInfoEntity[] GetAllGroupInfos()
        {
            try
            {
                if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
                {
                    return null;
                }

                //check if we already fetched a cache for every users
                if (getGroupInfosCache != null && !string.IsNullOrEmpty(Kernel.ConnectionService.DataSource.ConnectionCacheID)
                    && getGroupInfosCacheID == Kernel.ConnectionService.DataSource.ConnectionCacheID)
                {
                    return getGroupInfosCache.Select(t => { return t.Clone() as GroupInfoEntity; }).ToArray();
                }


                // When offline, the existing cache is returned even if its ID does not match, such
                // as the array seeded by SetSecurityInfo with a null ID; with no cache the result
                // is null.
                if (OfflineManager.IsOffline)
                {
                    if (getGroupInfosCache == null)
                        return null;

                    return getGroupInfosCache.Select(t => { return t.Clone() as GroupInfoEntity; }).ToArray();
                }


                getGroupInfosCache = SecurityDataSource.GetGroupInfos();
                if (getGroupInfosCache == null)
                {
                    return null;
                }

                // The ID is stored only after a non-null fetch, so a failed fetch leaves the cache
                // null and the next call fetches again.
                getGroupInfosCacheID = Kernel.ConnectionService.DataSource.ConnectionCacheID;

                return getGroupInfosCache.Select(t => { return t.Clone() as GroupInfoEntity; }).ToArray();
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return null;
            }
        }

        public static GroupInfoEntity[] GetGroupInfos(Guid userInfoID, bool useCache = true)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
            {
                return null;
            }

            // Another user's groups, or useCache set to false, bypass both caches and the role
            // filter; the user cache holds no user ID, so it is reached only for the current user.
            if (SecurityManager.UserInfoID != userInfoID || !useCache)
            {
                return SecurityDataSource.GetGroupInfos(userInfoID);
            }

            // For a non-administrator current user with a role list, the result is the all-groups
            // list filtered to the IDs in GroupInfoRole; an empty role list or a failed all-groups
            // fetch gives an empty array rather than null.
            if (GroupInfoRole != null && SecurityManager.UserInfoID != null && SecurityManager.UserInfoID == userInfoID && !SecurityManager.IsAdministrator)
            {
                if (GroupInfoRole.Length == 0)
                {
                    return new GroupInfoEntity[0];
                }


                var groupInfos = GetAllGroupInfos();
                if (groupInfos == null)
                {
                    return new GroupInfoEntity[0];
                }

                return groupInfos.Where(g => Exists(GroupInfoRole, g.ID)).ToArray();
            }

            //check if we already fetched a cache
            if (getGroupInfosByUserCache != null && !string.IsNullOrEmpty(Kernel.ConnectionService.DataSource.ConnectionCacheID)
                && getGroupInfosByUserCacheID == Kernel.ConnectionService.DataSource.ConnectionCacheID)
            {
                return getGroupInfosByUserCache.Select(t => { return t.Clone() as GroupInfoEntity; }).ToArray();
            }

            // Reached for administrators or when GroupInfoRole is null; the result is cached with
            // the current ConnectionCacheID, as in GetAllGroupInfos.
            getGroupInfosByUserCache = SecurityDataSource.GetGroupInfos(userInfoID);
            if (getGroupInfosByUserCache == null)
            {
                return null;
            }

            getGroupInfosByUserCacheID = Kernel.ConnectionService.DataSource.ConnectionCacheID;

            return getGroupInfosByUserCache.Select(t => { return t.Clone() as GroupInfoEntity; }).ToArray();
        }

        public static Guid[] GetOfflineUserGroupInfos()
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
            {
                return new Guid[0];
            }

            if (GroupInfoRole == null || GroupInfoRole.Length == 0)
            {
                return new Guid[0];
            }

            // Entries that are not valid GUID strings are skipped instead of throwing.
            return GroupInfoRole.Where(Utils.StringUtils.IsGuid).Select(g => new Guid(g)).ToArray();
        }

        public static bool GroupInfoExists(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return false;
            }

            var groupInfos = GetAllGroupInfos();
            if (Utils.ArrayUtils.IsNullOrEmpty(groupInfos))
            {
                return false;
            }

            // Matches by ID only, so an entity with a changed name but a known ID still counts as
            // existing.
            return groupInfos.Any(g => g.ID == groupInfo.ID);
        }

        public static SaveDataRowResult SaveGroupInfo(GroupInfoEntity groupInfo)
        {
            if (SecurityDataSource == null)
            {
                // Without a data source the save reports DbLocked.
                return SaveDataRowResult.DbLocked;
            }

            return SecurityDataSource.SaveGroupInfo(groupInfo);
        }

        public static bool DuplicateExists(string name, Guid existingID, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            var securityInfo = manager.GetAllGroupInfos();
            if (Utils.ArrayUtils.IsNullOrEmpty(securityInfo))
            {
                return false;
            }

            // The entry with existingID is skipped so an item keeps its own name when saved again;
            // names compare case-insensitively, so "Admins" clashes with "admins".
            return securityInfo.Any(g => g.ID != existingID && string.Equals(g.Name, name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Clears both caches and their IDs, so the next call fetches from the data source; while
        /// offline, GetAllGroupInfos then returns null.
        /// </summary>
        public static void ResetCache()
        {
            getGroupInfosByUserCache = null;
            getGroupInfosByUserCacheID = null;

            getGroupInfosCache = null;
            getGroupInfosCacheID = null;
        }

        public static void SetSecurityInfo(Business.SecurityInfo securityInfo)
        {
            GroupInfoRole = securityInfo.GroupInfos;

            getGroupInfosCache = securityInfo.AllGroupInfos;
            // Clearing the ID means this seeded array is never a cache hit while online; only the
            // offline branch of GetAllGroupInfos serves it until a fetch replaces it.
            getGroupInfosCacheID = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// An empty group ID or an empty role list never matches.
        /// </summary>
        private static bool Exists(string[] groupInfos, Guid groupId)
        {
            if (groupId == Guid.Empty)
            {
                return false;
            }

            if (Utils.ArrayUtils.IsNullOrEmpty(groupInfos))
            {
                return false;
            }

            // Guid.ToString gives the 36-character hyphenated form, so a role string in braces or
            // without hyphens does not match; only letter case is ignored.
            string guid = groupId.ToString();
            return groupInfos.Any(id => string.Equals(id, guid, StringComparison.InvariantCultureIgnoreCase));
        }
        #endregion Private Methods
    }
}
