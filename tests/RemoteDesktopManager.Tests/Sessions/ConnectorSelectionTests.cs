using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>A VNC entry set to open embedded gets the gtk-vnc tab connector; opened external, the vncviewer one. A document entry opens with the document connector.</summary>
    [Collection("Program")]
    public class ConnectorSelectionTests
    {
        public ConnectorSelectionTests(ProgramState program)
        {
        }

        [Fact]
        public void VncEntryOpensEmbeddedOrExternalAsAsked()
        {
            var entry = new Connection { ConnectionType = ConnectionType.VNC, Name = "vnc", Host = "127.0.0.1", OpenEmbedded = true };
            // One descriptor serves both modes, and the open mode picks the connector.
            var descriptor = ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType);

            // With OpenEmbedded, the Default mode opens in a tab. The External mode still gets
            // vncviewer.
            Assert.IsType<EmbeddedVNCConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.Default));
            Assert.IsType<ExternalVNCConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.External));
        }

        [Fact]
        public void VncEntryWithExternalDisplayOpensInVncviewer()
        {
            var entry = new Connection { ConnectionType = ConnectionType.VNC, Name = "vnc", Host = "127.0.0.1", DisplayMode = ConnectionDisplayMode.External };
            var descriptor = ConnectionTypeManager.FindConnector(entry.ConnectionType, entry.ConnectionSubType);

            // The entry's External display mode makes even the Default mode open in vncviewer.
            Assert.IsType<ExternalVNCConnector>(descriptor.CreateConnector(entry, OpenConnectionMode.Default));
        }

        [Fact]
        public void DocumentEntryOpensWithTheDocumentConnector()
        {
            // Looked up with an empty subtype.
            Assert.IsType<ConnectionDocumentConnectorDescriptor>(ConnectionTypeManager.FindConnector(ConnectionType.Document, string.Empty));
        }
    }
}
