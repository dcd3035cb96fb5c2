/*
 * Describes the embedded-only VPN type that reuses an existing proxy tunnel session, opened by
 * VPNExistingProxyTunnelSessionOpener. It holds no credentials: getters return null and setters
 * discard their input.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ExistingProxyTunnelVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ExistingProxyTunnelVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_ExistingProxyTunnel, SvgNames.ProxyTunnel)
        {
            Category = VPNTypeCategory.Other;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.ExistingProxyTunnel;

        /// <summary>
        /// One of the Existing types. SupportCredentials is not overridden here, unlike in the
        /// session and gateway types.
        /// </summary>
        public override bool Existing => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNExistingProxyTunnelSessionOpener();
        }

        public override string GetDomain(Connection connection)
        {
            return null;
        }
        public override string GetPassword(Connection connection)
        {
            return null;
        }

        public override string GetUserName(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// No-op setters let callers write credentials without checking the type first; the values
        /// are simply dropped.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
        }

        public override void SetPassword(Connection connection, string password)
        {
        }

        public override void SetUserName(Connection connection, string userName)
        {
        }
    }
}
