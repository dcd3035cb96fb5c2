/*
 * Exposes the MigrateConnectionAction array of the registered IMigrationConnectionService. The
 * getter hands back the implementation's array with no copy made here.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IMigrationConnectionService (see ServiceContainer).
    public static class MigrationConnectionService
    {
        public static IMigrationConnectionService Instance => ServiceContainer.Resolve<IMigrationConnectionService>();

        public static MigrateConnectionAction[] Actions
        {
            get => Instance.Actions;
        }
    }
}
