/*
 * Shows a status tooltip with a title, message and IImage by forwarding to the registered
 * IUserNotificationService. The service is resolved again on every call, and nothing is kept in
 * this class.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core.Graphics;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IUserNotificationService (see ServiceContainer).
    public static class UserNotificationService
    {
        public static IUserNotificationService Instance => ServiceContainer.Resolve<IUserNotificationService>();

        public static void ShowStatusToolTip(string title, string message, IImage image) => Instance.ShowStatusToolTip(title, message, image);
    }
}
