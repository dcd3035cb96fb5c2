namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding an HTML page written in the program's HTML editor.</summary>
    public class HtmlEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public HtmlEditorDocumentTypeDescriptor()
            : base("HTML editor", DocumentConnectionType.Html, "DocumentHtml", "html", "htm")
        {
        }

        public override string SubType => "HtmlEditor";
    }
}
