/*
 * Marks a scope in which resilient SQL Server connection handling is turned off. Construction
 * raises a shared static counter and Dispose lowers it, so nested using blocks stack.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;

    using Daldevel.RemoteDesktopManager.Business.DataSources;

    public class ResilientDatabaseConnectionHandlingDisabler : IDisposable
    {
        public ResilientDatabaseConnectionHandlingDisabler()
        {
            SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling++;
        }

        public void Dispose()
        {
            SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling--;
            // Floored at zero, so extra Dispose calls cannot leave the count negative.
            if (SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling < 0)
            {
                SQLServerConnectionDataSource.DisableResilientDatabaseConnectionHandling = 0;
            }
        }
    }
}
