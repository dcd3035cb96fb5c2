/*
 * Edits the settings of a Dropbox-backed connection data source in a GTK form loaded from a
 * Builder definition. The constructor binds the widgets, copies the data source's values into them
 * and shows either the account-mode or the local-mode widget group. Local folder choices come from
 * the .dropbox/info.json file under the user's personal folder. Save writes the widget values back
 * into the same data source object and then validates them. The validate button asks for tokens
 * until one validates or none is given, then fills in the account email on the GTK main loop.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Dropbox.Api;
using Dropbox.Api.Files;
using Gtk;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Client.Views.DataSources
{
    public class DropboxConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Builder.Object fields are filled by builder.Autoconnect in the private constructor,
        /// matched by field name to objects in the builder definition; they stay null until that
        /// call runs.
        /// </summary>
        [Builder.Object] private readonly Gtk.Entry txtName;
        [Builder.Object] private readonly Gtk.ComboBox cbDropBoxMode;
        [Builder.Object] private readonly Gtk.ComboBox cbLocalPath;
        [Builder.Object] private readonly Gtk.Entry txtEmail;
        [Builder.Object] private readonly Gtk.Entry txtDropBoxDirectory;
        [Builder.Object] private readonly Gtk.Button btnValidateDropBox;
        [Builder.Object] private readonly Gtk.Entry txtMasterKey;
        [Builder.Object] private readonly Gtk.Entry txtFullLocalPath;
        [Builder.Object] private readonly Gtk.CheckButton ckbAlwaysAskMasterKey;
        [Builder.Object] private readonly Gtk.CheckButton ckbAlwaysAksPassword;
        [Builder.Object] private readonly Gtk.CheckButton ckbAllowOfflineMode;
        [Builder.Object] private readonly Gtk.Entry txtFilename;
        [Builder.Object] private readonly Gtk.CheckButton ckbCompressDatabaseFile;
        [Builder.Object] private readonly Gtk.CheckButton ckbAutoRefresh;
        [Builder.Object] private readonly Gtk.CheckButton ckbDisableRevealPassword;
        [Builder.Object] private readonly Gtk.SpinButton sbtnAutoRefresh;
        [Builder.Object] private readonly Gtk.Button btnManageCache;
        [Builder.Object] private readonly Gtk.CheckButton chkAllowOfflineMode;
        [Builder.Object] private readonly Gtk.Notebook notebook;
        /// <summary>
        /// The two size groups are used only as widget lists whose visibility is toggled together
        /// by SetSizeGroupShown.
        /// </summary>
        [Builder.Object] private readonly Gtk.SizeGroup sizeGroupModeAccount;
        [Builder.Object] private readonly Gtk.SizeGroup sizeGroupModeLocal;
        [Builder.Object] private readonly Gtk.Label lblAccountStatus;

        /// <summary>
        /// The same object the caller passed in, so Save changes the caller's data source in place.
        /// It is null when the passed source is not a DropBoxConnectionDataSource.
        /// </summary>
        private readonly DropBoxConnectionDataSource dataSource;
        /// <summary>
        /// Set from the data source when the form is filled; the validate handler reads and writes
        /// dataSource.UserToken directly rather than this property.
        /// </summary>
        public string UserToken { get; set; }

        public DropboxConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources.DropboxConnectionView"))
        {
        }

        private DropboxConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) 
            : base(builder.GetObject("MainView").Handle)
        {
            // Must run before any field is touched; it also wires the On... handlers to their
            // widget signals.
            builder.Autoconnect(this);

            this.dataSource = dataSource as DropBoxConnectionDataSource;

            // For an unexpected data source type the constructor stops here, leaving the widgets
            // unfilled, untranslated and editable.
            if (this.dataSource == null)
            {
                return;
            }

            SetControlsValues();

            BuilderHelper.Translate(this);

            if (isReadOnly)
            {
                BuilderHelper.SetReadOnly(this);
            }

            // The Save and OnModeValueChanged handlers read column 1 of this combo's model as the
            // DropboxMode value.
            EnumHelper.PopulateLocalized(cbDropBoxMode, value => value == DropboxMode.Account, new DropboxMode[] { default(DropboxMode) });

            SetAccountStatus();
            // Any mode other than Local shows the account widgets.
            SetSizeGroupShown(this.dataSource.Mode != DropboxMode.Local);
        }

        public void LoadLocalPaths()
        {
            string content = string.Empty;
            // The file is read only if it exists; a missing or empty file leaves the path combo
            // with no discovered entries.
            string infoFile = VariableManager.ExpandVariables(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/.dropbox/info.json");
            if (File.Exists(infoFile))
            {
                content = File.ReadAllText(infoFile);
            }

            if (String.IsNullOrEmpty(content))
            {
                return;
            }

            // A parse error is logged without a message to the user; entries appended before the
            // error stay in the combo.
            try
            {
                JObject o = JObject.Parse(content);

                // Each section is optional. When both exist, the personal path is appended first
                // and so becomes row 0.
                if (o["personal"] != null && o["personal"]["path"] != null)
                {
                    string localPath = o["personal"]["path"].Value<string>();

                    string userProfile = VariableManager.ExpandVariables("%USERPROFILE%");
                    // A path under the user profile is stored with the variable in place of the
                    // expanded folder, e.g. C:\Users\a\Dropbox becomes %USERPROFILE%\Dropbox when
                    // %USERPROFILE% expands to C:\Users\a.
                    if (!String.IsNullOrEmpty(userProfile) && localPath.StartsWith(userProfile))
                    {
                        localPath = localPath.Replace(userProfile, "%USERPROFILE%");
                    }

                    ((Gtk.ListStore)cbLocalPath.Model).AppendValues(localPath);
                }

                if (o["business"] != null && o["business"]["path"] != null)
                {
                    string localPath = o["business"]["path"].Value<string>();

                    string userProfile = VariableManager.ExpandVariables("%USERPROFILE%");
                    if (!String.IsNullOrEmpty(userProfile) && localPath.StartsWith(userProfile))
                    {
                        localPath = localPath.Replace(userProfile, "%USERPROFILE%");
                    }

                    ((Gtk.ListStore)cbLocalPath.Model).AppendValues(localPath);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        // save the values
        public override bool Save()
        {
            TreeIter iter;
            // The email check runs before anything is written, so this failure leaves the data
            // source untouched.
            if (cbDropBoxMode.GetActiveIter(out iter))
            {
                if ((DropboxMode)cbDropBoxMode.Model.GetValue(iter, 1) == DropboxMode.Account && String.IsNullOrEmpty(txtEmail.Text))
                {
                    UIManager.ShowErrorMessage(MsgResources.YourDropboxAccountEmailIsRequired);
                    return false;
                }
                this.dataSource.Mode = (DropboxMode)cbDropBoxMode.Model.GetValue(iter, 1);
            }

            // When the user is always asked for the master key, neither key property is written,
            // so whatever the data source already held stays.
            if (!ckbAlwaysAskMasterKey.Active)
            {
                this.dataSource.MasterKey = txtMasterKey.Text.ToSecureString();
                this.dataSource.MasterKeyPassword = txtMasterKey.Text;
            }

            // Values are copied before the checks below, so a false return from them still leaves
            // the data source changed.
            SaveControlsValues();

            //Validations
            if (String.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (String.IsNullOrWhiteSpace(this.dataSource.FileName))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            return true;
        }

        private void SaveControlsValues()
        {
            TreeIter iter;
            // LocalPath is updated only when a combo row is active; otherwise the old value is
            // kept.
            if (cbLocalPath.GetActiveIter(out iter))
            {
                this.dataSource.LocalPath = cbLocalPath.Model.GetValue(iter, 0).ToString();
            }

            this.dataSource.Name = txtName.Text;
            this.dataSource.FileName = txtFilename.Text;
            this.dataSource.PromptForMasterKeyPassword = ckbAlwaysAskMasterKey.Active;
            // The spin value is truncated, e.g. 2.9 becomes 2.
            this.dataSource.AutoRefreshInterval = (int)sbtnAutoRefresh.Value;
            this.dataSource.DisableRevealPassword = ckbDisableRevealPassword.Active;
            this.dataSource.AlwaysAskForPassword = ckbAlwaysAksPassword.Active;
            this.dataSource.AllowOfflineMode = ckbAllowOfflineMode.Active;
            // Email and UserToken are not copied here; they reach the data source only through the
            // validate handler.
            this.dataSource.Directory = txtDropBoxDirectory.Text;
        }

        private void SetControlsValues()
        {
            // Local selects row 1; every other mode selects row 0.
            if (dataSource.Mode == DropboxMode.Local)
            {
                cbDropBoxMode.Active = 1;
            }
            else
            {
                cbDropBoxMode.Active = 0;
            }

            UserToken = dataSource.UserToken;
            txtEmail.Text = dataSource.Email;
            txtFilename.Text = "connection.xml";
            txtName.Text = dataSource.Name;
            txtMasterKey.Text = dataSource.MasterKeyPassword;
            txtFilename.Text = dataSource.FileName;
            txtDropBoxDirectory.Text = dataSource.Directory;
            txtMasterKey.Text = StringUtils.SecureStringToString(this.dataSource.MasterKey);
            sbtnAutoRefresh.Value = dataSource.AutoRefreshInterval;
            ckbAlwaysAskMasterKey.Active = this.dataSource.PromptForMasterKeyPassword;
            ckbDisableRevealPassword.Active = this.dataSource.DisableRevealPassword;
            ckbAlwaysAksPassword.Active = this.dataSource.AlwaysAskForPassword;
            ckbAllowOfflineMode.Active = this.dataSource.AllowOfflineMode;

            // Row 0, the first discovered path, is selected by default, then replaced by the saved
            // path when one exists.
            LoadLocalPaths();
            cbLocalPath.Active = 0;
            SelectLocalPath(dataSource.LocalPath);
        }

        /// <summary>
        /// Selects the row whose text exactly equals localPath. A path not in the list is appended
        /// and selected, so a saved folder missing from info.json still shows. An empty path keeps
        /// the current selection.
        /// </summary>
        private void SelectLocalPath(string localPath)
        {
            if (String.IsNullOrEmpty(localPath))
            {
                return;
            }

            TreeIter iter;
            if (cbLocalPath.Model.GetIterFirst(out iter))
            {
                do
                {
                    if (localPath == cbLocalPath.Model.GetValue(iter, 0) as string)
                    {
                        cbLocalPath.SetActiveIter(iter);
                        return;
                    }
                } while (cbLocalPath.Model.IterNext(ref iter));
            }

            cbLocalPath.SetActiveIter(((Gtk.ListStore)cbLocalPath.Model).AppendValues(localPath));
        }

        private async void OnBtnValidateDropBoxClicked(object sender, EventArgs args)
        {
            // Each token that fails validation is replaced by a newly requested one. The loop ends
            // only when a token validates or the request returns nothing, in which case the
            // handler stops without changing the email.
            while (!DropBoxConnectionDataSource.ValidateAccessToken(this.dataSource.UserToken))
            {
                this.dataSource.UserToken = DropBoxConnectionDataSource.GetAccessToken();
                if (String.IsNullOrEmpty(dataSource.UserToken))
                {
                    return;
                }
            }

            try
            {
                // Failures of this call are logged silently and leave the email and status label
                // unchanged.
                Dropbox.Api.Users.FullAccount account = await DropBoxManager.GetDropBoxClient(this.dataSource.UserToken).Users.GetCurrentAccountAsync();
                // Widget updates are posted to the GTK main loop because the code after the await
                // may resume on another thread.
                Gtk.Application.Invoke(delegate
                {
                    this.dataSource.Email = account.Email;
                    this.txtEmail.Text = dataSource.Email;

                    SetAccountStatus();
                });
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Status depends on the entry's text, not on dataSource.Email, so it follows whatever is
        /// shown in the form.
        /// </summary>
        private void SetAccountStatus()
        {
            if (String.IsNullOrEmpty(txtEmail.Text))
            {
                lblAccountStatus.Text = MsgResources.TheAccountNotValidatedYet;
            }
            else
            {
                lblAccountStatus.Text = String.Format(MsgResources.TheAccountHasBeenValidatedShouldWorkProperly, txtEmail.Text);
            }
        }

        private void OnModeValueChanged(object sender, EventArgs args)
        {
            TreeIter iter;
            if (cbDropBoxMode.GetActiveIter(out iter))
            {
                // Only Account shows the account group; any other value shows the local group.
                DropboxMode dropboxMode = (DropboxMode)cbDropBoxMode.Model.GetValue(iter, 1);
                if (dropboxMode == DropboxMode.Account)
                {
                    SetSizeGroupShown(true);
                }
                else
                {
                    SetSizeGroupShown(false);
                }
            }
        }
        /// <summary>
        /// The two groups always get opposite visibility, so exactly one of them is shown.
        /// </summary>
        private void SetSizeGroupShown(bool visible)
        {
            foreach (var widget in sizeGroupModeAccount.Widgets)
            {
                widget.Visible = visible;
            }

            foreach (var widget in sizeGroupModeLocal.Widgets)
            {
                widget.Visible = !visible;
            }
        }

        private void OnTxtFileNameChanged(object sender, EventArgs args)
        {
            SetFullLocalPath();
        }

        private void OnTxtDropBoxDirectoryChanged(object sender, EventArgs args)
        {
            SetFullLocalPath();
        }

        private void SetFullLocalPath()
        {
            // With no directory, the full path is the bare file name.
            if (!String.IsNullOrEmpty(txtDropBoxDirectory.Text))
            {
                txtFullLocalPath.Text = FileUtils.Combine(txtDropBoxDirectory.Text, txtFilename.Text);
            }
            else
            {
                txtFullLocalPath.Text = txtFilename.Text;
            }
        }

        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            // Unchecking re-enables the entry but does not restore the text cleared when it was
            // checked.
            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
            if (ckbAlwaysAskMasterKey.Active)
            {
                txtMasterKey.Text = String.Empty;
            }
        }
    }
}
