/*
 * Builds the Azure Blob Storage connector and always asks the factory for an embedded one,
 * whatever the open mode or entry setting.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Business.Connectors;

    public class AzureBlobStorageConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            return connectorFactory.ConnectorForConnectionTypeDescriptor(this.Descriptor, true, null);
        }
    }
}
