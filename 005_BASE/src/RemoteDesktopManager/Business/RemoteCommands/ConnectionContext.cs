/*
 * Carries an entry, with its resolved host and host credentials, to remote command handlers.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The entry a remote command runs for and the host and credentials it runs with.</summary>
    public class ConnectionContext
    {
        public ConnectionContext()
        {
        }

        /// <summary>
        /// Host, user name, domain and password are resolved once here through
        /// ConnectionTypeManager. They are not recomputed when the entry later changes, and a null
        /// connection leaves them all null.
        /// </summary>
        public ConnectionContext(Connection connection)
        {
            this.Connection = connection;
            if (connection != null)
            {
                this.Host = Managers.ConnectionTypeManager.GetHost(connection);
                this.HostUsername = Managers.ConnectionTypeManager.GetHostUserName(connection);
                this.HostDomain = Managers.ConnectionTypeManager.GetHostDomain(connection);
                this.HostPassword = Managers.ConnectionTypeManager.GetHostPassword(connection);
            }
        }

        public Connection Connection { get; set; }

        public string Host { get; set; }

        public string HostDomain { get; set; }

        public string HostPassword { get; set; }

        public string HostUsername { get; set; }
    }
}
