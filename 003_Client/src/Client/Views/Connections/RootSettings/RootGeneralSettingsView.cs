/*
 * Edits the general settings of the root connection: its name, the credential source and, for the
 * Default source, a user name, password and domain. FillCredentialSource fills the source combo
 * with the modes allowed by the private vault state and data source settings. It selects the mode
 * that GetCredentialSource derives from the stored CredentialConnectionID. Changing the source
 * shows the widgets that mode uses and, for repository or personal sources, reloads the credential
 * list. The settings button browses or edits credentials for the current mode. Save clears every
 * credential field and writes back only what the selected mode needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Client.Views.Controls;

namespace Client.Views.Connections.RootSettings
{
    public class RootGeneralSettingsView : Gtk.Grid, ISettingPage
    {
        /// <summary>
        /// Both credential stores keep the Connection object in column 1, next to its display name
        /// in column 0, as LoadCredentials appends them.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        [Builder.Object]
        private readonly Button butCredentialSettings;
        [Builder.Object]
        private readonly ComboBox cbCredentials;
        [Builder.Object]
        private readonly ComboBox cbCredentialSource;
        [Builder.Object]
        private readonly Entry txtRootName;
        [Builder.Object]
        private readonly Entry txtUserVaultSearch;
        [Builder.Object]
        private readonly Frame frameDefault;
        [Builder.Object]
        private readonly Entry txtDomain;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;

        public RootGeneralSettingsView(Connection connection, bool isNew) : this(connection, isNew, BuilderHelper.CreateBuilder("Views.Connections.RootSettings.RootGeneralSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect fills the [Builder.Object] fields, so it must run before anything touches
        /// them. The password strength and visibility helpers then attach to txtPassword, and the
        /// visibility button is given this connection.
        /// </summary>
        private RootGeneralSettingsView(Connection connection, bool isNew, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            Connection = connection;
            new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, this.txtPassword);
            var passwordVisibilityButton = new PasswordVisibilityButton(builder.GetObject("butShowPassword").Handle, this.txtPassword);
            passwordVisibilityButton.Connection = this.Connection;
            this.LoadSettings();

            // Long credential names are cut at the start, keeping their end visible, with the cell
            // held to 60 characters.
            if (this.cbCredentials.Cells[0] is CellRendererText cellRenderer)
            {
                cellRenderer.MaxWidthChars = 60;
                cellRenderer.Ellipsize = Pango.EllipsizeMode.Start;
            }

            FillCredentialSource();
            this.txtUserVaultSearch.Text = this.Connection.CredentialPrivateVaultSearchString;
        }

        private Connection Connection { get; }

        /// <summary>
        /// All credential fields are reset first, so a field set under a previously chosen mode
        /// does not survive a change of mode. The switch then fills only the fields the selected
        /// mode uses. The ID strings match those GetCredentialID returns for the same modes.
        /// Default has no case and leaves CredentialConnectionID empty, which GetCredentialSource
        /// reads back as Default.
        /// </summary>
        public bool Save()
        {
            Connection.Name = this.txtRootName.Text;
            Connection.Group = string.Empty;
            Connection.ConnectionType = ConnectionType.RDPConfigured;
            Connection.CredentialConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;
            Connection.CredentialConnectionGroup = string.Empty;
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialDynamicValue = string.Empty;
            Connection.CredentialDynamicDescription = string.Empty;
            Connection.CredentialPrivateVaultSearchString = string.Empty;
            Connection.CredentialInheritedMode = CredentialInheritedMode.False;
            Connection.PamCredentialID = string.Empty;
            Connection.PamCredentialName = string.Empty;

            TreeIter iter;
            switch (GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.Embedded:
                    this.Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                    break;
                case CredentialSourceMode.MyPersonalCredentials:
                    Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                    break;
                case CredentialSourceMode.UserSpecificSettings:
                    Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                    break;
                case CredentialSourceMode.Personal:
                    Connection.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                    // The selected personal credential's ID is stored apart from the fixed
                    // Personal ID. With no selection, PersonalConnectionID stays empty.
                    if (this.cbCredentials.GetActiveIter(out iter))
                    {
                        Connection.PersonalConnectionID = (this.cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE) as Connection)?.ID.ToString() ?? string.Empty;
                    }
                    break;
                case CredentialSourceMode.PersonalPrivateVault:
                    Connection.CredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    Connection.CredentialPrivateVaultSearchString = this.txtUserVaultSearch.Text;
                    break;
                // The chosen credential's own ID becomes CredentialConnectionID. Its full name is
                // kept as the saved path that LoadCredentials later matches to reselect it.
                case CredentialSourceMode.ConnectionRepository:
                    if (this.cbCredentials.GetActiveIter(out iter))
                    {
                        var credential = this.cbCredentials.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE) as Connection;
                        Connection.CredentialConnectionID = credential?.ID.ToString() ?? string.Empty;
                        Connection.CredentialConnectionSavedPath = credential?.NameFull ?? string.Empty;
                    }
                    break;
            }


            // frameDefault is visible only in Default mode (see OnCredentialModeChanged), so under
            // any other mode the user name, password and domain are saved empty.
            if (!this.frameDefault.Visible)
            {
                this.txtUsername.Text = this.txtPassword.Text = this.txtDomain.Text = string.Empty;
            }

            Connection.Root.UserName = this.txtUsername.Text;
            Connection.Root.Password = this.txtPassword.Text;
            Connection.HostDomain = this.txtDomain.Text;

            return true;
        }

        /// <summary>
        /// Lets the user pick a credential from the repository list or the private vault list,
        /// depending on the mode, then selects the matching row in cbCredentials. Nothing changes
        /// when the dialog returns null, when the pick is already selected, or when no row has the
        /// same ID.
        /// </summary>
        private void BrowseCredentials()
        {
            var connection = ActionManager.BrowseCredentials(GetCurrentCredentialSourceMode() == CredentialSourceMode.ConnectionRepository ? ConnectionService.CredentialsAndCredentialDataEntries : PrivateConnectionService.CredentialsAndCredentialDataEntries);
            if (connection != null)
            {
                if (!(this.cbCredentials.Model is ListStore list))
                {
                    return;
                }

                if (this.cbCredentials.GetActiveIter(out TreeIter iter))
                {
                    var iterConnection = (Connection)list.GetValue(iter, COLUMN_CREDENTIAL_VALUE);
                    if (connection.ID == iterConnection.ID)
                    {
                        return;
                    }
                }

                int i = 0;
                TreeIter childIter;
                // IterNthChild fails past the last row, which ends the scan. Because i is
                // post-incremented, rows 0, 1, 2 and so on are visited in order, and the first
                // match wins.
                while (list.IterNthChild(out childIter, i++))
                {
                    Connection child = (Connection)list.GetValue(childIter, COLUMN_CREDENTIAL_VALUE);

                    if (connection.ID == child.ID)
                    {
                        this.cbCredentials.SetActiveIter(childIter);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Edits the embedded credentials on a clone, so the root connection changes only when the
        /// editor is accepted.
        /// </summary>
        private void EditEmbeddedCredentialEntry()
        {
            var connection = this.Connection.Clone(true, false);
            connection.ConnectionType = ConnectionType.CredentialEntry;

            // With no embedded credentials yet, the user first picks a credential type. Cancelling
            // that dialog ends the edit before the editor opens.
            if (this.Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var window = new AddConnectionWindow {AddConnectionType = AddConnectionType.Credential};

                try
                {
                    if (window.Run() != (int)ResponseType.Accept)
                    {
                        return;
                    }

                    connection.Credentials.CredentialType = window.SelectedConnection.Credentials.CredentialType;
                    connection.Credentials.ConnectionSubType = window.SelectedConnection.Credentials.ConnectionSubType;

                }
                finally 
                {
                    // Runs on every path, including the early return on cancel.
                    window.Destroy();
                }
                
            }

            var bcsw = ConnectionEditorManager.GetEditor(connection, false, false, true);
            try
            {
                if (bcsw.Run() != (int)ResponseType.Accept)
                {
                    return;
                }

                // Copied back only on Accept; any other response leaves the root's credentials as
                // they were.
                Connection.Credentials = connection.Credentials;
            }
            finally
            {
                bcsw.Destroy();
            }
        }

        /// <summary>
        /// Builds, in this order, the list of modes the combo may offer. Example: with the private
        /// vault not current and no private parent, Personal and the seven fixed modes are offered,
        /// plus PersonalPrivateVault only if private vaults are unsupported.
        /// </summary>
        private void FillCredentialSource()
        {
            var allowedCredentialSourceMode = new List<CredentialSourceMode>();

            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
            {
                allowedCredentialSourceMode.Add(CredentialSourceMode.PersonalPrivateVault);
            }

            // && binds tighter than ||, so this holds when the private vault is current, or when a
            // parent exists and is private.
            if (PrivateConnectionService.IsCurrent || Connection.Parent != null && Connection.Parent.IsPrivate)
            {
                if (!ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
                {
                    allowedCredentialSourceMode.Add(CredentialSourceMode.ConnectionRepository);
                }
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                allowedCredentialSourceMode.Add(CredentialSourceMode.Personal);
            }

            allowedCredentialSourceMode.Add(CredentialSourceMode.PasswordManagerAccount);
            allowedCredentialSourceMode.Add(CredentialSourceMode.Inherited);
            allowedCredentialSourceMode.Add(CredentialSourceMode.DynamicCredential);
            allowedCredentialSourceMode.Add(CredentialSourceMode.DynamicCSharpExpression);
            allowedCredentialSourceMode.Add(CredentialSourceMode.DynamicPowershellExpression);
            allowedCredentialSourceMode.Add(CredentialSourceMode.ManagedAccount);
            allowedCredentialSourceMode.Add(CredentialSourceMode.None);

            // The stored ID decides which offered mode starts selected.
            var credMode = GetCredentialSource(this.Connection.CredentialConnectionID);
            EnumHelper.PopulateLocalized<CredentialSourceMode>(this.cbCredentialSource, value => value == credMode, allowedCredentialSourceMode.ToArray());
        }

        /// <summary>
        /// Maps a mode to the ID string that marks it in CredentialConnectionID. Modes without a
        /// case give an empty string.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.Embedded:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                case CredentialSourceMode.None:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                case CredentialSourceMode.MyPersonalCredentials:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                case CredentialSourceMode.UserSpecificSettings:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                case CredentialSourceMode.Inherited:
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
                case CredentialSourceMode.Personal:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                case CredentialSourceMode.PersonalPrivateVault:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                case CredentialSourceMode.ConnectionRepository:
                    return Guid.Empty.ToString();
                case CredentialSourceMode.PasswordManagerAccount:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverses the fixed IDs: null or empty means Default, and two different IDs both map to
        /// None. Any other non-empty ID is taken to be a repository credential's own ID, so it
        /// yields ConnectionRepository.
        /// </summary>
        private CredentialSourceMode GetCredentialSource(string id)
        {
            switch (string.IsNullOrEmpty(id))
            {
                case true:
                    return CredentialSourceMode.Default;
            }

            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.Embedded;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    return CredentialSourceMode.None;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.MyPersonalCredentials;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.Personal;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.UserSpecificSettings;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.PersonalPrivateVault;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.PasswordManagerAccount;
            }

            return CredentialSourceMode.ConnectionRepository;
        }

        /// <summary>
        /// Column 1 of the source model holds the enum value. When nothing is selected,
        /// UserSpecificSettings is returned.
        /// </summary>
        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            if (!this.cbCredentialSource.GetActiveIter(out TreeIter iter))
            {
                return CredentialSourceMode.UserSpecificSettings;
            }

            return (CredentialSourceMode) this.cbCredentialSource.Model.GetValue(iter, 1);
        }

        private void LoadSettings()
        {
            txtRootName.Text = Connection.Name;
            this.txtUsername.Text = Connection.Root.UserName;
            this.txtPassword.Text = Connection.Root.Password;
            this.txtDomain.Text = Connection.Root.Domain;
        }

        /// <summary>
        /// Refills cbCredentials from the repository list or the personal list. The first row is
        /// selected, and then any later row whose full name equals the saved path replaces it. For
        /// example, rows A, B, C with saved path B end with B active. If the model is not a
        /// ListStore, nothing is appended and TreeIter.Zero is passed instead.
        /// </summary>
        private void LoadCredentials(CredentialSourceMode mode)
        {
            bool isFirst = true;
            var currentStore = this.cbCredentials.Model as ListStore;
            currentStore?.Clear();

            var l = mode == CredentialSourceMode.ConnectionRepository ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            foreach (Connection currentConnection in l)
            {
                TreeIter iter = currentStore?.AppendValues(currentConnection.NameFull, currentConnection) ?? TreeIter.Zero;

                if (isFirst || currentConnection.NameFull == this.Connection.CredentialConnectionSavedPath)
                {
                    this.cbCredentials.SetActiveIter(iter);
                    isFirst = false;
                }
            }
        }

        /// <summary>
        /// Shows only the widgets the chosen mode uses: the credential list for repository and
        /// personal sources, the vault search text for the private vault, the settings button for
        /// modes with something to browse or edit, and the credential frame for Default.
        /// </summary>
        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var mode = GetCurrentCredentialSourceMode();

            this.cbCredentials.Visible = mode == CredentialSourceMode.ConnectionRepository || mode == CredentialSourceMode.Personal;
            this.txtUserVaultSearch.Visible = mode == CredentialSourceMode.PersonalPrivateVault;
            this.butCredentialSettings.Visible = mode == CredentialSourceMode.MyPersonalCredentials || mode == CredentialSourceMode.Embedded || mode == CredentialSourceMode.ConnectionRepository || mode == CredentialSourceMode.Personal;
            this.frameDefault.Visible = mode == CredentialSourceMode.Default;

            if (mode == CredentialSourceMode.ConnectionRepository || mode == CredentialSourceMode.Personal)
            {
                LoadCredentials(mode);
            }
        }

        /// <summary>
        /// Repository and personal modes browse for a credential, Embedded edits the embedded
        /// entry, and MyPersonalCredentials opens its own editor. Other modes do nothing.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            switch (GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.ConnectionRepository:
                case CredentialSourceMode.Personal:
                    BrowseCredentials();
                    break;
                case CredentialSourceMode.Embedded:
                    EditEmbeddedCredentialEntry();
                    break;
                case CredentialSourceMode.MyPersonalCredentials:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }

        /// <summary>
        /// An empty or null generator result keeps the current password.
        /// </summary>
        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);

            this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
        }
    }
}
