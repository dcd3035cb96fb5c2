/*
 * A settings page for printer, device, server and workstation group entries that edits the group's
 * host, IP address and host credentials (domain, user name, password). Values are loaded into the
 * entries in the constructor and copied back in Save. OptionChanged enables or disables the
 * widgets in the grpCredentialConnectionID size group according to the chosen credential source,
 * and Save empties any of those entries that are disabled before storing. Button handlers toggle
 * password visibility and fill the password from the password generator.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
namespace Client.Views.Connections.GroupSettings
{
    using System;
    using Client.Helpers;
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.Resources;
    using Gdk;
    using Gtk;
    using Daldevel.RemoteDesktopManager.Managers;
    using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

    /// <summary>
    /// Registers this view as the editor for each of these four group type descriptors.
    /// </summary>
    [EditorForTypeDescriptor(typeof(GroupPrinterConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupDeviceConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupServerConnectionTypeDescriptor))]
    [EditorForTypeDescriptor(typeof(GroupWorkstationConnectionTypeDescriptor))]

    public class PrinterGroupSettingsView : Grid, ISettingPage, IOptionChangeAware

    {
        private Connection conn;

        [Builder.Object]
        private readonly Entry txtDomain;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Entry txtIp;
        [Builder.Object]
        private readonly Image imgShowPassword;
        [Builder.Object]
        private readonly Image imgBtnPasswordGen;
        /// <summary>
        /// Holds the credential widgets; both OptionChanged and Save act on every widget it
        /// contains.
        /// </summary>
        [Builder.Object]
        private readonly SizeGroup grpCredentialConnectionID;

        public PrinterGroupSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.PrinterGroupSettingsView")) { }

        private PrinterGroupSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.conn = connection;
            // Starts with the view icon; TogglePasswordVisibility swaps it with the lock icon.
            this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
            this.LoadSettings(connection);
        }

        public bool Save()
        {
            // Any disabled entry in the credential group is emptied first, so the values copied
            // below come out as empty strings for it rather than its old text.
            foreach (Widget e in this.grpCredentialConnectionID.Widgets)
            {
                if (e is Entry te)
                {
                    te.Text = te.Sensitive ? te.Text : string.Empty;
                }
            }
            this.conn.GroupDetails.Host = this.txtHost.Text;
            this.conn.GroupDetails.IP = this.txtIp.Text;
            this.conn.HostDomain = this.txtDomain.Text;
            this.conn.HostUserName = this.txtUsername.Text;
            this.conn.HostPassword = this.txtPassword.Text;
            return true;
        }

        public void OptionChanged(string optionName, object option)
        {
            // Only the CredentialConnectionID option carrying a CredentialSourceMode value is
            // handled; other options are ignored.
            if (optionName != null && optionName == "CredentialConnectionID" && option is CredentialSourceMode credentialSourceMode)
            {
                foreach (Widget e in this.grpCredentialConnectionID.Widgets)
                {
                    // The credential widgets are editable only in Specific mode; any other source
                    // mode disables them.
                    e.Sensitive = credentialSourceMode == CredentialSourceMode.Specific;
                }
            }
        }

        private void LoadSettings(Connection connection)
        {
            this.txtHost.Text = connection.GroupDetails.Host;
            this.txtIp.Text = connection.GroupDetails.IP;
            this.txtUsername.Text = connection.HostUserName;
            this.txtPassword.Text = connection.HostPassword;
            this.txtDomain.Text = connection.HostDomain;
        }
        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            string password = UIManager.ShowPasswordGenerator(true, null);
            // A null or empty result from the generator keeps the current password.
            this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
        }

        private void ShowPossibleHost(object sender, EventArgs args)
        {
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // The lock icon is shown while the password is readable, and the view icon while it is
            // masked.
            if (this.txtPassword.Visibility)
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                this.txtPassword.Visibility = false;
            }
            else
            {
                this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
                this.txtPassword.Visibility = true;
            }
        }
    }
}
