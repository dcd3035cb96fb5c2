/*
 * Describes a dedicated VPN type whose username and password are kept in their own fields,
 * CiscoUserName and CiscoPassword, rather than in the shared ones. Getters return null for a null
 * connection.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class CiscoVPNTypeDescriptor : VPNTypeDescriptor
    {
        public CiscoVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_Cisco, SvgNames.Cisco)
        {
            Category = VPNTypeCategory.DedicatedWithCredentials;
        }

        public override VPNApplication Application => VPNApplication.Cisco;

        public override bool SupportCredentials => true;

        /// <summary>
        /// Returns null, so this descriptor supplies no opener of its own.
        /// </summary>
        public override VPNOpener CreateOpener()
        {
            return null;
        }

        public override string GetPassword(Connection connection)
        {
            return connection?.VPN.CiscoPassword;
        }

        public override string GetUserName(Connection connection)
        {
            return connection?.VPN.CiscoUserName;
        }

        /// <summary>
        /// Domain writes are ignored; only the username and password are stored for this type.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection != null)
            {
                connection.VPN.CiscoPassword = password;
            }
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection != null)
            {
                connection.VPN.CiscoUserName = userName;
            }
        }
    }
}
