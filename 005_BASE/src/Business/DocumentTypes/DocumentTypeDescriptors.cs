using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Plain text kept in the entry and edited in the program.</summary>
    public class TextPlainDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextPlainDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_TextPlain, DocumentConnectionType.Text, SvgNames.TextDocument, "txt")
        {
            this.SupportExternal = false;
        }

        public override string SubType => "Plain";
    }

    /// <summary>Rich text kept in the entry and edited in the program.</summary>
    public class TextRtfDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextRtfDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_TextRtf, DocumentConnectionType.Rtf, SvgNames.RtfDocument, "rtf")
        {
            this.SupportExternal = false;
        }

        public override string SubType => "Editor";
    }

    /// <summary>HTML kept in the entry and edited in the program.</summary>
    public class HtmlEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public HtmlEditorDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_HtmlEditor, DocumentConnectionType.Html, SvgNames.HtmlDocument, "html")
        {
            this.SupportExternal = false;
        }

        public override string SubType => "Editor";
    }
}
