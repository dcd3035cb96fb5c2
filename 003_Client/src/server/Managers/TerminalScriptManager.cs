/*
 * Finds the open embedded terminal for an SSH, SSH tunnel or Telnet connection by matching the
 * connection ID among embedded views.
 */
using System.Linq;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Client.Interfaces;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TerminalScriptManager
    {
        public static SshTerminal GetOpenedEmbeddedTerminal(Connection connection)
        {
            if (connection == null)
                return null;

            // Telnet counts only when SubMode is 0. Null is returned for other types, for no
            // matching view, or for a view that is not a terminal view.
            if (connection.ConnectionType != ConnectionType.Ssh && connection.ConnectionType != ConnectionType.SshTunnel && (connection.ConnectionType != ConnectionType.Telnet || connection.SubMode != 0))
                return null;

            return (EmbeddedViewManager.Children.FirstOrDefault(c => c.Connection != null && c.Connection.ID == connection.ID) as
                IDaldevelTerminalView)?.Terminal;
        }
    }
}
