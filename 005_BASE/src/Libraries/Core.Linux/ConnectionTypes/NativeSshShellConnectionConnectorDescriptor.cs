/*
 * Chooses embedded or external mode for the connector and asks the factory for one matching this
 * descriptor.
 */
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;
using Core;
using Core.Console;
using Daldevel.RemoteDesktopManager.Business.Connectors;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshShellConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {

        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // ForceExternal always wins, ForceEmbedded gives embedded, and any other mode follows
            // connection.OpenEmbedded.
            bool openEmbedded = openConnectionMode != OpenConnectionMode.ForceExternal && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.ForceEmbedded);

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, openEmbedded);
        }
    }
}
