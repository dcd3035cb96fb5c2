namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding plain text, shown and edited in the program.</summary>
    public class TextPlainDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextPlainDocumentTypeDescriptor()
            : base("Plain text", DocumentConnectionType.Text, "DocumentText", "txt")
        {
        }
    }
}
