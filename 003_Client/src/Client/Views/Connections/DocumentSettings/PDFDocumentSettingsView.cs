/*
 * Adds a PDF viewer choice to the general document settings, showing the shared
 * DefaultDocumentSettingsView and an advanced grid as two titled stack pages. The combo box lists
 * the Browser and Windows viewer types and starts on the connection's current one. Save stores the
 * chosen type and then delegates to the general page.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DocumentSettings
{
    [EditorForTypeDescriptor(typeof(PDFDocumentTypeDescriptor))]
    public class PDFDocumentSettingsView : Frame, ISettingPage
    {
        /// <summary>
        /// Save reads the chosen PDFViewerType from this column of the combo's model.
        /// </summary>
        private const int MODEL_COLUMN_MODE = 1;

        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly Grid gridAdvanced;
        [Builder.Object] private readonly Stack stackPages;

        private readonly Connection documentConnection;
        private readonly DefaultDocumentSettingsView defaultDocumentSettingsView;

        public PDFDocumentSettingsView(Connection documentConnection): this(documentConnection, BuilderHelper.CreateBuilder("Views.Connections.DocumentSettings.PDFDocumentSettingsView"))
        {
        }

        private PDFDocumentSettingsView(Connection documentConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(gridAdvanced);

            this.documentConnection = documentConnection;
            defaultDocumentSettingsView = new DefaultDocumentSettingsView(documentConnection);

            stackPages.AddTitled(defaultDocumentSettingsView, UIResources.gbGeneral, UIResources.gbGeneral);
            stackPages.AddTitled(gridAdvanced, UIResources.gbAdvanced, UIResources.gbAdvanced);
            
            EnumHelper.PopulateLocalized(cbMode, value => value == this.documentConnection.Document.PDFViewer, PDFViewerType.Browser, PDFViewerType.Windows);
        }

        public bool Save()
        {
            TreeIter iter;

            // With no active row, Save fails and the general page is not saved either.
            if (!cbMode.GetActiveIter(out iter))
                return false;

            documentConnection.Document.PDFViewer = (PDFViewerType) cbMode.Model.GetValue(iter, MODEL_COLUMN_MODE);


            // The viewer type is already set on the connection at this point, so a failing general
            // save does not undo it.
            return defaultDocumentSettingsView.Save();
        }
    }
}
