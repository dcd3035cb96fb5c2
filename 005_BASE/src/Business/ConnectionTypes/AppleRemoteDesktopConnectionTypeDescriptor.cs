/*
 * Describes the Apple Remote Desktop session type as a kind of VNC session. It keeps the VNC
 * descriptor's behaviour and changes only the default OS, the search keywords, and where the host
 * password is read and stored.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    /// <summary>Apple Remote Desktop (VNC with an account logon): settings in <see cref="Connection.VNC"/>, opened embedded.</summary>
    public class AppleRemoteDesktopConnectionTypeDescriptor : VNCConnectionTypeDescriptor
    {
        public AppleRemoteDesktopConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_AppleRemoteDesktop, ConnectionType.AppleRemoteDesktop, SvgNames.AppleRemoteDesktop)
        {
        }

        public override string DefaultOS => "macOS";

        public override string[] Keywords => new[] { "ARD", "Apple", "Mac", "Screen Sharing", "VNC" };

        /// <summary>
        /// The password is read from the VNC settings' MsPassword, the same field SetHostPassword
        /// writes. A null connection gives null, and the resolving flag is not used here.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true) => connection?.VNC.MsPassword;

        /// <summary>
        /// Gives false only for a null connection. Otherwise it stores the password, even a null
        /// one, and reports success.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.VNC.MsPassword = password;
            return true;
        }
    }
}
