/*
 * Answers the security questions for a MySQL data source from its parent's settings. The signed-in
 * name is the database account. The connection counts as secured only when the parent's connection
 * string asks for a required or verified TLS mode.
 */
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Security of a MySQL/MariaDB data source: the database account is the user; users and roles of the
    /// program are not kept in the schema.
    /// </summary>
    public partial class MySQLSecuritySubDataSource : SecuritySubDataSource
    {
        public override string ConnectionProtocol => IsConnectionSecured ? "TLS" : "TCP";

        public override string CurrentLoggedUserName
        {
            get
            {
                // Falls back to the base name when the parent is not a MySQL data source or has no
                // user.
                string user = DataSource?.User;
                return string.IsNullOrEmpty(user) ? base.CurrentLoggedUserName : user;
            }
        }

        public override bool IsConnectionSecured
        {
            get
            {
                if (DataSource == null)
                {
                    return false;
                }

                // Preferred, the mode the parent's builder sets, counts as not secured.
                var builder = new MySqlConnectionStringBuilder(DataSource.MySqlConnectionString);
                return builder.SslMode == MySqlSslMode.Required || builder.SslMode == MySqlSslMode.VerifyCA || builder.SslMode == MySqlSslMode.VerifyFull;
            }
        }

        public override string OfflinePasswordValidationWarning =>
            "The offline password of a MySQL data source cannot be checked against the server: the cached data stays protected by the offline cache password only.";

        protected MySQLConnectionDataSource DataSource => Parent as MySQLConnectionDataSource;
    }
}
