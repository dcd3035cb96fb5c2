using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Entry
{
    /// <summary>What the copy and view-password commands read from a credential entry or a data entry itself.</summary>
    [Collection("Program")]
    public class CredentialEntryCopyTests
    {
        [Fact]
        public void CredentialEntryGivesItsOwnUserDomainAndPassword()
        {
            Connection credential = ProgramState.Credential("ann", "pw1");
            credential.Credentials.Domain = "CORP";
            ProgramState.Add(credential);

            // Read back through FindConnection, so the domain must survive being stored.
            Connection loaded = ConnectionManager.FindConnection(credential.ID);
            Assert.Equal("ann", ConnectionManager.ExtractUserName(loaded, true));
            Assert.Equal("pw1", ConnectionManager.ExtractPassword(loaded, true));
            Assert.Equal("CORP", ConnectionManager.ExtractDomain(loaded, true));
        }

        [Fact]
        public void WebDataEntryGivesItsUserDomainPasswordAndUrl()
        {
            // Not added to the program; the Extract* calls read the object directly.
            var web = new Connection { ConnectionType = ConnectionType.DataEntry, Name = "web" };
            // Marks the entry as Web, the kind whose web fields the Extract* calls are checked
            // against.
            web.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web) };
            web.DataEntry.WebUserName = "bob";
            web.DataEntry.WebDomain = "HOME";
            web.DataEntry.WebPassword = "pw2";
            web.DataEntry.Url = "https://example.org";

            Assert.Equal(
                new[] { "bob", "HOME", "pw2", "https://example.org" },
                new[] { ConnectionManager.ExtractUserName(web, true), ConnectionManager.ExtractDomain(web, true), ConnectionManager.ExtractPassword(web, true), ConnectionManager.ExtractUrl(web, true) });
        }
    }
}
