/*
 * Checks where an entry's user name and password come from when ConnectionManager extracts them.
 * Most tests build entries with ProgramState.Credential and Rdp and store them with
 * ProgramState.Add. AssertResolves then reloads each entry by ID and compares ExtractUserName and
 * ExtractPassword. The cases are a linked credential entry, inheritance from folders, embedded
 * credentials with variables, and a sub-connection taking its parent's values. Other tests call a
 * type descriptor's setters and getters directly, or CredentialTypeManager.GetCredentialResolved
 * for the none and missing cases.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Entry
{
    /// <summary>How an entry gets its user name and password when it is opened or they are copied (ConnectionManager.Extract*).</summary>
    [Collection("Program")]
    public class ConnectionCredentialTests
    {
        /// <summary>
        /// Set as CredentialConnectionID on both the sub-folder and the entry below it. Resolution
        /// then passes up past both to the top folder, which names a real credential entry.
        /// </summary>
        private const string Inherited = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";

        /// <summary>
        /// Every entry built here has host h1, which the $HOST$ and $LINKED_OWNER_HOST$ variables
        /// resolve to. A fresh GUID in the name keeps entries from different tests in the shared
        /// collection apart.
        /// </summary>
        private static Connection Rdp(string group, string credentialID)
        {
            return new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp-" + Guid.NewGuid(), Group = group, Host = "h1", CredentialConnectionID = credentialID };
        }

        /// <summary>
        /// Looks the entry up by ID, so the stored copy is checked rather than the object the test
        /// built. Both extracts are called with true.
        /// </summary>
        private static void AssertResolves(Connection entry, string userName, string password)
        {
            Connection loaded = ConnectionManager.FindConnection(entry.ID);
            Assert.Equal(userName, ConnectionManager.ExtractUserName(loaded, true));
            Assert.Equal(password, ConnectionManager.ExtractPassword(loaded, true));
        }

        [Fact]
        public void LinkedCredentialEntryGivesItsUserAndPassword()
        {
            Connection credential = ProgramState.Credential("ann", "pw1");
            // $LINKED_OWNER_HOST$ in the credential's user name takes the host of the entry that
            // uses it: admin@ plus h1 gives admin@h1.
            Connection linked = ProgramState.Credential("admin@$LINKED_OWNER_HOST$", "pw7");
            Connection rdp = Rdp(string.Empty, credential.ID.ToString());
            Connection rdpLinked = Rdp(string.Empty, linked.ID.ToString());
            ProgramState.Add(credential, linked, rdp, rdpLinked);

            AssertResolves(rdp, "ann", "pw1");
            AssertResolves(rdpLinked, "admin@h1", "pw7");
        }

        // An FTP entry's own private key stays; only the personal key choice takes the user's personal private key.
        [Fact]
        public void FtpEntryKeepsItsOwnPrivateKey()
        {
            var ftp = new Connection { ConnectionType = ConnectionType.FTP, Name = "ftp" };
            ftp.Ftp.PrivateKeyType = PrivateKeyType.InlineKey;
            ftp.Ftp.PrivateKeyData = "KEY";
            // PreparePrivateKey runs on an inline key, which must come out unchanged.
            new FtpConnectionTypeDescriptor().PreparePrivateKey(ftp);

            Assert.Equal("KEY", ftp.Ftp.PrivateKeyData);
        }

        [Fact]
        public void InheritedCredentialsComeFromTheClosestFolderThatSetsThem()
        {
            Connection credential = ProgramState.Credential("bob", "pw2");
            // A unique top folder keeps this test's group paths from matching folders made by
            // other tests.
            string top = "Top" + Guid.NewGuid().ToString("N");
            var folder = new Connection { ConnectionType = ConnectionType.Group, Name = top, Group = top, CredentialConnectionID = credential.ID.ToString() };
            // A backslash in the group path places Sub inside the top folder.
            var subFolder = new Connection { ConnectionType = ConnectionType.Group, Name = "Sub", Group = top + "\\Sub", CredentialConnectionID = Inherited };
            Connection rdp = Rdp(top + "\\Sub", Inherited);
            ProgramState.Add(credential, folder, subFolder, rdp);

            // Traced: the entry points to the inherited value, Sub does too, and Top names the
            // credential entry, giving bob and pw2.
            AssertResolves(rdp, "bob", "pw2");
        }

        [Fact]
        public void SshShellEntryOfQuickConnectKeepsTheUserAndPasswordTypedForIt()
        {
            var ssh = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "ssh-" + Guid.NewGuid() };
            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(ssh);
            descriptor.SetHostWithPort(ssh, "h2:2222");
            descriptor.SetHostUserName(ssh, "root");
            descriptor.SetHostPassword(ssh, "pw5");
            ProgramState.Add(ssh);

            Assert.Equal(2222, descriptor.GetHostPort(ssh));
            AssertResolves(ssh, "root", "pw5");
        }

        [Fact]
        public void FolderKeepsTheUserDomainAndPasswordSetForIt()
        {
            var folder = new Connection { ConnectionType = ConnectionType.Group, Name = "Dept", Group = "Dept" };
            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(folder);
            descriptor.SetHostUserName(folder, "dana");
            descriptor.SetHostDomain(folder, "corp");
            descriptor.SetHostPassword(folder, "pw6");

            // The folder is never added to the program, so these read back what the setters stored
            // on the object itself.
            Assert.Equal("dana", descriptor.GetHostUserName(folder));
            Assert.Equal("corp", descriptor.GetHostDomain(folder));
            Assert.Equal("pw6", descriptor.GetHostPassword(folder));
        }

        [Fact]
        public void EmbeddedCredentialsResolveTheEntrysVariables()
        {
            // The credential type is set to Default and the entry carries its own Credentials.
            // $HOST$ in the user name becomes h1.
            Connection rdp = Rdp(string.Empty, "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA");
            rdp.Credentials.CredentialType = CredentialResolverConnectionType.Default;
            rdp.Credentials.UserName = "admin@$HOST$";
            rdp.Credentials.Password = "pw3";
            ProgramState.Add(rdp);

            AssertResolves(rdp, "admin@h1", "pw3");
        }

        [Fact]
        public void SubConnectionUsesTheCredentialsOfItsParent()
        {
            // The parent has an empty credential ID and its own host user name and password. The
            // child carries a fixed ID and still resolves to the parent's carl and pw4.
            Connection rdp = Rdp(string.Empty, string.Empty);
            rdp.HostUserName = "carl";
            rdp.HostPassword = "pw4";
            rdp.AddChild(Rdp(string.Empty, "E2CC9029-CA3A-4308-BA54-16D5029BC8ED"));
            ProgramState.Add(rdp);

            // AssertResolves finds the child by its own ID.
            AssertResolves(rdp.Children[0], "carl", "pw4");
        }

        [Fact]
        public void NoneModeAndAMissingCredentialEntryGiveNoCredentials()
        {
            // A user name is typed on this entry, yet the resolved user name checked below is
            // empty.
            Connection none = Rdp(string.Empty, "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F");
            none.Credentials.UserName = "typed";
            // A random ID that no stored entry has.
            Connection missing = Rdp(string.Empty, Guid.NewGuid().ToString());
            ProgramState.Add(none, missing);

            // The none case still returns a resolved object, only with an empty user name. The
            // missing case returns null.
            Assert.Equal(string.Empty, CredentialTypeManager.GetCredentialResolved(none, none.CredentialConnectionID, CredentialRepositoryDestination.Connection).UserName);
            Assert.Null(CredentialTypeManager.GetCredentialResolved(missing, missing.CredentialConnectionID, CredentialRepositoryDestination.Connection));
        }
    }
}
