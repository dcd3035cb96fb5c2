/*
 * Builds terminal settings from a PuTTY entry, and fills an SshTerminal from an entry.
 * SetupSshTerminal takes the host, user name and password from ConnectionTypeManager. It takes the
 * port from the type's descriptor when one is found, else from the entry's terminal settings, and
 * the private key from ConnectionTypeManager first, then from those settings. The SSH gateway and
 * the port forwards come only from the terminal settings.
 */
using System.Globalization;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // Gives an SSH terminal the settings of an entry: host, port, credentials, private key, SSH gateway and port
    // forwards.
    public static class DaldevelTerminalManager
    {
        // The terminal settings of a PuTTY entry (its port and private key; host and credentials stay on the entry).
        public static TerminalConnection FromPuttyConnection(PuttyConnection putty)
        {
            // A null entry still gives a new, empty settings object rather than null.
            var terminal = new TerminalConnection();
            if (putty == null)
                return terminal;

            // A zero or negative port keeps the HostPort a new TerminalConnection starts with.
            if (putty.Port > 0)
                terminal.HostPort = putty.Port;

            terminal.SetPrivateKey(putty.ToPrivateKey());
            return terminal;
        }

        public static void SetupSshTerminal(SshTerminal terminal, Connection connection)
        {
            if (terminal == null || connection == null)
                return;

            // An entry without terminal settings uses a default set, so the gateway and forward
            // steps below read empty values instead of null.
            TerminalConnection settings = connection.Terminal ?? new TerminalConnection();
            terminal.Host = ConnectionTypeManager.GetHost(connection);
            // When a descriptor is found, its port is used even if it is zero; the line below then
            // picks the default SSH port, not the settings' port.
            int port = ConnectionTypeManager.GetDescriptor(connection) is ConnectionTypeDescriptor descriptor ? descriptor.GetHostPort(connection) : settings.HostPort;
            terminal.Port = port > 0 ? port : TerminalConnection.DefaultSshPort;
            terminal.UserName = ConnectionTypeManager.GetHostUserName(connection);
            terminal.Password = ConnectionTypeManager.GetHostPassword(connection);

            // When neither source gives a key, the terminal's key fields keep whatever they held.
            DataPrivateKey key = ConnectionTypeManager.GetPrivateKey(connection) ?? settings.ToPrivateKey();
            if (key != null)
            {
                terminal.PrivateKeyFileName = key.PrivateKeyFileName;
                terminal.PrivateKeyData = key.PrivateKeyData;
                terminal.PrivateKeyPassphrase = key.PrivateKeyPassPhrase;
            }

            // A gateway switched on but with no host adds no jump host.
            if (settings.UseSSHGateway && !string.IsNullOrEmpty(settings.SSHGatewayHost))
            {
                string user = string.IsNullOrEmpty(settings.SSHGatewayUsername) ? string.Empty : settings.SSHGatewayUsername + "@";
                // Example: user "ops", host "gw" and port 2222 give "ops@gw:2222"; with no user it
                // is "gw:2222".
                terminal.JumpHost = user + settings.SSHGatewayHost + ":" + settings.SSHGatewayPort.ToString(CultureInfo.InvariantCulture);
            }

            // Cleared first, so forwards from an earlier setup of the same terminal do not pile
            // up.
            terminal.LocalForwards.Clear();
            foreach (PortForward forward in settings.PortForwards ?? new PortForward[0])
            {
                // Forwards lacking a source port, a destination or a destination port are skipped.
                // An empty source binds "localhost", so source port 8080 to "db" port 5432 becomes
                // "localhost:8080:db:5432".
                if (forward.SourcePort > 0 && !string.IsNullOrEmpty(forward.Destination) && forward.DestinationPort > 0)
                    terminal.LocalForwards.Add(string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}:{3}", string.IsNullOrEmpty(forward.Source) ? "localhost" : forward.Source, forward.SourcePort, forward.Destination, forward.DestinationPort));
            }
        }
    }
}
