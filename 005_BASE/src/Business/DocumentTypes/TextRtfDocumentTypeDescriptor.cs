namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding rich text (RTF), shown in the program.</summary>
    public class TextRtfDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextRtfDocumentTypeDescriptor()
            : base("RTF document", DocumentConnectionType.Rtf, "DocumentRtf", "rtf")
        {
        }
    }
}
