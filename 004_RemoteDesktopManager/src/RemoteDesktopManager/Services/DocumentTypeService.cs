/*
 * Exposes document-type lookup, filters and export as an IDocumentTypeService. All members except
 * ServiceName forward to the static DocumentTypeManager. A descriptor can be found by file name,
 * by connection, or by connection type and subtype, and the resulting data comes straight from the
 * manager.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    #region

    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.DataStructures.Transmission.Download;

    using Managers;

    #endregion

    public class DocumentTypeService : IDocumentTypeService
    {
        #region Properties

        public DocumentTypeDescriptor[] Descriptors => DocumentTypeManager.Descriptors;

        public string ServiceName => "DocumentTypeService";

        /// <summary>
        /// Implements the base interface's Descriptors explicitly. It returns the same
        /// DocumentTypeManager array typed as IConnectionTypeDescriptor[], so code that reads
        /// through the base interface sees the same descriptors.
        /// </summary>
        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => Descriptors;

        #endregion

        #region Methods

        public byte[] ExportDocumentToBytes(Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToBytes(connection);
        }

        public string ExportDocumentToString(Connection connection)
        {
            return DocumentTypeManager.ExportDocumentToString(connection);
        }

        /// <summary>
        /// The three Find overloads differ only in what they look up by: a file name, a connection,
        /// or a type and subtype pair. Each one is resolved by DocumentTypeManager.
        /// </summary>
        public DocumentTypeDescriptor Find(string fileName)
        {
            return DocumentTypeManager.Find(fileName);
        }

        public DocumentTypeDescriptor Find(Connection connection)
        {
            return DocumentTypeManager.Find(connection);
        }

        public DocumentTypeDescriptor Find(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.Find(connectionType, connectionSubType);
        }

        /// <summary>
        /// Both GetFilter overloads return the manager's array unchanged.
        /// </summary>
        public string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetFilter(documentConnectionType, connectionSubType);
        }

        public string[] GetFilter(Connection connection)
        {
            return DocumentTypeManager.GetFilter(connection);
        }

        public string GetTypeID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return DocumentTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public bool IsEmbeddedDataInAttachment(Connection connection)
        {
            return DocumentTypeManager.IsEmbeddedDataInAttachment(connection);
        }

        public string PrepareDocument(Connection connection)
        {
            return DocumentTypeManager.PrepareDocument(connection);
        }

        #endregion
    }
}
