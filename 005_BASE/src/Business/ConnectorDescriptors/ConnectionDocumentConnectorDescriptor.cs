/*
 * Hands connector creation for document entries to the matching document type descriptor. That
 * descriptor is looked up in the document type service by the entry's document type and subtype.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Business.Connectors;
    using Daldevel.RemoteDesktopManager.Services;

    public class ConnectionDocumentConnectorDescriptor : ConnectionConnectorDescriptor
    {
        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            var documentDescriptor = ((IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>)Kernel.DocumentTypeService.Instance)
                .Find(connection.Document.DocumentType, connection.Document.ConnectionSubType);

            // When no descriptor matches, null is returned instead of a connector.
            return documentDescriptor?.CreateConnector(connection, openConnectionMode);
        }
    }
}
