/*
 * Edits a CredentialInfo in place: the constructor copies its user name, domain and password into
 * entries, and OK writes the entries back into the same object and hides the dialog without
 * sending a response.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Gtk;
using RemoteDesktopManager.AddOn;

namespace Client.Windows
{
    public class ContactCredentialsWindow : BaseModalDialog
    {
        #region Private
        [Builder.Object] private Entry txtUsername;
        [Builder.Object] private Entry txtDomain;
        [Builder.Object] private Entry txtPassword;

        private readonly CredentialInfo credentialInfo;
        #endregion

        #region Constructor

        public ContactCredentialsWindow(CredentialInfo credentialInfo, bool isViewMode)
            : this(credentialInfo, isViewMode, BuilderHelper.CreateBuilder("Windows." + nameof(ContactCredentialsWindow)))
        {
        }

        private ContactCredentialsWindow(CredentialInfo credentialInfo, bool isViewMode, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // These helpers wrap widgets from the builder and attach them to the password entry;
            // the created objects are not stored.
            new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, this.txtPassword);
            new PasswordVisibilityButton(builder.GetObject("butHidePassword").Handle, this.txtPassword);

            this.credentialInfo = credentialInfo;
            this.txtUsername.Text = this.credentialInfo.UserName;
            this.txtDomain.Text = this.credentialInfo.Domain;
            this.txtPassword.Text = this.credentialInfo.Password;

            // View mode only stops the entries from taking keyboard focus; it does not change
            // their Editable property.
            this.txtUsername.CanFocus = !isViewMode;
            this.txtDomain.CanFocus = !isViewMode;
            this.txtPassword.CanFocus = !isViewMode;
        }

        #endregion

        #region Events
        public void OnOk(object sender, EventArgs args)
        {
            // Only this handler writes to credentialInfo, so closing the dialog any other way
            // leaves the object unchanged.
            this.credentialInfo.UserName = this.txtUsername.Text;
            this.credentialInfo.Domain = this.txtDomain.Text;
            this.credentialInfo.Password = this.txtPassword.Text;
            this.Hide();
        }

        #endregion
    }
}
