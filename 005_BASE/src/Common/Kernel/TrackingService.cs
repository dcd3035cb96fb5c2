/*
 * Opens a URL through the registered ITrackingService, which is resolved on each call. The two
 * overloads differ only in whether a campaign string is passed along.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ITrackingService (see ServiceContainer).
    public static class TrackingService
    {
        public static ITrackingService Instance => ServiceContainer.Resolve<ITrackingService>();

        public static void OpenUrl(string url) => Instance.OpenUrl(url);

        public static void OpenUrl(string url, string campaign) => Instance.OpenUrl(url, campaign);
    }
}
