/*
 * Embeds SSH terminals and is registered for native SSH shell entries and for PuTTY entries in SSH
 * submode. SetTerminal prepares a terminal from a connection's settings. CreateFrame builds the
 * embedded terminal view, logging any failure silently and returning null.
 */
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(PuttyConnectionTypeDescriptor), SubModeType.Ssh, true)]
    public class EmbeddedSshTerminalConnector : EmbeddedConnector
    {
        public static void SetTerminal(SshTerminal terminal, Connection connection)
        {
            // A null terminal is ignored, so the connection is left untouched.
            if (terminal == null)
            {
                return;
            }

            // For PuTTY entries in SSH mode the terminal settings are rebuilt from the PuTTY
            // settings, replacing connection.Terminal before setup reads it.
            if (connection.ConnectionType == ConnectionType.Putty && connection.SubMode == SubModeType.Ssh)
            {
                connection.Terminal = DaldevelTerminalManager.FromPuttyConnection(connection.Putty);
            }

            DaldevelTerminalManager.SetupSshTerminal(terminal, connection);
        }

        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedSshTerminalView(result);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }
    }
}
