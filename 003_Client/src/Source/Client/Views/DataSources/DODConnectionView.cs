/*
 * Edits an online-drive connection data source in a GTK form loaded from a builder definition. The
 * constructor copies the data source's values into the widgets and inserts a backup settings page.
 * Signal handlers switch the connection-mode page, enable the refresh interval and fetch remote
 * file names through a manager that is cached and reused across clicks. Save validates, works out
 * whether the offline cache is stale before overwriting the stored values, writes the widget
 * values back and then hands the backup settings to the embedded backup page.
 */
#region

using System;
using System.Linq;
using System.Web;
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

#endregion

namespace Client.Views.DataSources
{
    public class DODConnectionView : BaseDataSourceView
    {
        /// <summary>
        /// Index of the combo-box model column that holds the RDMOConnectionMode value; the
        /// ConnectionMode getter reads it.
        /// </summary>
        private const int CONNECTION_MODE_COLUMN_VALUE = 1;

        /// <summary>
        /// Fields marked Builder.Object are bound by builder.Autoconnect to builder objects of the
        /// same name.
        /// </summary>
        [Builder.Object] private readonly ComboBox cbConnectionMode;
        [Builder.Object] private readonly CheckButton chkAllowCustomImages;
        [Builder.Object] private readonly CheckButton chkAllowOfflineMode;
        [Builder.Object] private readonly CheckButton chkAutoRefresh;
        [Builder.Object] private readonly CheckButton chkDisableRevealPassword;
        [Builder.Object] private readonly CheckButton chkPromptForCredentials;
        [Builder.Object] private readonly CheckButton chkPromptMasterKey;
        [Builder.Object] private readonly Label createFreeAccount;
        [Builder.Object] private readonly Label lblApplicationPassword;
        [Builder.Object] private readonly Label lblServer;
        [Builder.Object] private readonly SpinButton sbAutoRefreshInterval;
        [Builder.Object] private readonly Stack stkConnectionMode;
        [Builder.Object] private readonly Entry txtApplicationPassword;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtServer;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Notebook notebook;

        /// <summary>
        /// Backup settings page that sits at notebook index 1; Save switches to that tab when the
        /// page rejects its settings.
        /// </summary>
        private readonly BackupDataSourceView backupView;

        private readonly DaldevelOnlineDriveConnectionDataSource dataSource;
        /// <summary>
        /// Cached by OnBrowseFile and rebuilt only when the server, user name, password or prompt
        /// flag in the form differs from the ones it was built with.
        /// </summary>
        private DaldevelOnlineDriveManager daldevelOnlineDriveManager;

        /// <summary>
        /// Loads the builder definition by name and passes it on, so the base view can wrap the
        /// builder's MainView handle.
        /// </summary>
        public DODConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly) : this(dataSource, isReadOnly,
            BuilderHelper.CreateBuilder("Views.DataSources.DODConnectionView"))
        {
        }

        private DODConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(
            builder.GetObject("MainView").Handle)
        {
            // Autoconnect must run before any widget field is used, since it is what fills the
            // Builder.Object fields and hooks up the handlers.
            builder.Autoconnect(this);

            this.dataSource = dataSource as DaldevelOnlineDriveConnectionDataSource;

            // A data source of another type leaves the widgets unfilled and adds no backup page.
            if (this.dataSource == null)
                return;

            backupView = new BackupDataSourceView(this.dataSource);
            // Index 1 places the backup page as the second tab.
            notebook.InsertPage(backupView, new Label {Text = "[Backup]", Name = "gbBackup"}, 1);

            BuilderHelper.Translate(this);

            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);
            
            var text = createFreeAccount.Text;

            // Wrapping the text in a link makes the label raise activate-link; the href value is
            // not used here, and the click is handled by OnCreateFreeAccount.
            createFreeAccount.Markup = "<a href=\"dummy\">" + text + "</a>";

            txtName.Text = dataSource.Name;
            txtUsername.Text = this.dataSource.UserName;
            txtApplicationPassword.Text = this.dataSource.ApplicationPassword;
            chkPromptForCredentials.Active = dataSource.AlwaysAskForPassword;
            txtFilename.Text = this.dataSource.FileName;
            txtApplicationPassword.Text = this.dataSource.ApplicationPassword;
            chkPromptForCredentials.Active = dataSource.AlwaysAskForPassword;
            // Only ONLYNOVALIDATEDATAOFFLINEMODE shows as checked; any other mode shows unchecked,
            // and Save then stores NORMAL.
            chkAllowOfflineMode.Active = dataSource.OfflineMode == OfflineMode.ONLYNOVALIDATEDATAOFFLINEMODE;
            chkDisableRevealPassword.Active = dataSource.DisableRevealPassword;
            // An interval of 0 means auto refresh is off, so 0 leaves the box unchecked and any
            // other value checks it.
            chkAutoRefresh.Active = dataSource.AutoRefreshInterval != 0;
            sbAutoRefreshInterval.Value = dataSource.AutoRefreshInterval;
            txtMasterKey.Text = this.dataSource.MasterKeyPassword;
            chkPromptMasterKey.Active = this.dataSource.PromptForMasterKeyPassword;

