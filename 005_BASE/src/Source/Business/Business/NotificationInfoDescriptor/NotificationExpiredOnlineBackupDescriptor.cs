/*
 * Produces a single Alert when online backup is supported and its subscription has expired, and
 * otherwise an empty array. Viewing the notification opens the backup subscription screen.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredOnlineBackupDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredOnlineBackupDescriptor() : base("ExpiredOnlineBackup", null, null)
        {
        }

        public override NotificationInfo[] Refresh()
        {
            // The support check comes first, so no alert is raised where online backup is
            // unavailable.
            if (BackupService.IsSupported && BackupService.IsExpired)
            {
                return new[]
                {
                    CreateNotificationInfo(Properties.MsgResources.NotiticationExpiredOnlineBackup, NotificationInfoType.Expiration, NotificationInfoLevel.Alert, ImageResources.RibbonRDMOBackupSmall)
                };
            }

            // An empty array, not null, means nothing to show.
            return new NotificationInfo[0];
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.ViewBackupSubscription();
            return true;
        }
    }
}
