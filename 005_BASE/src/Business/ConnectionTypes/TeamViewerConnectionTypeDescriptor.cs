/*
 * Describes TeamViewer entries, mapping only the host and the password: the host is the TeamViewer
 * ID, and both values live in connection.TeamViewer. User name, domain and port are not overridden
 * here. The entry opens externally only, in the program named by Application.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>TeamViewer: the remote computer's TeamViewer ID and password in <see cref="Connection.TeamViewer"/>; opened in the TeamViewer program.</summary>
    public class TeamViewerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public TeamViewerConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_TeamViewer, ConnectionType.TeamViewer, SvgNames.TeamViewer)
        {
            this.SupportExternal = true;
            this.SupportEmbedded = false;
            this.SupportConnectionOverrides = false;
            // Same string passed to GetOpenedConnectionsFromProcess below.
            this.Application = "teamviewer";
        }

        public override string[] Keywords => new[] { "TeamViewer", "Remote support" };

        /// <summary>
        /// The ID takes the place of a host name, so SetHost writes into the same ID field.
        /// </summary>
        public override string GetHost(Connection connection) => connection?.TeamViewer.ID;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.TeamViewer.Password;

        public override OpenedConnection[] GetOpenedConnections() => this.GetOpenedConnectionsFromProcess("teamviewer");

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.TeamViewer.ID = host;
            }
        }

        /// <summary>
        /// Returns false only when there is no connection to write to.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.TeamViewer.Password = password;
            return true;
        }
    }
}
