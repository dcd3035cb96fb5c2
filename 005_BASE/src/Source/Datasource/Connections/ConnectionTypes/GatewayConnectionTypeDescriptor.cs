/*
 * Treats the remote desktop gateway as a type of its own: every host, domain, user name and
 * password accessor reads or writes the Gateway fields of the connection's RDP settings. The type
 * cannot be opened, embedded or launched externally, so it only holds gateway host and
 * credentials, with overrides and the credential repository enabled. Getters return null and
 * setters do nothing for a null connection.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GatewayConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GatewayConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Gateway, Daldevel.RemoteDesktopManager.ConnectionType.Gateway, SvgNames.Gateway)
        {
            this.SupportConnectionOverrides = true;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportEmbedded = false;
            this.SupportExternal = false;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Remote;
            this.SupportOpen = false;
        }
        public override string[] Keywords
        {
            get
            {
                return new string[] { "RDP" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.RDP.GatewayHostname;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.RDP.GatewayDomain;
        }

        /// <summary>
        /// The resolving flag is not consulted; the stored gateway password is returned as it is.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.RDP.GatewayPassword;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.RDP.GatewayUserName;
        }

        /// <summary>
        /// The gateway host name doubles as this type's parameter.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.RDP.GatewayHostname;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.RDP.GatewayHostname = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.RDP.GatewayDomain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection; any other value, null included, is stored and
        /// gives true.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            connection.RDP.GatewayPassword = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.RDP.GatewayUserName = userName;
        }
    }
}
