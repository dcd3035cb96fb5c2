/*
 * Edits an HTML editor document's text in a markdown editor view placed inside the builder's
 * boxMain. The constructor reads the text from a private embedded attachment or from inline
 * Document.Data. Save stores the text in the matching place, always encoded as UTF-8. LoadText
 * normalises line endings before the text reaches the editor.
 */
using System;
using System.Text;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.TextEditor.Markdown;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;
using RemoteDesktopManager.AddOn;

namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor))]
    public class HTMLEditorDocumentSettingsView : Frame, ISettingPage
    {
        [Builder.Object] private readonly Box boxMain;

        private readonly Connection documentConnection;
        private readonly MarkDownEditorView markDownEditor;

        public HTMLEditorDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder("Views.Connections.DocumentSettings.HTMLEditorDocumentSettingsView"))
        {
        }

        private HTMLEditorDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.documentConnection = documentConnection;
            markDownEditor = new MarkDownEditorView();

            boxMain.Add(markDownEditor);

            // The attachment is used only when private attachments are supported and no inline
            // data exists. A null export, or null inline data, leaves the editor empty.
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && this.documentConnection.Document.Data.IsNullOrEmpty())
            {
                var data = AttachmentManager.ExportToBytesEmbeddedAttachment(this.documentConnection.ID.ToString(), PrivateAttachmentType.Document);
                
                if (data != null)
                    LoadText(Encoding.UTF8.GetString(data));
            }
            else if (this.documentConnection.Document.Data != null)
            {
                LoadText(Encoding.UTF8.GetString(this.documentConnection.Document.Data));
            }
        }

        public bool Save()
        {
            if (ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported)
            {
                // With attachment support, the text goes to EmbeddedDataInfo and the inline data
                // is cleared, so the constructor finds no inline data next time and reads the
                // attachment.
                documentConnection.EmbeddedDataInfo = new EmbeddedDataInfo {Data = Encoding.UTF8.GetBytes(markDownEditor.Text)};
                documentConnection.Document.Data = null;
                documentConnection.Document.DocumentDataMode = DocumentDataMode.Attachment;
            }
            else
            {
                documentConnection.Document.Data = Encoding.UTF8.GetBytes(markDownEditor.Text);
                documentConnection.Document.DocumentDataMode = DocumentDataMode.Inline;
            }

            return true;
        }

        private void LoadText(string text)
        {
            // Each CR LF pair first becomes a single LF, and then every LF becomes
            // Environment.NewLine, so mixed line endings come out uniform.
            text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            markDownEditor.Text = text;
        }
    }
}
