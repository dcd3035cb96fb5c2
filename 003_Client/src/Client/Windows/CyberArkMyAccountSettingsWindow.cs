/*
 * Edits the credential-resolver account username and password kept in the user settings. They are
 * loaded into the entries on construction. OK writes them back, saves the user settings and
 * responds Ok. Cancel responds Cancel and hides without saving, so edits are discarded.
 */
#region

using System;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

#endregion

namespace Client.Windows
{
    public class CyberArkMyAccountSettingsWindow : BaseModalDialog
    {
        #region Private

        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Label lblTitle;

        #endregion

        #region Constructor

        public CyberArkMyAccountSettingsWindow()
            : this(BuilderHelper.CreateBuilder("Windows." + nameof(CyberArkMyAccountSettingsWindow)))
        {
        }

        private CyberArkMyAccountSettingsWindow(Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            lblTitle.Text = BusinessResources.CredentialResolverConnectionType_CyberArk;
            this.txtUsername.Text = DataSourceService.UserSettings.CyberArkUsername;
            this.txtPassword.Text = DataSourceService.UserSettings.CyberArkPassword;
        }

        #endregion

        #region Events

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnBtnOkClicked(object sender, EventArgs args)
        {
            // Both values are assigned before the single SaveUserSettings call; unlike Cancel, OK
            // does not hide the dialog.
            DataSourceService.UserSettings.CyberArkUsername = this.txtUsername.Text;
            DataSourceService.UserSettings.CyberArkPassword = this.txtPassword.Text;
            DataSourceService.SaveUserSettings();

            Respond(ResponseType.Ok);
        }

        #endregion
    }
}
