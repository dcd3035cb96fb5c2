using Client.Views.Connections.DataEntrySettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    [Collection("Program")]
    public class EntrySettingsTests
    {
        // A web browser entry whose web settings are not the defaults is stored (its one-time password code size is valid).
        [Fact]
        public void WebBrowserEntryWithWebSettingsIsStored()
        {
            var web = new Connection { ConnectionType = ConnectionType.WebBrowser, Name = "site" };
            web.Web.ProxyEnabled = true;

            Assert.Contains("<ProxyEnabled>true</ProxyEnabled>", SerializationManager.SaveObjectToString(web));
        }

        // The Web and Credential data entry pages keep the user name they show when saved.
        [Fact]
        public void WebAndCredentialDataEntriesKeepTheirUserName()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var web = DataEntry(DataEntryConnectionType.Web);
            web.DataEntry.WebUserName = "ann";
            Assert.True(new WebDataEntrySettingsView(web).Save());
            var credential = DataEntry(DataEntryConnectionType.Credential);
            credential.DataEntry.UserName = "bob";
            Assert.True(new CredentialDataEntrySettingsView(credential).Save());

            Assert.Equal("ann", web.DataEntry.WebUserName);
            Assert.Equal("bob", credential.DataEntry.UserName);
        }

        private static Connection DataEntry(DataEntryConnectionType type)
        {
            var connection = new Connection { ConnectionType = ConnectionType.DataEntry, Name = type.ToString() };
            connection.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo(type, string.Empty) };
            return connection;
        }
    }
}
