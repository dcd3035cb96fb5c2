/*
 * Flags entries whose hardware warranty date has passed or falls within a user-set number of days.
 * Refresh scans the shared cache, then the personal connections, adding an Alert for expired
 * warranties and a Warning with the day count for expiring ones. Results are tagged Local or
 * Personal. The expired state comes from the entry's IsExpiredWarranty property. The expiring
 * state and the day count come from GetExpirationDays, measured against OptionService's
 * NotificationExpiringWarrantyDays.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredWarrantyDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredWarrantyDescriptor():base("ExpiredWarranty", null, null)
        {
        }

        public static int GetExpirationDays(Connection connection)
        {
            // Days left are rounded up with Math.Ceiling. Returns -1 when there is no connection
            // or no warranty date.
            if (connection != null && connection.MetaInformation.Warranty != null)
                return (int)Math.Ceiling((connection.MetaInformation.Warranty.Value - DateTime.Now).TotalDays);
            return -1;
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection != null && connection.MetaInformation.Warranty != null)
            {
                // A setting of zero or less disables warranty warnings.
                if (OptionService.Options.NotificationExpiringWarrantyDays <= 0)
                {
                    return false;
                }

                var days = GetExpirationDays(connection);
                // With the setting at 60, a warranty ending in 59.4 days counts as 60 and warns.
                // One ending in 60.2 days counts as 61 and does not.
                return days > 0 && days <= OptionService.Options.NotificationExpiringWarrantyDays;
            }

            return false;
        }

        public override NotificationInfo[] Refresh()
        {
            var result = new List<NotificationInfo>();

            // Both collections and each entry are null-checked, so a missing list or a null entry
            // is skipped rather than read.
            if (ConnectionService.ConnectionsCache != null)
            {
                foreach (var connection in ConnectionService.ConnectionsCache)
                {
                    if (connection != null)
                    {
                        NotificationInfo notification = null;

                        // Expired is tested first, so an entry yields at most one notification.
                        if (connection.IsExpiredWarranty)
                        {
                            notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.SectionHardwareSmall);
                        }
                        else if (IsExpiring(connection))
                        {
                            notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.SectionHardwareSmall);
                            // Only the Warning carries the day count.
                            notification.Days = GetExpirationDays(connection);
                        }

                        if (notification != null)
                        {
                            // The warranty end date becomes the notification date.
                            notification.Date = connection.MetaInformation.Warranty;
                            notification.Connection = connection;
                            notification.SourceDestination = ConnectionDataSourceDestination.Local;
                            notification.SourceName = connection.NameFormatted;
                            result.Add(notification);
                        }
                    }
                }
            }

            // Personal entries follow the same checks and are tagged Personal.
            if (PrivateConnectionService.Connections != null)
            {
                foreach (var connection in PrivateConnectionService.Connections)
                {
                    if (connection != null)
                    {
                        NotificationInfo notification = null;

                        if (connection.IsExpiredWarranty)
                        {
                            notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.SectionHardwareSmall);
                        }
                        else if (IsExpiring(connection))
                        {
                            notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.SectionHardwareSmall);
                            notification.Days = GetExpirationDays(connection);
                        }

                        if (notification != null)
                        {
                            notification.Date = connection.MetaInformation.Warranty;
                            notification.Connection = connection;
                            notification.SourceDestination = ConnectionDataSourceDestination.Personal;
                            notification.SourceName = connection.NameFormatted;
                            result.Add(notification);
                        }
                    }
                }
            }

            // Produces an empty array when neither collection yields a match.
            return result.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            // Connection is set on every notification built by Refresh, so View can select the
            // entry by ID.
            ActionService.SelectConnection(notification.Connection.ID.ToString());
            return true;
        }
    }
}
