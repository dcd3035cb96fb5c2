using System.Resources;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Properties
{
    // Application messages; the callers name the class (an alias in DataSourcePermissionsWindow) but use no text of it yet.
    public static class AppMessages
    {
        public static ResourceManager ResourceManager { get; } = new PropertyResourceManager(typeof(AppMessages));
    }
}
