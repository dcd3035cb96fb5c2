/*
 * Edits the host credentials (domain, user name and password) of a folder group connection, built
 * from a Gtk builder layout. The page also receives option changes: when the credential source
 * changes, OptionChanged enables the credential widgets only for the Default source. Save then
 * blanks every disabled entry before copying domain, user name and password onto the connection,
 * so a non-default source keeps no old values. Handlers let the user generate a password or toggle
 * its visibility.
 */
using System;

using Gdk;
using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Client.Helpers;
using Client.Interfaces;
using Client.Translations;


namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.GroupFolderConnectionTypeDescriptor))]
    public class FolderGroupSettingsWindow : Gtk.Grid, ISettingPage, IOptionChangeAware
    {
        [Builder.Object]
        private readonly Entry txtDomain;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Image imgShowPassword;
        [Builder.Object]
        private readonly Image imgBtnPasswordGen;
        [Builder.Object]
        private readonly SizeGroup grpCredentialConnectionID;

        private readonly Connection conn;

        public FolderGroupSettingsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.FolderGroupSettingsWindow"))
        {
           
        }

        /// <summary>
        /// Autoconnect fills the builder-bound fields, including the size group, so it must precede
        /// the icon setup and LoadSettings.
        /// </summary>
        private FolderGroupSettingsWindow(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.conn = connection;

            imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
            this.imgBtnPasswordGen.Pixbuf = (Pixbuf)ImageResources.RibbonPasswordGeneratorSmall;
            this.LoadSettings(connection);
        }

        public bool Save()
        {
            // Entries disabled by OptionChanged are cleared here, so the matching values written
            // below are empty strings. Enabled entries keep their text.
            foreach (var widget in this.grpCredentialConnectionID.Widgets)
            {
                if (widget is Entry entry)
                {
                    entry.Text = entry.Sensitive ? entry.Text : string.Empty;    
                }
            }

            conn.HostDomain = txtDomain.Text;
            conn.HostUserName = txtUsername.Text;
            conn.HostPassword = txtPassword.Text;
            
            return true;
        }

        /// <summary>
        /// Only the CredentialConnectionID option is handled, and its value must arrive as a
        /// CredentialSourceMode. For example, Inherited disables every widget in the group and
        /// Default re-enables them. Other option names, or a value of another type, change nothing.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case nameof(Connection.CredentialConnectionID):
                    if (option is CredentialSourceMode credentialMode)
                    {
                        foreach (var widget in this.grpCredentialConnectionID.Widgets)
                        {
                            widget.Sensitive = credentialMode == CredentialSourceMode.Default;
                        }
                    }
                    break;
                default:
                    return;
            }
        }

        private void LoadSettings(Connection connection)
        {
            txtUsername.Text = connection.HostUserName;
            txtPassword.Text = connection.HostPassword;
            txtDomain.Text = connection.HostDomain;
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            // An empty or null result from the generator leaves the current password untouched.
            string password = UIManager.ShowPasswordGenerator(true, null);

            this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
        }

        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Flips the entry between hidden and shown text and swaps the icon with it.
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
                this.txtPassword.Visibility = false;
            }
            else
            {
                imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonLockSmall;
                this.txtPassword.Visibility = true;
            }
        }
    }
}
