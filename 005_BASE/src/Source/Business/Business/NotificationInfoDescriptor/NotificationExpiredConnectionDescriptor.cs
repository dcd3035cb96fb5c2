/*
 * Builds expiration notifications for entries in the shared connection cache, then for personal
 * connections. Each entry produces an Alert if expired or a Warning with remaining days if
 * expiring. Both loops apply the same checks and differ only in marking the source Local or
 * Personal. An entry counts as expired when either ConnectionStatusManager reports it or its own
 * IsExpired flag is set. View selects the entry by its ID.
 */
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredConnectionDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredConnectionDescriptor() : base("ExpiredConnection", null, null)
        {
        }

        public override NotificationInfo[] Refresh()
        {
            var result = new List<NotificationInfo>();

            foreach (var connection in ConnectionService.ConnectionsCache)
            {
                // Null entries in the cache are skipped.
                if (connection != null)
                {
                    NotificationInfo notification = null;

                    // Expired is tested first, so an entry that meets both tests yields only the
                    // Alert.
                    if (ConnectionStatusManager.IsExpired(connection) || connection.IsExpired)
                    {
                        notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageService.GetSmallImage(connection));
                    }
                    else if (ConnectionStatusManager.IsExpiring(connection))
                    {
                        notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageService.GetSmallImage(connection));
                        // Only the Warning carries a day count; the Alert keeps the -1 default.
                        notification.Days = ConnectionStatusManager.GetExpirationDays(connection);
                    }

                    if (notification != null)
                    {
                        notification.Date = connection.MetaInformation.Expiration;
                        // Assigning Connection also fills Group from the entry's GroupMain.
                        notification.Connection = connection;
                        notification.SourceDestination = ConnectionDataSourceDestination.Local;
                        notification.SourceName = connection.NameFormatted;
                        result.Add(notification);
                    }
                }
            }
            

            // Personal entries go through the same classification and are tagged Personal instead
            // of Local.
            foreach (var connection in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (ConnectionStatusManager.IsExpired(connection) || connection.IsExpired)
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageService.GetSmallImage(connection));
                }
                else if (ConnectionStatusManager.IsExpiring(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageService.GetSmallImage(connection));
                    notification.Days = ConnectionStatusManager.GetExpirationDays(connection);
                }

                if (notification != null)
                {
                    notification.Date = connection.MetaInformation.Expiration;
                    notification.Connection = connection;
                    notification.SourceDestination = ConnectionDataSourceDestination.Personal;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }

            // Produces an empty array, not null, when no entry matches.
            return result.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            // Every notification added by Refresh has Connection set, so the entry can be selected
            // by ID.
            ActionService.SelectConnection(notification.Connection.ID.ToString());
            return true;
        }
    }
}
