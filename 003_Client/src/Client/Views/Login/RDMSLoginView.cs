/*
 * Modal login dialog built from a GTK Builder definition. The caller sets the public properties
 * and calls SetControlStates to push them into the widgets. After the OK response, the caller
 * reads Username and Password, which OnOk copies from the entries before hiding the dialog.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Windows;

namespace Client.Views.Login
{
    public class RDMSLoginView : BaseModalDialog
    {
        // Widget declarations
        #pragma warning disable 0649, 0169

        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;

        #pragma warning restore 0649, 0169
        
        private bool showGoOffline;

        public RDMSLoginView() : this(BuilderHelper.CreateBuilder("Views.Login.RDMSLoginView"))
        {
        }

        private RDMSLoginView(Builder builder) : base(builder.GetObject("RDMSLoginWindow").Handle)
        {
            // Autoconnect fills the [Builder.Object] fields and connects the handlers named in the
            // definition, so the widgets cannot be used before this call.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgShowPassword.Pixbuf = (Pixbuf)ImageResources.RibbonViewSmall;
        }

        public bool CanChangeUser { get; set; }
        public bool IsOfflinePrompt { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public bool ShowGoOffline
        {
            // Reports true only when it was requested and the current data source can go offline.
            get => showGoOffline && OfflineManager.OfflineModeAvailable(DataSourceManager.DataSource, true, null);
            set => showGoOffline = value;
        }

        public bool UnlockMode { get; set; }

        public void SetControlStates()
        {
            // Unlock mode hides the offline button and relabels OK as Unlock.
            butGoOffline.Visible = ShowGoOffline && !UnlockMode;

            butOk.Label = UnlockMode ? UIResources.butUnlock : UIResources.butOk;

            txtUsername.Text = Username;
            // The username entry is read-only unless CanChangeUser is set.
            txtUsername.Sensitive = CanChangeUser;

            txtPassword.Text = Password;


            imgLogo.Pixbuf = (Pixbuf)(IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceDPSLarge);
            lblTitle.Text = IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmRDMSLogin_WizardTitle;
        }

        private void OnOk(object sender, EventArgs args)
        {
            Username = txtUsername.Text;
            Password = txtPassword.Text;;

            Respond(ResponseType.Ok);
            Hide();
        }
        private void TogglePasswordVisibility(object sender, EventArgs args)
        {
            // Each click switches between masked and plain text and swaps the icon to match.
            txtPassword.Visibility = !txtPassword.Visibility;
            imgShowPassword.Pixbuf = (Pixbuf)(txtPassword.Visibility ? ImageResources.RibbonViewPasswordSmall : ImageResources.RibbonViewSmall);
        }
    }
}
