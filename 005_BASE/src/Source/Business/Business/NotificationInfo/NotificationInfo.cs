/*
 * Holds one notification built by a descriptor: its text, level, type, icon, optional date and day
 * count, and the entry it came from. Setting Connection keeps Group in step with that entry's
 * GroupMain. LevelText and NotificationTypeText look up the localized enum text on every read.
 */
using System;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationInfo
    {
        private Connection connection;

        public NotificationInfo()
        {
            // -1 marks "no day count". Descriptors overwrite it only where a remaining-day figure
            // applies, such as the trial or an expiring item.
            Days = -1;
        }

        public Connection Connection
        {
            get => connection;
            set
            {
                connection = value;
                // A null connection clears Group to empty, so no stale group is left over from a
                // previous connection.
                if (value == null)
                {
                    Group = string.Empty;
                    return;
                }

                Group = value.GroupMain;
            }
        }
        public DateTime? Date { get; set; }
        public int Days { get; set; }
        public string DescriptorID { get; set; }
        public string Details { get; set; }
        public string Group { get; set; }
        public NotificationInfoLevel Level { get; set; }
        public NotificationInfoType NotificationType { get; set; }

        public string LevelText
        {
            get
            {
                return LocalizationService.GetEnumText(Level);
            }
        }

        public string LicenseID { get; set; }
        
        public string NotificationTypeText
        {
            get
            {
                return LocalizationService.GetEnumText(NotificationType);
            }
        }

        public IImage SmallImage { get; set; }
        public ConnectionDataSourceDestination SourceDestination { get; set; }
        public string SourceName { get; set; }
        public string Text { get; set; }
        public string TodoID { get; set; }
    }
}
