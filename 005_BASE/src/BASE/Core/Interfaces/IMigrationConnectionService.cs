/*
 * Exposes the available MigrateConnectionAction entries as a read-only array.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IMigrationConnectionService : IService
    {
        MigrateConnectionAction[] Actions
        {
            get;
        }
    }
}
