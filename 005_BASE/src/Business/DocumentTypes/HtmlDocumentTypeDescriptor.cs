namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: html document.</summary>
    public class HtmlDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public HtmlDocumentTypeDescriptor()
            : base("HTML document", DocumentConnectionType.Html, "DocumentHtml", "html", "htm", "mht")
        {
        }
    }
}
