/*
 * Describes one VPN type whose credentials live in the connection's VPN.SonicUserName and
 * VPN.SonicPassword fields; it reports credential support, has no domain, and creates a
 * VPNSonicWallOpener to open the VPN.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class SonicWallVPNTypeDescriptor : VPNTypeDescriptor
    {
        public const string APPLICATION_NAME = "SonicWALL Mobile Connect";

        public SonicWallVPNTypeDescriptor() : base(BusinessResources.VPNApplication_SonicWall, SvgNames.SonicWall)
        {
            this.Category = VPNTypeCategory.VPN;
        }

        public override VPNApplication Application => VPNApplication.SonicWall;

        /// <summary>
        /// True here, unlike the base default, so callers can use the user name and password
        /// accessors below.
        /// </summary>
        public override bool SupportCredentials => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNSonicWallOpener();
        }

        /// <summary>
        /// No domain is stored for this type: GetDomain returns null and SetDomain ignores its
        /// value.
        /// </summary>
        public override string GetDomain(Connection connection)
        {
            return null;
        }

        public override string GetPassword(Connection connection)
        {
            return connection?.VPN.SonicPassword;
        }

        public override string GetUserName(Connection connection)
        {
            return connection?.VPN.SonicUserName;
        }

        public override void SetDomain(Connection connection, string domain)
        {
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null) return;
            connection.VPN.SonicPassword = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null) return;
            connection.VPN.SonicUserName = userName;
        }
    }
}
