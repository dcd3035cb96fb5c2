/*
 * Edits the SSH gateway part of a connection's terminal settings in a GTK form loaded from a
 * builder resource, with the gateway's private key handled by an embedded PrivateKeySettingsView
 * placed on the notebook. Construction wires up the widgets and handlers, adds the key page,
 * translates the view and then loads the connection's values. Save writes the form back to
 * connection.Terminal. When the gateway is off, Save clears the gateway values; when it is on, the
 * key view saves first, and then host, port, credentials and the repository entry ID are copied.
 * The port lives in a field rather than a widget, and the port handlers keep it and the button
 * label in step.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public partial class SshShellConnectionSettingsGatewayView : BaseSshShellConnectionSettingsView
    {
        private const int COMBOBOX_INDEX_VALUE = 1;
        /// <summary>
        /// Column of credentialsStore that holds the row's CredentialMode.
        /// </summary>
        private const int CREDENTIALS_INDEX_SSH_GATEWAY_CREDENTIAL_MODE = 1;
        /// <summary>
        /// Column of the same credentials row that holds the ToolCredentialSource that Save stores.
        /// </summary>
        private const int CREDENTIALS_INDEX_TOOL_CREDENTIAL_SOURCE = 2;
        /// <summary>
        /// A port equal to this is shown as the translated button text instead of the number.
        /// </summary>
        private const int DEFAULT_PORT = 22;
#pragma warning disable 649, 169
        [Builder.Object]
        private readonly CheckButton ckbUseSSHGateway;
        [Builder.Object]
        private readonly Notebook notebook;
        [Builder.Object]
        private readonly Grid gridGeneral;
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Button butPort;
        [Builder.Object]
        private readonly ComboBox cbCredentials;
        [Builder.Object]
        private readonly ListStore credentialsStore;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Button butShowPassword;
        [Builder.Object]
        private readonly Image imgShowPassword;
        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskPassword;
        [Builder.Object]
        private readonly ComboBox cbCredentialRepository;
        [Builder.Object]
        private readonly ListStore credentialRepositoryStore;
        [Builder.Object]
        private readonly SizeGroup sgGeneral;
        [Builder.Object]
        private readonly SizeGroup sgCredentialRepository;
        private readonly PrivateKeySettingsView view;
        /// <summary>
        /// Current gateway port. The button label can show text instead of the number, so Save
        /// reads this field rather than the label.
        /// </summary>
        private int port;

        /// <summary>
        /// Reads the mode from the active credentials row. With no active row it reports
        /// SAVE_WITH_CONNECTION, so the visibility handler and CurrentCredentials treat the form as
        /// holding its own credentials.
        /// </summary>
        private CredentialMode CurrentCredentialMode
        {
            get
            {
                if (!cbCredentials.GetActiveIter(out var value))
                {
                    return CredentialMode.SAVE_WITH_CONNECTION;
                }

                return (CredentialMode) credentialsStore.GetValue(value, CREDENTIALS_INDEX_SSH_GATEWAY_CREDENTIAL_MODE);
            }
        }

        /// <summary>
        /// Gives the Connection stored in column 1 of the active repository row, but only in
        /// USE_CREDENTIAL_REPOSITORY mode with a row selected. Otherwise it gives null, which Save
        /// turns into an empty connection ID.
        /// </summary>
        private Connection CurrentCredentials
        {
            get
            {
                if (CurrentCredentialMode != CredentialMode.USE_CREDENTIAL_REPOSITORY
                    || !cbCredentialRepository.GetActiveIter(out var value))
                {
                    return null;
                }

                return (Connection) credentialRepositoryStore.GetValue(value, 1);
            }
        }

        public SshShellConnectionSettingsGatewayView(Connection connection)
            : this(connection,
                BuilderHelper.CreateBuilder(
                    "Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGatewayView"))
        {
        }

        /// <summary>
        /// Takes the builder so that the "MainWidget" handle can be passed to the base constructor
        /// before the body runs.
        /// </summary>
        private SshShellConnectionSettingsGatewayView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills the [Builder.Object] fields and hooks up the handlers, and every
            // later line depends on those fields.
            builder.Autoconnect(this);
            // The key view is built from the terminal's current gateway key values and inserted at
            // index 1, after the first notebook page.
            view = new PrivateKeySettingsView(connection.Terminal.ToSSHGatewayPrivateKey());
            notebook.InsertPage(view, new Label {Text = "[Private Key]", Name = "gbPrivateKey"}, 1);
            this.Translate();
            LoadSettings(connection);
        }

        public override bool Save(Connection connection)
        {
            // This flag is written before any check, so a false return below can still have
            // changed it.
            connection.Terminal.UseSSHGateway = ckbUseSSHGateway.Active;
            if (!connection.Terminal.UseSSHGateway)
            {
                // With the gateway off, all gateway values are reset: strings become empty, the
                // port becomes 0, there is no credential source and no key, and the passphrase
                // prompt goes back to true.
                connection.Terminal.SSHGatewayHost = string.Empty;
                connection.Terminal.SSHGatewayPort = 0;
                connection.Terminal.SSHGatewayUsername = string.Empty;
                connection.Terminal.SSHGatewayPassword = string.Empty;
                connection.Terminal.SSHGatewayCredentialSource = ToolCredentialSource.None;
                connection.Terminal.SSHGatewayCredentialConnectionID = string.Empty;
                connection.Terminal.SSHGatewayCredentialDynamicValue = string.Empty;
                connection.Terminal.SSHGatewayCredentialDynamicDescription = string.Empty;
                connection.Terminal.SSHGatewayCredentialConnectionGroup = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyType = PrivateKeyType.NoPrivateKey;
                connection.Terminal.SSHGatewayPrivateKeyConnectionID = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyFileName = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyData = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyPassPhrase = string.Empty;
                connection.Terminal.SSHGatewayPrivateKeyPromptForPassPhrase = true;
            }
            else
            {
                // The key view saves first; if it refuses, Save stops before any other gateway
                // field is written.
                if (!view.SaveGatewayPrivateKeyData(connection))
                {
                    return false;
                }

                // The credential source comes from column 2 of the active row, so having no
                // selection fails the save.
                if (!cbCredentials.GetActiveIter(out var value))
                {
                    return false;
                }

                connection.Terminal.SSHGatewayCredentialSource =
                    (ToolCredentialSource) credentialsStore.GetValue(value, CREDENTIALS_INDEX_TOOL_CREDENTIAL_SOURCE);
                connection.Terminal.SSHGatewayHost = txtHost.Text;
                connection.Terminal.SSHGatewayPort = port;
                connection.Terminal.SSHGatewayUsername = txtUsername.Text;
                connection.Terminal.SSHGatewayPassword = txtPassword.Text;
                // Holds the repository entry's ID in repository mode with a selection; otherwise
                // it holds an empty string.
                connection.Terminal.SSHGatewayCredentialConnectionID = CurrentCredentials?.ID.ToString() ?? string.Empty;
            }

            return true;
        }

        private void OnConnectThroughSSHToggle(object sender, EventArgs args)
        {
            // Enables or disables the general grid and the private key page together.
            view.Sensitive = gridGeneral.Sensitive = ckbUseSSHGateway.Active;
        }

        private void OnCredentialsChange(object sender, EventArgs args)
        {
            // Exactly one of the two size groups is visible: the general credential widgets in the
            // other modes, and the repository widgets in USE_CREDENTIAL_REPOSITORY mode.
            sgGeneral.Widgets.ForEach((widget) => widget.Visible = CurrentCredentialMode != CredentialMode.USE_CREDENTIAL_REPOSITORY);
            sgCredentialRepository.Widgets.ForEach((widget) => widget.Visible = CurrentCredentialMode == CredentialMode.USE_CREDENTIAL_REPOSITORY);
        }

        private void OnGeneralShowPassword(object sender, EventArgs args)
        {
            // Masked text gets the RibbonViewSmall icon; revealed text gets RibbonLockSmall.
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtPassword.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                txtPassword.Visibility = true;
            }
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A generator result of -1 leaves the port unchanged. For example, a result of 2222
            // shows "2222", and a result of 22 shows the translated default text.
            int num = UIManager.GeneratePort(port);
            port = ((num == -1) ? port : num);
            butPort.Label = ((port == DEFAULT_PORT) ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString());
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // Apply takes the chosen port, Accept resets it to the window's default, and any other
            // response leaves it as it was. The window is destroyed after Run returns in every
            // case.
            PortSelectionWindow portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            var lpButTextEmpty = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
            int num = portSelectionWindow.Run();
            if (num == (int) ResponseType.Apply)
            {
                port = portSelectionWindow.Port;
                butPort.Label = ((port == DEFAULT_PORT) ? lpButTextEmpty : portSelectionWindow.Port.ToString());
            }
            else if (num == (int) ResponseType.Accept)
            {
                port = portSelectionWindow.DefaultPort;
                butPort.Label = lpButTextEmpty;
            }

            portSelectionWindow.Destroy();
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // While "always ask" is checked, the password cannot be typed or revealed.
            txtPassword.Sensitive = butShowPassword.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        private void OnCredentialRepositoryBrowse(object sender, EventArgs args)
        {
        }
    }
}
