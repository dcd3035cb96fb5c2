using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Client.Windows;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using DialogResult = System.Windows.Forms.DialogResult;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using PortService = Daldevel.RemoteDesktopManager.Kernel.PortService;

namespace Client
{
    // The prompts and selection windows of IUIService: entries, data sources, connection logs, files, sign-ins.
    public partial class GtkUIService
    {
        #region Entries, data sources, files

        public bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool isNew)
        {
            if (info == null)
                return false;

            // The info is marked as configured for Google Authenticator only when the window is
            // accepted. A null info or a cancel leaves it unchanged and returns false.
            return RunWindow(new GoogleAuthenticatorFactorWindow(!isNew), () =>
            {
                info.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
                info.IsConfigured = true;
                return true;
            }, false);
        }

        // A free port that is none of the excluded ones (nor a well-known one, nor one in use on this computer).
        public int GeneratePort(int[] excludedPorts, string host)
        {
            return PortService.RandomPort(excludedCustomPorts: excludedPorts, checkPortInUse: true);
        }

        public bool PromptBeforeConnectionMessage(ConnectionEvents events)
        {
            return RunWindow(new BeforeConnectionPromptMessageWindow(events), () => true, false);
        }

        // Asks whether to trust a server certificate the system does not.
        public bool PromptForCertificate(X509Certificate certificate, string server)
        {
            if (certificate == null)
                return false;

            // The X509Certificate2 copy provides the subject, issuer, thumbprint and validity
            // dates shown. The dates use the current culture's short date format.
            var certificate2 = new X509Certificate2(certificate);
            string message = string.Format("{0}\n\n{1}: {2}\n{3}: {4}\n{5}: {6}\n{7}: {8:d} - {9:d}",
                string.Format(MsgResources.TheCertificateOfXIsNotTrustedDoYouWantToContinue, server),
                "Subject", certificate2.Subject, "Issuer", certificate2.Issuer, "Thumbprint", certificate2.Thumbprint, "Valid", certificate2.NotBefore, certificate2.NotAfter);
            // Only an explicit Yes trusts the certificate; any other answer refuses it.
            return RunMessage(MessageType.Warning, ButtonsType.YesNo, null, message, ResponseType.No) == ResponseType.Yes;
        }

        public Connection SelectCredential()
        {
            // Lists every credential entry of the connection service, with no group chosen.
            var window = new SelectCredentialWindow(ConnectionService.CredentialsAndCredentialDataEntries, string.Empty, true);
            return RunWindow(window, () => window.SelectedConnection, null);
        }

        public ICredentialTypeResult SelectCredentialType()
        {
            var window = new TypeDescriptorSelectionWindow(ConnectionType.Credential, null);
            // When the selected descriptor's value is not a CredentialResolverConnectionType, or
            // nothing is selected, the answer is Default with an empty subtype.
            return RunWindow(window, () => new CredentialTypeResult
            {
                CredentialType = window.SelectedDescriptor?.TypeValue is CredentialResolverConnectionType type ? type : CredentialResolverConnectionType.Default,
                ConnectionSubType = window.SelectedDescriptor?.SubType ?? string.Empty
            }, new CredentialTypeResult { Canceled = true });
        }

        public BaseConnectionDataSource SelectDataSource()
        {
            // The current data source is preselected; the answer is null when cancelled.
            return Choose(UIResources.gbDataSource, DataSourceManager.DataSources, d => d.Name, DataSourceManager.DataSource);
        }

        public string SelectHost(string host)
        {
            var window = new SelectComputerWindow();
            return RunWindow(window, () => window.SelectedHost, null);
        }

