/*
 * Shows a text or RTF document's contents as plain text, with the file size, creator, creation
 * date and a preview option on an advanced page. The constructor exports the document to a string
 * and converts RTF input to plain text before filling the text view. Save writes the buffer's text
 * either to an embedded attachment or inline, and makes sure the document has an embedded data ID.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using RemoteDesktopManager.AddOn;

namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor))]
    public class TextRTFDocumentSettingsView : Frame, ISettingPage
    {
        [Builder.Object] private readonly CheckButton chkAllowPreview;
        [Builder.Object] private readonly Grid gridAdvanced;

        [Builder.Object] private readonly Label lblFileSize;
        [Builder.Object] private readonly Label lblCreator;
        [Builder.Object] private readonly Label lblCreationDate;

        [Builder.Object] private readonly Stack stackPages;
        [Builder.Object] private readonly TextView txtTextView;

        private readonly Connection documentConnection;
        
        public TextRTFDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder("Views.Connections.DocumentSettings.TextRTFDocumentSettingsView"))
        {
        }

        private TextRTFDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(gridAdvanced);

            this.documentConnection = documentConnection;

            // The text view's parent container, not the view itself, becomes the stack page.
            stackPages.AddTitled(txtTextView.Parent, UIResources.gbText, UIResources.gbText);
            stackPages.AddTitled(gridAdvanced, UIResources.gbAdvanced, UIResources.gbAdvanced);

            var text = DocumentTypeService.ExportDocumentToString(this.documentConnection);

            // Content that starts with the RTF header is converted to plain text, so the editor
            // never shows RTF markup and Save writes plain text back.
            if (text.StartsWith("{\\rtf"))
            {
                text = RtfHelper.ToText(text);
            }

            txtTextView.Buffer.Text = text;

            string[] sizes = {"B", "KB", "MB", "GB", "TB"};
            double len = this.documentConnection.Document.Size;
            var order = 0;
            // Divides by 1024 until the value is below 1024 or the unit reaches TB. For example,
            // 1536 gives 1.5 with order 1, shown as "1.5 KB", and a size of 0 leaves the label
            // empty.
            while (len >= 1024 && order < sizes.Length - 1) 
            {
                order++;
                len = len / 1024d;
            }
            
            lblFileSize.Text = len > 0 ? $"{len:0.##} {sizes[order]}" : string.Empty;
            lblCreator.Text = this.documentConnection.CreatedBy;
            lblCreationDate.Text = this.documentConnection.CreationDateTime?.ToString() ?? string.Empty;

            chkAllowPreview.Active = this.documentConnection.Document.AllowPreview;
        }

        public bool Save()
        {
            documentConnection.Document.AllowPreview = chkAllowPreview.Active;
            
            // Attachment storage is used only when it is supported and the connection is neither a
            // template nor a child; every other case stores the text inline.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && !documentConnection.IsTemplate && !documentConnection.IsChild)
            {
                documentConnection.EmbeddedDataInfo = new EmbeddedDataInfo
                    {
                        Data = StringUtils.ToBytes(txtTextView.Buffer.Text)
                    };
                
                documentConnection.Document.Data = null;
                documentConnection.Document.DocumentDataMode = DocumentDataMode.Attachment;
            }
            else
            {
                documentConnection.Document.Data = StringUtils.ToBytes(txtTextView.Buffer.Text);
                documentConnection.Document.DocumentDataMode = DocumentDataMode.Inline;
            }
            
            // An existing ID is kept, and a new GUID is assigned only when none is set, in either
            // storage mode.
            if (string.IsNullOrEmpty(documentConnection.Document.EmbeddedDataID))
                documentConnection.Document.EmbeddedDataID = Guid.NewGuid().ToString();

            return true;
        }
    }
}
