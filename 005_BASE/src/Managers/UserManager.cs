/*
 * Lists the users of the current data source for GetUserName and GetUsersList, fetching them
 * through the security sub-data source. The last result is kept together with the connection cache
 * ID it was fetched under. A cached array is reused only when the caller allows it and that ID is
 * unchanged and not empty; ResetCache clears both fields so the next call fetches again.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The users of the current data source, listed for the security windows; kept until the connection cache changes.</summary>
    public static class UserManager
    {
        private static UserEntity[] usersCache;
        private static string usersCacheID;

        private static SecuritySubDataSource SecurityDataSource => SecurityManager.SecurityDataSource;

        /// <summary>The name of the user with that id; empty when the data source has no such user.</summary>
        public static string GetUserName(Guid userID)
        {
            // Always reads through the cache. Users without UserSecurity never match, so
            // Guid.Empty only finds a user whose ID really is Guid.Empty.
            UserEntity user = GetUsers(true).FirstOrDefault(u => u.UserSecurity?.ID == userID);
            return user?.UserSecurity?.Name ?? string.Empty;
        }

        public static UserListItem[] GetUsersList(bool useCache)
        {
            // GravatarEmail gets the account email; a missing UserSecurity or UserAccount yields
            // Guid.Empty or empty strings rather than null.
            return GetUsers(useCache).Select(u => new UserListItem
            {
                ID = u.UserSecurity?.ID ?? Guid.Empty,
                Name = u.UserSecurity?.Name ?? string.Empty,
                FullName = u.UserAccount?.FullName ?? string.Empty,
                Email = u.UserAccount?.Email ?? string.Empty,
                GravatarEmail = u.UserAccount?.Email ?? string.Empty,
            }).ToArray();
        }

        public static void ResetCache()
        {
            usersCache = null;
            usersCacheID = null;
        }

        private static UserEntity[] GetUsers(bool useCache)
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsSupported)
            {
                // With no usable security source the result is an empty array and the cache is
                // left as it was.
                return new UserEntity[0];
            }

            string cacheID = Kernel.ConnectionService.DataSource?.ConnectionCacheID;
            if (useCache && usersCache != null && !string.IsNullOrEmpty(cacheID) && cacheID == usersCacheID)
            {
                return usersCache;
            }

            // A null answer is stored as an empty array, so callers never see null.
            usersCache = SecurityDataSource.GetUsers() ?? new UserEntity[0];
            usersCacheID = cacheID;
            return usersCache;
        }
    }
}
