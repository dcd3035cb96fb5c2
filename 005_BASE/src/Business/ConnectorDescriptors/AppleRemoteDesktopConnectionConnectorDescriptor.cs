/*
 * Builds the Apple Remote Desktop connector, choosing embedded or external from the requested open
 * mode and the entry's own setting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Business.Connectors;

    public class AppleRemoteDesktopConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            // External mode always gives external. Otherwise the connector is embedded when
            // OpenEmbedded is set or Embedded is requested. SupportEmbedded is not consulted.
            var embedded = openConnectionMode != OpenConnectionMode.External
                && (connection.OpenEmbedded || openConnectionMode == OpenConnectionMode.Embedded);

            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, embedded, null);
        }
    }
}
