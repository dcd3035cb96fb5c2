/*
 * Describes the embedded-only VPN type that reuses another open session, opened by
 * VPNExistingSessionOpener. Unlike the SSH and proxy-tunnel existing types, it declares credential
 * support and keeps domain, username and password in the shared VPN fields.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class ExistingSessionVPNTypeDescriptor : VPNTypeDescriptor
    {
        public ExistingSessionVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_ExistingSession, SvgNames.Existing)
        {
            Category = VPNTypeCategory.Other;
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.ExistingSession;

        public override bool Existing => true;

        /// <summary>
        /// Credential support is declared here, so the getters and setters below carry real values.
        /// </summary>
        public override bool SupportCredentials => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNExistingSessionOpener();
        }

        /// <summary>
        /// Getters return null for a null connection, and the setters skip one.
        /// </summary>
        public override string GetDomain(Connection connection)
        {
            return connection?.VPN.Domain;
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
        /// Writes go to the same VPN fields the getters read.
        /// </summary>
        public override void SetDomain(Connection connection, string domain)
        {
            if (connection != null)
            {
                connection.VPN.Domain = domain;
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
