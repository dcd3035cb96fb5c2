/*
 * Flags credit card data entries by their card expiration date. GetExpirationDays counts the days
 * left, rounded up, but only for DataEntry connections that hold a Card entry and a date.
 * IsExpired and IsExpiring classify that count with a fixed 90-day window. Refresh walks the
 * shared cache, then the personal connections, adding an Alert for expired cards and a Warning
 * with days for expiring ones.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredCreditCardDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredCreditCardDescriptor() : base("ExpiredCreditCard", null, null)
        {
        }

        /// <summary>
        /// Math.Ceiling rounds toward the later day. An expiry 36 hours ahead gives 1.5, so 2. One
        /// 12 hours past gives -0.5, so 0, which falls in neither the expired nor the expiring
        /// range. Returns null when the entry is not a card data entry or has no date.
        /// </summary>
        public static int? GetExpirationDays(Connection connection)
        {
            if (connection != null && connection.ConnectionType == ConnectionType.DataEntry && connection.DataEntry.Find(DataEntryConnectionType.Card, string.Empty) != null)
            {
                if (connection.DataEntry.CreditCardExpirationDate != null)
                {
                    return (int)Math.Ceiling((connection.DataEntry.CreditCardExpirationDate.Value - DateTime.Now).TotalDays);
                }
            }

            return null;
        }

        public static bool IsExpired(Connection connection)
        {
            // GetExpirationDays also checks the connection type, so a non-card entry yields null
            // days and is not expired.
            if (connection != null && connection.DataEntry.CreditCardExpirationDate != null)
            {
                var days = GetExpirationDays(connection);

                // Only a negative count is expired, meaning a full day or more has passed.
                if (days != null && days < 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection != null && connection.DataEntry.CreditCardExpirationDate != null)
            {
                var days = GetExpirationDays(connection);

                // The 1 to 90 day window is fixed here rather than read from OptionService.
                if (days != null && days > 0 && days <= 90)
                {
                    return true;
                }
            }

            return false;
        }

        public override NotificationInfo[] Refresh()
        {
            var result = new List<NotificationInfo>();

            // IsExpired and IsExpiring return false for a null entry, so a null produces no
            // notification and NameFormatted is never read on it.
            foreach (var connection in ConnectionService.ConnectionsCache)
            {
                NotificationInfo notification = null;

                // Expired is tested before expiring, giving one notification per card at most.
                if (IsExpired(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntryCreditCardSmall);
                    // IsExpiring already guaranteed a non-null count, so the ?? 0 only satisfies
                    // the nullable type.
                    notification.Days = GetExpirationDays(connection) ?? 0;
                }

                if (notification != null)
                {       
                    notification.Connection = connection;
                    notification.SourceDestination = ConnectionDataSourceDestination.Local;
                    notification.SourceName = connection.NameFormatted;
                    result.Add(notification);
                }
            }

            // Personal entries get the same checks and are tagged Personal.
            foreach (var connection in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (IsExpired(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(connection))
                {
                    notification = CreateNotificationInfo(Properties.MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntryCreditCardSmall);
                    notification.Days = GetExpirationDays(connection) ?? 0;
                }

                if (notification != null)
                {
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
            // Connection is set on every notification Refresh produces, so selection by ID has a
            // target.
            ActionService.SelectConnection(notification.Connection.ID.ToString());
           
            return true;
        }
    }
}
