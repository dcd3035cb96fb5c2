/*
 * Raises one ignorable notification while the product is in trial, showing the remaining trial
 * days, and opens version registration when viewed.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationTrialDescriptor : NotificationInfoDescriptor
    {
        public NotificationTrialDescriptor() : base("Trial", null, null)
        {
        }

        public override bool CanIgnore
        {
            get
            {
                return true;
            }
        }

        public override NotificationInfo[] Refresh()
        {
            // Returns null rather than an empty array when no trial is active.
            if (!RegistrationService.IsTrial)
            {
                return null;
            }

            var result = CreateNotificationInfo(MsgResources.NotiticationUsingTrialVersion, NotificationInfoType.Expiration, NotificationInfoLevel.Notification, ApplicationService.Descriptor.ApplicationSmall);
            // Replaces the -1 default from NotificationInfo with the remaining trial day count.
            result.Days = RegistrationService.TrialRemainingDays;
            return new[] { result };
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.RegisterVersion();
            return true;
        }
    }
}
