/*
 * Opens plain-text and RTF documents in an embedded text view, with both descriptors registered
 * for both flag values. CreateFrame exports the connection's document to a string and gives it,
 * with the connection result, to the view. If the export or the view constructor throws, an
 * invalid-document message is shown and null is returned.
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
    [ConnectorForConnectionTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor), true)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextRtfDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(TextPlainDocumentTypeDescriptor), true)]
    public class EmbeddedTextDocumentConnector : EmbeddedConnector
    {
        protected override IEmbeddedView CreateFrame(EmbeddedConnectionResult result)
        {
            try
            {
                return new EmbeddedTextView(result, DocumentTypeService.ExportDocumentToString(result.Connection));
            }
            catch (System.Exception)
            {
                UIService.ShowErrorMessage(MsgResources.InvalidTextRtfDocument);
                return null;
            }
        }
    }
}
