/*
 * Describes the user-defined VPN type, opened by VPNCustomOpener. Its host, domain and credentials
 * are kept in the shared fields of the entry's VPN settings. Getters return null for a null
 * connection, and setters do nothing in that case.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class CustomVPNTypeDescriptor : VPNTypeDescriptor
    {
        public CustomVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_Custom, SvgNames.CustomVPN)
        {
            Category = VPNTypeCategory.Other;
        }

        public override VPNApplication Application => VPNApplication.Custom;

        public override bool SupportCredentials => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNCustomOpener();
        }

        public override string GetDomain(Connection connection)
        {
            return connection?.VPN.Domain;
        }

        public override string GetHost(Connection connection)
        {
            // The host is read from and written to the VPN's Name field.
            return connection?.VPN.Name;
        }

        /// <summary>
        /// Returns a new empty array on each call, because no opened connections are tracked for
        /// this type.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[] { };
        }

        public override string GetPassword(Connection connection)
        {
            return connection?.VPN.Password;
        }

        public override string GetUserName(Connection connection)
        {
            return connection?.VPN.UserName;
        }

        /// <summary>
        /// A non-null connection must carry VPN settings, since only the connection itself is
        /// null-checked.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.VPN.Domain = domain;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection != null)
            {
                connection.VPN.Name = host;
            }
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection != null)
            {
                connection.VPN.Password = password;
            }
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.VPN.UserName = userName;
            }
        }
    }
}
