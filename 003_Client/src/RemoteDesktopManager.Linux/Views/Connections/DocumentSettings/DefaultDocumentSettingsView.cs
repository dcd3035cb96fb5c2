/*
 * A settings page that edits a document entry's data mode, location and web-credential flag, and
 * shows its size, creator and creation date. The constructor loads the builder layout, may rewrite
 * the document's data mode, and then calls LoadConnection to fill the widgets from the Connection.
 * OnModeChanged keeps the documentDataMode field in step with the mode combo, along with whether
 * the browse, navigate and credentials controls are visible. Save writes the field and widget
 * values back onto the Connection's Document, and returns true only once a filename is present.
 */
namespace Client.Views.Connections.DocumentSettings
{
    using System;
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Resources;
    using Gdk;
    using Gtk;
    using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

    /// <summary>
    /// Registers this view as the editor for each of these document type descriptors.
    /// </summary>
    [EditorForTypeDescriptor(typeof(CertificateDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(DefaultDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(EmailDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(ExcelDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(HtmlDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(ImageDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(OneNoteDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(PhonebookDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(PowerPointDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(RDDDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(RichTextEditorDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(SpreadsheetDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(TextEditorDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(VideoDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(VisioDocumentTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(WordDocumentTypeDescriptor))]
    public class DefaultDocumentSettingsView : Grid, ISettingPage
    {
        private bool IsNew;
        private bool EmbedDataInXml;
        /// <summary>
        /// Index of the combo model column that holds the DocumentDataMode value; OnModeChanged
        /// reads the selected mode from it.
        /// </summary>
        private const int MODEL_COLUMN_MODE = 1;
        private readonly Connection documentConnection;
        /// <summary>
        /// Mode picked in cbMode; only OnModeChanged sets it, and Save copies it onto the document.
        /// </summary>
        private DocumentDataMode documentDataMode;

        [Builder.Object]
        private readonly Button butBrowse;
        [Builder.Object]
        private readonly Button butNavigate;
        [Builder.Object]
        private readonly CheckButton chkUseDefaultCredentials;
        [Builder.Object]
        private readonly ComboBox cbMode;
        [Builder.Object]
        private readonly Entry txtURI;
        [Builder.Object]
        private readonly Label lblFileSize;
        [Builder.Object]
        private readonly Label lblCreator;
        [Builder.Object]
        private readonly Label lblCreationDate;

        public DefaultDocumentSettingsView(Connection documentConnection) : this(documentConnection, BuilderHelper.CreateBuilder("Views.Connections.DocumentSettings.DefaultDocumentSettingsView")) { }

        private DefaultDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect binds the [Builder.Object] fields to the layout's widgets, so it must
            // run before any widget field is touched below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.documentConnection = documentConnection;
            // A document counts as new when it has no filename yet.
            this.IsNew = string.IsNullOrEmpty(this.documentConnection.Document.Filename);

            // A new document on a data source that supports private attachments, and any document
            // stored as LocalFile, is switched to PrivateAttachment before the widgets are filled.
            // As a result, LoadConnection never finds LocalFile as the current mode.
            if ((ConnectionManager.DataSource.Attachment.IsPrivateAttachmentSupported && this.IsNew) || (this.documentConnection.Document.DocumentDataMode == DocumentDataMode.LocalFile))
            {
                this.documentConnection.Document.DocumentDataMode = DocumentDataMode.PrivateAttachment;
            }

            this.LoadConnection();
        }

        public bool Save()
        {
            // With no row selected in the mode combo the page cannot be saved; the iterator itself
            // is not used further.
            if (!this.cbMode.GetActiveIter(out TreeIter iter))
            {
                return false;
            }

            // The mode and credential flag are written before the filename check, so they stay on
            // the document even when Save then returns false.
            this.documentConnection.Document.DocumentDataMode = this.documentDataMode;

            this.documentConnection.Document.UseWebDefaultCredentials = this.chkUseDefaultCredentials.Active;

            if (string.IsNullOrEmpty(this.txtURI.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheFilenameIsRequired);
                return false;
            }

            this.documentConnection.Document.Filename = this.txtURI.Text;

            // For every mode except Webbrowser, the entered path is also handed to
            // ConnectionManager.UpdateDocument; a Webbrowser entry keeps only the text stored in
            // Filename.
            if (this.documentDataMode != DocumentDataMode.Webbrowser)
            {
                ConnectionManager.UpdateDocument(this.documentConnection, this.txtURI.Text);
            }

            return true;
        }

        private void LoadConnection()
        {
            this.IsNew = string.IsNullOrEmpty(this.documentConnection.Document.Filename);
            this.EmbedDataInXml = this.documentConnection.Document.DocumentType == DocumentConnectionType.Word;

            // The predicate makes the row whose value equals the document's current mode the
            // active one.
            this.cbMode.PopulateLocalized(value => value == this.documentConnection.Document.DocumentDataMode, new[] { DocumentDataMode.LocalFile });
            this.txtURI.Text = this.documentConnection.Document.Filename;
            this.chkUseDefaultCredentials.Active = this.documentConnection.Document.UseWebDefaultCredentials;

            // The size is divided by 1024 until it drops below 1024 or the largest unit, TB, is
            // reached. For example, 1536 bytes gives len 1.5 and order 1, shown as "1.5 KB".
            string[] fileSizeFormats = { "B", "KB", "MB", "GB", "TB"};

            double len = this.documentConnection.Document.Size;
            int order = 0;
            while (len >= 1024 && order < fileSizeFormats.Length - 1)
            {
                order++;
                len /= 1024.0;
            }

            // The format 0.## keeps at most two decimals; a size of zero leaves the label empty
            // instead of showing "0 B".
            this.lblFileSize.Text = len > 0 ? $"{len:0.##} {fileSizeFormats[order]}" : string.Empty;

            this.lblCreator.Text = this.documentConnection.CreatedBy; ;
            this.lblCreationDate.Text = this.documentConnection.CreationDateTime.ToString() ?? string.Empty;
            
        }

        private void OnModeChanged(object sender, EventArgs args)
        {
            if (!this.cbMode.GetActiveIter(out TreeIter iter))
            {
                return;
            }

            // The mode is read from column MODEL_COLUMN_MODE of the active row and cached for
            // Save.
            this.documentDataMode = (DocumentDataMode)this.cbMode.Model.GetValue(iter, MODEL_COLUMN_MODE);

            // Only Webbrowser mode shows the navigate button and the credentials check box; every
            // other mode shows the browse button instead.
            this.butNavigate.Visible = (this.documentDataMode == DocumentDataMode.Webbrowser);
            this.butBrowse.Visible = !this.butNavigate.Visible;

            this.chkUseDefaultCredentials.Visible = (this.documentDataMode == DocumentDataMode.Webbrowser);

            // Selecting any mode other than the one stored on the document clears the URI box, so
            // Save will then require a new filename.
            if (this.documentConnection.Document.DocumentDataMode != this.documentDataMode)
            {
                this.txtURI.Text = string.Empty;
            }
        }



        private void OnButNavigate(object sender, EventArgs args)
        {
            try
            {
                // Failures to open the browser are printed to the console and not passed on.
                WebBrowserService.OpenBrowser(this.txtURI.Text);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        private void OnButBrowse(object sender, EventArgs args)
        {
            // Without a connection there is nothing to take the file extensions from.
            if (this.documentConnection == null)
            {
                return;
            }

            FileFilter fileFilter = new FileFilter();

            using (FileChooserDialog dialog = new FileChooserDialog(
                                                       string.Empty,
                                                       UIManager.GetCurrentModalWindow(),
                                                       FileChooserAction.Open,
                                                       UIResources.butCancel, ResponseType.Cancel,
                                                       UIResources.butSelect, ResponseType.Ok))
            {
                // Each extension from DocumentTypeService.GetFilter becomes a glob, so "pdf" turns
                // into "*.pdf"; all patterns go into one filter.
                foreach (string s in DocumentTypeService.GetFilter(this.documentConnection))
                {
                    fileFilter.AddPattern("*." + s);
                }

                dialog.Filter = fileFilter;

                // Run blocks until the dialog closes. Only an Ok response with at least one chosen
                // file changes txtURI, and only the first file is used.
                if (dialog.Run() == (int)ResponseType.Ok)
                {
                    if (dialog.Filenames.Length == 0)
                    {
                        return;
                    }
                    this.txtURI.Text = dialog.Filenames[0];
                }
                dialog.Destroy();
            }
        }
    }
}
