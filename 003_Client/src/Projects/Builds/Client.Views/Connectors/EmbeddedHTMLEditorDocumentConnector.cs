/*
 * Opens HTML editor documents in an embedded editor view. CreateFrame exports the connection's
 * document to a string and passes it, with the connection result, to the view. Any failure during
 * the export or the construction shows an error message and returns null, so no view is created.
 */
using Client;
using Client.Interfaces;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(HtmlEditorDocumentTypeDescriptor), true)]
    public class EmbeddedHTMLEditorDocumentConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedHTMLEditorView(result, DocumentTypeService.ExportDocumentToString(result.Connection));
            }
            catch (System.Exception)
            {
                UIService.ShowErrorMessage(MsgResources.InvalidTextRtfDocument);
                return null;
            }
        }
    }
}
