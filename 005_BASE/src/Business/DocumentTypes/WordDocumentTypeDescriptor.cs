namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: word document.</summary>
    public class WordDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public WordDocumentTypeDescriptor()
            : base("Word document", DocumentConnectionType.Word, "DocumentWord", "docx", "doc", "odt", "rtf")
        {
        }
    }
}
