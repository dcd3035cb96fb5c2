/*
 * Modal SQL Server login dialog built from a GTK Builder definition. The public constructor stores
 * the caller's values and then calls SetControlStates, which fills the entries and decides which
 * of them can be edited. OnOk copies the entries back into UserName, Password and database, and
 * Cancel tells the caller which button closed the dialog.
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
    public class SQLServerLoginView : BaseModalDialog
    {
        // Widget declarations
        #pragma warning disable 0649, 0169, 0414

        [Builder.Object] private readonly Button butGoOffline;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Image imgLogo;
        [Builder.Object] private readonly Image imgShowPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtDatabase;

        #pragma warning restore 0649, 0169, 0414
        
        private bool showGoOffline;

        public SQLServerLoginView(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt, bool isUnlockMode, bool rememberCredentialsVisible) : this(BuilderHelper.CreateBuilder("Views.Login.SQLServerLoginView"))
        {
            RememberCredentials = rememberCredentialsVisible;
            UserName = userName;
            UserNameEditable = userNameEditable;
            this.database = database;
            Domain = domain;
            this.integratedSecurity = integratedSecurity;
            IsOfflinePrompt = isOfflinePrompt;
            this.isUnlockMode = isUnlockMode;

            // Must follow the assignments above, because SetControlStates reads them.
            SetControlStates();
        }

        /// <summary>
        /// Autoconnect fills the [Builder.Object] fields and connects the handlers named in the
        /// definition.
        /// </summary>
        SQLServerLoginView(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
        }

        bool CanChangeUser { get; set; }
        bool UserNameEditable { get; set; }
        bool integratedSecurity { get; set; }
        bool isUnlockMode { get; set; }
        bool IsOfflinePrompt { get; set; }

        public bool Cancel { get; private set; }
        public string Domain { get; private set; }
        public string database { get; private set; }
        public string Password { get; private set; }
        public bool RememberCredentials { get; private set; }
        public string UserName { get; private set; }

        void SetControlStates()
        {
            txtUsername.Text = UserName;
            txtDatabase.Text = database;
            txtPassword.Text = Password;
            // A prefilled value locks its entry: the user name stays editable only if allowed or
            // empty, and the database only if empty. Password has no value yet when the
            // constructor runs, so the password entry starts editable.
            txtUsername.Sensitive = UserNameEditable || string.IsNullOrEmpty(UserName);
            txtDatabase.Sensitive = string.IsNullOrEmpty(database);
            txtPassword.Sensitive = string.IsNullOrEmpty(Password);

            imgLogo.Pixbuf = (Pixbuf)(IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceDPSLarge);
            lblTitle.Text = IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmRDMSLogin_WizardTitle;
            // These assignments replace the logo and title set just above. The dialog therefore
            // shows the SQL Server logo and title, or the offline ones for an offline prompt.
            imgLogo.Pixbuf = (Pixbuf)(IsOfflinePrompt ? ImageResources.RibbonGoOfflineLarge : ImageResources.DataSourceSQLServerLarge);
            lblTitle.Text = IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmSQLServerLogin_WizardTitle;
            Title = IsOfflinePrompt ? UIResources.FrmOfflineSecurity_WizardTitle : UIResources.FrmSQLServerLogin_WizardTitle;
        }
        void OnCancel(object sender, EventArgs args)
        {
            // Cancel stays true after this button; only OnOk resets it to false.
            Cancel = true;
            Respond(ResponseType.Cancel);
            Hide();
        }

        void OnOk(object sender, EventArgs args)
        {
            UserName = txtUsername.Text;
            Password = txtPassword.Text;
            // The database typed by the user replaces the one passed to the constructor.
            database = txtDatabase.Text;
            Cancel = false;
            
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
