using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public partial class MySQLSecuritySubDataSource
    {
        // The account as information_schema names grantees: 'user'@'host'.
        private const string CurrentGrantee = "CONCAT('''', SUBSTRING_INDEX(CURRENT_USER(), '@', 1), '''@''', SUBSTRING_INDEX(CURRENT_USER(), '@', -1), '''')";

        /// <summary>The account holds the SUPER privilege on the server.</summary>
        public override bool IsSystemAdministrator =>
            CountPrivileges("SELECT COUNT(*) FROM information_schema.USER_PRIVILEGES WHERE PRIVILEGE_TYPE = 'SUPER' AND GRANTEE = " + CurrentGrantee) > 0;

        /// <summary>The account may create, alter and drop in the data source's database (granted on it or on every database).</summary>
        public override bool IsDatabaseAdministrator =>
            IsSystemAdministrator
            || CountPrivileges("SELECT COUNT(DISTINCT PRIVILEGE_TYPE) FROM information_schema.SCHEMA_PRIVILEGES WHERE PRIVILEGE_TYPE IN ('CREATE', 'ALTER', 'DROP') AND TABLE_SCHEMA = DATABASE() AND GRANTEE = " + CurrentGrantee) == 3
            || CountPrivileges("SELECT COUNT(DISTINCT PRIVILEGE_TYPE) FROM information_schema.USER_PRIVILEGES WHERE PRIVILEGE_TYPE IN ('CREATE', 'ALTER', 'DROP') AND GRANTEE = " + CurrentGrantee) == 3;

        /// <summary>
        /// Every privilege check goes through here. A missing data source or a failing query counts
        /// as zero privileges, so the checks above answer false instead of throwing.
        /// </summary>
        private long CountPrivileges(string sql)
        {
            // With no data source there is no signed-in account to ask about.
            if (DataSource == null)
            {
                return 0;
            }

            try
            {
                // MySQL's COUNT returns a BIGINT, which is why the scalar is read as a long.
                return DataSource.ExecuteScalar<long>(sql);
            }
            catch (Exception ex)
            {
                // A failure is only logged at debug level and then read as "no privilege".
                LogManager.LogDebug(ex, false, false);
                return 0;
            }
        }
    }
}
