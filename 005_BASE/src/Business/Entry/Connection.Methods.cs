/*
 * Gathers the runtime behaviour of an entry. Static helpers recognise the special credential IDs
 * and split folder paths. Copies are made with EntryCloner, then runtime values are reassigned
 * from the source. Children are edited as a new array while each child's Parent is kept in step.
 * Folders are renamed inside the semicolon-joined group string. Expiration dates are checked
 * against local time and the notification delays in the options. Text values are set on nested
 * settings through reflection. Methods that change what the shown name depends on set
 * nameFormatted to null so that it is worked out again. Type checks and group inheritance are
 * handed to the Managers classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection : IDisposable, IComparable<Connection>
    {
        /// <summary>Credential IDs that select a way of resolving credentials instead of naming an entry.</summary>
        public static readonly string[] StaticCredentialIDs =
        {
            "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA", // embedded
            "9F3C3BCF-068A-4927-B996-CA52154CAE3B", // my personal credentials
            "245A4245-48E7-4DF5-9C4C-11861D8E1F81", // private vault
            "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC", // private vault search
            "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F", // none
            "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF", // inherited
            "E2CC9029-CA3A-4308-BA54-16D5029BC8ED", // parent
            "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE", // privileged access
        };

        /// <summary>Cache a connection override service may keep for this entry; cleared by <see cref="ResetOverrideMode"/>.</summary>
        [XmlIgnore, JsonIgnore]
        public object CachedOverrideMode { get; set; }

        #region Creation and copies

        /// <summary>
        /// A root entry gets default data source settings and a creation time in UTC.
        /// </summary>
        public static Connection CreateRoot()
        {
            return new Connection
            {
                ConnectionType = ConnectionType.RootConnection,
                Name = RootName,
                Root = new DataSourceSettings(),
                CreationDateTime = DateTime.UtcNow,
            };
        }

        /// <summary>Gives the entry a new identity.</summary>
        public static void ResetID(Connection connection)
        {
            // A null entry is ignored. Unlike Clone(false), sub connections keep their IDs.
            if (connection != null)
            {
                connection.ID = Guid.NewGuid();
            }
        }

        public static bool IsStaticCredentialID(string credentialConnectionID)
        {
            // Braces and spaces are trimmed and case is ignored, so an ID written with braces or
            // in lower case still matches one of StaticCredentialIDs.
            return !string.IsNullOrEmpty(credentialConnectionID) && StaticCredentialIDs.Any(id => string.Equals(id, credentialConnectionID.Trim('{', '}', ' '), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Splits a folder path into the paths of its folders: "A\B\C" gives "A", "A\B", "A\B\C".</summary>
        public static string[] SplitGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return new string[0];
            }

            var result = new List<string>();
            var path = new StringBuilder();
            // Empty parts are skipped, so "\A\\B\" gives "A" and "A\B".
            foreach (string part in groupName.Split('\\'))
            {
                if (part.Length == 0)
                {
                    continue;
                }

                if (path.Length > 0)
                {
                    path.Append('\\');
                }

                path.Append(part);
                result.Add(path.ToString());
            }

            return result.ToArray();
        }

        /// <summary>A deep copy with the same identity and its sub connections.</summary>
        public Connection Clone()
        {
            return Clone(true, true);
        }

        /// <summary>A deep copy; with <paramref name="keepID"/> false the copy (and its sub connections) get new IDs.</summary>
        public Connection Clone(bool keepID, bool cloneSubConnections = true)
        {
            Connection clone = DeepCopy();
            if (!cloneSubConnections)
            {
                // An empty array rather than null, so the ID loop below and other code that
                // enumerates Children still work.
                clone.Children = new Connection[0];
            }

            if (!keepID)
            {
                clone.ID = Guid.NewGuid();
                // Only the first level of sub connections gets new IDs; deeper ones keep theirs.
                // Null entries are skipped.
                foreach (Connection child in clone.Children)
                {
                    if (child != null)
                    {
                        child.ID = Guid.NewGuid();
                    }
                }
            }

            return clone;
        }

        /// <summary>A deep copy with the same identity.</summary>
        public Connection Copy()
        {
            return Copy(null);
        }

        public Connection Copy(ConnectionCopyParameters parameters)
        {
            Connection copy = DeepCopy();
            // With null parameters the result is a plain deep copy. ResetGroupName leaves the copy
            // with no folder at all, including its main folder.
            if (parameters != null)
            {
                if (parameters.ResetGroupName)
                {
                    copy.group = string.Empty;
                    copy.groupMain = null;
                }
            }

            return copy;
        }

        public Connection[] ToSingleArray()
        {
            return new[] { this };
        }

        private Connection DeepCopy()
        {
            Connection copy = EntryCloner.DeepCopy(this);
            // Runs on every copy, whatever EntryCloner carries, so that runtime values match the
            // source.
            copy.CopyRuntimeStateFrom(this);
            return copy;
        }

        private void CopyRuntimeStateFrom(Connection source)
        {
            // The copy points to the same parent but is not added to that parent's Children.
            // Images and Tag are shared references, while stats is cloned so the two entries don't
            // count into one object.
            Parent = source.Parent;
            groupMain = source.groupMain;
            DataSourceID = source.DataSourceID;
            IsPrivate = source.IsPrivate;
            IsDynamic = source.IsDynamic;
            IsQuickConnect = source.IsQuickConnect;
            QuickConnectValue = source.QuickConnectValue;
            IsExternalRepository = source.IsExternalRepository;
            PermissionChanged = source.PermissionChanged;
            ClearTextPassword = source.ClearTextPassword;
            OldPassword = source.OldPassword;
            Tag = source.Tag;
            Undocked = source.Undocked;
            LargeImage = source.LargeImage;
            SmallImage = source.SmallImage;
            EmbeddedDataInfo = source.EmbeddedDataInfo;
            if (source.stats != null)
            {
                stats = source.stats.Clone();
            }

            // Children are paired by position, up to the shorter array, on the rule that the copy
            // keeps the source's child order. This runs before Clone empties Children when sub
            // connections are not wanted.
            for (int i = 0; i < Children.Length && i < source.Children.Length; i++)
            {
                if (Children[i] != null && source.Children[i] != null)
                {
                    Children[i].IsPrivate = source.Children[i].IsPrivate;
                    Children[i].DataSourceID = source.Children[i].DataSourceID;
                }
            }
        }

        #endregion

        #region Sub connections

        public void AddChild(Connection child)
        {
            // Null, and the entry itself, are ignored so that an entry never becomes its own
            // child.
            if (child == null || child == this)
            {
                return;
            }

            // Children is replaced by a new array, not changed in place. An entry already present
            // is not appended again, but its Parent is still set.
            if (!Children.Contains(child))
            {
                Children = Children.Concat(new[] { child }).ToArray();
            }

            child.Parent = this;
        }

        public void RemoveChild(Connection child)
        {
            if (child == null)
            {
                return;
            }

            // Removes by reference and also by ID, so a copy with the same ID goes too; null
            // entries are dropped along the way. Parent is cleared only if it still points to this
            // entry.
            Children = Children.Where(c => c != null && c != child && c.ID != child.ID).ToArray();
            if (child.Parent == this)
            {
                child.Parent = null;
            }
        }

        #endregion

        #region Folders

        /// <summary>Sets the folder under which this instance is shown, without changing its folder list.</summary>
        public void ResetGroupMain(string groupMain)
        {
            // Only the main folder changes, so the entry can be shown under a different one of its
            // folders.
            this.groupMain = groupMain;
            nameFormatted = null;
        }

        /// <summary>Renames a folder (and its sub folders) in the folder list; true when something changed.</summary>
        public bool ReplaceGroup(string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(oldValue))
            {
                return false;
            }

            // Example with old "A\B" and new "X": "A\B" becomes "X" and "A\B\C" becomes "X\C".
            // "A\BC" stays the same, since the prefix must end at a backslash. Case is ignored.
            newValue = newValue ?? string.Empty;
            bool changed = false;
            string[] groups = Groups;
            for (int i = 0; i < groups.Length; i++)
            {
                string replaced = ReplaceGroupPath(groups[i], oldValue, newValue);
                if (!string.Equals(replaced, groups[i], StringComparison.Ordinal))
                {
                    groups[i] = replaced;
                    changed = true;
                }
            }

            // When no folder in the list matched, groupMain is not touched either.
            if (!changed)
            {
                return false;
            }

            // The main folder is renamed with the same rule so that it stays one of the renamed
            // folders.
            string main = groupMain == null ? null : ReplaceGroupPath(groupMain, oldValue, newValue);
            // Distinct removes folders that became duplicates, so "A;B" with A renamed to B is
            // stored as "B". Distinct compares case-sensitively.
            group = string.Join(";", groups.Distinct());
            groupMain = main;
            nameFormatted = null;
            return true;
        }

        /// <summary>The folder entries this entry inherits from, from the root to the closest.</summary>
        public Connection[] GetInheritedGroups(bool includeParent)
        {
            return Managers.GroupConnectionTypeManager.GetInheritedGroups(this, includeParent);
        }

        private static string ReplaceGroupPath(string path, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (string.Equals(path, oldValue, StringComparison.OrdinalIgnoreCase))
            {
                return newValue;
            }

            if (path.StartsWith(oldValue + "\\", StringComparison.OrdinalIgnoreCase))
            {
                return newValue + path.Substring(oldValue.Length);
            }

            return path;
        }

        #endregion

        #region Credentials, state and classification

        /// <summary>Removes every link to a credential and the credentials typed in the entry.</summary>
        public void ClearCredential()
        {
            // Sets fields to empty strings, not null, and covers the entry link, dynamic and
            // private vault search values, personal and PAM links, and the typed host user, domain
            // and password.
            CredentialConnectionID = string.Empty;
            CredentialConnectionGroup = string.Empty;
            CredentialConnectionSavedPath = string.Empty;
            CredentialDynamicValue = string.Empty;
            CredentialDynamicDescription = string.Empty;
            CredentialPrivateVaultSearchString = string.Empty;
            PersonalConnectionID = string.Empty;
            PamCredentialID = string.Empty;
            PamCredentialName = string.Empty;
            HostUserName = string.Empty;
            HostDomain = string.Empty;
            HostPassword = string.Empty;
        }

        /// <summary>Forgets the name shown in the favorites (it depends on the favorite folder).</summary>
        public void ClearFavoriteStatus()
        {
            nameFormatted = null;
        }

        public void ClearPasswordHistory()
        {
            // Both histories are replaced with empty arrays, not null.
            MetaInformation.PasswordHistory = new PasswordHistory[0];
            MetaInformation.SafePasswordHistory = new PasswordHistory[0];
        }

        public void ResetOverrideMode()
        {
            // Dropping the cache means the next override lookup starts fresh. The formatted name
            // is cleared with it.
            CachedOverrideMode = null;
            nameFormatted = null;
        }

        public bool IsCheckedOut(bool checkExpired)
        {
            return Managers.ConnectionStateManager.IsCheckedOut(this, checkExpired);
        }

        public bool IsContactType() => Managers.ConnectionDefinitionManager.IsContactType(this);

        public bool IsCredentialType(bool includeDataEntryCredential = false) => Managers.ConnectionDefinitionManager.IsCredentialType(this, includeDataEntryCredential);

        public bool IsDataEntryType(bool includeAll = false) => Managers.ConnectionDefinitionManager.IsDataEntryType(this, includeAll);

        public bool IsDocumentType() => Managers.ConnectionDefinitionManager.IsDocumentType(this);

        public bool IsGroupType(bool includeAll = false) => Managers.ConnectionDefinitionManager.IsGroupType(this, includeAll);

        public bool IsSessionType(bool includeAll = false) => Managers.ConnectionDefinitionManager.IsSessionType(this, includeAll);

        /// <summary>True when this RDP entry opens the remote application <paramref name="remoteAppName"/> (or, with no name, is not a remote application).</summary>
        public bool IsRemoteApp(string remoteAppName)
        {
            // Only RDPConfigured entries with RemoteApp set count as remote applications.
            bool isRemoteApp = ConnectionType == ConnectionType.RDPConfigured && RDP.RemoteApp;
            if (string.IsNullOrEmpty(remoteAppName))
            {
                // With no name the question is reversed: a plain RDP entry or any non-RDP entry
                // gives true.
                return !isRemoteApp;
            }

            return isRemoteApp && string.Equals(RDP.RemoteApplicationProgram, remoteAppName, StringComparison.OrdinalIgnoreCase);
        }

        public IsOnlineParameter ToIsOnlineParameter()
        {
            // The ping method is read from the global options each time this is called.
            return new IsOnlineParameter
            {
                Host = Host,
                Port = HostPort,
                Method = Managers.OptionManager.Options.PingConnectionMethod,
            };
        }

        /// <summary>Compares two folder entries by folder path, then by name (0: same folder).</summary>
        public int CompareTo(Connection other)
        {
            if (other == null)
            {
                // Null sorts before any entry.
                return 1;
            }

            int result = string.Compare(GroupMain, other.GroupMain, StringComparison.OrdinalIgnoreCase);
            if (result != 0)
            {
                return result;
            }

            // Two folder entries in the same main folder compare equal whatever their names. Any
            // other pair, including a folder against a non-folder, falls back to the name,
            // ignoring case.
            if (IsGroupConnectionType && other.IsGroupConnectionType)
            {
                return 0;
            }

            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Expiration

        [XmlIgnore, JsonIgnore]
        public bool IsExpired => metaInformation?.Expiration != null && metaInformation.Expiration.Value <= DateTime.Now;

        [XmlIgnore, JsonIgnore]
        public bool IsExpiredWarranty => metaInformation?.Warranty != null && metaInformation.Warranty.Value <= DateTime.Now;

        [XmlIgnore, JsonIgnore]
        public bool IsExpiredSoftwareRenewal => dataEntry?.SoftwareExpiration != null && dataEntry.SoftwareExpiration.Value <= DateTime.Now;

        /// <summary>Days left before the entry expires (-1 without expiration date).</summary>
        public int GetExpirationDays()
        {
            return DaysUntil(metaInformation?.Expiration);
        }

        /// <summary>True when the entry, its warranty, its software renewal or its passport has expired.</summary>
        public bool IsExpiredAny()
        {
            // Checks the entry, warranty, software renewal and passport dates.
            return ExpirationDates().Any(d => d.HasValue && d.Value <= DateTime.Now);
        }

        /// <summary>True when one of the dates of the entry expires within its notification delay.</summary>
        public bool IsExpiringAny()
        {
            var options = Managers.OptionManager.Options;
            // Each date is checked against its own notification delay from the options.
            return IsExpiring(metaInformation?.Expiration, options.NotificationExpiringDays)
                   || IsExpiring(metaInformation?.Warranty, options.NotificationExpiringWarrantyDays)
                   || IsExpiring(dataEntry?.SoftwareExpiration, options.NotificationExpiringSoftwareRenewalDays)
                   || IsExpiring(PassportExpiration, options.NotificationExpiringPassportDays);
        }

        /// <summary>
        /// DateTime.MinValue is treated as no passport date.
        /// </summary>
        private DateTime? PassportExpiration => dataEntry == null || dataEntry.PassportExpiration == DateTime.MinValue ? (DateTime?)null : dataEntry.PassportExpiration;

        private IEnumerable<DateTime?> ExpirationDates()
        {
            yield return metaInformation?.Expiration;
            yield return metaInformation?.Warranty;
            yield return dataEntry?.SoftwareExpiration;
            yield return PassportExpiration;
        }

        private static bool IsExpiring(DateTime? date, int days)
        {
            // No date, or a delay of zero or less, never counts as expiring.
            if (!date.HasValue || days <= 0)
            {
                return false;
            }

            int left = DaysUntil(date);
            // Example: a date 2.5 days ahead gives Ceiling(2.5) = 3. That is expiring with a delay
            // of 3 but not with 2. A date already past gives 0 or less, so it is not expiring.
            return left > 0 && left <= days;
        }

        private static int DaysUntil(DateTime? date)
        {
            // Rounds up to whole days, so 0.2 days ahead gives 1. An entry without a date gives
            // -1.
            return date.HasValue ? (int)Math.Ceiling((date.Value - DateTime.Now).TotalDays) : -1;
        }

        #endregion

        #region Life cycle

        /// <summary>Prepares an entry just loaded from a data source.</summary>
        public void Initialize()
        {
            Children = children;
            if (string.IsNullOrEmpty(ConnectionSubType))
            {
                // Null becomes empty, so later string checks on the sub type need no null test.
                ConnectionSubType = string.Empty;
            }

            if (ConnectionType == ConnectionType.RootConnection && Root == null)
            {
                // A root loaded without settings gets defaults, as CreateRoot gives.
                Root = new DataSourceSettings();
            }

            nameFormatted = null;
            CachedOverrideMode = null;
        }

        /// <summary>Drops the references to runtime objects (images are shared with the image cache, so they are not disposed).</summary>
        public void Dispose()
        {
            LargeImage = null;
            SmallImage = null;
            Tag = null;
            CachedOverrideMode = null;
        }

        #endregion

        #region Property access by name

        /// <summary>
        /// Sets a property from text. <paramref name="path"/> names the settings object (e.g. "DataEntry", empty for the
        /// entry itself); <paramref name="propertyName"/> may itself be a dotted path.
        /// </summary>
        public void SetPropertyDirect(string path, string propertyName, string value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("No property name.", nameof(propertyName));
            }

            // A trailing dot on path is trimmed, so path "A." with propertyName "B.C" gives
            // "A.B.C". Empty parts are dropped by the split.
            string fullPath = string.IsNullOrEmpty(path) ? propertyName : path.TrimEnd('.') + "." + propertyName;
            string[] parts = fullPath.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            object target = this;
            // Walks every part but the last. A null object along the way throws rather than being
            // created.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                PropertyInfo step = FindProperty(target.GetType(), parts[i]);
                target = step.GetValue(target, null) ?? throw new InvalidOperationException("The settings object " + parts[i] + " is not set.");
            }

            // The last part is the property that is set. Missing or read-only properties throw.
            PropertyInfo property = FindProperty(target.GetType(), parts[parts.Length - 1]);
            if (!property.CanWrite)
            {
                throw new InvalidOperationException("The property " + fullPath + " cannot be set.");
            }

            property.SetValue(target, ConvertFromText(value, property.PropertyType), null);
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            // Names are matched ignoring case. Two public properties that differ only by case
            // would make GetProperty throw AmbiguousMatchException.
            PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new MissingMemberException(type.Name, name);
            }

            return property;
        }

        private static object ConvertFromText(string value, Type type)
        {
            // Nullable types are converted as their underlying type.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (string.IsNullOrEmpty(value))
            {
                // Empty text gives "" for strings, which also turns null into "". A non-nullable
                // value type gets its default, such as 0 or false. A nullable or reference type
                // gets null.
                return target == typeof(string) ? (value ?? string.Empty) : (type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null);
            }

            if (target == typeof(string))
            {
                return value;
            }

            if (target.IsEnum)
            {
                // Enum names match ignoring case. Enum.Parse also accepts numeric text.
                return Enum.Parse(target, value, true);
            }

            if (target == typeof(Guid))
            {
                return Guid.Parse(value);
            }

            if (target == typeof(bool))
            {
                // After trimming and ignoring case, only "1", "yes" and "true" or "0", "no" and
                // "false" are accepted; anything else throws FormatException.
                switch (value.Trim().ToLowerInvariant())
                {
                    case "1":
                    case "yes":
                    case "true":
                        return true;
                    case "0":
                    case "no":
                    case "false":
                        return false;
                    default:
                        throw new FormatException("Not a boolean: " + value);
                }
            }

            TypeConverter converter = TypeDescriptor.GetConverter(target);
            if (converter.CanConvertFrom(typeof(string)))
            {
                // Uses the invariant culture, so "1.5" reads as one and a half whatever the user's
                // decimal separator.
                return converter.ConvertFromInvariantString(value);
            }

            // The last resort. It throws when the text cannot become the target type.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        #endregion

        public override string ToString()
        {
            return NameFormatted ?? string.Empty;
        }
    }
}
