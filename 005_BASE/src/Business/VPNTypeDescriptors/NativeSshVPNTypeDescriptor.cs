/*
 * Describes the native SSH VPN type, opened by VPNSSHNativeOpener. Its host, domain and
 * credentials live in an SSH terminal configuration on the entry rather than in the VPN fields.
 * GetTerminal picks that configuration: TerminalMac when unified VPN is off, Terminal when it is
 * on. Every host and credential getter and setter reads or writes through it.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class NativeSshVPNTypeDescriptor : VPNTypeDescriptor
    {
        public NativeSshVPNTypeDescriptor()
            : base(BusinessResources.VPNApplication_SSHNative, SvgNames.Ssh)
        {
            Category = VPNTypeCategory.DedicatedWithCredentials;
        }

        public override VPNApplication Application => VPNApplication.SSHNative;

        public override bool SupportCredentials => true;

        /// <summary>
        /// Dynamic port support lets callers pass a port to SetDynamicPort below.
        /// </summary>
        public override bool SupportDynamicPort => true;

        public override VPNOpener CreateOpener()
        {
            return new VPNSSHNativeOpener();
        }

        public override string GetDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // A null connection returns null before GetTerminal is reached, because GetTerminal
            // dereferences connection.VPN.
            return GetTerminal(connection).Domain;
        }

        public override string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Host;
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[] { };
        }

        public override string GetPassword(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Password;
        }

        public override string GetUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return GetTerminal(connection).Username;
        }

        public override void SetDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Domain = domain;
        }

        /// <summary>
        /// The entry is left untouched for a non-positive port, or when ArrayUtils.IsNullOrEmpty is
        /// true for the forward list. Otherwise only the first forward's source port changes. For
        /// example, port 8080 with two forwards sets PortForwards[0].SourcePort to 8080 and leaves
        /// the second forward alone.
        /// </summary>
        public override void SetDynamicPort(Connection vpn, int port)
        {
            if (port <= 0)
            {
                return;
            }

            if (ArrayUtils.IsNullOrEmpty(vpn.Terminal.PortForwards))
            {
                return;
            }

            vpn.Terminal.PortForwards[0].SourcePort = port;
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Host = host;
        }

        public override void SetPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Password = password;
        }

        public override void SetUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            GetTerminal(connection).Username = userName;
        }

        /// <summary>
        /// UseUnifiedVPN selects the configuration: false gives TerminalMac and true gives
        /// Terminal. Getters and setters both go through this method, so a value that is written is
        /// read back from the same object as long as the flag does not change in between.
        /// </summary>
        private TerminalConnection GetTerminal(Connection connection)
        {
            if (!connection.VPN.UseUnifiedVPN)
            {
                return connection.TerminalMac;
            }
            else
            {
                return connection.Terminal;
            }
        }
    }
}
