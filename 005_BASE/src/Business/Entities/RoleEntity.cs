using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A role: a named set of rights (held in <see cref="UserSecurity"/>) given to users.</summary>
    [Serializable]
    public class RoleEntity : ICloneable
    {
        /// <summary>The ids of the security groups of the role (see <see cref="GetGroups"/>).</summary>
        public string[] Groups { get; set; }

        /// <summary>The role's account part; its <c>FullName</c> holds the role's description.</summary>
        public UserAccountEntity UserAccount { get; set; } = new UserAccountEntity();

        public UserSecurityEntity UserSecurity { get; set; } = new UserSecurityEntity();

        public object Clone()
        {
            return new RoleEntity
            {
                Groups = (string[])this.Groups?.Clone(),
                UserAccount = (UserAccountEntity)this.UserAccount?.Clone(),
                UserSecurity = (UserSecurityEntity)this.UserSecurity?.Clone()
            };
        }

        /// <summary>Loads (once) and returns the ids of the security groups of the role.</summary>
        public string[] GetGroups()
        {
            if (this.Groups == null && this.UserSecurity != null)
            {
                this.Groups = GroupInfoManager.GetGroupInfos(this.UserSecurity.ID).Select(g => g.ID.ToString()).ToArray();
            }

            return this.Groups ?? new string[0];
        }

        public override string ToString()
        {
            return this.UserSecurity?.Name ?? string.Empty;
        }
    }
}
