using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class CredentialTypeManagerTests
    {
        [Fact]
        public void ChoosingACredentialEntryLinksItButTheCustomEntryIsCopied()
        {
            var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "ssh" };
            entry.HostUserName = "typed";
            Connection credential = ProgramState.Credential("ann", "pw");

            // Choosing a credential entry stores a link to its ID and clears the user name typed
            // in the entry itself.
            CredentialTypeManager.ApplyCredentialEntry(credential, entry);
            Assert.Equal(credential.ID.ToString(), entry.CredentialConnectionID);
            Assert.Equal(string.Empty, entry.HostUserName);

            var custom = new Connection { ID = new System.Guid("2904ECF2-D3B5-4912-95DC-93F091CA032D"), ConnectionType = ConnectionType.Putty };
            custom.HostUserName = "bob";
            custom.HostPassword = "pw2";
            // A credential with this ID counts as the custom entry. Its user and password are
            // copied into the entry, and the link is emptied.
            CredentialTypeManager.ApplyCredentialEntry(custom, entry);
            Assert.Equal(string.Empty, entry.CredentialConnectionID);
            Assert.Equal("bob", entry.HostUserName);
            Assert.Equal("pw2", entry.HostPassword);
        }

        [Fact]
        public void CredentialEntryOpensWithItsActionOrTheOptionsOne()
        {
            Connection credential = ProgramState.Credential("ann", "pw");
            credential.Credentials.DefaultAction = CredentialEntryAction.Manage;
            Assert.Equal(OpenConnectionMode.EditNew, CredentialTypeManager.GetDefaultAction(credential));

            // OptionInherit makes the options' default action decide.
            credential.Credentials.DefaultAction = CredentialEntryAction.OptionInherit;
            OptionManager.Options.DefaultCredentialEntryAction = CredentialEntryAction.WebBrowser;
            try
            {
                Assert.Equal(OpenConnectionMode.WebBrowser, CredentialTypeManager.GetDefaultAction(credential));
            }
            finally
            {
                // The options are shared by every test, so the inherited default is put back even
                // when the assert fails.
                OptionManager.Options.DefaultCredentialEntryAction = CredentialEntryAction.OptionInherit;
            }
        }
    }
}
