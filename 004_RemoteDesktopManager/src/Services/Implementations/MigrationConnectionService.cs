using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The migrations applied to entries of older versions (see <see cref="MigrationConnectionManager"/>).</summary>
    public class MigrationConnectionService : IMigrationConnectionService
    {
        public string ServiceName => nameof(MigrationConnectionService);

        public MigrateConnectionAction[] Actions => MigrationConnectionManager.Actions;
    }
}
