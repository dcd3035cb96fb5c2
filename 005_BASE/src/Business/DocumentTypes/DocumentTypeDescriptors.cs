using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Any file, opened by the desktop's program for its kind.</summary>
    public class DefaultDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public DefaultDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Default, DocumentConnectionType.Other, SvgNames.Document)
        {
            this.IsGeneral = true;
        }
    }

    /// <summary>PDF file.</summary>
    public class PDFDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PDFDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_PDF, DocumentConnectionType.Pdf, SvgNames.PDF, "pdf")
        {
        }
    }

    /// <summary>Text file, opened in the user's text editor.</summary>
    public class TextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextEditorDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_TextEditor, DocumentConnectionType.Text, SvgNames.TextDocument, "txt", "log", "ini", "conf", "cfg", "xml", "json", "csv")
        {
        }
    }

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

    /// <summary>RTF file, opened in the user's word processor.</summary>
    public class RichTextEditorDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public RichTextEditorDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_RichTextEditor, DocumentConnectionType.Rtf, SvgNames.RtfDocument, "rtf")
        {
        }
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

    /// <summary>HTML page.</summary>
    public class HtmlDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public HtmlDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Html, DocumentConnectionType.Html, SvgNames.HtmlDocument, "html", "htm")
        {
        }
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

    /// <summary>Word processor document.</summary>
    public class WordDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public WordDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Word, DocumentConnectionType.Word, SvgNames.WordDocument, "docx", "doc", "odt")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Spreadsheet workbook.</summary>
    public class ExcelDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public ExcelDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Excel, DocumentConnectionType.Excel, SvgNames.ExcelDocument, "xlsx", "xls", "ods")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Presentation.</summary>
    public class PowerPointDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PowerPointDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_PowerPoint, DocumentConnectionType.PowerPoint, SvgNames.PowerPointDocument, "pptx", "ppt", "odp")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Picture.</summary>
    public class ImageDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public ImageDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Image, DocumentConnectionType.Image, SvgNames.ImageDocument, "png", "jpg", "jpeg", "gif", "bmp", "svg", "tif", "tiff")
        {
        }
    }

    /// <summary>Certificate file.</summary>
    public class CertificateDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public CertificateDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Certificate, DocumentConnectionType.Certificate, SvgNames.Certificates, "cer", "crt", "pem", "der", "pfx", "p12")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Dial-up phone book.</summary>
    public class PhonebookDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public PhonebookDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Phonebook, DocumentConnectionType.Phonebook, SvgNames.PhonebookDocument, "pbk")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Video (a session recording, ...).</summary>
    public class VideoDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VideoDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Video, DocumentConnectionType.Video, SvgNames.VideoDocument, "mp4", "mkv", "webm", "avi", "mov")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Diagram.</summary>
    public class VisioDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VisioDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Visio, DocumentConnectionType.Visio, SvgNames.VisioDocument, "vsdx", "vsd")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Notebook.</summary>
    public class OneNoteDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public OneNoteDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_OneNote, DocumentConnectionType.OneNote, SvgNames.OneNoteDocument, "one")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Saved e-mail message.</summary>
    public class EmailDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public EmailDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Email, DocumentConnectionType.Email, SvgNames.EmailDocument, "eml", "msg")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Spreadsheet.</summary>
    public class SpreadsheetDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public SpreadsheetDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_Spreadsheet, DocumentConnectionType.Spreadsheet, SvgNames.SpreadsheetDocument, "ods", "csv")
        {
            this.SupportEmbedded = false;
        }
    }

    /// <summary>Data source definition: opening it adds the data source.</summary>
    public class RDDDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public RDDDocumentTypeDescriptor()
            : base(BusinessResources.DocumentType_RDD, DocumentConnectionType.RDD, SvgNames.DataSourceDocument, "rdd")
        {
        }
    }
}
