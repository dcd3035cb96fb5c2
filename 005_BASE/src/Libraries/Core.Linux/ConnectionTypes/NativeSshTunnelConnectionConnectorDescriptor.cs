/*
 * Supplies the factory's connector for this descriptor, always in embedded mode.
 */
using Core;
using Core.Console;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshTunnelConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // Passes true unconditionally, so OpenConnectionMode and connection.OpenEmbedded have
            // no effect here.
            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, true);
        }
    }
}
