using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Sessions
{
    /// <summary>"Open with credentials", Custom page: the typed user name and password reach the SSH session.</summary>
    [Collection("Program")]
    public class OpenWithCredentialsTests
    {
        public OpenWithCredentialsTests(ProgramState program)
        {
        }

        [Fact]
        public void CustomCredentialsGoToTheSshTerminal()
        {
            var entry = new Connection { ConnectionType = ConnectionType.NativeSshShell, Name = "ssh" };
            entry.Terminal.Host = "127.0.0.1";
            // The terminal already has its own user name, so the assertions below show that the
            // custom entry's values replace it rather than filling an empty field.
            entry.Terminal.Username = "user";
            var custom = new Connection { ID = Guid.Parse("2904ECF2-D3B5-4912-95DC-93F091CA032D"), Name = "Custom", ConnectionType = ConnectionType.CredentialEntry };
            custom.HostUserName = "bob";
            custom.HostPassword = "secret";

            // This changes entry in place; only entry is read afterwards.
            CredentialTypeManager.ApplyCredentialEntry(custom, entry);

            Assert.Equal("bob", ConnectionTypeManager.GetHostUserName(entry));
            Assert.Equal("secret", ConnectionTypeManager.GetHostPassword(entry));
        }
    }
}
