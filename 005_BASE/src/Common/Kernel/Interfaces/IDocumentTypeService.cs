/*
 * Extends IBaseConnectionTypeService, specialised on DocumentConnectionType and
 * DocumentTypeDescriptor, with string export and preparation of a Connection. It also adds two
 * GetFilter overloads: one from a type and sub-type, one from a whole Connection.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.DataStructures.Transmission.Download;
    using Managers;

    public interface IDocumentTypeService : IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>
    {
        string ExportDocumentToString(Connection connection);
        string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType);
        string[] GetFilter(Connection connection);
        string PrepareDocument(Connection connection);
    }
}
