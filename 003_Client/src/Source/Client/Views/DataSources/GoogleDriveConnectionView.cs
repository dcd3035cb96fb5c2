/*
 * Edits a Google Drive connection data source. The constructor loads the stored values and the
 * refresh token into the form. The validate and clear buttons replace or drop a pending token that
 * is held in a field, and SetControlStates refreshes the status label, the button visibility and
 * the master-key field after each change. Save checks the name and file name and only then writes
 * everything back, so a token obtained or cleared in the form reaches the data source only when
 * Save succeeds.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    public class GoogleDriveConnectionView : BaseDataSourceView
    {
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtGoogleUsername;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtFilename;
        
        [Builder.Object] private readonly Button butValidateGoogleDrive;
        [Builder.Object] private readonly Button butClearValidation;
        [Builder.Object] private readonly CheckButton chkAlwaysAskMasterKey;
        [Builder.Object] private readonly Label lblAccountStatus;

        private readonly GoogleDriveConnectionDataSource dataSource;
        /// <summary>
        /// Pending refresh token; null or empty means the account is not validated.
        /// </summary>
        private string refreshToken;

        public GoogleDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.GoogleDriveConnectionView"))
        {
        }

        /// <summary>
        /// LoadSettings runs before SetControlStates because the status display depends on the
        /// token it loads.
        /// </summary>
        private GoogleDriveConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            this.dataSource = dataSource as GoogleDriveConnectionDataSource;

            if (this.dataSource == null) 
                return;

            LoadSettings();
            BuilderHelper.Translate(this);

            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);

            SetControlStates();
        }

        public override bool Save()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            // Unlike the name check, this message goes through UIService, and a whitespace-only
            // file name is rejected as well.
            if (string.IsNullOrWhiteSpace(txtFilename.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            // Written even when null, so a cleared validation removes the stored token.
            dataSource.GoogleDriveConnection.RefreshToken = refreshToken;

            dataSource.Name = txtName.Text;
            dataSource.Filename = txtFilename.Text;
            dataSource.Username = txtGoogleUsername.Text;
            dataSource.PromptForMasterKeyPassword = chkAlwaysAskMasterKey.Active;
            // When the master key is prompted for, the stored key is cleared.
            dataSource.MasterKeyPassword = chkAlwaysAskMasterKey.Active ? string.Empty : txtMasterKey.Text;

            return true;
        }

        private void LoadSettings()
        {
            refreshToken = dataSource.GoogleDriveConnection.RefreshToken;

            txtName.Text = dataSource.Name;
            txtFilename.Text = dataSource.Filename;
            txtGoogleUsername.Text = dataSource.Username;
            chkAlwaysAskMasterKey.Active = dataSource.PromptForMasterKeyPassword;
            txtMasterKey.Text = dataSource.MasterKeyPassword;
        }

        private void OnValidateGoogleDrive(object sender, EventArgs args)
        {
            // Replaces the pending token with whatever validation returns; an empty result shows
            // the account as not validated.
            refreshToken = GoogleDriveManager.ValidateGoogleDriveAccount();
            SetControlStates();
        }

        private void OnClearValidation(object sender, EventArgs args)
        {
            refreshToken = null;
            SetControlStates();
        }

        private void OnAlwaysAskMasterKey(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void SetControlStates()
        {
            if (string.IsNullOrEmpty(refreshToken))
            {
                lblAccountStatus.Text = MsgResources.TheAccountNotValidatedYet;
                butValidateGoogleDrive.Visible = true;
            }
            else
            {
                // The status text takes the user name from the entry at the moment it is built, so
                // later edits to the user name do not show until the next refresh.
                lblAccountStatus.Text = string.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, txtGoogleUsername.Text);
                butValidateGoogleDrive.Visible = false;
            }

            // Exactly one of the validate and clear buttons is visible at a time.
            butClearValidation.Visible = !butValidateGoogleDrive.Visible;
            // The master-key entry is disabled while the key is prompted for, matching Save, which
            // then ignores the entry.
            txtMasterKey.Sensitive = !chkAlwaysAskMasterKey.Active;
        }
    }
}
