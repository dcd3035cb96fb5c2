namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document of any other kind, opened by the program the system associates with its file.</summary>
    public class DefaultDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public DefaultDocumentTypeDescriptor()
            : base("Document", DocumentConnectionType.Other, "Document")
        {
        }
    }
}
