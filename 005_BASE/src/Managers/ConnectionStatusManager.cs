using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The statuses an entry can be given (<see cref="Connection.Status"/> holds the status id) and what each does:
    /// a disabled entry cannot be opened, a locked one only by whoever locked it (or an administrator), a warning asks
    /// first; any other status only shows its message. Expiration comes from the entry's expiration date.
    /// </summary>
    public static class ConnectionStatusManager
    {
        public const string ClearStatusID = "{B299F468-BC24-43cb-9417-4FEDFC813E7C}";
        public const string DisabledStatusID = "Disabled";
        public const string ExpiredStatusID = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
        public const string LockedStatusID = "Locked";
        public const string WarningStatusID = "Warning";

        private static readonly ConnectionStatusDescriptor[] descriptors =
        {
            new ConnectionStatusDescriptor { ID = ClearStatusID, Name = "Clear status", Behavior = ConnectionStatusBehavior.Normal },
            new ConnectionStatusDescriptor { ID = DisabledStatusID, Name = "Disabled", Behavior = ConnectionStatusBehavior.Disabled },
            new ConnectionStatusDescriptor { ID = ExpiredStatusID, Name = "Expired", Behavior = ConnectionStatusBehavior.Disabled },
            new ConnectionStatusDescriptor { ID = LockedStatusID, Name = "Locked", Behavior = ConnectionStatusBehavior.Locked },
            new ConnectionStatusDescriptor { ID = WarningStatusID, Name = "Warning", Behavior = ConnectionStatusBehavior.Warning },
        };

        public static ConnectionStatusDescriptor[] Descriptors => descriptors.ToArray();

        public static ConnectionStatusDescriptor Find(string status)
        {
            return string.IsNullOrEmpty(status) ? null : descriptors.FirstOrDefault(d => string.Equals(d.ID, status, StringComparison.OrdinalIgnoreCase));
        }

        public static ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection)
        {
            return Find(connection?.Status)?.Behavior ?? ConnectionStatusBehavior.Normal;
        }

        /// <summary>The message proposed when the status is given: the status's own name.</summary>
        public static string GetConnectionStatusDefaultMessage(string statusID)
        {
            return Find(statusID)?.Name ?? string.Empty;
        }

        /// <summary>The name of a status id (the id itself for a status of the data source's own).</summary>
        public static string GetConnectionStatusText(string status)
        {
            return Find(status)?.Name ?? status ?? string.Empty;
        }

        /// <summary>Days left before the entry expires; -1 without expiration date.</summary>
        public static int GetExpirationDays(Connection connection)
        {
            return connection == null ? -1 : connection.GetExpirationDays();
        }

        /// <summary>Whether the entry's status has no behavior of its own (no status, or one that only shows its message).</summary>
        public static bool IsDefault(Connection connection)
        {
            return connection == null || IsDefault(connection.Status);
        }

        public static bool IsDefault(string status)
        {
            var descriptor = Find(status);
            return descriptor == null || descriptor.Behavior == ConnectionStatusBehavior.Normal;
        }

        public static bool IsDisabled(Connection connection)
        {
            return connection != null && !string.Equals(connection.Status, ExpiredStatusID, StringComparison.OrdinalIgnoreCase)
                && GetConnectionStatusBehavior(connection) == ConnectionStatusBehavior.Disabled;
        }

        /// <summary>Whether the entry has the expired status or its expiration date has passed.</summary>
        public static bool IsExpired(Connection connection)
        {
            return connection != null && (string.Equals(connection.Status, ExpiredStatusID, StringComparison.OrdinalIgnoreCase) || connection.IsExpired);
        }

        /// <summary>Whether the entry expires within the days the options warn about.</summary>
        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || IsExpired(connection))
            {
                return false;
            }

            int days = connection.GetExpirationDays();
            return days >= 0 && days <= OptionService.Instance.NotificationExpiringDays;
        }

        public static bool IsLocked(Connection connection)
        {
            return GetConnectionStatusBehavior(connection) == ConnectionStatusBehavior.Locked;
        }

        /// <summary>Whether the entry is locked for <paramref name="userName"/>: locked by someone else, and the user is not an administrator.</summary>
        public static bool IsLocked(Connection connection, string userName, bool isAdministrator)
        {
            return IsLocked(connection) && !isAdministrator
                && !string.Equals(connection.StatusLockedBy, userName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsWarning(Connection connection)
        {
            return GetConnectionStatusBehavior(connection) == ConnectionStatusBehavior.Warning;
        }
    }
}
