/*
 * Chooses destination screens through the registered IScreenHelperService, either for a given
 * DisplayMonitor or the main one, and returns IScreen objects.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IScreenHelperService (see ServiceContainer).
    public static class ScreenHelperService
    {
        public static IScreenHelperService Instance => ServiceContainer.Resolve<IScreenHelperService>();

        public static IScreen GetDestinationScreen(DisplayMonitor displayMonitor) => Instance.GetDestinationScreen(displayMonitor);

        public static IScreen GetMainDestinationScreen() => Instance.GetMainDestinationScreen();
    }
}
