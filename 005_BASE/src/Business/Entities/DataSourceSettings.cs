/*
 * Carries the settings a data source applies to all its users as plain serializable properties,
 * most of them switches whose initializers allow the feature. Collections start empty. The time
 * zone is kept as an id that SelectedTimeZone resolves lazily into a cached TimeZoneInfo, falling
 * back to local time. GetPermissions reads the Permissions array and SetPermissions rewrites it,
 * leaving at most one entry for the right it sets. Clone copies the collections so an edited copy
 * can change them without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of a data source shared by all its users (kept in the data source itself): policies, password rules,
    /// version rules, offline mode, session recording, licences and data-source-wide permissions.
    /// </summary>
    [Serializable]
    public partial class DataSourceSettings : IPermissionsProvider
    {
        /// <summary>
        /// Cache behind SelectedTimeZone: null until the first successful lookup of
        /// SelectedTimeZoneID or until the setter runs.
        /// </summary>
        private TimeZoneInfo selectedTimeZone;

        /// <summary>
        /// Initializers set the defaults. XmlSerializer builds the object through its constructor,
        /// so a property missing from stored settings keeps its initial value, here true, while
        /// uninitialized switches such as AllowConnectionStates come back false.
        /// </summary>
        public bool AllowAccessAndroidRDM { get; set; } = true;
        public bool AllowAccessIOSRDM { get; set; } = true;
        public bool AllowAccessLinuxRDM { get; set; } = true;
        public bool AllowAccessMacRDM { get; set; } = true;
        public bool AllowAccessWindowsRDM { get; set; } = true;
        public bool AllowAttachments { get; set; } = true;
        public bool AllowClipboardPassword { get; set; } = true;
        public bool AllowConnectionStates { get; set; }
        public bool AllowCredentialRepositoryInPrivateVault { get; set; } = true;
        public bool AllowDatasourceDomainVariable { get; set; } = true;
        public bool AllowDatasourcePasswordVariable { get; set; } = true;
        public bool AllowDatasourceUsernameVariable { get; set; } = true;
        public bool AllowLocalPasswordTemplates { get; set; } = true;
        public bool AllowLocalTemplates { get; set; } = true;
        public bool AllowMacroScriptToolUsageFromPrivateVault { get; set; } = true;
        public bool AllowOfflineMode { get; set; } = true;
        public bool AllowRevealPassword { get; set; } = true;
        public bool AllowSendKeyPassword { get; set; } = true;
        public bool AllowSharedPasswordTemplates { get; set; } = true;
        public bool AllowSharedTemplates { get; set; } = true;
        public bool AllowShortcuts { get; set; } = true;
        public DefaultBoolean AllowSubConnection { get; set; }
        public bool AllowVirtualGroups { get; set; }
        public DefaultBoolean AutoLockOnGoOffline { get; set; }
        public bool CheckMaximalVersion { get; set; }
        public bool CheckMaximalVersionLinux { get; set; }
        public bool CheckMaximalVersionMac { get; set; }
        public bool CheckMinimalVersion { get; set; }
        public bool CheckMinimalVersionLinux { get; set; }
        public bool CheckMinimalVersionMac { get; set; }

        /// <summary>The message shown when an entry's password is found unsafe.</summary>
        public string ConnectionUnsafePassword { get; set; }

        /// <summary>
        /// Starts as an empty array, but stored settings or callers may still set it to null, and
        /// Clone keeps a null as null.
        /// </summary>
        public DataSourceVariable[] DataSourceVariables { get; set; } = new DataSourceVariable[0];

        /// <summary>The id of the database, set when it is created.</summary>
        public string DBID { get; set; }

        /// <summary>The id of the password template used by default.</summary>
        public string DefaultPasswordTemplate { get; set; }

        /// <summary>Tags offered for entries, separated by spaces.</summary>
        public string DefaultTags { get; set; } = string.Empty;

        public bool DisableAutoUpdate { get; set; }
        public bool DisableAutoUpdateLinux { get; set; }
        public bool DisableAutoUpdateMac { get; set; }
        public bool DisableDataSourcePassword { get; set; }
        public bool DisableDragAndDrop { get; set; }
        public bool DisableLocalFavorites { get; set; }
        public bool DisableLocalPassword { get; set; }
        public bool DisablePasswordVariable { get; set; }
        public bool DisablePrivateVault { get; set; }
        public bool DisableRdmAgentAndJump { get; set; }
        public bool DisableSharedFavorites { get; set; }
        public bool DisableStackTrace { get; set; }
        public bool EnableConnectionAfterExpiration { get; set; }
        public bool EnableSynchronizationByNonAdministrators { get; set; }

        /// <summary>The type ids (see <c>IConnectionTypeDescriptor.TypeID</c>) hidden from users.</summary>
        public string[] ExcludedTypes { get; set; } = new string[0];

        public bool FlagAsClosedAutomatically { get; set; }
        /// <summary>
        /// Day count used with FlagAsClosedAutomatically; it stays 7 unless stored settings give
        /// another value.
        /// </summary>
        public int FlagAsClosedAutomaticallyDays { get; set; } = 7;
        public bool ForceApplicationGoogleAuthentification { get; set; }
        public bool ForceApplicationPasswordWindows { get; set; }
        public bool ForceDataSourceTwoFactor { get; set; }
        public bool ForceDefaultPasswordTemplate { get; set; }
        public bool HideRegistration { get; set; }
        public bool IncludePrivateVaultLogs { get; set; }
        public DataSourceLicense[] Licenses { get; set; } = new DataSourceLicense[0];
        public bool LoadCredentialsInSessions { get; set; }
        public bool LoadSessionToolInSessions { get; set; }
        /// <summary>How far the data source lets its users work offline; by default it does not restrict (Edit), so
        /// the offline mode is set by the data source, the policy and the user's rights.</summary>
        public OfflineMode? OfflineMode { get; set; } = RemoteDesktopManager.OfflineMode.Edit;

        /// <summary>Days the offline copy stays usable.</summary>
        public int OfflineModeExpiration { get; set; }

        public PasswordComplexityUsage PasswordComplexityUsage { get; set; }
        public List<PasswordConfiguration> PasswordConfigurationTemplates { get; set; } = new List<PasswordConfiguration>();
        public PasswordPwnedUsage PasswordPwnedUsage { get; set; }
        public PasswordStrengthCalculator PasswordStrengthMethod { get; set; }
        /// <summary>
        /// GetPermissions reads this array and SetPermissions replaces it as a whole with a new
        /// array; both skip null items.
        /// </summary>
        public DataSourcePermission[] Permissions { get; set; } = new DataSourcePermission[0];
        public bool PromptForTwoFactorBeforeGoingOffline { get; set; }
        public string RDMInstallerPath { get; set; }
        public string RDMInstallerPathLinux { get; set; }
        public string RDMInstallerPathMac { get; set; }
        public string RDMMaximalVersion { get; set; }
        public string RDMMaximalVersionLinux { get; set; }
        public string RDMMaximalVersionMac { get; set; }
        public string RDMMinimalVersion { get; set; }
        public string RDMMinimalVersionLinux { get; set; }
        public string RDMMinimalVersionMac { get; set; }
        public SessionRecordingStorageType RecordingStorageType { get; set; }
        public bool ResolveCredentialsInOverview { get; set; }
        public string SecurityProviderName { get; set; }
        public string SecurityProviderSettings { get; set; }

        /// <summary>The data source's time zone (for time-based access rules); local time when none is set.</summary>
        [XmlIgnore]
        public TimeZoneInfo SelectedTimeZone
        {
            get
            {
                // Looks up only while nothing is cached and an id is set. A failed lookup leaves
                // the cache null, so every later read tries the same id again.
                if (this.selectedTimeZone == null && !string.IsNullOrEmpty(this.SelectedTimeZoneID))
                {
                    // FindSystemTimeZoneById throws TimeZoneNotFoundException for an unknown id
                    // and InvalidTimeZoneException for corrupt zone data; both are swallowed so a
                    // bad id reads as local time instead of failing.
                    try
                    {
                        this.selectedTimeZone = TimeZoneInfo.FindSystemTimeZoneById(this.SelectedTimeZoneID);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                    }
                    catch (InvalidTimeZoneException)
                    {
                    }
                }

                // Local time is returned but not cached, and SelectedTimeZoneID keeps its value;
                // for example an id of "Nowhere" yields TimeZoneInfo.Local on each read.
                return this.selectedTimeZone ?? TimeZoneInfo.Local;
            }

            set
            {
                // Setting both keeps the serialized id in step with the cache, since XmlSerializer
                // skips the property itself; null clears both, so later reads return local time.
                this.selectedTimeZone = value;
                this.SelectedTimeZoneID = value?.Id;
            }
        }

        /// <summary>
        /// The stored form of the time zone. Assigning it directly does not reset the cache, so
        /// once SelectedTimeZone has resolved a zone it keeps returning that zone.
        /// </summary>
        public string SelectedTimeZoneID { get; set; }

        public string Serial { get; set; }
        public SerializationMode SerializationMode { get; set; }
        public SessionRecordingType SSHSessionRecordingType { get; set; }
        public string SystemMessage { get; set; }

        /// <summary>
        /// ToTimeBasedUsageSettings copies these five values; the start and end times are kept as
        /// text.
        /// </summary>
        public int SelectedDayOfWeek { get; set; }
        public TimeBasedConnectionUsageDays TimeBasedUsageDays { get; set; }
        public string TimeBasedUsageEndTime { get; set; }
        public TimeBasedConnectionUsageHours TimeBasedUsageHours { get; set; }
        public string TimeBasedUsageStartTime { get; set; }

        public bool UseLegacySecurity { get; set; }

        /// <summary>A copy to edit: lists and arrays are copied, their items shared.</summary>
        public DataSourceSettings Clone()
        {
            // MemberwiseClone copies every field, so the clone shares the cached TimeZoneInfo and
            // all strings, and at first the same collection objects.
            var clone = (DataSourceSettings)this.MemberwiseClone();
            // Each collection is replaced by a copy of itself; ?. keeps a null collection null
            // instead of throwing.
            clone.DataSourceVariables = (DataSourceVariable[])this.DataSourceVariables?.Clone();
            clone.ExcludedTypes = (string[])this.ExcludedTypes?.Clone();
            clone.Licenses = (DataSourceLicense[])this.Licenses?.Clone();
            // List<T> has no Clone, so a new list is built from the old one's items.
            clone.PasswordConfigurationTemplates = this.PasswordConfigurationTemplates == null ? null : new List<PasswordConfiguration>(this.PasswordConfigurationTemplates);
            clone.Permissions = (DataSourcePermission[])this.Permissions?.Clone();
            return clone;
        }

        /// <summary>Who may use a data-source-wide right: the permission set for it, else inherited.</summary>
        public PermissionDataSourceSecurityRoleInfo GetPermissions(SecurityRoleDataSourceRight right)
        {
            // A null array counts as empty and null items are skipped; if several entries share
            // the right, the first one wins.
            var permission = (this.Permissions ?? new DataSourcePermission[0]).FirstOrDefault(p => p != null && p.Right == right);
            // With no entry the right reports Inherit and Roles is left as the constructor sets
            // it. With an entry, null Roles become an empty array so callers can enumerate them.
            return permission == null
                ? new PermissionDataSourceSecurityRoleInfo(right) { Override = SecurityRoleOverride.Inherit }
                : new PermissionDataSourceSecurityRoleInfo(right) { Override = permission.Override, Roles = permission.Roles ?? new string[0] };
        }

        /// <summary>Sets who may use the right of <paramref name="info"/>, replacing the permission set before for it.</summary>
        public void SetPermissions(PermissionDataSourceSecurityRoleInfo info)
        {
            // A null argument changes nothing.
            if (info == null)
            {
                return;
            }

            // Drops null items and every entry for this right, so duplicates for it collapse into
            // one; entries for other rights keep their order.
            var permissions = (this.Permissions ?? new DataSourcePermission[0]).Where(p => p != null && p.Right != info.Right).ToList();
            // An entry is added only if it differs from the default. For example, Override Inherit
            // with no roles just removes the right, and GetPermissions then reports Inherit as
            // before.
            if (info.Override != SecurityRoleOverride.Inherit || (info.Roles != null && info.Roles.Length > 0))
            {
                permissions.Add(new DataSourcePermission { Right = info.Right, Override = info.Override, Roles = info.Roles ?? new string[0] });
            }

            // A new array is assigned rather than the old one changed, so any other holder of the
            // previous array sees no change.
            this.Permissions = permissions.ToArray();
        }

        public bool IsExludedType(string typeID)
        {
            // Null or empty ids are never excluded. Otherwise the id must equal one of
            // ExcludedTypes ignoring case, so "abc" matches "ABC"; a null ExcludedTypes excludes
            // nothing.
            return !string.IsNullOrEmpty(typeID)
                && (this.ExcludedTypes ?? new string[0]).Any(t => string.Equals(t, typeID, StringComparison.OrdinalIgnoreCase));
        }

        public TimeBasedUsageSettings ToTimeBasedUsageSettings()
        {
            // Builds a separate object from the current values; later changes to these settings do
            // not reach it.
            return new TimeBasedUsageSettings
            {
                SelectedDayOfWeek = this.SelectedDayOfWeek,
                TimeBasedUsageDays = this.TimeBasedUsageDays,
                TimeBasedUsageHours = this.TimeBasedUsageHours,
                TimeBasedUsageStartTime = this.TimeBasedUsageStartTime,
                TimeBasedUsageEndTime = this.TimeBasedUsageEndTime
            };
        }
    }
}
