using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace RemoteDesktopManager.Tests.Entry
{
    /// <summary>The XML that data sources, import and export store an entry as.</summary>
    [Collection("Program")]
    public class ConnectionSerializationTests
    {
        [Fact]
        public void EntryRoundTripsWithItsSettingsAndItsSubConnectionsRelinked()
        {
            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web", Group = "A\\B;C", HostFull = "web1:3390" };
            rdp.HostUserName = "ann";
            rdp.MetaInformation.Keywords = "prod";
            rdp.AddChild(new Connection { ConnectionType = ConnectionType.SSHShell, Name = "console", Host = "web1" });

            string xml = SerializationManager.SaveObjectToString(rdp);
            var loaded = SerializationManager.LoadObjectFromString<Connection>(xml);

            Assert.Equal(rdp.ID, loaded.ID);
            Assert.Equal(new[] { "A\\B", "C" }, loaded.Groups);
            Assert.Equal("web1:3390", loaded.HostWithPort);
            Assert.Equal("ann", loaded.RDP.UserName);
            Assert.Equal("prod", loaded.MetaInformation.Keywords);
            Connection child = Assert.Single(loaded.Children);
            Assert.Same(loaded, child.Parent);
            Assert.Equal(ConnectionType.SSHShell, child.ConnectionType);
        }

        [Fact]
        public void TextThatIsNotAnEntryIsRefusedOrSkipped()
        {
            Assert.False(SerializationManager.IsXml("not xml"));
            Assert.Null(SerializationManager.LoadObjectFromString<Connection>("<Connection><ID>x", silent: true));

            bool ok;
            var entries = SerializationManager.LoadObjectFromString<Connection>(new[] { SerializationManager.SaveObjectToString(new Connection()), "<broken" }, out ok, true);
            Assert.False(ok);
            Assert.Single(entries);
        }
    }
}
