namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: pdf document.</summary>
    public class PDFDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PDFDocumentTypeDescriptor()
            : base("PDF document", DocumentConnectionType.Pdf, "DocumentPdf", "pdf")
        {
        }
    }
}
