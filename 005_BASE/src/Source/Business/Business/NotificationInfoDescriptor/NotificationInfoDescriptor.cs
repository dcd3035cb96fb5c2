/*
 * Base for notification sources. It holds the descriptor's ID and images and defines the default
 * behaviour that subclasses override. The default Refresh yields no notifications, and the default
 * View selects the linked connection when one exists. CreateNotificationInfo is the shared
 * factory: it stamps each new notification with this descriptor's ID and substitutes a generic
 * icon when none is given.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationInfoDescriptor
    {
        public NotificationInfoDescriptor(string descriptorID, IImage smallImage, IImage largeImage)
        {
            ID = descriptorID;
            SmallImage = smallImage;
            LargeImage = largeImage;
        }

        /// <summary>
        /// Defaults to false; a subclass returns true to let the user dismiss its notifications.
        /// </summary>
        public virtual bool CanIgnore
        {
            get
            {
                return false;
            }
        }

        public string ID { get; private set; }
        public IImage LargeImage { get; private set; }
        public IImage SmallImage { get; private set; }

        public virtual NotificationInfo[] Refresh()
        {
            return new NotificationInfo[0];
        }

        public virtual bool View(NotificationInfo notification)
        {
            // Returns false when there is no notification or no linked connection, so nothing is
            // selected.
            if (notification?.Connection != null)
            {
                ActionService.SelectConnection(notification.Connection.ID.ToString());
                return true;
            }

            return false;
        }

        protected NotificationInfo CreateNotificationInfo(string text, NotificationInfoType notificationType, NotificationInfoLevel level, IImage image)
        {
            var result = new NotificationInfo();
            // DescriptorID ties each notification back to the descriptor that made it.
            result.DescriptorID = ID;
            result.Text = text;
            result.NotificationType = notificationType;
            result.Level = level;
            // A null image falls back to the generic notification icon, so every notification has
            // a SmallImage.
            if (image == null)
            {
                result.SmallImage = ImageResources.RibbonNotificationSmall;
            }
            else
            {
                result.SmallImage = image;
            }

            return result;
        }
    }
}