        // A variable name ("$NAME$") among those the parameters ask for.
        public string SelectVariable(SelectVariableParameter parameters)
        {
            // Null parameters include entry and global variables but not environment ones.
            var names = new List<string>();
            if (parameters == null || parameters.IncludeEntryVariables)
                names.AddRange(VariableManager.GetVariablesForMode(VariableMode.OnlyCurrent).Keys);
            if (parameters == null || parameters.IncludeGlobal)
                names.AddRange(VariableManager.GetVariablesForMode(VariableMode.Global).Keys);
            if (parameters != null && parameters.IncludeEnvironment)
                names.AddRange(VariableManager.EnvironmentVariables.Select(v => v.Name));

            // Distinct drops names found in more than one source and keeps the first position, so
            // the order is entry, global, then environment names. The answer is null when
            // cancelled.
            return Choose(UIResources.gbVariables, names.Distinct().ToArray(), n => n, null);
        }

        public bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string loggedUser, string connectionUsername, string machineName, string date, string prompt, string client)
        {
            var window = new AlreadyOpenedConfirmationWindow(connection)
            {
                UserName = userName,
                DatabaseUsername = loggedUser,
                ConnectionUser = connectionUsername,
                MachineName = machineName,
                OpenedSince = date,
                Comment = prompt,
                Session = client
            };
            return RunWindow(window, () => true, false);
        }

        // Opens the entry settings window on the entry of the parameters; the answer says whether the user
        // accepted (the caller saves the entry).
        public object ShowConnectionEditor(IConnectionEditorParameters parameters)
        {
            if (parameters?.Connection == null)
                return null;

            // Parameters of another IConnectionEditorParameters type are wrapped, keeping only
            // their Connection.
            var editorParameters = parameters as ConnectionEditorParameters ?? new ConnectionEditorParameters { Connection = parameters.Connection };
            return RunWindow(ConnectionEditorManager.GetEditor(editorParameters), () => new ConnectionEditorResult(true), new ConnectionEditorResult(false));
        }

        public void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            // Shown only when a log is given; the answer is discarded.
            RunWindow(new ConnectionLogCloseConnectionCommentWindow(connectionLog.StartDateTime, connectionLog.EndDateTime, true) { Comment = connectionLog.ClosePrompt }, () => true, false);
        }

        public void ShowConnectionLogEntryView(ConnectionLogEntity connectionLog)
        {
            if (connectionLog != null)
                RunWindow(new ConnectionLogEntryWindow(connectionLog), () => true, false);
        }

        public ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string name, bool commentRequired, bool ticketNumberRequired, bool isCredentialViewed)
        {
            var window = new ConnectionLogOpenConnectionCommentWindow(isCredentialViewed)
            {
                Name = name,
                IsRequired = commentRequired,
                IsTicketRequired = ticketNumberRequired
            };
            // A cancel answers the shared LogComment.Cancel, never null.
            return RunWindow(window, () => new LogComment(window.Comment, window.TicketNumber), LogComment.Cancel);
        }

        public void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog != null)
                RunWindow(new ConnectionLogOpenConnectionCommentWindow(false, true) { Comment = connectionLog.Prompt }, () => true, false);
        }

        // Asks the message that goes with a status change of the entry.
        public IConnectionLogResult ShowConnectionStatusMessage(Connection connection, string message)
        {
            // A null connection gives an empty title.
            var window = new ConnectionLogNoteWindow { Message = message, Title = connection?.Name ?? string.Empty };
            return RunWindow(window, () => new LogComment(window.Message, string.Empty), LogComment.Cancel);
        }

        /// <summary>
        /// Runs on the GTK thread; the true only fits the function form OnGtkThread takes.
        /// </summary>
        public void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource) => OnGtkThread(() =>
        {
            UIManager.ShowDiagnoseMCDFOfflineCache(dataSource);
            return true;
        });

        public void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache) => OnGtkThread(() =>
        {
            UIManager.ShowDiagnoseSQLiteOfflineCache(dataSource, cache);
            return true;
        });

        public IConnectionLogResult ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog)
        {
            var window = new ConnectionLogCloseConnectionCommentWindow(connectionLog?.StartDateTime, connectionLog?.EndDateTime) { Comment = connectionLog?.ClosePrompt };
            return RunWindow(window, () => new LogComment(window.Comment, window.TicketNumber), LogComment.Cancel);
        }

        public IConnectionLogResult ShowEditConnectionLogNote(ConnectionLogEntity connectionLog)
        {
            var window = new ConnectionLogNoteWindow { Message = connectionLog?.Message };
            return RunWindow(window, () => new LogComment(window.Message, string.Empty), LogComment.Cancel);
        }

        public IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog)
        {
            var window = new ConnectionLogOpenConnectionCommentWindow { Comment = connectionLog?.Prompt };
            return RunWindow(window, () => new LogComment(window.Comment, window.TicketNumber), LogComment.Cancel);
        }

        // The offline password: asked (twice when new); the user may also clear it.
        public IOfflinePasswordResult ShowOfflinePassword(string password, bool isNew)
        {
            // The Clear button's own response id. It must differ from GTK's ResponseType values,
            // which are negative.
            const int ClearResponse = 10;
            return OnGtkThread<IOfflinePasswordResult>(() =>
            {
                var dialog = new PromptDialog(UIResources.FrmOfflineSecurity_WizardTitle);
                Entry first = dialog.AddField(UIResources.lblPassword, password, true);
                Entry second = isNew ? dialog.AddField(UIResources.lblConfirmPassword, password, true) : null;
                dialog.AddButton(UIResources.butClear, ClearResponse);
                // The same dialog is shown again after a mismatch, so the typed values stay. Every
                // exit destroys the dialog.
                while (true)
                {
                    int response = RunDialogKeep(dialog);
                    // Clear is checked before Accepted, so it is not taken for a cancel.
                    if (response == ClearResponse)
                    {
                        dialog.Destroy();
                        return new OfflinePasswordResult { Cleared = true };
                    }

                    if (!Accepted(response))
                    {
                        dialog.Destroy();
                        return new OfflinePasswordResult { Canceled = true };
                    }

                    // An existing password has no confirmation field, so any text is accepted, an
                    // empty one included.
                    if (second == null || first.Text == second.Text)
                    {
                        // The text is read before Destroy frees the entry widget.
                        string text = first.Text;
                        dialog.Destroy();
                        return new OfflinePasswordResult { Password = text };
                    }

                    this.ShowValidationMessage(MsgResources.ThePasswordsDoNotMatch);
                }
            });
        }

        public void ShowOpenPanel(string filter, bool multiSelect, Action<string[]> onClosed)
        {
            // A pattern like "*.txt" is trimmed to "txt", since the other overloads take bare
            // extensions. A null or empty filter means no filter.
            this.ShowOpenPanel(string.IsNullOrEmpty(filter) ? null : new[] { filter.TrimStart('*', '.') }, multiSelect, onClosed, true, false);
        }

        public void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed)
        {
            this.ShowOpenPanel(filter, multiSelect, onClosed, true, false);
        }

        public void ShowOpenPanel(string[] filter, bool multiSelect, Action<string[]> onClosed, bool checkFileExists, bool showHiddenFiles)
        {
            string[] files = OnGtkThread(() =>
            {
                var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.butCancel, ResponseType.Cancel, UIResources.butOk, ResponseType.Accept)
                {
                    SelectMultiple = multiSelect,
                    ShowHidden = showHiddenFiles
                };
                AddFilter(dialog, filter);
                // Filenames are read before the dialog is destroyed.
                string[] chosen = RunDialogKeep(dialog) == (int)ResponseType.Accept ? dialog.Filenames : null;
                dialog.Destroy();
                return chosen;
            });

            // Files that no longer exist are dropped. When none remain, or on cancel, onClosed is
            // not called.
            if (files != null && checkFileExists)
                files = files.Where(File.Exists).ToArray();

            if (files != null && files.Length > 0)
                onClosed?.Invoke(files);
        }

        public void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed)
        {
            this.ShowSavePanel(filter, fileName, showOverwritePrompt, addExtension, onClosed, false);
        }

        public void ShowSavePanel(string[] filter, string fileName, bool showOverwritePrompt, bool addExtension, Action<string> onClosed, bool showHiddenFiles)
        {
            string file = OnGtkThread(() =>
            {
                var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save, UIResources.butCancel, ResponseType.Cancel, UIResources.butOk, ResponseType.Accept)
                {
                    DoOverwriteConfirmation = showOverwritePrompt,
                    ShowHidden = showHiddenFiles
                };
                AddFilter(dialog, filter);
                // The chooser opens in the given path's folder when that folder exists, with the
                // bare file name filled in.
                if (!string.IsNullOrEmpty(fileName))
                {
                    string folder = Path.GetDirectoryName(fileName);
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                        dialog.SetCurrentFolder(folder);
                    dialog.CurrentName = Path.GetFileName(fileName);
                }

                string chosen = RunDialogKeep(dialog) == (int)ResponseType.Accept ? dialog.Filename : null;
                dialog.Destroy();
                return chosen;
            });

            if (string.IsNullOrEmpty(file))
                return;

            // The first filter's extension is added only when the chosen name has none. For
            // example, "report" with the filter {"csv", "txt"} becomes "report.csv". The chooser
            // never saw that name, so the overwrite question is asked here.
            if (addExtension && filter != null && filter.Length > 0 && string.IsNullOrEmpty(Path.GetExtension(file)))
            {
                file += "." + filter[0];
                // Declining to replace drops the save; onClosed is not called.
                if (showOverwritePrompt && File.Exists(file)
                    && RunMessage(MessageType.Warning, ButtonsType.YesNo, null, string.Format("The file \"{0}\" already exists. Do you want to replace it?", Path.GetFileName(file)), ResponseType.No) != ResponseType.Yes)
                    return;
            }

            onClosed?.Invoke(file);
        }

        public Connection ShowSelectCredentialsFromList(Connection[] connections, string group, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            var window = new SelectCredentialWindow(connections ?? new Connection[0], group ?? string.Empty, true)
            {
                HidePrivateVault = !promptFromPrivateVault && !isPrivateVaultSearch
            };
            return RunWindow(window, () => window.SelectedConnection, null);
        }

        public Connection ShowSelectEntry(Connection[] connections)
        {
            return OnGtkThread(() => UIManager.ShowSelectEntry(connections, null, null));
        }

        public string ShowSelectFromAlternateHostList(string[] hosts)
        {
            var window = new SelectAlternateHostWindow(hosts ?? new string[0]);
            return RunWindow(window, () => window.SelectedItem, null);
        }

        public ReportDescriptor ShowSelectReport()
        {
            return Choose(UIResources.gbReports, ReportManager.Reports, r => r.Name, null);
        }

        // Picks one or several templates (all the data source's templates when none are given).
        public ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool allowUseCredentials, bool allowMultiSelect, bool isOpenWithParameters)
        {
            // Null means all templates; an empty array shows an empty list.
            Connection[] choices = templates ?? TemplateManager.Templates.ToArray();
            return OnGtkThread<ISelectTemplateResult>(() =>
            {
                var dialog = new PromptDialog(UIResources.gbTemplates);
                // A row shows TemplateName, or Name when that is empty; row i stands for
                // choices[i].
                var list = dialog.AddList(choices.Select(t => string.IsNullOrEmpty(t.TemplateName) ? t.Name : t.TemplateName).ToArray(), allowMultiSelect);
                CheckButton useCredentials = allowUseCredentials ? dialog.AddCheck(UIResources.chkUseCredentialsFromTemplate, true) : null;
                int response = RunDialogKeep(dialog);
                // Rows are read before Destroy. With several selected, TemplateId is the first
                // selected row's ID.
                int[] rows = list.Selection.GetSelectedRows().Select(p => p.Indices[0]).ToArray();
                bool useTemplateCredentials = useCredentials?.Active ?? false;
                dialog.Destroy();

                // A cancel, or an accept with no row selected, answers Cancel.
                if (!Accepted(response) || rows.Length == 0)
                    return new TemplateResult { Result = DialogResult.Cancel };

                return new TemplateResult
                {
                    Result = DialogResult.OK,
                    TemplateId = choices[rows[0]].ID.ToString(),
                    TemplateIds = rows.Select(r => choices[r].ID).ToArray(),
                    UseCredentialsFromTemplate = useTemplateCredentials
                };
            });
        }

        // Lists the offline changes to send to the data source; the user keeps or drops each. False when cancelled.
        public bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline)
        {
            // Nothing to synchronize counts as accepted.
            if (changes == null || changes.Count == 0)
                return true;

            return OnGtkThread(() =>
            {
                var dialog = new PromptDialog(MsgResources.SynchronizeOfflineChanges);
                // Each box starts checked unless the change's Accept is false. The name comes from
                // the offline copy, else from the live one.
                var checks = changes.Select(c => dialog.AddCheck((c.Offline ?? c.Live)?.Name ?? string.Empty, c.Accept ?? true)).ToList();
                bool accepted = Accepted(RunDialogKeep(dialog));
                for (int i = 0; i < changes.Count; i++)
                    changes[i].Accept = accepted && checks[i].Active;
                dialog.Destroy();
                return accepted;
            });
        }

        #endregion

        #region Sign-ins

        public string ShowLoginPassword(string title, IImage image)
        {
            return OnGtkThread(() => UIManager.ShowLoginPassword(title));
        }

        public IUserLoginResult ShowSshLogin(string userName)
        {
            string[] values = Prompt(UIResources.lblLogin, new[] { UIResources.lblUserName, UIResources.lblPassword }, new[] { userName, string.Empty }, new[] { false, true });
            // An SSH login has no domain field, so the domain is sent empty.
            return values == null ? UserLoginResult.Cancel : new UserLoginResult(values[0], string.Empty, values[1]);
        }

        public IUserLoginResult ShowUserLogin(string userName, string domain, string password)
        {
            string[] values = Prompt(UIResources.lblLogin, new[] { UIResources.lblUserName, UIResources.lblDomain, UIResources.lblPassword }, new[] { userName, domain, password }, new[] { false, false, true });
            return values == null ? UserLoginResult.Cancel : new UserLoginResult(values[0], values[1], values[2]);
        }

        // The password of a vault; empty when cancelled.
        public string ShowVaultLogin(string vaultName, Daldevel.Drawing.Image image)
        {
            // A cancel and an empty password both give an empty string.
            return Prompt(vaultName, new[] { UIResources.lblPassword }, new[] { string.Empty }, new[] { true })?[0] ?? string.Empty;
        }

        public IXmlMasterKeyLoginResult ShowXmlMasteyKeyLogin()
        {
            var window = new AskMasterKeyWindow();
            return RunWindow(window, () => new MasterKeyResult { MasterKey = window.MasterKey }, new MasterKeyResult { Canceled = true });
        }

        // One of a server data source's vaults.
        public ISelectRepositoryResult ShowSelectRepository(RepositoryEntity[] repositories, RepositoryEntity initialSelection)
        {
            // The initial selection is matched by ID to an item of the list, because Choose finds
            // the current item through Array.IndexOf. When no item matches, the given object is
            // passed and nothing is preselected.
            RepositoryEntity current = initialSelection == null ? null : repositories?.FirstOrDefault(r => r != null && r.ID == initialSelection.ID) ?? initialSelection;
            // Null items are skipped; a repository without a name is shown by ToString.
            RepositoryEntity chosen = Choose(UIResources.lblVaults, (repositories ?? new RepositoryEntity[0]).Where(r => r != null), r => r.Name ?? r.ToString(), current);
            return new SelectRepositoryResult { Canceled = chosen == null, Repository = chosen };
        }

        private class SelectRepositoryResult : ISelectRepositoryResult
        {
            public bool Canceled { get; set; }
            public RepositoryEntity Repository { get; set; }
        }

        // The reason given to CyberArk AIM for reading a password.
        public IPromptCyberArkAIMResult ShowPromptCyberArkAIM()
        {
            string[] values = Prompt("CyberArk AIM", new[] { UIResources.lblReason }, new[] { string.Empty }, new[] { false });
            // Result is null when cancelled.
            return new PromptCyberArkAIMResult { Canceled = values == null, Result = values?[0] };
        }

        private class PromptCyberArkAIMResult : IPromptCyberArkAIMResult
        {
            public bool Canceled { get; set; }
            public string Result { get; set; }
        }

        public string ShowRecordingFileNamePrompt(string fileName)
        {
            // Null when cancelled.
            return Prompt(UIResources.gbSessionRecording, new[] { UIResources.lblFileName }, new[] { fileName }, new[] { false })?[0];
        }

        #endregion

        #region Prompt helpers

        // Asks the values of labelled fields; null when cancelled.
        private static string[] Prompt(string title, string[] labels, string[] values, bool[] hidden)
        {
            return OnGtkThread(() =>
            {
                var dialog = new PromptDialog(title);
                // When given, values and hidden need at least as many items as labels. Null means
                // empty, visible fields.
                var entries = labels.Select((label, i) => dialog.AddField(label, values?[i], hidden?[i] ?? false)).ToList();
                // The texts are read before Destroy frees the entries.
                string[] result = Accepted(RunDialogKeep(dialog)) ? entries.Select(e => e.Text).ToArray() : null;
                dialog.Destroy();
                return result;
            });
        }

        // Picks one item of a list; null (default) when cancelled.
        private static T Choose<T>(string title, IEnumerable<T> items, Func<T, string> text, T current) where T : class
        {
            T[] choices = (items ?? Enumerable.Empty<T>()).ToArray();
            return OnGtkThread(() =>
            {
                var dialog = new PromptDialog(title);
                var list = dialog.AddList(choices.Select(text).ToArray(), false);
                // current is found with Array.IndexOf; when it is null or not found, nothing is
                // preselected.
                int index = Array.IndexOf(choices, current);
                if (index >= 0)
                    list.Selection.SelectPath(new TreePath(new[] { index }));
                int response = RunDialogKeep(dialog);
                TreePath[] rows = list.Selection.GetSelectedRows();
                dialog.Destroy();
                // The first selected row is mapped back to its item by index.
                return Accepted(response) && rows.Length > 0 ? choices[rows[0].Indices[0]] : null;
            });
        }

        // Runs a dialog over the current window without destroying it (its widgets are read after).
        private static int RunDialogKeep(Dialog dialog)
        {
            // The dialog is registered as the current modal window, so dialogs opened from it take
            // it as parent. It is unregistered even when Run throws.
            UIManager.RegisterModalWindow(dialog);
            try
            {
                return dialog.Run();
            }
            finally
            {
                UIManager.UnregisterModalWindow();
            }
        }

        private static void AddFilter(FileChooserDialog dialog, string[] extensions)
        {
            if (extensions == null || extensions.Length == 0)
                return;

            // Each extension matches both lower and upper case. For example, "csv" gives "*.csv"
            // and "*.CSV".
            var filter = new FileFilter { Name = string.Join(", ", extensions.Select(e => "*." + e)) };
            foreach (string extension in extensions)
            {
                filter.AddPattern("*." + extension);
                filter.AddPattern("*." + extension.ToUpperInvariant());
            }

            dialog.AddFilter(filter);
            // An all-files filter follows, so the user can still pick any file.
            var all = new FileFilter { Name = "*" };
            all.AddPattern("*");
            dialog.AddFilter(all);
        }

        // A plain dialog of labelled fields, check boxes or a list, with OK and Cancel.
        private sealed class PromptDialog : Dialog
        {
            private readonly Grid grid = new Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            private int row;

            /// <summary>
            /// The dialog is modal over the current modal window and is destroyed with it.
            /// </summary>
            public PromptDialog(string title) : base(title ?? string.Empty, UIManager.GetCurrentModalWindow(), DialogFlags.Modal | DialogFlags.DestroyWithParent)
            {
                this.AddButton(UIResources.butCancel, ResponseType.Cancel);
                this.AddButton(UIResources.butOk, ResponseType.Ok);
                // OK is the default, so Enter in a field (ActivatesDefault) accepts the dialog.
                this.DefaultResponse = ResponseType.Ok;
                this.ContentArea.PackStart(this.grid, true, true, 0);
                this.grid.ShowAll();
            }

            public Entry AddField(string label, string value, bool hidden)
            {
                var entry = new Entry(value ?? string.Empty) { Visibility = !hidden, ActivatesDefault = true, Hexpand = true };
                this.grid.Attach(new Label(label ?? string.Empty) { Xalign = 0 }, 0, this.row, 1, 1);
                // The label goes in column 0 and the field in column 1; the row counter then moves
                // on.
                this.grid.Attach(entry, 1, this.row++, 1, 1);
                this.grid.ShowAll();
                return entry;
            }

            public CheckButton AddCheck(string label, bool active)
            {
                var check = new CheckButton(label ?? string.Empty) { Active = active };
                this.grid.Attach(check, 0, this.row++, 2, 1);
                this.grid.ShowAll();
                return check;
            }

            public TreeView AddList(string[] items, bool multiple)
            {
                var store = new ListStore(typeof(string));
                foreach (string item in items)
                    store.AppendValues(item ?? string.Empty);

                var view = new TreeView(store) { HeadersVisible = false };
                view.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
                view.Selection.Mode = multiple ? SelectionMode.Multiple : SelectionMode.Single;
                // Activating a row (a double click or Enter) accepts the dialog.
                view.RowActivated += (sender, args) => this.Respond(ResponseType.Ok);
                var scroll = new ScrolledWindow { HeightRequest = 300, WidthRequest = 400 };
                scroll.Add(view);
                this.grid.Attach(scroll, 0, this.row++, 2, 1);
                this.grid.ShowAll();
                return view;
            }
        }

        #endregion

        #region Answers

        private sealed class CredentialTypeResult : ICredentialTypeResult
        {
            public bool Canceled { get; set; }

            public string ConnectionSubType { get; set; }

            public CredentialResolverConnectionType CredentialType { get; set; }
        }

        private sealed class LogComment : ILogOpenConnectionComment
        {
            /// <summary>
            /// The shared cancel answer; its message and ticket number are null.
            /// </summary>
            public static readonly LogComment Cancel = new LogComment(null, null) { Canceled = true };

            public LogComment(string message, string ticketNumber)
            {
                this.Message = message;
                this.TicketNumber = ticketNumber;
            }

            public bool Canceled { get; private set; }

            public string Message { get; }

            public string TicketNumber { get; }
        }

        private sealed class OfflinePasswordResult : IOfflinePasswordResult
        {
            public bool Canceled { get; set; }

            public bool Cleared { get; set; }

            public string Password { get; set; }
        }

        private sealed class TemplateResult : ISelectTemplateResult
        {
            public DialogResult Result { get; set; }

            public string TemplateId { get; set; }

            /// <summary>
            /// Empty rather than null when cancelled.
            /// </summary>
            public Guid[] TemplateIds { get; set; } = new Guid[0];

            public bool UseCredentialsFromTemplate { get; set; }
        }

        private sealed class UserLoginResult : IUserLoginResult
        {
            /// <summary>
            /// Cancel2 has a private setter and is exposed only through the explicit
            /// IUserLoginResult.Cancel.
            /// </summary>
            public static readonly UserLoginResult Cancel = new UserLoginResult(null, null, null) { Cancel2 = true };

            public UserLoginResult(string userName, string domain, string password)
            {
                this.UserName = userName;
                this.Domain = domain;
                this.Password = password;
            }

            bool IUserLoginResult.Cancel => this.Cancel2;

            public string Domain { get; }

            public string Password { get; }

            public string UserName { get; }

            private bool Cancel2 { get; set; }
        }

        private sealed class MasterKeyResult : IXmlMasterKeyLoginResult
        {
            public bool Canceled { get; set; }

            public string MasterKey { get; set; }
        }

        #endregion
    }
}
