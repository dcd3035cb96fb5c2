using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The security groups of a user merged with those of its roles, and the add/edit/delete denials that result:
    /// rights add up, so a change stays denied only if the user and every merged role deny it.
    /// </summary>
    public class RoleSecurityGroupDetails
    {
        private readonly List<string> groups = new List<string>();

        public RoleSecurityGroupDetails(UserEntity user)
        {
            if (user == null)
            {
                return;
            }

            AddGroups(user.Groups);
            CustomSecurity customSecurity = user.UserSecurity?.GetCustomSecurityObject();
            if (customSecurity != null)
            {
                this.DenyAdd = customSecurity.DenyAdd;
                this.DenyEdit = customSecurity.DenyEdit;
                this.DenyDelete = customSecurity.DenyDelete;
            }
        }

        public bool DenyAdd { get; private set; }

        public bool DenyDelete { get; private set; }

        public bool DenyEdit { get; private set; }

        public string[] Groups => this.groups.ToArray();

        /// <summary>Adds a security group given by a role, with that role's denials.</summary>
        public void Merge(string groupId, bool denyAdd, bool denyEdit, bool denyDelete)
        {
            AddGroups(new[] { groupId });
            this.DenyAdd = this.DenyAdd && denyAdd;
            this.DenyEdit = this.DenyEdit && denyEdit;
            this.DenyDelete = this.DenyDelete && denyDelete;
        }

        private void AddGroups(IEnumerable<string> groupIds)
        {
            if (groupIds == null)
            {
                return;
            }

            foreach (string groupId in groupIds.Where(g => !string.IsNullOrEmpty(g)))
            {
                if (!this.groups.Any(g => string.Equals(g, groupId, StringComparison.OrdinalIgnoreCase)))
                {
                    this.groups.Add(groupId);
                }
            }
        }
    }
}
