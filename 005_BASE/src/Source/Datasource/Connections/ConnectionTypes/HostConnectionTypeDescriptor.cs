/*
 * Describes a plain host entry whose host, domain, user name and password are stored in
 * HostDetails. It opens both embedded and externally and supports overrides and the credential
 * repository. Each getter except GetParameter returns null for a null connection, and each setter
 * does nothing in that case.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HostConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public HostConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Host, Daldevel.RemoteDesktopManager.ConnectionType.Host, SvgNames.Host)
        {
            this.SupportConnectionOverrides = true;
            this.ConnectionCategory = ConnectionCategory.RemoteControl;
            this.SupportCredentialRepository = true;
            this.SupportCredentials = true;
            this.SupportEmbedded = true;
            this.SupportExternal = true;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.Remote;
        }

        /// <summary>
        /// Generic words tied to this type so that machine-related terms are associated with it.
        /// </summary>
        public override string[] Keywords
        {
            get
            {
                return new string[] { "COMPUTER", "PC", "SERVER" };
            }
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.HostDetails.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.HostDetails.Domain;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.HostDetails.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.HostDetails.UserName;
        }
        
        /// <summary>
        /// The host name serves as the parameter.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return connection.HostDetails.Host;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.HostDetails.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.HostDetails.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection; any value, null included, is stored.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.HostDetails.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.HostDetails.UserName = userName;
        }
    }
}
