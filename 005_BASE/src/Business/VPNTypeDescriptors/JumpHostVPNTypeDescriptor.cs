/*
 * Describes the embedded-only jump host VPN type, which has no opener and keeps no credentials of
 * its own.
 */
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class JumpHostVPNTypeDescriptor : VPNTypeDescriptor
    {
        public JumpHostVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_JumpHost, SvgNames.Jump)
        {
            // No category is set here, so the type keeps the base class value.
            IsEmbeddedOnly = true;
        }

        public override VPNApplication Application => VPNApplication.JumpHost;

        public override bool Existing => true;

        /// <summary>
        /// Returns a null opener, so this descriptor supplies nothing for callers to run.
        /// </summary>
        public override VPNOpener CreateOpener()
        {
            return null;
        }

        /// <summary>
        /// Credential getters return null, and the setters discard their input.
        /// </summary>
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
