using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A step of the data migration (see <see cref="Managers.MigrationConnectionManager"/>): the data version of a data source is
    /// the index of the last step applied. The first step (this class itself) is version 0 and changes nothing.
    /// </summary>
    public class MigrateConnectionAction
    {
        /// <summary>Migrates one entry; true when it changed.</summary>
        public virtual bool Migrate(Connection connection)
        {
            return false;
        }

        /// <summary>Migrates every entry; true when one changed.</summary>
        public bool Migrate(Connection[] connections)
        {
            bool hasChanged = false;
            foreach (Connection connection in connections ?? new Connection[0])
            {
                if (connection != null && Migrate(connection))
                {
                    hasChanged = true;
                }
            }

            return hasChanged;
        }
    }

    /// <summary>Folder paths written with '/' or a trailing separator, and missing sub types, from older versions.</summary>
    public class MigrateLegacyConnectionAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            bool hasChanged = false;
            string group = connection.Group ?? string.Empty;
            string normalized = group.Replace('/', '\\').Trim('\\');
            if (normalized != group)
            {
                connection.Group = normalized;
                hasChanged = true;
            }

            if (connection.ConnectionSubType == null)
            {
                connection.ConnectionSubType = string.Empty;
                hasChanged = true;
            }

            return hasChanged;
        }
    }

    /// <summary>Secure notes of the standard kind whose text is RTF become RTF secure notes.</summary>
    public class MigrateRtfSecureNoteAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry || !HasType(connection, DataEntryConnectionType.SecureNote))
            {
                return false;
            }

            DataEntryConnection dataEntry = connection.DataEntry;
            if (dataEntry.SecureNoteType == SecureNoteType.Standard && (dataEntry.SecureNoteRtf ?? string.Empty).TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                dataEntry.SecureNoteType = SecureNoteType.RTF;
                return true;
            }

            return false;
        }

        internal static bool HasType(Connection connection, DataEntryConnectionType type)
        {
            return connection.DataEntry.ConnectionTypeInfos.Any(t => t.DataEntryConnectionType == type);
        }
    }

    /// <summary>Wallet entries become the kind their wallet type names (driver's licence, membership, social security number).</summary>
    public class MigrateWalletAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry || !MigrateRtfSecureNoteAction.HasType(connection, DataEntryConnectionType.Wallet))
            {
                return false;
            }

            DataEntryConnection dataEntry = connection.DataEntry;
            DataEntryConnectionType target;
            switch (dataEntry.WalletType)
            {
                case DataEntryWalletType.Membership:
                    target = DataEntryConnectionType.Membership;
                    break;
                case DataEntryWalletType.SocialSecurityInsurance:
                    target = DataEntryConnectionType.SocialSecurityNumber;
                    break;
                default:
                    target = DataEntryConnectionType.DriverLicense;
                    break;
            }

            dataEntry.ConnectionTypeInfos = dataEntry.ConnectionTypeInfos
                .Select(t => t.DataEntryConnectionType == DataEntryConnectionType.Wallet ? new DataEntryConnectionTypeInfo(target, t.SubConnectionType) : t)
                .ToArray();
            return true;
        }
    }

    /// <summary>Alarm entries: empty alarm lines (no employee, code or note) left by older versions are removed.</summary>
    public class MigrateAlarmAndCustomAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry || !MigrateRtfSecureNoteAction.HasType(connection, DataEntryConnectionType.Alarm))
            {
                return false;
            }

            DataEntryAlarmValue[] alarms = connection.DataEntry.Alarms ?? new DataEntryAlarmValue[0];
            DataEntryAlarmValue[] kept = alarms.Where(a => a != null && !(string.IsNullOrEmpty(a.Employee) && string.IsNullOrEmpty(a.EmployeeCode)
                && string.IsNullOrEmpty(a.AlarmCode) && string.IsNullOrEmpty(a.Note))).ToArray();
            if (kept.Length == alarms.Length && connection.DataEntry.Alarms != null)
            {
                return false;
            }

            connection.DataEntry.Alarms = kept;
            return true;
        }
    }
}
