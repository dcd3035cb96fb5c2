/*
 * Extends IMainForm with a Gdk Window getter and parameterless operations for layout, tree state
 * and navigation.
 */
using Daldevel.RemoteDesktopManager.Forms;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ILinuxMainForm : IMainForm
    {
        Window GetMainWindow();
        void ReinitializeWindow();
        void SaveLayout();
        void SaveTreeState();
        void ToggleNavigation();
    }
}
