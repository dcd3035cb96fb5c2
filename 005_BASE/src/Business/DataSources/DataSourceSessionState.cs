using System;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the user typed to log into a data source during this run (used by the DATA_SOURCE_* variables).
    /// Kept in memory only.
    /// </summary>
    public class DataSourceSessionState
    {
        public DataSourceSessionState(string dataSourceId)
        {
            DataSourceId = dataSourceId;
        }

        public string DataSourceId { get; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public SecureString Password { get; set; }
    }

    /// <summary>Credentials given for a data source on a PowerShell command line, kept for the run.</summary>
    public class DataSourcePowerShellCredentials
    {
        public DataSourcePowerShellCredentials(string dataSourceId, string userName, string password)
        {
            DataSourceId = dataSourceId;
            UserName = userName;
            Password = password;
        }

        public string DataSourceId { get; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
