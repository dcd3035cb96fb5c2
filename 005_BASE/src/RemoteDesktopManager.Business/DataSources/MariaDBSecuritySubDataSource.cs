/*
 * Reuses the MySQL security settings for MariaDB, except that the offline password validation
 * warning text is empty.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class MariaDBSecuritySubDataSource : MySQLSecuritySubDataSource
    {
        public override string OfflinePasswordValidationWarning
        {
            get
            {
                return string.Empty;
            }
        }


    }
}
