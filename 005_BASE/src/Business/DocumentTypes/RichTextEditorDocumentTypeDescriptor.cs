namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: rich text document.</summary>
    public class RichTextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public RichTextEditorDocumentTypeDescriptor()
            : base("Rich text document", DocumentConnectionType.Rtf, "DocumentRtf", "rtf")
        {
        }

        public override string SubType => "RichTextEditor";
    }
}
