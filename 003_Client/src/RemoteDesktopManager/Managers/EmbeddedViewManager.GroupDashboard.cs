using Client.Views.Embedded;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class EmbeddedViewManager
    {
        // The dashboard tab is the current one and shows a folder's details.
        public static bool IsGroupDashboardShown => TabContainer?.CurrentPageWidget is EmbeddedDashboardView dashboard && dashboard.IsGroupViewActive;
    }
}
