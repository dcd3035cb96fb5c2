/*
 * Six public checks, for add, edit and delete, each from an entry's security groups or from a
 * folder's, looked up by its path. All of them end in Check, which allows at once for an
 * administrator or when there are no groups. Otherwise it refuses at the first group the user
 * lacks access to, and then applies the custom security's deny flag for that mode. Every answer is
 * a CanSaveResult for the mode asked; a refusal always carries SecurityRoleRight.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Legacy security groups: an entry or folder in security groups (its own, those inherited from its folders and,
    /// for a sub-entry, its parent's) may be changed only by a member of each of them, and not by a user whose custom
    /// security denies that kind of change (add, edit, delete) in security groups. Administrators are never refused.
    /// </summary>
    public static class SecurityGroupManager
    {
        public static CanSaveResult CanAddBySecurityGroupDetails(Connection connection)
        {
            return Check(SecurityManager.GetSecurityGroups(connection), SaveMode.Add);
        }

        public static CanSaveResult CanEditBySecurityGroupDetails(Connection connection)
        {
            return Check(SecurityManager.GetSecurityGroups(connection), SaveMode.Edit);
        }

        public static CanSaveResult CanDeleteBySecurityGroupDetails(Connection connection)
        {
            return Check(SecurityManager.GetSecurityGroups(connection), SaveMode.Delete);
        }

        public static CanSaveResult CanAddInGroup(string group)
        {
            return Check(GetFolderSecurityGroups(group), SaveMode.Add);
        }

        public static CanSaveResult CanEditInGroup(string group)
        {
            return Check(GetFolderSecurityGroups(group), SaveMode.Edit);
        }

        public static CanSaveResult CanDeleteInGroup(string group)
        {
            return Check(GetFolderSecurityGroups(group), SaveMode.Delete);
        }

        private static List<Guid> GetFolderSecurityGroups(string group)
        {
            // An empty or null path gives no groups, so Check allows the change.
            if (string.IsNullOrEmpty(group))
            {
                return new List<Guid>();
            }

            return SecurityManager.GetSecurityGroups(ConnectionService.FindConnectionGroup(group));
        }

        private static CanSaveResult Check(List<Guid> securityGroups, SaveMode saveMode)
        {
            // A null list is treated like an empty one, and neither membership nor custom security
            // is consulted in these cases.
            if (SecurityManager.IsAdministrator || securityGroups == null || securityGroups.Count == 0)
            {
                return new CanSaveResult(saveMode);
            }

            // Every group must pass: with groups A and B and access only to A, the loop refuses at
            // B.
            foreach (Guid securityGroup in securityGroups)
            {
                if (!SecurityManager.HasAccess(securityGroup))
                {
                    return new CanSaveResult(saveMode, CanSaveResult.ValidationError.SecurityRoleRight);
                }
            }

            // Reached only once membership of all groups passed; a null custom security adds no
            // denial.
            CustomSecurity customSecurity = SecurityManager.CustomSecurity;
            if (customSecurity != null && IsDenied(customSecurity, saveMode))
            {
                return new CanSaveResult(saveMode, CanSaveResult.ValidationError.SecurityRoleRight);
            }

            return new CanSaveResult(saveMode);
        }

        private static bool IsDenied(CustomSecurity customSecurity, SaveMode saveMode)
        {
            switch (saveMode)
            {
                case SaveMode.Add:
                    return customSecurity.DenyAdd;
                case SaveMode.Edit:
                    return customSecurity.DenyEdit;
                case SaveMode.Delete:
                    return customSecurity.DenyDelete;
                default:
                    // Any other mode is never denied by custom security.
                    return false;
            }
        }
    }
}
