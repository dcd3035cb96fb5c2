/*
 * Drives entry settings pages and entry-level helpers against the shared ProgramState and checks
 * that what a page shows or stores survives a save or export. Most tests prepare the display and
 * GTK, build a Connection of one type, and open its settings view. Many then clear the model value
 * the page loaded before asserting that Save returns true and writes the shown value back. Private
 * widgets are reached by field name through ProgramState.Field, so renaming a field such as cbType
 * or txtSearch breaks these tests. DataEntry builds data entry connections of one sub-type.
 */
using Client.Views.Connections.DataEntrySettings;
using Client.Views.Connections.DocumentSettings;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Client
{
    /// <summary>
    /// An xUnit collection runs its tests one at a time, so these tests can share ProgramState with
    /// the other classes in the "Program" collection without racing.
    /// </summary>
    [Collection("Program")]
    public class EntrySettingsTests
    {
        // A web browser entry whose web settings are not the defaults is stored (its one-time password code size is valid).
        [Fact]
        public void WebBrowserEntryWithWebSettingsIsStored()
        {
            var web = new Connection { ConnectionType = ConnectionType.WebBrowser, Name = "site" };
            web.Web.ProxyEnabled = true;

            // The assertion can only pass if serialization of the whole entry completes and writes
            // the changed flag as an XML element.
            Assert.Contains("<ProxyEnabled>true</ProxyEnabled>", SerializationManager.SaveObjectToString(web));
        }

        // The Web and Credential data entry pages keep the user name they show when saved.
        [Fact]
        public void WebAndCredentialDataEntriesKeepTheirUserName()
        {
            // Display and GTK are prepared before any view is built. Every test here that
            // constructs a GTK widget starts with these two calls.
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var web = DataEntry(DataEntryConnectionType.Web);
            web.DataEntry.WebUserName = "ann";
            Assert.True(new WebDataEntrySettingsView(web).Save());
            var credential = DataEntry(DataEntryConnectionType.Credential);
            credential.DataEntry.UserName = "bob";
            Assert.True(new CredentialDataEntrySettingsView(credential).Save());

            // Checked after both saves, so each page must write the value it loaded back into the
            // entry rather than blanking it.
            Assert.Equal("ann", web.DataEntry.WebUserName);
            Assert.Equal("bob", credential.DataEntry.UserName);
        }

        // A built-in rich text document keeps its text: the page stores it as the entry's document attachment.
        [Fact]
        public void RichTextDocumentKeepsItsText()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var document = new Connection { ConnectionType = ConnectionType.Document, Name = "notes" };
            document.Document.DocumentType = DocumentConnectionType.Rtf;
            document.Document.Data = System.Text.Encoding.UTF8.GetBytes("hello");
            Assert.True(new TextRTFDocumentSettingsView(document).Save());
            ProgramState.Add(document);
            // With EmbeddedDataInfo cleared after the save, the export below has to find the text
            // through what the page stored for the document.
            document.EmbeddedDataInfo = null;

            Assert.Equal("hello", DocumentTypeManager.ExportDocumentToString(document));
        }

        // In the text editor, deleting all the text by hand is an edit that can be undone.
        [Fact]
        public void DeletingAllTheTextInTheEditorCanBeUndone()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            // A plain Gtk.TextView is created only for its handle, which the editor view wraps.
            var view = new global::Client.Views.Controls.Editor.UndoRedoTextView(new Gtk.TextView().Handle);
            view.Buffer.Text = "hello";
            Gtk.TextIter start = view.Buffer.StartIter, end = view.Buffer.EndIter;
            // The delete is bracketed as one user action, so it reaches the buffer the way a
            // keyboard edit would, and Undo is expected to restore all five characters.
            view.Buffer.BeginUserAction();
            view.Buffer.Delete(ref start, ref end);
            view.Buffer.EndUserAction();
            view.Undo();

            Assert.Equal("hello", view.Buffer.Text);
        }

        // The entry settings window has an SSH shell page for SSH shell entries, and it writes the host into the entry.
        [Fact]
        public void SshShellEntryHasItsSettingsPage()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var ssh = new Connection { ConnectionType = ConnectionType.SSHShell, Name = "shell" };
            ssh.Terminal.Host = "h1";
            // The factory returns a general object, and the as cast yields null when no settings
            // page exists for SSH shells, which the next assertion catches.
            var page = (object)global::Client.SettingsViewFactories.SettingsView.Create(new NativeSshShellConnectionTypeDescriptor(), ssh) as global::Client.Interfaces.ISettingPage;

            Assert.NotNull(page);
            // Clearing the host after the page has loaded means Save can only restore "h1" from
            // the page's own field.
            ssh.Terminal.Host = string.Empty;
            Assert.True(page.Save());
            Assert.Equal("h1", ssh.Terminal.Host);
        }

        // A linked document stored as the entry's attachment ("Update document") is exported again with its content.
        [Fact]
        public void DocumentStoredAsAttachmentIsExported()
        {
            var document = new Connection { ConnectionType = ConnectionType.Document, Name = "manual" };
            document.Document.DocumentType = DocumentConnectionType.Pdf;
            document.Document.DocumentDataMode = DocumentDataMode.PrivateAttachment;
            ProgramState.Add(document);
            // GetTempFileName creates an empty file with a unique name, which is then filled with
            // the text the export must return.
            string file = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "%PDF");
            // UpdateDocument takes the file into the entry, whose data mode is PrivateAttachment,
            // so the export reads from that attachment.
            ConnectionManager.UpdateDocument(document, file);

            Assert.Equal("%PDF", DocumentTypeManager.ExportDocumentToString(document));
        }

        // A text secure note turned into a markdown note keeps its text when saved.
        [Fact]
        public void SecureNoteTurnedToMarkdownKeepsItsText()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var note = DataEntry(DataEntryConnectionType.SecureNote);
            note.DataEntry.SecureNoteType = SecureNoteType.Text;
            note.DataEntry.SecureNoteRtf = "hello";
            var view = new SecureNoteDataEntrySettingsView(note);
            var type = ProgramState.Field<Gtk.ComboBox>(view, "cbType");
            // Foreach stops as soon as the callback returns true. The row whose column 1 holds
            // MarkDown becomes active, and every other row is skipped by returning false.
            type.Model.Foreach((model, path, iter) =>
            {
                if ((SecureNoteType)model.GetValue(iter, 1) != SecureNoteType.MarkDown)
                    return false;
                type.SetActiveIter(iter);
                return true;
            });

            Assert.True(view.Save());
            Assert.Equal(SecureNoteType.MarkDown, note.DataEntry.SecureNoteType);
            Assert.Equal("hello", note.DataEntry.SecureNoteRtf);
        }

        // The password list page keeps the passwords that its search hides when saved.
        [Fact]
        public void PasswordListKeepsHiddenPasswords()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var list = new Connection { ConnectionType = ConnectionType.Credential, Name = "list" };
            list.Credentials.PasswordList = new[] { new PasswordListItem { Host = "h1" }, new PasswordListItem { Host = "h2" } };
            var view = new global::Client.Views.Connections.CredentialSettings.PasswordListCredentialSettingsView(list);
            // The search text "h1" hides the h2 row, yet the save must still store both items, so
            // the length stays 2.
            ProgramState.Field<Gtk.Entry>(view, "txtSearch").Text = "h1";

            Assert.True(view.Save());
            Assert.Equal(2, list.Credentials.PasswordList.Length);
        }

        // The PassPortal credential page keeps its custom URL, and the remote tools page its server and port, when saved.
        [Fact]
        public void CredentialAndRemoteToolsPagesKeepTheServerTheyShow()
        {
            LayoutTests.Display.Ensure();
            LayoutTests.GtkInit.Ensure();
            var passPortal = new Connection { ConnectionType = ConnectionType.Credential, Name = "passportal" };
            passPortal.Credentials.PassPortalHostMode = PassPortalHostMode.Custom;
            passPortal.Credentials.PassPortalUrl = "https://passportal.example.test";
            passPortal.Credentials.PassPortalUsername = "ann";
            passPortal.Credentials.PassPortalPassword = "pw";
            passPortal.Credentials.PassPortalOrganizationPassphrase = "phrase";
            passPortal.Credentials.PassPortalPasswordID = "1";
            var page = new global::Client.Views.Connections.CredentialSettings.PassPortalCredentialSettingsView(passPortal);
            // Checked before clearing the model, to show the page took its URL from the entry when
            // it was built.
            Assert.Equal("https://passportal.example.test", ProgramState.Field<Gtk.Entry>(page, "txtUrl").Text);
            passPortal.Credentials.PassPortalUrl = string.Empty;
            Assert.True(page.Save());

            var rdp = new Connection { ConnectionType = ConnectionType.RDPConfigured, Name = "rdp" };
            rdp.RemoteCommand.Mode = RemoteCommandMode.CustomServer;
            rdp.RemoteCommand.Host = "proxy1";
            rdp.RemoteCommand.Port = 9000;
            var tools = new global::Client.Views.Connections.ConnectionRemoteToolsSettingsView(rdp);
            // As with the PassPortal URL, the model is cleared after the page is built, so Save
            // must bring back the custom server and port the page holds.
            rdp.RemoteCommand.Host = null;
            rdp.RemoteCommand.Port = 0;
            Assert.True(tools.Save());

            Assert.Equal("https://passportal.example.test", passPortal.Credentials.PassPortalUrl);
            Assert.Equal("proxy1", rdp.RemoteCommand.Host);
            Assert.Equal(9000, rdp.RemoteCommand.Port);
        }

        /// <summary>
        /// Builds a DataEntry connection with a single type info of the given sub-type and an empty
        /// string. The sub-type's name is used as the entry name.
        /// </summary>
        private static Connection DataEntry(DataEntryConnectionType type)
        {
            var connection = new Connection { ConnectionType = ConnectionType.DataEntry, Name = type.ToString() };
            connection.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo(type, string.Empty) };
            return connection;
        }
    }
}
