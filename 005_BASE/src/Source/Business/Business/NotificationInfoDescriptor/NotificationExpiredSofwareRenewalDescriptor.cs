/*
 * Flags data entries whose software renewal date has passed or falls within a user-set number of
 * days. The expired state comes from the entry's IsExpiredSoftwareRenewal property. The expiring
 * state and the day count come from GetExpirationDays, measured against OptionService's
 * NotificationExpiringSoftwareRenewalDays. Refresh scans the shared cache, then the personal
 * connections, tagging results Local or Personal.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredSofwareRenewalDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredSofwareRenewalDescriptor() : base("ExpiredSofwareRenewal", null, null)
        {
        }

        /// <summary>
        /// Rounds the remaining days up with Math.Ceiling and returns -1 when there is no
        /// connection or no renewal date.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection != null && connection.DataEntry.SoftwareExpiration != null)
                return (int) Math.Ceiling((connection.DataEntry.SoftwareExpiration.Value - DateTime.Now).TotalDays);
            return -1;
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection != null && connection.DataEntry.SoftwareExpiration != null)
            {
                // A setting of zero or less turns expiring warnings off entirely.
                if (OptionService.Options.NotificationExpiringSoftwareRenewalDays <= 0)
                {
                    return false;
                }

                var days = GetExpirationDays(connection);
                // With the setting at 30, a date 29.2 days away counts as 30 and warns. A date
                // 30.1 days away counts as 31 and does not. Zero or negative counts never warn.
                return days > 0 && days <= OptionService.Options.NotificationExpiringSoftwareRenewalDays;
            }

            return false;
        }

        public override NotificationInfo[] Refresh()
        {
            var result = new List<NotificationInfo>();

            foreach (var connection in ConnectionService.ConnectionsCache)
            {
                NotificationInfo notification = null;

                // Expired is tested first, so an entry is never reported as both expired and
                // expiring.
                if (connection.IsExpiredSoftwareRenewal)
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredRenewal, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringSoftware, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntrySerialSmall);
                    // Only the Warning stores the day count; the Alert keeps -1.
                    notification.Days = GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    // The renewal date itself is shown as the notification date.
                    notification.Date = connection.DataEntry.SoftwareExpiration;
                    notification.Connection = connection;
                    notification.SourceDestination = ConnectionDataSourceDestination.Local;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }

            // Personal entries get identical handling and are tagged Personal.
            foreach (var connection in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (connection.IsExpiredSoftwareRenewal)
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredRenewal, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringSoftware, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntrySerialSmall);
                    notification.Days = GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    notification.Date = connection.DataEntry.SoftwareExpiration;
                    notification.Connection = connection;
                    notification.SourceDestination = ConnectionDataSourceDestination.Personal;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }



            return result.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            // Every notification from Refresh has Connection set, so View can select the entry by
            // ID.
            ActionService.SelectConnection(notification.Connection.ID.ToString());
            return true;
        }
    }
}
