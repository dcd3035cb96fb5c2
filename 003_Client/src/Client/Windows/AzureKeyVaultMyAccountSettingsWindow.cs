/*
 * Edits the current user's Azure Key Vault URL, client ID and client secret. The constructor
 * copies the three values from DataSourceManager.UserSettings into entries, and OnOk writes them
 * back and saves the user settings. A visibility button tied to the secret entry is created with
 * the dialog.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Action = System.Action;

namespace Client.Windows
{
    public class AzureKeyVaultMyAccountSettingsWindow : BaseModalDialog
    {
        [Builder.Object("txtUrl")]
        private readonly Entry txtUrl;

        [Builder.Object("txtClientId")]
        private readonly Entry txtClientId;

        [Builder.Object("txtClientSecret")]
        private readonly Entry txtClientSecret;

        [Builder.Object("butOk")]
        private readonly Button butOk;
        
        public AzureKeyVaultMyAccountSettingsWindow() : this(BuilderHelper.CreateBuilder("Windows.AzureKeyVaultMyAccountSettingsWindow"))
        {
        }

        private AzureKeyVaultMyAccountSettingsWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The button object is not stored in a field; it is linked to the butVisibility widget
            // and the secret entry when it is constructed.
            new PasswordVisibilityButton(builder.GetRawObject("butVisibility"), this.txtClientSecret);
            this.txtUrl.Text = DataSourceManager.UserSettings.AzureKeyVaultUrl;
            this.txtClientId.Text = DataSourceManager.UserSettings.AzureKeyVaultClientID;
            this.txtClientSecret.Text = DataSourceManager.UserSettings.AzureKeyVaultClientSecret;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // All three values are written back, whether changed or not, before a single save.
            DataSourceManager.UserSettings.AzureKeyVaultUrl = this.txtUrl.Text;
            DataSourceManager.UserSettings.AzureKeyVaultClientID = this.txtClientId.Text;
            DataSourceManager.UserSettings.AzureKeyVaultClientSecret = this.txtClientSecret.Text;
            DataSourceManager.SaveUserSettings();
        }
    }
}
