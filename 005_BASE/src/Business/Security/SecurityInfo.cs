using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security of the signed-in user, kept in the offline cache so that the same rights apply while offline
    /// (see SecurityManager.GetOfflineSecurityInfo).
    /// </summary>
    public class SecurityInfo
    {
        public GroupInfoEntity[] AllGroupInfos { get; set; }

        public bool CanAdd { get; set; }

        public bool CanDelete { get; set; }

        public bool CanEdit { get; set; }

        public string[] CurrentRolesForOfflineOnly { get; set; } = new string[0];

        public CustomSecurity CustomSecurity { get; set; }

        /// <summary>The ids of the security groups of the user.</summary>
        public string[] GroupInfos { get; set; } = new string[0];

        public bool IsAdministrator { get; set; }

        public bool IsChangePasswordAllowed { get; set; }

        /// <summary>The hash of the offline password the cache was made with.</summary>
        public string OfflineHash { get; set; } = string.Empty;

        /// <summary>The user the cache was made for.</summary>
        public string OfflineUser { get; set; } = string.Empty;

        public UserEntity OfflineUserEntity { get; set; }

        public Repository[] Repositories { get; set; } = new Repository[0];

        /// <summary>The data source values checked again when the cache is read.</summary>
        public List<string> SecurityValues { get; set; } = new List<string>();

        /// <summary>The object is written to the offline cache.</summary>
        public bool SerializeForOffline { get; set; }

        public Guid? UserInfoID { get; set; }

        public string UserOverrideString { get; set; } = string.Empty;
    }
}
