namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    // The document service is also the descriptor service of the document kinds (DocumentTypeService implements
    // both; ServiceMediator registers it for IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>).
    public partial interface IDocumentTypeService : IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>
    {
    }
}
