/*
 * Finds the target IScreen for a DisplayMonitor or the main screen, and moves a window to a
 * DisplayMonitor.
 */
using Core;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IScreenHelperService : IService
    {
		IScreen GetDestinationScreen(DisplayMonitor displayMonitor);
		IScreen GetMainDestinationScreen();
		void MoveToDisplayMonitor(IWindow window, DisplayMonitor displayMonitor);
    }
}
