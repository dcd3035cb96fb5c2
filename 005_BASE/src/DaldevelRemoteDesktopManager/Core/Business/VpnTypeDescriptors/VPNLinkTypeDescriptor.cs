/*
 * Describes the custom VPNLink type, which creates a VPNLinkOpener and writes credentials to the
 * generic VPN.UserName and VPN.Password fields. The getters and SupportCredentials keep the base
 * defaults, null and false.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class VPNLinkTypeDescriptor : VPNTypeDescriptor
    {
        public VPNLinkTypeDescriptor() : base(BusinessResources.VPNApplication_VPNLink, SvgNames.CustomVPN)
        {
            this.Category = VPNTypeCategory.Custom;
        }

        public override VPNApplication Application => VPNApplication.VPNLink;

        public override VPNOpener CreateOpener()
        {
            return new VPNLinkOpener();
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null) return;
            connection.VPN.Password = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null) return;
            connection.VPN.UserName = userName;
        }
    }
}