            // DEFAULT shows unchecked, and Save writes FALSE when the box is unchecked, so after a
            // save a DEFAULT value becomes FALSE.
            switch (dataSource.AllowCustomImage)
            {
                case DefaultBoolean.TRUE:
                    chkAllowCustomImages.Active = true;
                    break;
                case DefaultBoolean.FALSE:
                case DefaultBoolean.DEFAULT:
                    chkAllowCustomImages.Active = false;
                    break;
            }

            // An empty stored server shows a fixed default address, and Save stores whatever the
            // entry holds.
            txtServer.Text = string.IsNullOrEmpty(this.dataSource.Server)
                ? "https://cloud.example"
                : this.dataSource.Server;

            // The server field is hidden except on a development computer, but its text is still
            // saved and still used by OnBrowseFile and OnNavigate.
            lblServer.Visible = SystemService.IsDevelopmentComputer;
            txtServer.Visible = SystemService.IsDevelopmentComputer;

            // Fills the combo with localized enum entries and selects the one equal to the data
            // source's current mode.
            EnumHelper.PopulateLocalized<RDMOConnectionMode>(cbConnectionMode, mode => mode == this.dataSource.ConnectionMode);

            // This runs after txtName was filled, so an unnamed source keeps an empty name entry
            // while the data source itself gets its ID as a name.
            if (string.IsNullOrEmpty(dataSource.Name))
                dataSource.Name = dataSource.ID.ToString();
        }

        /// <summary>
        /// Reads the selected row's enum value from the model; with no row selected it falls back
        /// to Default.
        /// </summary>
        private RDMOConnectionMode ConnectionMode
        {
            get
            {
                if (cbConnectionMode.GetActiveIter(out var treeIter))
                    return (RDMOConnectionMode) cbConnectionMode.Model.GetValue(treeIter, CONNECTION_MODE_COLUMN_VALUE);

                return RDMOConnectionMode.Default;
            }
        }

        public override bool Save()
        {
            if (ValidateDataSource() == false)
                return false;

            // This must come before FileName and OfflineMode are overwritten, because
            // IsOfflineCacheDirty compares the stored values with the widgets; an already set
            // dirty flag stays set.
            dataSource.IsOfflineCacheDirty = dataSource.IsOfflineCacheDirty || IsOfflineCacheDirty(dataSource);
            dataSource.Name = txtName.Text;
            dataSource.UserName = txtUsername.Text;
            dataSource.FileName = txtFilename.Text;
            dataSource.ConnectionMode = ConnectionMode;
            // The application password is kept only in ApplicationPassword mode; in any other mode
            // it is cleared.
            dataSource.ApplicationPassword = ConnectionMode == RDMOConnectionMode.ApplicationPassword
                ? txtApplicationPassword.Text
                : string.Empty;
            // Prompting for credentials is stored only in Default mode, whatever the checkbox
            // shows.
            dataSource.AlwaysAskForPassword = ConnectionMode == RDMOConnectionMode.Default && chkPromptForCredentials.Active;
            dataSource.OfflineMode =
                chkAllowOfflineMode.Active
                    ? OfflineMode.ONLYNOVALIDATEDATAOFFLINEMODE
                    : OfflineMode.NORMAL;
            dataSource.DisableRevealPassword = chkDisableRevealPassword.Active;
            dataSource.UseDefaultDaldevelOnlineCredentials = true;
            dataSource.AllowCustomImage = chkAllowCustomImages.Active ? DefaultBoolean.TRUE : DefaultBoolean.FALSE;
            // An unchecked box stores 0, which the constructor reads back as auto refresh off.
            dataSource.AutoRefreshInterval = chkAutoRefresh.Active ? sbAutoRefreshInterval.ValueAsInt : 0;
            dataSource.Server = txtServer.Text;
            dataSource.PromptForMasterKeyPassword = chkPromptMasterKey.Active;
            // When the master key is prompted for, the stored key is cleared.
            dataSource.MasterKeyPassword = chkPromptMasterKey.Active ? string.Empty : txtMasterKey.Text;

            // By this point the fields above are already written to the data source; if the backup
            // page rejects its settings, the backup tab is shown and Save reports failure.
            if (!backupView.SaveDataSource(dataSource))
            {
                notebook.Page = 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: stored NORMAL with the offline box checked gives false != true, which is true.
        /// An unchanged file name and matching box give false.
        /// </summary>
        private bool IsOfflineCacheDirty(DaldevelOnlineDriveConnectionDataSource source)
        {
            if (source.FileName != txtFilename.Text)
                return true;

            return (source.OfflineMode == OfflineMode.ONLYNOVALIDATEDATAOFFLINEMODE) !=
                   chkAllowOfflineMode.Active;
        }

        /// <summary>
        /// The interval spinner can be edited only while auto refresh is checked.
        /// </summary>
        private void OnAutoRefresh(object sender, EventArgs args) => sbAutoRefreshInterval.Sensitive = chkAutoRefresh.Active;

        private void OnBrowseFile(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return;
            }

            try
            {
                var password = ConnectionMode == RDMOConnectionMode.ApplicationPassword
                    ? txtApplicationPassword.Text
                    : string.Empty;

                // The manager keeps the values it was built with, so any change to them in the
                // form needs a new instance.
                if (daldevelOnlineDriveManager == null ||
                    daldevelOnlineDriveManager.Server != txtServer.Text ||
                    daldevelOnlineDriveManager.ApplicationPassword != password ||
                    daldevelOnlineDriveManager.UserName != txtUsername.Text ||
                    daldevelOnlineDriveManager.AlwaysAskForPassword != chkPromptForCredentials.Active)
                {
                    daldevelOnlineDriveManager =
                        new DaldevelOnlineDriveManager(txtUsername.Text, txtServer.Text,
                            chkPromptForCredentials.Active, password);
                }

                // The list is fetched first; if the manager is not logged in afterwards, the
                // handler returns without showing a selector.
                var dataSourcesInfo = daldevelOnlineDriveManager.GetDriveDataSources();

                if (!daldevelOnlineDriveManager.IsLogged)
                    return;

                var fileNames = new System.Collections.Generic.List<string>();

                if (dataSourcesInfo != null)
                {
                    // Names are URL-decoded for display, so "a%20b" is listed as "a b".
                    fileNames.AddRange(
                        dataSourcesInfo.Select(dataSourceInfo => HttpUtility.UrlDecode(dataSourceInfo.Name)));
                }

                var w = new OnlineDriveSelectorWindow(fileNames.ToArray());

                try
                {
                    // Only Accept copies the selected name; the finally block destroys the window
                    // whether the user accepts, cancels or an exception occurs.
                    if (w.Run() != (int) ResponseType.Accept)
                        return;

                    txtFilename.Text = w.DataSourceInfoName;
                }
                finally 
                {
                    w.Destroy();
                }
            }
            catch (Exception ex)
            {
                // Any failure in fetching or selecting is logged without a message to the user.
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Acts on the stored data source, not on unsaved values in the form.
        /// </summary>
        private void OnClearOfflineCache(object sender, EventArgs args) => ActionManager.DeleteOnlineDriveFile(dataSource);

        private void OnConnectionModeChanged(object sender, EventArgs args)
        {
            // The page names must match the stack child names "appPassword" and "default".
            var pageId = ConnectionMode == RDMOConnectionMode.ApplicationPassword ? "appPassword" : "default";

            lblApplicationPassword.Visible = pageId == "appPassword";
            stkConnectionMode.SetVisibleChildFull(pageId, StackTransitionType.None);
        }

        /// <summary>
        /// ConnectBefore makes this handler run before GTK's default link handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCreateFreeAccount(object sender, ActivateLinkArgs args) => ActionManager.CreateRDMOAccount();

        /// <summary>
        /// Opens the server address exactly as typed, without checking it.
        /// </summary>
        private void OnNavigate(object sender, EventArgs args) => WebBrowserService.OpenBrowser(txtServer.Text);

        /// <summary>
        /// Checks run in order and stop at the first failure. A whitespace-only file name is not
        /// empty, so it passes the empty check and goes on to the file-name check.
        /// </summary>
        private bool ValidateDataSource()
        {
            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrEmpty(txtFilename.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.TheFilenameIsRequired);
                return false;
            }

            if (ValidationUtils.IsValidFileName(txtFilename.Text) == false)
            {
                UIManager.ShowValidationMessage(MsgResources.TheFileNameIsInvalid);
                return false;
            }

            // Adds the suffix in the entry itself, so "work" becomes "work.dod" and Save then
            // stores the suffixed name.
            if (txtFilename.Text.EndsWith(".dod") == false)
                txtFilename.Text += ".dod";

            return true;
        }
    }
}
