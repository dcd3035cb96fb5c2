/*
 * Describes the vault's root entry, which cannot be opened in any mode and offers the credential
 * repository. Its host, domain, user name and password map straight onto the entry's own Host,
 * HostDomain, HostUserName and HostPassword fields, with no sub-object in between. Ports are not
 * overridden here.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The root entry of a vault: not opened, it carries the settings and credentials the vault's entries inherit
    /// (host credentials kept in the entry itself).
    /// </summary>
    public class RootConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public RootConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_Root, ConnectionType.Root, SvgNames.Root)
        {
            // All three opening modes, open, external and embedded, are switched off.
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportCredentialRepository = true;
            this.SupportConnectionOverrides = false;
        }

        /// <summary>
        /// Null in, null out; the setters below likewise ignore a null connection.
        /// </summary>
        public override string GetHost(Connection connection) => connection?.Host;

        public override string GetHostDomain(Connection connection) => connection?.HostDomain;

        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.HostPassword;

        public override string GetHostUserName(Connection connection) => connection?.HostUserName;

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.Host = host;
            }
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.HostDomain = domain;
            }
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            // Returns true only after the value is stored; false means there was no connection to
            // write to.
            connection.HostPassword = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.HostUserName = userName;
            }
        }
    }
}
