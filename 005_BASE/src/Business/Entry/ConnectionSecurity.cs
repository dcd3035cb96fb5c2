/*
 * Stores an entry's permission overrides and roles, plus its check-out, offline, temporary access,
 * time-based usage and password complexity settings. The view right is kept in ViewOverride and
 * ViewRoles, while every other right is one ConnectionPermission in the Permissions array.
 * GetPermissions and SetPermissions hide that split behind PermissionSecurityRoleInfo.
 * GetPermissionStamp turns the same data into a text that does not depend on the order of entries
 * or roles, and ToTimeBasedUsageSettings copies the day and hour fields into an object of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The security settings of an entry: permissions per right, check out, offline, time based usage,
    /// temporary access and password complexity.</summary>
    public class ConnectionSecurity
    {
        public SecurityRoleOverride RoleOverride { get; set; }

        public SecurityRoleOverride ViewOverride { get; set; }

        /// <summary>
        /// Used by GetPermissions and SetPermissions only for the View right. GetPermissions and
        /// the stamp read null here as no roles.
        /// </summary>
        public string[] ViewRoles { get; set; } = new string[0];

        /// <summary>The permissions set for single rights (the view right is held by <see cref="ViewOverride"/>).</summary>
        public ConnectionPermission[] Permissions { get; set; } = new ConnectionPermission[0];

        public AllowOffline AllowOffline { get; set; }

        public CheckOutMode CheckOutMode { get; set; }

        public CheckOutCommentMode CheckOutCommentMode { get; set; }

        public TemporaryAccessMode TemporaryAccessMode { get; set; }

        public TemporaryAccessAuthorizer TemporaryAccessAuthorizer { get; set; }

        public string[] TemporaryAccessAuthorizerIDs { get; set; } = new string[0];

        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        /// <summary>The custom days (flags of <see cref="Days"/>).</summary>
        public int SelectedDayOfWeek { get; set; }

        /// <summary>Start of the allowed hours ("HH:mm").</summary>
        public string TimeBasedUsageStartTime { get; set; } = string.Empty;

        /// <summary>End of the allowed hours ("HH:mm").</summary>
        public string TimeBasedUsageEndTime { get; set; } = string.Empty;

        public PasswordComplexityUsage PasswordComplexityUsageOverride { get; set; }

        public CredentialInheritedMode ComplexityInheritedMode { get; set; }

        public string PasswordComplexityId { get; set; } = string.Empty;

        public int PasswordComplexityCustomMinimumLength { get; set; }

        public int PasswordComplexityCustomMinimumLowerCase { get; set; }

        public int PasswordComplexityCustomMinimumUpperCase { get; set; }

        public int PasswordComplexityCustomMinimumNumeric { get; set; }

        public int PasswordComplexityCustomMinimumSymbol { get; set; }

        public PasswordPwnedUsage PasswordPwnedUsage { get; set; }

        public PermissionSecurityRoleInfo GetPermissions(SecurityRoleRight right)
        {
            // The view right never comes from Permissions, even if an entry for it is stored
            // there.
            if (right == SecurityRoleRight.View)
            {
                // Roles is never null in the object returned here.
                return new PermissionSecurityRoleInfo(right) { Override = ViewOverride, Roles = ViewRoles ?? new string[0] };
            }

            // Null elements are skipped. If several entries share the right, the first one in
            // array order is used.
            ConnectionPermission permission = (Permissions ?? new ConnectionPermission[0]).FirstOrDefault(p => p != null && p.Right == right);
            // With no stored entry, the result carries the right, empty roles and the enum's
            // default Override.
            return permission == null
                ? new PermissionSecurityRoleInfo(right)
                : new PermissionSecurityRoleInfo(right) { Override = permission.Override, Roles = permission.Roles ?? new string[0] };
        }

        public void SetPermissions(PermissionSecurityRoleInfo info)
        {
            // A null info changes nothing.
            if (info == null)
            {
                return;
            }

            // Null roles are stored as an empty array, so GetPermissions and the stamp never meet
            // null roles written from here.
            string[] roles = info.Roles ?? new string[0];
            if (info.Right == SecurityRoleRight.View)
            {
                ViewOverride = info.Override;
                ViewRoles = roles;
                return;
            }

            // Every stored entry for this right is dropped, along with any null elements, before
            // the new one is added. After a call, the right has at most one entry.
            List<ConnectionPermission> permissions = (Permissions ?? new ConnectionPermission[0]).Where(p => p != null && p.Right != info.Right).ToList();
            // An entry is written only when it carries something: an Override other than Default,
            // or at least one role. Example: setting a right to Default with no roles removes its
            // entry, and GetPermissions for that right then returns the default info.
            if (info.Override != SecurityRoleOverride.Default || roles.Length > 0)
            {
                permissions.Add(new ConnectionPermission { Right = info.Right, Override = info.Override, Roles = roles });
            }

            // The array is replaced, not changed in place, and the updated right moves to the end.
            Permissions = permissions.ToArray();
        }

        /// <summary>A text that changes whenever a permission of the entry changes.</summary>
        public string GetPermissionStamp()
        {
            var stamp = new StringBuilder();
            // The layout is RoleOverride|ViewOverride:roles, followed by |Right=Override:roles for
            // each stored permission, with enums written by name. Roles are sorted
            // case-insensitively, so ViewRoles ["b","A"] give "A,b" and the same set in any order
            // gives the same text. Roles that differ only in case still give different text.
            stamp.Append(RoleOverride).Append('|').Append(ViewOverride).Append(':').Append(string.Join(",", (ViewRoles ?? new string[0]).OrderBy(r => r, StringComparer.OrdinalIgnoreCase)));
            // Ordered by the numeric value of Right, with null elements skipped. If several
            // entries for one right were assigned directly, each of them appears.
            foreach (ConnectionPermission permission in (Permissions ?? new ConnectionPermission[0]).Where(p => p != null).OrderBy(p => p.Right))
            {
                stamp.Append('|').Append(permission.Right).Append('=').Append(permission.Override).Append(':')
                    .Append(string.Join(",", (permission.Roles ?? new string[0]).OrderBy(r => r, StringComparer.OrdinalIgnoreCase)));
            }

            return stamp.ToString();
        }

        public TimeBasedUsageSettings ToTimeBasedUsageSettings()
        {
            // The five values are taken at call time, so later assignments to this object do not
            // change the returned settings.
            return new TimeBasedUsageSettings
            {
                TimeBasedUsageDays = TimeBasedUsageDays,
                TimeBasedUsageHours = TimeBasedUsageHours,
                SelectedDayOfWeek = SelectedDayOfWeek,
                TimeBasedUsageStartTime = TimeBasedUsageStartTime,
                TimeBasedUsageEndTime = TimeBasedUsageEndTime,
            };
        }
    }

    /// <summary>The permission of an entry for one right, as stored.</summary>
    public class ConnectionPermission
    {
        public SecurityRoleRight Right { get; set; }

        public SecurityRoleOverride Override { get; set; }

        /// <summary>
        /// Null can be assigned here, and ConnectionSecurity reads it as no roles.
        /// </summary>
        public string[] Roles { get; set; } = new string[0];
    }

    /// <summary>The permission for one right, as read and edited.</summary>
    public class PermissionSecurityRoleInfo
    {
        /// <summary>
        /// Declaring the constructor that takes a right removes the implicit parameterless one.
        /// This constructor keeps an object initializer without a right possible, and Right then
        /// holds the enum's default value.
        /// </summary>
        public PermissionSecurityRoleInfo()
        {
        }

        public PermissionSecurityRoleInfo(SecurityRoleRight right)
        {
            Right = right;
        }

        public SecurityRoleRight Right { get; set; }

        public SecurityRoleOverride Override { get; set; }

        /// <summary>
        /// SetPermissions stores null here as an empty array.
        /// </summary>
        public string[] Roles { get; set; } = new string[0];
    }

    /// <summary>When an entry may be used: days and hours.</summary>
    public class TimeBasedUsageSettings
    {
        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }

        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }

        public int SelectedDayOfWeek { get; set; }

        public string TimeBasedUsageStartTime { get; set; } = string.Empty;

        public string TimeBasedUsageEndTime { get; set; } = string.Empty;
    }
}
