using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class VariableManagerTests
    {
        /// <summary>
        /// Shared by several tests. The host here is in Url, which $HOST$ expands to.
        /// </summary>
        private static Connection Entry()
        {
            var entry = new Connection { ConnectionType = ConnectionType.Putty, Name = "db", Group = "Site\\Rack", Url = "db1.example.test" };
            entry.HostUserName = "ann";
            entry.HostPassword = "secret";
            return entry;
        }

        [Fact]
        public void EntryVariablesExpandToTheEntrysValues()
        {
            Connection entry = Entry();

            // $GROUP$ is the full path "Site\Rack", and $ROOT_GROUP$ is its first part, "Site".
            Assert.Equal("ssh ann@db1.example.test (db) in Site\\Rack/Site", VariableManager.ReplaceVariables("ssh $USERNAME$@$HOST$ ($NAME$) in $GROUP$/$ROOT_GROUP$", entry));
            // FormatUri turns the path's backslashes into slashes: "Site\Rack" becomes
            // "Site/Rack".
            Assert.Equal("Site/Rack", VariableManager.FormatUri("$GROUP$", entry));
            Assert.Equal(entry.ID.ToString(), VariableManager.ReplaceVariables("$SESSION_ID$", entry));
        }

        // $USERNAME$ is the user the entry's type keeps: an SSH shell entry's is in its terminal settings.
        [Fact]
        public void UserNameVariableIsTheEntryTypesUser()
        {
            // An SSH shell keeps its user in its terminal settings, not in HostUserName.
            var ssh = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "shell" };
            ssh.Terminal.Username = "bob";

            Assert.Equal("ssh bob@", VariableManager.ReplaceVariables("ssh $USERNAME$@", ssh));
        }

        [Fact]
        public void PasswordVariableExpandsOnlyWhereTheEntryAllowsIt()
        {
            Connection entry = Entry();
            // By default the variable is left as written, so the password does not appear.
            Assert.Equal("$PASSWORD$", VariableManager.ReplaceVariables("$PASSWORD$", entry));

            entry.AllowPasswordVariable = true;
            Assert.Equal("secret", VariableManager.ReplaceVariables("$PASSWORD$", entry));
        }

        [Fact]
        public void CustomAndEnvironmentVariablesExpandEverywhere()
        {
            var variable = new OptionVariable { Name = "$TEAM$" };
            variable.Value = "ops";
            // Custom variables come from the options, with the dollar signs in their names.
            // Environment variables are written %NAME%.
            OptionManager.Options.VariablesArray = new[] { variable };
            Environment.SetEnvironmentVariable("RDM_TEST_SHARE", "/srv/share");
            try
            {
                Assert.Equal("ops on /srv/share", VariableManager.ExpandVariables("$TEAM$ on %RDM_TEST_SHARE%"));
                Assert.Equal("ops db", VariableManager.ReplaceVariables("$TEAM$ $NAME$", Entry()));
            }
            finally
            {
                // Both are emptied so later tests see neither variable.
                OptionManager.Options.VariablesArray = new OptionVariable[0];
                Environment.SetEnvironmentVariable("RDM_TEST_SHARE", null);
            }
        }

        [Fact]
        public void OpeningAnEntryExpandsTheVariablesOfItsHost()
        {
            var entry = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "web01", Host = "$NAME$.example.test" };

            // "$NAME$.example.test" expands with the entry's name to "web01.example.test".
            Assert.Equal("web01.example.test", ConnectionManager.Prepare(entry, false, true, false).Host);
        }
    }
}
