/*
 * Turns off saving of failed commands for the lifetime of a using block. This applies only when
 * the current data source is a database connection data source that has a security object.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;

    using Daldevel.RemoteDesktopManager.Business.DataSources;

    public class UserSaveFailedCommandsDisabler : IDisposable
    {
        private readonly IDatabaseConnectionDataSource dataSource;

        public UserSaveFailedCommandsDisabler()
        {
            this.dataSource = Kernel.DataSourceService.DataSource as IDatabaseConnectionDataSource;
            if (this.dataSource?.Security != null)
            {
                this.dataSource.Security.DisableSaveFailedCommands = true;
            }
        }

        public void Dispose()
        {
            // Dispose sets the flag to false rather than to its earlier value, and nested
            // instances are not counted, so the first Dispose re-enables saving.
            if (this.dataSource?.Security != null)
            {
                this.dataSource.Security.DisableSaveFailedCommands = false;
            }
        }
    }
}
