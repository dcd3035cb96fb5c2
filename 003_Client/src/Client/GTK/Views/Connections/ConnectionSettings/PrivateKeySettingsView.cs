/*
 * Edits how a connection gets its SSH private key: from a file, from pasted key data, from a vault
 * attachment, from a vault private-key reference, or from a dynamic reference. The constructors
 * load the widget tree from a builder definition and bind its fields and signal handlers.
 * LoadSettings then fills the key-type combo, two list stores of credential entries and the text
 * fields from a DataPrivateKey. Changing the key type enables the widgets that fit it and points
 * the shared vault/repository combo at one store or the other. Each of the three save methods
 * first calls SaveToDataPrivateKey, which validates the input and builds a fresh DataPrivateKey,
 * then writes that result to a different place on a connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// The attribute ties this view to PrivateKeyCredentialResolverConnectionTypeDescriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(PrivateKeyCredentialResolverConnectionTypeDescriptor))]
    public class PrivateKeySettingsView :
        SshShellConnectionSettings.BaseSshShellConnectionSettingsView, ISettingPage
    {
        /// <summary>
        /// Column 1 of the combo models holds the value object (the key type, or the Connection
        /// appended by LoadSettings), while column 0 holds the display name.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        /// <summary>
        /// These readonly fields are filled by builder.Autoconnect in the private constructor and
        /// stay null until that call has run.
        /// </summary>
        [Builder.Object] private readonly Image imgShowPassphrase;
        [Builder.Object] private readonly Entry txtPassphrase;
        [Builder.Object] private readonly Entry txtFile;
        [Builder.Object] private readonly Button butPrivateKeyTypeBrowse;
        [Builder.Object] private readonly Button butShowPassphrase;
        [Builder.Object] private readonly Button butPasswordGenerator;
        [Builder.Object] private readonly Button butFileBrowse;
        [Builder.Object] private readonly Button butClear;
        [Builder.Object] private readonly Button butPaste;
        [Builder.Object] private readonly Button butPrivateKeyBrowse;
        [Builder.Object] private readonly CheckButton ckbAlwaysAskPassphrase;
        [Builder.Object] private readonly TextView txtVwPrivateKey;
        [Builder.Object] private readonly ComboBox cbPrivateKeyType;
        [Builder.Object] private readonly ComboBox cbVaultRepository;
        [Builder.Object] private readonly ListStore privateKeyTypeStore;
        [Builder.Object] private readonly ListStore vaultStore;
        [Builder.Object] private readonly ListStore repositoryStore;

        /// <summary>
        /// Only the Connection constructor sets this field; it is still null while LoadSettings
        /// runs, and it stays null for views built from a DataPrivateKey, which the parameterless
        /// Save dereferences.
        /// </summary>
        private readonly Connection connection;

        /// <summary>
        /// ConnectionToPrivateKey is evaluated in the constructor chain, so the widgets are already
        /// loaded before this body stores the connection.
        /// </summary>
        public PrivateKeySettingsView(Connection connection) : this(ConnectionToPrivateKey(connection))
        {
            this.connection = connection;
        }

        public PrivateKeySettingsView(DataPrivateKey dataPrivateKey) : this(dataPrivateKey, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.PrivateKeySettingsView"))
        {

        }

        /// <summary>
        /// The base class wraps the native handle of the builder's "MainWidget". Autoconnect must
        /// come before Translate and LoadSettings, because both use the bound fields.
        /// </summary>
        PrivateKeySettingsView(DataPrivateKey dataPrivateKey, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            LoadSettings(dataPrivateKey);
        }

        /// <summary>
        /// Returns None when no combo row is active, so none of the file or data checks in
        /// SaveToDataPrivateKey apply.
        /// </summary>
        private PrivateKeyType CurrentPrivateKeyType
        {
            get
            {
                if (cbPrivateKeyType.GetActiveIter(out var iter))
                {
                    return (PrivateKeyType)privateKeyTypeStore.GetValue(iter, COMBOBOX_INDEX_VALUE);
                }

                return PrivateKeyType.None;
            }
        }

        /// <summary>
        /// Reads from whichever store is currently attached; yields null when the model is null
        /// (every key type other than the two vault kinds), when no row is active, or when column 1
        /// is not a Connection.
        /// </summary>
        private Connection CurrentVaultOrRepository
        {
            get
            {
                if (cbVaultRepository.GetActiveIter(out var iter))
                {
                    return cbVaultRepository.Model?.GetValue(iter, COMBOBOX_INDEX_VALUE) as Connection;
                }

                return null;
            }
        }

        /// <summary>
        /// Writes the validated key into the connection's own credentials; the prompt flag is kept
        /// only when the saved passphrase is null or empty.
        /// </summary>
        public bool Save()
        {
            if (!SaveToDataPrivateKey(out var dataPrivateKey))
            {
                return false;
            }

            // The connection ID goes on the connection itself while the rest goes under
            // Credentials, mirroring how ConnectionToPrivateKey reads them.
            connection.PrivateKeyConnectionID = dataPrivateKey.PrivateKeyConnectionID;
            connection.Credentials.PrivateKeyData = dataPrivateKey.PrivateKeyData;
            connection.Credentials.PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            connection.Credentials.PrivateKeyType = dataPrivateKey.PrivateKeyType;
            connection.Credentials.PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            connection.Credentials.PrivateKeyOverrideUsername =  dataPrivateKey.PrivateKeyOverrideUsername;
            connection.Credentials.PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(connection.Credentials.PrivateKeyPassPhrase);

            return true;
        }

        /// <summary>
        /// The parameter shadows the connection field, and the whole DataPrivateKey is passed to
        /// the terminal settings of the given connection.
        /// </summary>
        public override bool Save(Connection connection)
        {
            if (!SaveToDataPrivateKey(out var dataPrivateKey))
            {
                return false;
            }

            connection.Terminal.SetPrivateKey(dataPrivateKey);

            return true;
        }

        /// <summary>
        /// Uses the same validation as the other saves but stores the result as the SSH gateway key
        /// instead.
        /// </summary>
        internal bool SaveGatewayPrivateKeyData(Connection connection)
        {
            if (!SaveToDataPrivateKey(out var gatewayPrivateKey))
            {
                return false;
            }

            connection.Terminal.SetSSHGatewayPrivateKey(gatewayPrivateKey);

            return true;
        }

        /// <summary>
        /// Static because it runs in the constructor chain before the instance exists; it combines
        /// the credential-derived key with the connection-level key connection ID.
        /// </summary>
        private static DataPrivateKey ConnectionToPrivateKey(Connection connection)
        {
            var privateKey = connection.Credentials.ToPrivateKey();
            privateKey.PrivateKeyConnectionID = connection.PrivateKeyConnectionID;

            return privateKey;
        }

        private void LoadSettings(DataPrivateKey dataPrivateKey)
        {
            // Selects the enum entry equal to the stored key type.
            this.cbPrivateKeyType.PopulateLocalized<PrivateKeyType>(value => value == dataPrivateKey.PrivateKeyType, null);

            // Vault entries come from PrivateConnectionService, keeping only credentials whose
            // type is PrivateKey; the ordinal sort is case-sensitive, so "Beta" sorts before
            // "alpha".
            List<Connection> vaultRepositories = new List<Connection>();
            PrivateConnectionService.CredentialsAndCredentialDataEntries.Where(credential => credential.Credentials.CredentialType == CredentialResolverConnectionType.PrivateKey).ForEach(credential => vaultRepositories.Add(credential));
            vaultRepositories.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));
            vaultRepositories.ForEach(value =>
            {
                TreeIter iter = this.vaultStore.AppendValues(value.NameFull, value);

                // A row is made active only when the stored type is VaultPrivateKeyRef and the
                // stored ID string equals the entry's ID as text.
                if (dataPrivateKey.PrivateKeyType == PrivateKeyType.VaultPrivateKeyRef)
                {
                    if (dataPrivateKey.PrivateKeyConnectionID == value.ID.ToString())
                    {
                        this.cbVaultRepository.SetActiveIter(iter);
                    }
                }
            });

            // Repository entries come from ConnectionService and back the VaultAttachment type;
            // the same filter and sort apply.
            List<Connection> repositories = new List<Connection>();
            ConnectionService.CredentialsAndCredentialDataEntries.Where(credential => credential.Credentials.CredentialType == CredentialResolverConnectionType.PrivateKey).ForEach(credential => repositories.Add(credential));
            repositories.Sort((a, b) => string.Compare(a.NameFull, b.NameFull, StringComparison.Ordinal));
            repositories.ForEach(value =>
            {
                TreeIter iter = this.repositoryStore.AppendValues(value.NameFull, value);

                if (dataPrivateKey.PrivateKeyType == PrivateKeyType.VaultAttachment)
                {
                    if (dataPrivateKey.PrivateKeyConnectionID == value.ID.ToString())
                    {
                        this.cbVaultRepository.SetActiveIter(iter);
                    }
                }
            });

            // Passphrase, file and key text are loaded whatever the type, so switching type in the
            // combo does not lose them.
            this.txtPassphrase.Text = dataPrivateKey.PrivateKeyPassPhrase;
            this.ckbAlwaysAskPassphrase.Active = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            this.txtFile.Text = dataPrivateKey.PrivateKeyFileName;
            this.txtVwPrivateKey.Buffer.Text = dataPrivateKey.PrivateKeyData;
        }

        /// <summary>
        /// Checks run in order: key data present, file name present, then file exists. Each failure
        /// shows a message and returns false, with the out value left as a new, unfilled object.
        /// Example: File type with "always ask" checked gives an empty passphrase, the typed file
        /// name and empty data. Types outside the switch keep only the type, the prompt flag and
        /// the empty strings.
        /// </summary>
        private bool SaveToDataPrivateKey(out DataPrivateKey dataPrivateKey)
        {
            dataPrivateKey = new DataPrivateKey();
            
            if (this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyData && string.IsNullOrEmpty(this.txtVwPrivateKey.Buffer.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.PrivateKeyDataIsRequired);
                return false;
            }

            if (this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile && string.IsNullOrEmpty(this.txtFile.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.PrivateKeyFilenameIsRequired);
                return false;
            }

            if (this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile &&
                !File.Exists(VariableManager.ExpandVariables(this.txtFile.Text)))
            {
                UIManager.ShowErrorMessage(MsgResources.PrivateKeyFileDoesNotExist);
                return false;
            }

            dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
            dataPrivateKey.PrivateKeyData = string.Empty;
            dataPrivateKey.PrivateKeyConnectionID = string.Empty;
            dataPrivateKey.PrivateKeyPromptForPassPhrase = this.ckbAlwaysAskPassphrase.Active;
            dataPrivateKey.PrivateKeyType = this.CurrentPrivateKeyType;

            switch (dataPrivateKey.PrivateKeyType)
            {
                case PrivateKeyType.PrivateKeyFile:
                    if (!dataPrivateKey.PrivateKeyPromptForPassPhrase)
                    {
                        dataPrivateKey.PrivateKeyPassPhrase = this.txtPassphrase.Text;
                    }
                    dataPrivateKey.PrivateKeyFileName = this.txtFile.Text;
                    break;
                case PrivateKeyType.PrivateKeyData:
                    if (!dataPrivateKey.PrivateKeyPromptForPassPhrase)
                    {
                        dataPrivateKey.PrivateKeyPassPhrase = this.txtPassphrase.Text;
                    }
                    // The data type also keeps whatever is in the file box, even though that box
                    // is disabled for this type.
                    dataPrivateKey.PrivateKeyFileName = this.txtFile.Text;
                    dataPrivateKey.PrivateKeyData = this.txtVwPrivateKey.Buffer.Text;
                    break;
                case PrivateKeyType.VaultAttachment:
                case PrivateKeyType.VaultPrivateKeyRef:
                    // Falls back to an empty ID when no vault or repository row is chosen.
                    dataPrivateKey.PrivateKeyConnectionID = this.CurrentVaultOrRepository?.ID.ToString() ?? string.Empty;
                    break;

            }

            return true;
        }

        /// <summary>
        /// Enables or disables widgets based on the key type. The passphrase widgets need both a
        /// file or data type and an unchecked "always ask" box. The browse button is hidden unless
        /// the type is DynamicPrivateKeyRef.
        /// </summary>
        private void OnPrivateKeyTypeChange(object sender, EventArgs args)
        {
            this.butPrivateKeyTypeBrowse.Visible = this.CurrentPrivateKeyType == PrivateKeyType.DynamicPrivateKeyRef;
            this.cbVaultRepository.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.VaultAttachment || this.CurrentPrivateKeyType == PrivateKeyType.VaultPrivateKeyRef;
            this.txtPassphrase.Sensitive = this.butShowPassphrase.Sensitive = this.butPasswordGenerator.Sensitive = (this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile || this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyData) && !this.ckbAlwaysAskPassphrase.Active;
            this.ckbAlwaysAskPassphrase.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile || this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyData;
            this.txtFile.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile;
            this.butFileBrowse.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyFile;
            this.butClear.Sensitive = this.butPaste.Sensitive = this.butPrivateKeyBrowse.Sensitive = this.CurrentPrivateKeyType == PrivateKeyType.PrivateKeyData;

            // Swapping the model makes CurrentVaultOrRepository read from the list that matches
            // the type; for other types it reads nothing.
            switch (this.CurrentPrivateKeyType)
            {
                case PrivateKeyType.VaultAttachment:
                    this.cbVaultRepository.Model = this.repositoryStore;
                    break;
                case PrivateKeyType.VaultPrivateKeyRef:
                    this.cbVaultRepository.Model = this.vaultStore;
                    break;
                default:
                    this.cbVaultRepository.Model = null;
                    break;
            }
        }

        /// <summary>
        /// Reachable only for DynamicPrivateKeyRef, the one type for which this button is visible.
        /// </summary>
        private void OnPrivateKeyTypeBrowse(object sender, EventArgs args)
        {
            ActionService.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// A null or empty result (for example a cancelled generator) leaves the current passphrase
        /// unchanged.
        /// </summary>
        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var generatedPass = UIManager.ShowPasswordGenerator(true);

            this.txtPassphrase.Text = !string.IsNullOrEmpty(generatedPass) ? generatedPass : this.txtPassphrase.Text;
        }

        /// <summary>
        /// Entry.Visibility false masks the characters; each click flips masking and swaps the icon
        /// to match.
        /// </summary>
        private void TogglePassphraseVisibility(object sender, EventArgs args)
        {
            if (txtPassphrase.Visibility)
            {
                this.imgShowPassphrase.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtPassphrase.Visibility = false;
            }
            else
            {
                this.imgShowPassphrase.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtPassphrase.Visibility = true;
            }
        }

        /// <summary>
        /// Looks only at the checkbox, not at the key type.
        /// </summary>
        private void OnAlwaysAskPassphraseToggle(object sender, EventArgs args)
        {
            this.txtPassphrase.Sensitive = this.butPasswordGenerator.Sensitive = this.butShowPassphrase.Sensitive = !this.ckbAlwaysAskPassphrase.Active;
        }

        /// <summary>
        /// The chooser opens in the user's home folder and lists only "*.ppk" files; the path is
        /// written only on Accept, and the dialog is destroyed on every path.
        /// </summary>
        private void OnFileBrowse(object sender, EventArgs args)
        {
            var privateKeyFileTypes = new[] { "ppk" };

            FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
            dialog.Filter = new FileFilter();
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(privateKeyFileTypes, ext => dialog.Filter.AddPattern("*." + ext));

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                this.txtFile.Text = dialog.Filename;
            }

            dialog.Destroy();
        }

        /// <summary>
        /// Asks for confirmation only when the box already has text; any answer other than Yes
        /// leaves it unchanged.
        /// </summary>
        private void OnPrivateKeyPaste(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(this.txtVwPrivateKey.Buffer.Text) && UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOverridePrivateKeyInformations) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            this.txtVwPrivateKey.Buffer.Text = ClipboardManager.GetText();
        }

        /// <summary>
        /// Same confirmation rule as paste, applied before the buffer is cleared.
        /// </summary>
        private void OnPrivateKeyClear(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(this.txtVwPrivateKey.Buffer.Text) && UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouWantToDeletePrivateKeyInformations) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }

            this.txtVwPrivateKey.Buffer.Clear();
        }

        /// <summary>
        /// Unlike OnFileBrowse, this loads the chosen file's contents into the key text box rather
        /// than storing its path.
        /// </summary>
        private void OnPrivateKeyDataBrowse(object sender, EventArgs args)
        {
            var privateKeyFileTypes = new[] { "ppk" };

            FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);
            dialog.Filter = new FileFilter();
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(privateKeyFileTypes, ext => dialog.Filter.AddPattern("*." + ext));

            if (dialog.Run() == (int)ResponseType.Accept)
            {
                try
                {
                    var data = File.ReadAllText(dialog.File.Path);

                    // Trimming runs only when the text ends with the platform newline, and TrimEnd
                    // then strips every trailing CR and LF character: on Linux "KEY\n\n" becomes
                    // "KEY", while on Windows "KEY\n" does not end with "\r\n" and is kept as is.
                    if (data.EndsWith(Environment.NewLine))
                    {
                        data = data.TrimEnd(Environment.NewLine.ToCharArray());
                    }

                    txtVwPrivateKey.Buffer.Text = data;
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    UIManager.ShowErrorMessage(MsgResources.UnableToLoadTheData + "\r\n" + e.Message);
                }
            }

            dialog.Destroy();
        }
    }
}
