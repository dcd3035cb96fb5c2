/*
 * Carries out the user's commands as static methods that menus and views call, passing an
 * IConnectionSource for the current selection or a single entry. Dialogs are run modally and
 * destroyed afterwards, and their choices are read before Destroy. Changes go through the business
 * managers: ConnectionManager adds, saves, deletes, opens entries and extracts their fields. After
 * most changes, RefreshConnections redraws the main window. AddEntry, Clone,
 * EditConnection(source) and EditRootSettings all end in EditConnection(parameters), which edits
 * existing entries on a copy. File writes happen in the save panel's callback, and the password
 * commands check CanCopyPassword before reading secrets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Client.Interfaces;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using RemoteDesktopManager.AddOn;
using Clipboard = Gtk.Clipboard;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using UIService = Daldevel.RemoteDesktopManager.Kernel.UIService;
using WebBrowserService = Daldevel.RemoteDesktopManager.Kernel.WebBrowserService;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // What the menus, buttons and views of the client do: add, edit, open, copy, delete, export entries, and the
    // application's own commands. The action states (ActionStateManager) say when each is available.
    public static class ActionManager
    {
        /// <summary>
        /// These base addresses are used by the browser commands near the end; the account command
        /// appends a path to HomeUrl.
        /// </summary>
        private const string HomeUrl = "https://remotedesktopmanager.com";
        private const string HelpUrl = "https://help.remotedesktopmanager.com";
        private const string ForumUrl = "https://forum.remotedesktopmanager.com";

        // The password analyzer report runs on data sources that hold the password history.
        public static bool SupportPasswordAnalyzer => ConnectionManager.DataSource != null && ReportManager.IsSupported;

        #region Adding, editing, deleting

        /// <summary>
        /// Flow: the add kind picks the entry family (None means a session). An optional dialog
        /// asks whether the new session goes under the selected one. The type window then picks a
        /// descriptor, CreateConnection builds the entry in the selected folder, and an editor
        /// saves it.
        /// </summary>
        public static void AddEntry(IConnectionSource source, AddConnectionType addConnectionType)
        {
            ConnectionType kind = ToConnectionKind(addConnectionType);

            // A session added while a session is selected: the user chooses a new entry or a sub connection of it.
            Connection parent = kind == ConnectionType.None && source?.IsConnectionRootSelected == false ? source.CurrentConnectionWithGroup : null;
            // asChild stays false unless the sub-connection dialog was shown and accepted.
            bool asChild = false;
            // The question is asked only for a top-level session entry and only when sub
            // connections are supported; for a folder, credential, data or document add, parent is
            // already null.
            if (parent != null && !parent.IsChild && SubConnectionManager.IsSupported && ConnectionDefinitionManager.IsSessionType(parent))
            {
                var childWindow = new AddEntryAsChildWindow(parent);
                int answer;
                try
                {
                    answer = childWindow.Run();
                }
                finally
                {
                    childWindow.Destroy();
                }

                // Accept means adding as a child and Reject means adding as a separate entry; any
                // other answer, such as closing the dialog, cancels the whole add.
                if (answer != (int)ResponseType.Accept && answer != (int)ResponseType.Reject)
                    return;
                asChild = answer == (int)ResponseType.Accept;
            }

            IConnectionTypeDescriptor descriptor;
            var typeWindow = new TypeDescriptorSelectionWindow(kind, null);
            try
            {
                // Cancel, or OK without a selection, ends the add before any entry is created; the
                // descriptor is kept past the window's Destroy.
                if (typeWindow.Run() != (int)ResponseType.Ok || typeWindow.SelectedDescriptor == null)
                    return;

                descriptor = typeWindow.SelectedDescriptor;
            }
            finally
            {
                typeWindow.Destroy();
            }

            // The new entry goes into the folder selected in the source; with no source it lands
            // at the root (an empty group).
            string group = source?.CurrentGroup ?? string.Empty;
            Connection connection = CreateConnection(descriptor, kind, group);
            if (connection == null)
                return;

            if (asChild)
            {
                // The child is attached to a copy of the parent, so the stored parent is unchanged
                // when the editor is cancelled. That copy is then saved with the parent passed
                // alongside it.
                Connection edited = parent.Copy();
                connection.Parent = edited;
                // The child goes to the editor directly rather than through EditConnection,
                // because it is stored as part of its parent rather than added on its own.
                if (!(UIService.ShowConnectionEditor(new ConnectionEditorParameters { Connection = connection, IsNew = true }) is ConnectionEditorResult result) || !result.Edited)
                    return;
                edited.AddChild(connection);
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, parent);
                RefreshConnections(false, false, true, false);
                return;
            }

            // A top-level new entry is added by EditConnection, and the main window then selects
            // it.
            if (EditConnection(new ConnectionEditorParameters { Connection = connection, IsNew = true }) == DialogResult.OK)
            {
                UIService.FrmMain?.SelectConnection(connection);
            }
        }

        public static void Clone(IConnectionSource source)
        {
            Connection original = source?.CurrentConnectionWithGroup;
            if (original == null)
                return;

            // The copy gets a copy name computed from the original's name, type and folder. It is
            // then edited as a new entry, so nothing is stored unless the user accepts.
            Connection copy = ConnectionManager.CloneConnection(original, true);
            copy.Name = ConnectionManager.FormatCopyName(original.Name, original.ConnectionType, original.Group);

            if (EditConnection(new ConnectionEditorParameters { Connection = copy, IsNew = true }) == DialogResult.OK)
            {
                UIService.FrmMain?.SelectConnection(copy);
            }
        }

        public static void EditConnection(IConnectionSource source)
        {
            Connection connection = source?.CurrentConnectionWithGroup;
            if (connection == null)
                return;

            EditConnection(new ConnectionEditorParameters { Connection = connection });
        }

        // Opens the entry settings window on a copy of the entry; saves it (adds it when new) when the user accepts.
        public static DialogResult EditConnection(ConnectionEditorParameters parameters)
        {
            Connection original = parameters?.Connection;
            if (original == null)
                return DialogResult.Cancel;

            // A new entry is edited directly because it is not stored yet; an existing one is
            // copied, so Cancel leaves it untouched.
            Connection edited = parameters.IsNew ? original : original.Copy();
            parameters.Connection = edited;

            // parameters.Connection points at the edited object while the editor runs and is
            // restored in the finally block, so the caller's parameters end up holding the
            // original whatever the outcome.
            var editor = ConnectionEditorManager.GetEditor(parameters);
            try
            {
                // Any response but Accept, including closing the window, returns Cancel without
                // saving.
                if (editor.Run() != (int)ResponseType.Accept)
                    return DialogResult.Cancel;
            }
            finally
            {
                editor.Destroy();
                parameters.Connection = original;
            }

            // The root settings entry has its own store. A new entry is added to the data source,
            // and an existing one is saved with its original given alongside the edited copy.
            if (edited.ConnectionType == ConnectionType.Root)
            {
                RootConnectionManager.Save(edited);
            }
            else if (parameters.IsNew)
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, edited, false);
            }
            else
            {
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, edited, original);
            }

            // The list is redrawn after every accepted edit; goOnline is true, so an offline
            // client first tries to go online.
            RefreshConnections(false, false, true, false);
            return DialogResult.OK;
        }

        public static void EditRootSettings()
        {
            // Without a root entry there is nothing to edit.
            Connection root = RootConnectionManager.RootConnection;
            if (root != null)
                EditConnection(new ConnectionEditorParameters { Connection = root });
        }

        public static void EditMyPersonalCredentials()
        {
            TemplateManager.EditMyPersonalCredentials();
        }

        // The personal private key is kept in the personal credentials, edited the same way.
        public static void EditMyPersonalPrivateKey()
        {
            TemplateManager.EditMyPersonalCredentials();
        }

        /// <summary>
        /// Renaming runs in the tree itself: the source must be the tree, or a tree-backed source
        /// whose TreeView is one; any other source does nothing.
        /// </summary>
        public static void BeginRename(IConnectionSource source)
        {
            (source as Client.Views.Controls.ConnectionTreeView ?? (source as ITreeConnectionSource)?.TreeView as Client.Views.Controls.ConnectionTreeView)?.BeginRename();
        }

        /// <summary>
        /// Moves a folder and everything under it. Renaming "A\B" to "A\C" turns the group "A\B\X"
        /// into "A\C\X", while "A\BC" stays as it is because the old name must be followed by a
        /// backslash. The entry with ignoreID is skipped.
        /// </summary>
        public static void RenameGroup(string oldName, string newName, Guid ignoreID)
        {
            // Empty names or an identical name do nothing; the comparison is case-sensitive, so a
            // change of case alone is still applied.
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName) || string.Equals(oldName, newName, StringComparison.Ordinal))
                return;

            foreach (Connection connection in ConnectionManager.Connections.Where(c => c.ID != ignoreID))
            {
                string group = connection.Group ?? string.Empty;
                if (string.Equals(group, oldName, StringComparison.Ordinal) || group.StartsWith(oldName + "\\", StringComparison.Ordinal))
                {
                    // The copy keeps the entry's state before the change for SaveConnection.
                    Connection original = connection.Copy();
                    connection.Group = newName + group.Substring(oldName.Length);
                    // A folder entry whose group is the old name itself also takes the last part
                    // of the new name ("A\C" names it "C"); folders deeper down keep their names.
                    if (connection.IsGroupType(true) && string.Equals(group, oldName, StringComparison.Ordinal))
                        connection.Name = newName.Split('\\').Last();
                    ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection, original);
                }
            }
        }

        public static void DeleteConnections(IConnectionSource source)
        {
            // The selection includes folders; the question names the entry when one is selected
            // and gives the count otherwise.
            Connection[] selection = source?.CurrentConnectionsWithGroups ?? new Connection[0];
            if (selection.Length == 0)
                return;

            string message = selection.Length == 1
                ? string.Format(MsgResources.DoYouReallyWantToDeleteTheSessionX, selection[0].Name)
                : string.Format(MsgResources.DoYouReallyWantToDeleteTheXSelectedEntries, selection.Length);

            if (UIService.ShowYesNoQuestionMessage(message) != DialogResult.Yes)
                return;

            foreach (Connection connection in selection)
            {
                // Entries the user may not delete are skipped without a message; the rest are
                // deleted one by one, and the list is redrawn once at the end.
                if (SecurityManager.EnableDelete(connection))
                    ConnectionManager.DeleteConnection(ConnectionManager.DataSource, connection);
            }

            RefreshConnections(false, false, true, false);
        }

        /// <summary>
        /// Only document entries can be updated. The open panel is filtered by the document's type,
        /// and the first chosen file replaces the document; a null or empty file list changes
        /// nothing.
        /// </summary>
        public static void UpdateDocument(IConnectionSource source)
        {
            Connection connection = source?.CurrentConnection;
            if (connection == null || connection.ConnectionType != ConnectionType.Document)
                return;

            UIService.ShowOpenPanel(DocumentTypeManager.GetFilter(connection), false, files =>
            {
                if (files != null && files.Length > 0)
                    ConnectionManager.UpdateDocument(connection, files[0]);
            });
        }

        public static void ExportDocumentAs(IConnectionSource source, bool askFileName)
        {
            Connection connection = source?.CurrentConnection;
            if (connection == null || connection.ConnectionType != ConnectionType.Document)
                return;

            // Without asking, the document is written under its stored file name, or under the
            // entry name when it has none; when asking, that name is proposed in the save panel.
            // An empty path writes nothing.
            string fileName = connection.Document.Filename ?? connection.Name;
            Action<string> save = path =>
            {
                if (!string.IsNullOrEmpty(path))
                    System.IO.File.WriteAllBytes(path, DocumentTypeManager.ExportDocumentToBytes(connection));
            };

            if (askFileName)
                UIService.ShowSavePanel(DocumentTypeManager.GetFilter(connection), fileName, true, true, save);
            else
                save(fileName);
        }

        public static void AddToLocalFavorite(IConnectionSource source)
        {
            // A null folder means the user cancelled and nothing is added; an empty one means the
            // root of the favorites.
            string folderName = SelectFavoriteFolder();
            if (folderName == null)
                return;

            foreach (Connection connection in source?.CurrentConnectionsWithGroups ?? new Connection[0])
                FavoriteManager.AddToFavorite(connection, folderName);

            RefreshConnections(false, false, true, false);
        }

        // The favorite folder the user picks (empty for the root, null on Cancel); the root when there is no folder.
        private static string SelectFavoriteFolder()
        {
            // With no named folder there is nothing to pick, so the root is used without showing
            // the window.
            if (!FavoriteManager.Folders.Any(f => !string.IsNullOrEmpty(f.Name)))
                return string.Empty;

            var window = new SelectFavoriteFolderWindow();
            try
            {
                return window.Run() == (int)ResponseType.Ok ? window.CurrentCustomFolder : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Removing needs no folder choice; the favorite folders are saved once, after all
        /// removals.
        /// </summary>
        public static void RemoveFromLocalFavorite(IConnectionSource source)
        {
            foreach (Connection connection in source?.CurrentConnectionsWithGroups ?? new Connection[0])
                FavoriteManager.RemoveFromFavorite(connection);

            FavoriteManager.SaveFavoriteFolders();
            RefreshConnections(false, false, true, false);
        }

        // Shows a report in a tab: the entries (Entries), each credential or VPN entry with the entries that use it, or
        // the strength and age of each entry's password (password analyzer).
        public static void ShowReport(ReportDescriptor report)
        {
            // Every report works on all entries except folders.
            Connection[] entries = ConnectionManager.Connections.Where(c => c.ConnectionType != ConnectionType.Group).ToArray();
            string html;
            // The entries report is the HTML export with states shown; the other reports are
            // tables built here.
            if (report.ReportType == ReportType.Connection)
            {
                html = HtmlExportManager.Export(entries, report.Name, new HtmlExportParameters { ShowState = true });
            }
            else
            {
                bool vpn = report.ReportType == ReportType.VPNEntryUsage;
                var rows = new System.Text.StringBuilder();
                // Each cell's text is HTML-encoded, so names holding < or & do not break the
                // table.
                string Cell(string text) => "<td>" + text.HtmlEncode() + "</td>";
                // Gives the folder and name, e.g. "Servers\Web01", or the name alone at the root.
                string PathOf(Connection c) => string.IsNullOrEmpty(c.GroupMain) ? c.Name : c.GroupMain + "\\" + c.Name;
                if (report.ReportType == ReportType.PasswordAnalyser)
                {
                    rows.AppendLine($"<tr><th>{UIResources.lblName}</th><th>{UIResources.lblPassword}</th><th>{UIResources.gbPasswordAges}</th></tr>");
                    foreach (Connection entry in entries)
                    {
                        // Entries without a resolved password are left out of the analyzer table.
                        string password = ConnectionTypeManager.GetHostPassword(entry, false);
                        if (string.IsNullOrEmpty(password))
                            continue;

                        var history = entry.MetaInformation?.PasswordHistory;
                        // The age is the whole number of days since the first history item's
                        // change date, so 40.7 days gives 40 followed by the days label; an entry
                        // without history gets an empty cell.
                        string age = history?.Length > 0 ? $"{(int)(DateTime.Now - history[0].ModifiedDateTime).TotalDays} {UIResources.lblDaysLowercase}" : string.Empty;
                        rows.AppendLine("<tr>" + Cell(PathOf(entry)) + Cell(PasswordStrengthManager.GetQualityText(Helpers.PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password))) + Cell(age) + "</tr>");
                    }
                }
                else
                {
                    rows.AppendLine($"<tr><th>{UIResources.lblName}</th><th>{UIResources.lblEntries}</th></tr>");
                    // The usage reports list each credential entry, or each VPN entry for the VPN
                    // report, with the entries pointing to it. A match is by
                    // CredentialConnectionID, or by the VPN settings' ExistingSessionID, compared
                    // with the ID text ignoring case.
                    foreach (Connection used in entries.Where(c => c.ConnectionType == (vpn ? ConnectionType.VPN : ConnectionType.Credential)))
                    {
                        string id = used.ID.ToString();
                        var users = entries.Where(c => string.Equals(vpn ? c.VPN?.ExistingSessionID : c.CredentialConnectionID, id, StringComparison.OrdinalIgnoreCase));
                        // The users share one cell, separated by <br>; each path is encoded before
                        // the join, and the used entry's name is encoded by Cell.
                        rows.AppendLine("<tr>" + Cell(used.Name) + "<td>" + string.Join("<br>", users.Select(c => PathOf(c).HtmlEncode())) + "</td></tr>");
                    }
                }

                // The page embeds the report's own CSS and uses the encoded report name as its
                // heading.
                html = $"<html><head><meta charset=\"utf-8\"><style>{ReportManager.GetOptionReportCSS(report.ReportID)}</style></head><body><h2>{report.Name.HtmlEncode()}</h2><table>{rows}</table></body></html>";
            }

            // The report opens in a tab tied to a Report entry created here that only carries the
            // name.
            var tab = new Connection { Name = report.Name, ConnectionType = ConnectionType.Report };
            var view = new Client.Views.Embedded.EmbeddedReportViewerView(new EmbeddedConnectionResult(ConnectionType.Report, tab, OpenConnectionMode.Embedded), report, html);
            EmbeddedViewManager.Open(tab, view, true, OpenConnectionMode.Embedded, false, report.ImageSmall);
        }

        public static void ExpandAll(ITreeConnectionSource source) => source?.ExpandAll();

        public static void CollapseAll(ITreeConnectionSource source) => source?.CollapseAll();

        #endregion

        #region Opening and closing sessions

        public static ConnectionResult OpenConnection(Connection connection) => OpenConnection(connection, OpenConnectionMode.Normal);

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode)
        {
            // A null entry gives null without calling ConnectionManager; the one-argument overload
            // uses the Normal mode.
            return connection == null ? null : ConnectionManager.OpenConnection(connection, mode);
        }

        public static ConnectionResult OpenConnections(OpenConnectionMode mode, IConnectionSource source)
        {
            return OpenConnections(source?.CurrentConnections ?? new Connection[0], mode, source, true);
        }

        public static ConnectionResult OpenConnections(Connection[] connections, OpenConnectionMode mode)
        {
            return OpenConnections(connections, mode, null, true);
        }

        public static ConnectionResult OpenConnections(Connection[] connections, OpenConnectionMode mode, IConnectionSource source, bool warnOnMultipleOpen)
        {
            // No entries gives null. A single entry opens directly with the mode, and several go
            // through OpenConnections, which receives the warn-on-multiple-open flag.
            if (connections == null || connections.Length == 0)
                return null;

            if (connections.Length == 1)
                return ConnectionManager.OpenConnection(connections[0], mode);

            return ConnectionManager.OpenConnections(connections, new OpenConnectionParameter(mode) { WarnOnMultipleOpen = warnOnMultipleOpen });
        }

        public static void CloseConnection(IConnectionSource source)
        {
            // Each current entry is closed in turn through the overload below.
            foreach (Connection connection in source?.CurrentConnections ?? new Connection[0])
                CloseConnection(connection);
        }

        // Closes the session of the entry, in a tab or outside.
        public static void CloseConnection(Connection connection)
        {
            if (connection == null)
                return;

            // A session shown in a tab closes through its view, and any other session through
            // ConnectionManager. Either way, the automatic check-in runs and the main window's
            // command states are refreshed.
            IEmbeddedView view = EmbeddedViewManager.GetEmbeddedView(connection);
            if (view != null)
                EmbeddedViewManager.Close(view);
            else
                ConnectionManager.CloseConnection(connection);

            CheckInAutomaticallyOnClose(connection);
            UIService.FrmMain?.SetControlStates();
        }

        // An entry checked out automatically when it was opened is checked in again when its session closes.
        public static void CheckInAutomaticallyOnClose(Connection connection)
        {
            // Checks the entry in only when it was checked out automatically and by the current
            // user; a manual check-out, or one by someone else, stays as it is.
            if (connection == null || !ConnectionStateManager.IsAutomaticCheckOut(connection) || !ConnectionStateManager.IsCheckOutFromCurrentUser(connection))
                return;

            // A sub connection is checked in through its parent entry.
            if (connection.IsChild)
                connection = connection.Parent;

            ConnectionManager.DataSource.State.CheckIn(connection.ID);
            LogManager.LogConnectionCheckedIn(connection);
            ConnectionStateManager.RefreshConnectionStates();
        }

        public static void ShowQuickConnect()
        {
            var window = new QuickConnectWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        #endregion

        #region Clipboard and passwords

        /// <summary>
        /// The Can* checks call the extractors with false as the second argument, and the Copy*
        /// methods call them with true; a null entry fails every Can* check.
        /// </summary>
        public static bool CanCopyDomain(Connection connection) => connection != null && !string.IsNullOrEmpty(ConnectionManager.ExtractDomain(connection, false));

        public static bool CanCopyHostName(Connection connection) => connection != null && !string.IsNullOrEmpty(ConnectionManager.ExtractHostName(connection, false));

        /// <summary>
        /// True when at least one of the entries has a host name.
        /// </summary>
        public static bool CanCopyHostName(Connection[] connections) => connections != null && connections.Any(CanCopyHostName);

        public static bool CanCopyPassword(Connection connection) => connection != null && SecurityRoleManager.CanViewPassword(connection);

        public static bool CanCopySerial(Connection connection) => connection != null && !string.IsNullOrEmpty(ConnectionManager.ExtractSerial(connection));

        public static bool CanCopyUrl(Connection connection) => connection != null && !string.IsNullOrEmpty(ConnectionManager.ExtractUrl(connection, false));

        public static bool CanCopyUserName(Connection connection) => connection != null && !string.IsNullOrEmpty(ConnectionManager.ExtractUserName(connection, false));

        /// <summary>
        /// Viewing a password needs the same permission as copying it.
        /// </summary>
        public static bool CanViewPassword(Connection connection) => CanCopyPassword(connection);

        public static void CopyDomain(Connection connection) => CopyToClipboard(connection == null ? null : ConnectionManager.ExtractDomain(connection, true));

        public static void CopyHostName(Connection[] connections)
        {
            if (connections == null)
                return;

            // Host names are copied one per line, and entries without one are skipped; when none
            // has one, the clipboard is left unchanged.
            CopyToClipboard(string.Join(Environment.NewLine, connections.Select(c => ConnectionManager.ExtractHostName(c, true)).Where(h => !string.IsNullOrEmpty(h))));
        }

        public static void CopyPassword(Connection connection)
        {
            if (!CanCopyPassword(connection))
                return;

            // A one-time password credential copies its current code, as View password shows it.
            string password = IsCredentialOfType(connection, CredentialResolverConnectionType.OTP) ? OtpHelper.Generate(connection, false)?.Code
                : IsCredentialOfType(connection, CredentialResolverConnectionType.MultiCredentials) ? SelectPasswordListItem(connection)?.Password
                : ConnectionManager.ExtractPassword(connection, true);
            // A null password (a cancelled list choice or no code) copies and logs nothing;
            // otherwise the copy is logged on the entry before the clipboard is set.
            if (password == null)
                return;

            LogManager.LogConnectionInformation(connection, MsgResources.PasswordCopiedToClipboard);
            CopyToClipboard(password);
        }

        public static void CopyUrl(Connection connection) => CopyToClipboard(connection == null ? null : ConnectionManager.ExtractUrl(connection, true));

        public static void CopyUserName(Connection connection) => CopyToClipboard(connection == null ? null : ConnectionManager.ExtractUserName(connection, true));

        public static void CopyUserNameAndPassword(Connection connection)
        {
            if (!CanCopyPassword(connection))
                return;

            // User name and password go on two lines, with the password read through
            // ExtractPassword whatever the credential type.
            CopyToClipboard(ConnectionManager.ExtractUserName(connection, true) + Environment.NewLine + ConnectionManager.ExtractPassword(connection, true));
        }

        public static void ViewPassword(Connection connection)
        {
            if (!CanViewPassword(connection))
                return;

            OpenSessionComment comment = ConnectionManager.GetMessagePasswordViewed(connection);
            // A one-time password credential gets its own window showing the code; a password list
            // asks for an item first, and Cancel there shows nothing.
            if (IsCredentialOfType(connection, CredentialResolverConnectionType.OTP))
            {
                var otpWindow = new ViewOTPWindow(connection, comment);
                otpWindow.Run();
                otpWindow.Destroy();
                return;
            }

            CredentialInfo credentials = IsCredentialOfType(connection, CredentialResolverConnectionType.MultiCredentials)
                ? SelectPasswordListItem(connection)
                : ConnectionManager.ExtractCredentials(connection, true, true);
            if (credentials == null)
                return;

            // The window receives the resolved user name, domain and password, plus the
            // password-viewed comment fetched above.
            var window = new ViewPasswordWindow(connection, credentials?.UserName, credentials?.Domain, credentials?.Password, comment);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        // Resolves the credential entries of an entry into its own fields (a session opened from a copy).
        public static void ResolvePasswords(Connection connection)
        {
            if (connection == null)
                return;

            // Without resolvable credentials the entry is left as it is; otherwise its host user
            // name and password are overwritten with the resolved values.
            CredentialInfo credentials = ConnectionManager.ExtractCredentials(connection, true, true);
            if (credentials == null)
                return;

            ConnectionTypeManager.SetHostUserName(connection, credentials.UserName);
            ConnectionTypeManager.SetHostPassword(connection, credentials.Password);
        }

        // A value that may name a sensitive field or the password ("$PASSWORD$") of the entry, with it resolved.
        public static string ResolveSensitiveOrPassword(Connection connection, string value)
        {
            if (connection == null || string.IsNullOrEmpty(value))
                return value;

            // The value goes through variable replacement against the entry; a null or empty
            // value, or a null entry, returns the value unchanged.
            return VariableManager.ReplaceVariables(value, connection);
        }

        public static Connection BrowseCredentials(Connection[] connections = null)
        {
            // Without a list, the choice is among the data source's credential entries and data
            // entries holding credentials.
            var window = new CredentialSelectionWindow(connections ?? ConnectionService.CredentialsAndCredentialDataEntries);
            try
            {
                return window.Run() == (int)ResponseType.Ok ? window.SelectedConnection : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        // The credentials of the item of a password list credential that the user picks; null when none is picked.
        private static CredentialInfo SelectPasswordListItem(Connection connection)
        {
            // Items are shown in the order set by the credential's sort priority.
            var window = new SelectPasswordListEntryWindow(PasswordListHelper.SortPasswordListItems(connection.Credentials.PasswordList, connection.Credentials.PasswordListSortPriority), connection);
            try
            {
                PasswordListItem item = window.Run() == (int)ResponseType.Ok ? window.CurrentItem : null;
                return item == null ? null : new CredentialInfo { UserName = item.User, Domain = item.Domain, Password = item.Password };
            }
            finally
            {
                window.Destroy();
            }
        }

        private static bool IsCredentialOfType(Connection connection, CredentialResolverConnectionType credentialType)
        {
            // Only credential entries qualify; any other entry type gives false whatever its
            // credential settings.
            return connection.ConnectionType == ConnectionType.Credential && connection.Credentials.CredentialType == credentialType;
        }

        private static void CopyToClipboard(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            // Sets the regular clipboard rather than the primary selection; empty text leaves the
            // clipboard as it is.
            Clipboard.Get(Gdk.Selection.Clipboard).Text = text;
        }

        #endregion

        #region Export

        public static void ExportCurrentConnections(IConnectionSource source, bool xml)
        {
            // Exports the selection, folders included; an empty selection shows no dialog.
            Export(source?.CurrentConnectionsWithGroups ?? new Connection[0], xml);
        }

        public static void ExportAllConnections(bool xml)
        {
            Export(ConnectionManager.Connections, xml);
        }

        private static void Export(Connection[] connections, bool xml)
        {
            if (connections == null || connections.Length == 0)
                return;

            // These are declared outside the try so the mode window's choices outlive its Destroy.
            bool includeCredentials;
            string masterKey;
            var window = new SelectExportModeWindow();
            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                    return;

                includeCredentials = window.IncludeCredentials;
                masterKey = window.MasterKey;
            }
            finally
            {
                window.Destroy();
            }

            // XML uses the XML filter and the other format the application's default filter; the
            // proposed file name is the data source's name, or "Export" without one.
            string[] filter = xml ? FilterConsts.XML_FILTER : ApplicationManager.Descriptor.DefaultFilter;
            UIService.ShowSavePanel(filter, ConnectionManager.DataSource?.Name ?? "Export", true, true, fileName =>
            {
                if (string.IsNullOrEmpty(fileName))
                    return;

                // The native export receives the credential flag itself. The XML export without
                // credentials gets copies with credentials cleared, so the entries in memory keep
                // theirs.
                if (!xml)
                    ImportExportManager.ExportToRDMFile(fileName, connections, includeCredentials, false, false, masterKey.ToSecureString(), false);
                else
                    Kernel.ImportExportService.Instance.ExportConnectionToXmlFile(includeCredentials ? connections : connections.Select(WithoutCredential).ToArray(), fileName, masterKey);
            });
        }

        // A copy of the entry without its credentials, for an export that leaves them out.
        private static Connection WithoutCredential(Connection connection)
        {
            Connection copy = connection.Clone();
            copy.ClearCredentialsAndSecrets();
            return copy;
        }

        #endregion

        #region Data sources, vaults, refresh

        public static void EditDataSource()
        {
            var window = new DataSourceOptionsWindow();
            try
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    // On OK, the edited list replaces the options' list and is saved; if the
                    // current data source is no longer in it, the default one becomes current. The
                    // main window's data source list is refreshed even on Cancel.
                    OptionManager.Options.DataSourceList = window.DataSources.ToSortableBindingList();
                    OptionManager.SaveOptions(true);
                    if (DataSourceManager.FindDataSource(ConnectionManager.DataSource.ID) == null)
                        ConnectionManager.DataSource = DataSourceManager.GetDefaultDataSource();
                }
            }
            finally
            {
                window.Destroy();
            }

            UIService.FrmMain?.RefreshDataSources();
        }

        public static void DataSourceSystemSettings()
        {
            var window = new DataSourceSettingsWindow(ConnectionManager.DataSource);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void DataSourceSystemPermissions()
        {
            var window = new DataSourcePermissionsWindow(ConnectionManager.DataSource);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void SecurityGroupsManagement()
        {
            var window = new UserAndSecurityManagementWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void RefreshConnections(bool resetCache, bool resetUserInfo, bool goOnline, bool changingRepository, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            // Order of steps: reset the cache, go online when asked and offline, then redraw the
            // main window (through the repository-change path when the vault changed) and refresh
            // its command states.
            if (resetCache)
                ConnectionManager.ResetCache();

            if (goOnline && OfflineManager.IsOffline)
                OfflineManager.GoOnline();

            if (changingRepository)
                UIService.FrmMain?.RefreshViewChangeRepository(goOnline);
            else
                UIService.FrmMain?.RefreshView(goOnline);

            UIService.FrmMain?.SetControlStates();
        }

        public static void RefreshDashboard() => UIService.FrmMain?.RefreshDashboard();

        public static RepositoryEntity SelectRepository(RepositoryEntity current)
        {
            var window = new SelectRepositoryWindow(RepositoryManager.Repositories, current);
            try
            {
                return window.Run() == (int)ResponseType.Ok ? window.Repository : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ChangeCurrentRepository()
        {
            // Repositories are refreshed before the picker opens; a cancelled choice or a failed
            // change skips the redraw.
            RepositoryManager.Refresh();
            RepositoryEntity repository = SelectRepository(RepositoryManager.Repository);
            if (repository == null || !RepositoryManager.ChangeRepository(repository.ID))
                return;

            RefreshConnections(false, false, true, true);
        }

        public static bool ChangeMasterKey()
        {
            var window = new ChangeMasterKeyWindow();
            try
            {
                int response = window.Run();
                // The new master key is set only on OK and only for an XML-file data source.
                // Reject also counts as success, so the method returns true for OK or Reject and
                // false otherwise.
                if (response == (int)ResponseType.Ok && DataSourceManager.DataSource is BaseXmlConnectionDataSource xmlDataSource)
                    xmlDataSource.MasterKey = Daldevel.Utils.StringUtils.ToSecureString(window.MasterKey);

                return response == (int)ResponseType.Ok || response == (int)ResponseType.Reject;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void DeleteOnlineDriveFile(BaseConnectionDataSource dataSource)
        {
            // The offline file is cleared only when there is a data source and the user answers
            // Yes.
            if (dataSource == null || UIService.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToClearTheOfflineCache) != DialogResult.Yes)
                return;

            OfflineManager.ClearOfflineFile(dataSource);
        }

        public static void SaveAsRootDashboardOverView()
        {
            UIService.ShowSavePanel(FilterConsts.HTML_FILTER, "Overview.html", true, true, fileName =>
            {
                if (!string.IsNullOrEmpty(fileName))
                    System.IO.File.WriteAllText(fileName, RootDashboardOverviewManager.GenerateHtml());
            });
        }

        public static void ShowAccessRequestList()
        {
            var requests = TemporaryAccessManager.GetAccessRequests();
            // Each request shows as entry name, action and status, one per line; a request whose
            // entry is not found shows an empty name.
            UIService.ShowMessage(requests.Length == 0
                ? MsgResources.ThereIsNoAccessRequest
                : string.Join(Environment.NewLine, requests.Select(r => $"{ConnectionManager.FindConnection(r.ConnectionID)?.Name} - {LocalizationManager.GetEnumText(r.RequestedAction)} - {LocalizationManager.GetEnumText(r.Status)}")));
        }

        #endregion

        #region Application

        // Closes the program after the sessions that must not be lost were confirmed; false when the user keeps it open.
        public static bool QuitApplication()
        {
            // There are two confirmations: the exit question when that option is on, then the
            // open-sessions question when tabs hold sessions and its option is on; answering No to
            // either keeps the program running.
            if (OptionManager.Options.ConfirmExit && !UIService.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExit, false, MessageBoxIcon.Question))
                return false;

            if (EmbeddedViewManager.HasOpenedConnections && OptionManager.Options.CheckOpenedConnectionOnClose
                && UIService.ShowYesNoQuestionMessage(MsgResources.SomeSessionsAreStillOpenedDoYouWantToExit) != DialogResult.Yes)
                return false;

            (UIService.FrmMain as ILinuxMainForm)?.SaveLayout();
            (UIService.FrmMain as ILinuxMainForm)?.SaveTreeState();
            // The layout and tree state are saved before the tabs close, then all options, and
            // only after that does the GTK main loop stop.
            EmbeddedViewManager.CloseAllEmbeddedView();
            OptionManager.SaveAllOptions();
            Gtk.Application.Quit();
            return true;
        }

        public static void CheckForUpdate(bool silent)
        {
            Kernel.UpdateService.CheckForUpdateAsync(silent, false);
        }

        // The registration window; true when the product is registered once it closes.
        public static bool RegisterVersion()
        {
            // The free edition gets its own registration window; the result is read after the
            // window is destroyed, from that edition's registration state.
            Gtk.Dialog window = RegistrationManager.IsFreeEdition ? (Gtk.Dialog)new RegistrationFreeOptionWindow() : new RegistrationOptionWindow();
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }

            return RegistrationManager.IsFreeEdition ? RegistrationManager.IsRegisteredFree : RegistrationManager.IsRegisteredEnterprise;
        }

        public static void ManageLicenses(bool licensesOnly = false, string licenseID = null)
        {
            RegisterVersion();
        }

        public static void CreateRDMOAccount() => WebBrowserService.OpenBrowser(HomeUrl + "/online/register");

        public static void ShowForum() => WebBrowserService.OpenBrowser(ForumUrl);

        public static void ShowHelp() => WebBrowserService.OpenBrowser(HelpUrl);

        public static void ShowHome() => WebBrowserService.OpenBrowser(HomeUrl);

        public static void ApplicationLogs()
        {
            // A missing log file shows empty text; the view scrolls to the end and offers to clear
            // the log.
            string fileName = FileManager.LogFileName;
            string text = System.IO.File.Exists(fileName) ? System.IO.File.ReadAllText(fileName) : string.Empty;
            ShowLogFile(text, fileName, true, true);
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            UIManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        #endregion

        /// <summary>
        /// Folder, credential, data and document adds map to their entry types; any other add kind
        /// gives None, which AddEntry and CreateConnection treat as a session.
        /// </summary>
        private static ConnectionType ToConnectionKind(AddConnectionType addConnectionType)
        {
            switch (addConnectionType)
            {
                case AddConnectionType.Credential:
                    return ConnectionType.Credential;
                case AddConnectionType.Data:
                    return ConnectionType.DataEntry;
                case AddConnectionType.Document:
                    return ConnectionType.Document;
                case AddConnectionType.Group:
                    return ConnectionType.Group;
                default:
                    return ConnectionType.None;
            }
        }

        // A new entry of the type the descriptor describes, in the given folder.
        internal static Connection CreateConnection(IConnectionTypeDescriptor descriptor, ConnectionType kind, string group)
        {
            // For a session add, the descriptor's TypeValue is the session type itself. For the
            // other kinds, the entry takes the kind's type, and TypeValue becomes the sub kind
            // stored below; a credential add, for example, creates a Credential entry and sets its
            // credential type from TypeValue.
            ConnectionType connectionType = kind == ConnectionType.None && descriptor.TypeValue is ConnectionType sessionType ? sessionType : kind;
            Connection connection = ConnectionManager.CreateNewConnection(group, string.Empty, connectionType);
            if (connection == null)
                return null;

            connection.Group = group;
            // For each kind, the descriptor's TypeValue and SubType go into that kind's own
            // settings; a session keeps only the SubType on the entry.
            switch (kind)
            {
                case ConnectionType.Credential:
                    connection.Credentials.CredentialType = (CredentialResolverConnectionType)descriptor.TypeValue;
                    connection.Credentials.ConnectionSubType = descriptor.SubType;
                    break;
                case ConnectionType.DataEntry:
                    connection.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo((DataEntryConnectionType)descriptor.TypeValue, descriptor.SubType) };
                    // A new secure note is plain text, a kind whose text its settings page keeps.
                    connection.DataEntry.SecureNoteType = SecureNoteType.Text;
                    break;
                case ConnectionType.Document:
                    connection.Document.DocumentType = (DocumentConnectionType)descriptor.TypeValue;
                    connection.Document.ConnectionSubType = descriptor.SubType;
                    break;
                case ConnectionType.Group:
                    connection.GroupDetails.GroupType = (GroupConnectionType)descriptor.TypeValue;
                    connection.GroupDetails.ConnectionSubType = descriptor.SubType;
                    break;
                default:
                    connection.ConnectionSubType = descriptor.SubType;
                    break;
            }

            return connection;
        }
    }
}
