namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: text document.</summary>
    public class TextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextEditorDocumentTypeDescriptor()
            : base("Text document", DocumentConnectionType.Text, "DocumentText", "txt", "log", "ini", "conf", "cfg")
        {
        }

        public override string SubType => "TextEditor";
    }
}
