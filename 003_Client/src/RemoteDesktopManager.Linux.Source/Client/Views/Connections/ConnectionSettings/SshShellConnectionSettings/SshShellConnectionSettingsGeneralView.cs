/*
 * Edits the main SSH host settings of a connection's terminal: host, port, username, password and
 * the always-ask flag. The constructor wires up the widgets from a builder resource, translates
 * them and then copies the Terminal values into the widgets and the port field. Save checks that a
 * host is present and copies the values back. As an IOptionChangeAware view, it enables or
 * disables the credential-connection widgets when a CredentialConnectionID change arrives, and it
 * reports every host edit through OptionChangeManager.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using System;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsGeneralView : BaseSshShellConnectionSettingsView, IOptionChangeAware
    {
        /// <summary>
        /// A port equal to this is shown as the translated button text instead of the number.
        /// </summary>
        private const int DEFAULT_PORT = 22;
#pragma warning disable 649, 169
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Button butShowPassword;
        [Builder.Object]
        private readonly Button butPasswordGenerator;
        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskPassword;
        [Builder.Object]
        private readonly Button butPort;
        [Builder.Object]
        private readonly Image imgShowPassword;
        /// <summary>
        /// Widgets in this group are enabled only when the credential source mode is Interactif.
        /// </summary>
        [Builder.Object]
        private readonly SizeGroup grpCredentialConnectionID;
        /// <summary>
        /// Current host port. Save reads this field, because the button label may show text instead
        /// of the number.
        /// </summary>
        private int port;

        public SshShellConnectionSettingsGeneralView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsGeneralView"))
        {
        }

        private SshShellConnectionSettingsGeneralView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            this.Translate();
            LoadSettings(connection);
        }

        public void OptionChanged(string optionName, object option)
        {
            // Other option names, or values that are not a CredentialSourceMode, are ignored.
            if (optionName != null && optionName == "CredentialConnectionID" && option is CredentialSourceMode mode)
            {
                foreach (var widget in grpCredentialConnectionID.Widgets)
                {
                    widget.Sensitive = (mode == CredentialSourceMode.Interactif);
                }
            }
        }

        public override bool Save(Connection connection)
        {
            // An empty host shows an error and returns false before anything is written to the
            // connection.
            if (string.IsNullOrEmpty(txtHost.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // A field left insensitive is saved as empty, so a value in a disabled field is not
            // kept.
            txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            txtPassword.Text = txtPassword.Sensitive ? txtPassword.Text : string.Empty;

            connection.Terminal.Host = txtHost.Text;
            connection.Terminal.HostPort = port;
            connection.Terminal.Username = txtUsername.Text;
            connection.Terminal.AlwaysAskForPassword = ckbAlwaysAskPassword.Active;
            // With always-ask on, the password entry is cleared too, so an empty password is
            // stored.
            if (connection.Terminal.AlwaysAskForPassword)
            {
                txtPassword.Text = string.Empty;
            }

            connection.Terminal.Password = txtPassword.Text;
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            txtHost.Text = connection.Terminal.Host;
            port = connection.Terminal.HostPort;
            // At port 22 the button keeps its existing text; only other ports replace it with the
            // number.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = connection.Terminal.HostPort.ToString();
            }

            txtUsername.Text = connection.Terminal.Username;
            txtPassword.Text = connection.Terminal.Password;
            ckbAlwaysAskPassword.Active = connection.Terminal.AlwaysAskForPassword;
        }

        private void OnBrowseHosts(object sender, EventArgs args)
        {
            string text = UIManager.SelectHost();
            // A cancelled or empty selection leaves the host as it was.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            txtHost.Text = text;
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port. For example, a result of 2200 shows "2200",
            // and a result of 22 shows the translated default text.
            int num = UIManager.GeneratePort(port);
            port = ((num == -1) ? port : num);
            butPort.Label = ((port == DEFAULT_PORT) ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString());
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // Apply takes the chosen port, Accept resets it to 22 with the default label, and
            // other responses change nothing. The window is destroyed in every case.
            PortSelectionWindow portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            var lpButTextEmpty = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
            int num = portSelectionWindow.Run();
            if (num == (int)ResponseType.Apply)
            {
                port = portSelectionWindow.Port;
                butPort.Label = ((port == DEFAULT_PORT) ? lpButTextEmpty : port.ToString());
            }
            else if (num == (int)ResponseType.Accept)
            {
                port = portSelectionWindow.DefaultPort;
                butPort.Label = lpButTextEmpty;
            }

            portSelectionWindow.Destroy();
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string text = UIManager.ShowPasswordGenerator();
            // An empty generator result keeps the existing password.
            txtPassword.Text = (!string.IsNullOrEmpty(text) ? text : txtPassword.Text);
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Masked text gets the RibbonViewSmall icon; revealed text gets RibbonLockSmall.
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtPassword.Visibility = false;
                return;
            }

            imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
            txtPassword.Visibility = true;
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // Checking always-ask disables the password entry, the reveal button and the generator
            // button together.
            txtPassword.Sensitive = butShowPassword.Sensitive = butPasswordGenerator.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        private void OnHostChanged(object sender, EventArgs args)
        {
            // Sends every host edit, under the option name "Host", with the current text.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }
    }
}
