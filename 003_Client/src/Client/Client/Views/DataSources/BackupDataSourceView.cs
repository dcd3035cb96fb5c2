/*
 * Shows and edits a data source's backup settings in a Gtk grid loaded from a builder definition.
 * The user picks a backup mode and fills in either a folder, file name and master key or an online
 * backup name. The constructor fills the mode combo with one BackupManager descriptor per backup
 * type and copies the data source's values into the entries. OnBackupModeChange switches the
 * visible page as the mode changes. SaveDataSource may ask the user about a missing backup,
 * validates a scratch copy through the selected descriptor, then writes only the fields that
 * belong to the chosen mode. The backupConfirmed flag is read from the data source, can be set by
 * the prompt, and is written back on save.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Client.Helpers;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Action = System.Action;
using DialogResult = System.Windows.Forms.DialogResult;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Views.DataSources
{

    public class BackupDataSourceView : Gtk.Grid
    {
        #region Builder Widgets
#pragma warning disable 169, 649
        /// <summary>
        /// Column 0 holds the descriptor's display name and column 1 the BackupDescriptor itself;
        /// both the BackupConnectionType getter and OnBackupModeChange read column 1.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.ListStore backupStore;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbBackupMode;
        [Gtk.Builder.Object] private readonly Gtk.Stack stackBackup;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtFolder;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtFilename;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtMasterKey;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtBackupName;
        [Gtk.Builder.Object] private readonly Gtk.Image imgViewMasterKey;
        [Gtk.Builder.Object] private readonly Gtk.Image imgGenerateMasterKey;
        [Gtk.Builder.Object] private readonly Gtk.Button butFolder;
        [Gtk.Builder.Object] private readonly Gtk.Button butFilename;
        [Gtk.Builder.Object] private readonly Gtk.Button butMasterKeyView;
        [Gtk.Builder.Object] private readonly Gtk.Button butMasterKey;
        [Gtk.Builder.Object] private readonly Gtk.Button butVariables;
        [Gtk.Builder.Object] private readonly Gtk.Button butBackupName;
        [Gtk.Builder.Object] private readonly Gtk.LinkButton lnkOnlineBackup;
#pragma warning restore 169, 649
        #endregion

        private readonly BaseConnectionDataSource dataSource;

        /// <summary>
        /// Records whether the user already declined to set up a backup, so SaveDataSource does not
        /// prompt again.
        /// </summary>
        bool backupConfirmed = false;

        public BackupDataSourceView(BaseConnectionDataSource dataSource) :
            this(dataSource, BuilderHelper.CreateBuilder("Views.DataSources.BackupDataSourceView"))
        {
        }

        private BackupDataSourceView(BaseConnectionDataSource dataSource, Builder builder) :
            base(builder.GetObject("BackupDataSourceView").Handle)
        {
            // Binds the [Builder.Object] fields and the builder's signal handlers to this
            // instance; every widget access below depends on this running first.
            builder.Autoconnect(this);
            this.Translate();
            imgViewMasterKey.Pixbuf = ImageResources.RibbonViewSmall;
            imgGenerateMasterKey.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            lnkOnlineBackup.Uri = "https://helpcloud.example/onlinebackup_introduction.htm";

            this.dataSource = dataSource;

            EnumHelper.EachValue(backupType =>
            {
                var descriptor = BackupManager.Find(backupType);
                // When the store is null, the row is never added and TreeIter.Zero is used
                // instead.
                TreeIter iter = backupStore?.AppendValues(descriptor.Name, descriptor) ?? TreeIter.Zero;
                // Preselects the row whose type matches the data source's current backup type.
                if (backupType == this.dataSource.BackupConnectionType)
                    cbBackupMode.SetActiveIter(iter);
            }, (BackupConnectionType)2);

            Folder = dataSource.BackupDirectory;
            Filename = dataSource.BackupFileName;
            MasterKey = dataSource.BackupMasterkey;
            BackupName = dataSource.OnlineBackupDataSourceName;

            this.backupConfirmed = dataSource.BackupConfirmed;
        }

        #region Properties

        /// <summary>
        /// Reads the type from the descriptor in the active combo row and falls back to the data
        /// source's stored type when no row is active.
        /// </summary>
        private BackupConnectionType BackupConnectionType
        {
            get
            {
                TreeIter iter;
                return cbBackupMode.GetActiveIter(out iter)
                    ? ((BackupDescriptor)this.cbBackupMode.Model.GetValue(iter, 1)).BackupConnectionType
                    : this.dataSource.BackupConnectionType;
            }
        }

        /// <summary>
        /// Falls back to NoBackupDescriptor when BackupManager has no descriptor for the selected
        /// type, so validation always has a descriptor to call.
        /// </summary>
        private BackupDescriptor CurrentBackupDescriptor
        {
            get
            {
                BackupDescriptor bd = BackupManager.Find(this.BackupConnectionType);
                return bd ?? BackupManager.NoBackupDescriptor;
            }
        }

        /// <summary>
        /// Folder, Filename, MasterKey and BackupName read and write the entry text directly; the
        /// view keeps no separate copy.
        /// </summary>
        private string Folder
        {
            get { return txtFolder.Text; }
            set { txtFolder.Text = value; }
        }

        private string Filename
        {
            get { return txtFilename.Text; }
            set { txtFilename.Text = value; }
        }

        private string MasterKey
        {
            get { return txtMasterKey.Text; }
            set { txtMasterKey.Text = value; }
        }

        private string BackupName
        {
            get { return txtBackupName.Text; }
            set { txtBackupName.Text = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns false when the user chooses to configure a backup now, when dataSource is null,
        /// or when validation fails; returns true only after the fields have been written.
        /// </summary>
        public bool SaveDataSource(BaseConnectionDataSource dataSource)
        {
            // The prompt appears only when the user has not already declined and the mode is
            // NoBackup, and it runs before the null check on dataSource.
            if (!this.backupConfirmed && this.BackupConnectionType == BackupConnectionType.NoBackup)
            {
                DialogResult result = UIManager.ShowYesNoCancelMessage(ImageResources.RibbonBackupLarge,
                    MsgResources.YouDontHaveBackupConfiguredConfigureNow,
                    UIResources.butConfigureNow,
                    UIResources.butDontConfigure,
                    UIResources.butAskLater);

                if (result == DialogResult.Yes)
                {
                    // Yes means the user wants to configure a backup now, so the save stops here
                    // and nothing is written.
                    return false;
                }

                if (result == DialogResult.No)
                {
                    // No is remembered so later saves skip the prompt; Cancel leaves the flag
                    // unset, so the next save asks again.
                    this.backupConfirmed = true;
                }
            }

            if (dataSource == null)
                return false;

            dataSource.BackupConnectionType = this.BackupConnectionType;

            // All mode-specific fields are cleared first, so fields from a previous mode do not
            // carry over; only the fields for the chosen mode are filled in below.
            dataSource.OnlineBackupDataSourceName = string.Empty;
            dataSource.BackupFileName = string.Empty;
            dataSource.BackupDirectory = string.Empty;
            dataSource.BackupMasterkey = string.Empty;
            dataSource.BackupConfirmed = this.backupConfirmed;

            // The type and the cleared fields are already written to dataSource at this point,
            // even when validation then fails.
            if (!this.IsBackupDataValid())
                return false;

            switch (this.BackupConnectionType)
            {
                case BackupConnectionType.RDM:
                    dataSource.BackupFileName = this.Filename;
                    dataSource.BackupDirectory = this.Folder;
                    dataSource.BackupMasterkey = this.MasterKey;
                    break;
                case BackupConnectionType.OnlineBackup:
                    dataSource.OnlineBackupDataSourceName = this.BackupName;
                    break;
            }

            return true;
        }
        #endregion Public Methods

        #region Event Methods
        private void OnBackupModeChange(object sender, EventArgs args)
        {
            TreeIter iter;
            if (!this.cbBackupMode.GetActiveIter(out iter))
                return;

            switch (((BackupDescriptor)this.cbBackupMode.Model.GetValue(iter, 1)).BackupConnectionType)
            {
                case BackupConnectionType.NoBackup:
                    {
                        stackBackup.Visible = false;
                    }
                    break;
                case BackupConnectionType.RDM:
                    {
                        stackBackup.SetVisibleChildFull("FileStack", StackTransitionType.None);
                        stackBackup.Visible = true;
                    }
                    break;
                case BackupConnectionType.OnlineBackup:
                    {
                        stackBackup.SetVisibleChildFull("OnlineStack", StackTransitionType.None);
                        stackBackup.Visible = true;
                    }
                    break;
            }
        }

        private void OnFolderSetting(object sender, EventArgs args)
        {
            var dlg = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.SelectFolder,
                UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept);

            dlg.SetCurrentFolder(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (dlg.Run() == (int)ResponseType.Accept)
            {
                txtFolder.Text = dlg.Filename;
            }

            dlg.Destroy();
        }

        /// <summary>
        /// Toggles whether the master key text is shown; the icon is a lock while the text is
        /// visible and an eye while it is hidden.
        /// </summary>
        private void OnMasterKeyView(object sender, EventArgs args)
        {
            txtMasterKey.Visibility = !txtMasterKey.Visibility;
            imgViewMasterKey.Pixbuf = txtMasterKey.Visibility
                ? ImageResources.RibbonLockSmall
                : ImageResources.RibbonViewSmall;
        }

        private void OnGenerateMasterKey(object sender, EventArgs args)
        {
            // Replaces the current master key with whatever the password generator returns.
            this.MasterKey = UIManager.ShowPasswordGenerator(true, null);
        }

        private void OnVariables(object sender, EventArgs args)
        {
            SelectVariableParameter parameters = new SelectVariableParameter(false);
            parameters.IncludeGlobal = true;
            parameters.IncludeEnvironment = true;
            var variableName = UIService.SelectVariable(parameters);
            // A blank or whitespace result, such as from a cancelled selection, leaves the master
            // key unchanged; otherwise the variable name itself becomes the master key text.
            if (!String.IsNullOrWhiteSpace(variableName))
                txtMasterKey.Text = variableName;
        }

        private void OnBackupName(object sender, EventArgs args)
        {
            String[] backupList = RDMOManager.GetBackupDataSources();

            // The backup list is fetched before the login check, but the selector window opens
            // only when RDMOManager reports a logged-in user.
            if (!RDMOManager.IsLogged)
                return;

            var window = new Windows.OnlineBackupSelectorWindow(backupList);

            if (window.Run() == (int)ResponseType.Accept)
            {
                this.BackupName = window.BackupDataSourceName;
            }

            window.Destroy();
        }
        #endregion Event Methods

        /// <summary>
        /// Builds a scratch XmlConnectionDataSource holding the same fields SaveDataSource would
        /// write and asks the current descriptor to validate it, so the real data source is not
        /// used for the check.
        /// </summary>
        private bool IsBackupDataValid()
        {
            BaseConnectionDataSource data = new XmlConnectionDataSource();

            data.BackupConnectionType = this.BackupConnectionType;

            data.OnlineBackupDataSourceName = String.Empty;
            data.BackupFileName = String.Empty;
            data.BackupDirectory = String.Empty;
            data.BackupMasterkey = String.Empty;
            data.BackupConfirmed = this.backupConfirmed;

            switch (this.BackupConnectionType)
            {
                case BackupConnectionType.RDM:
                    data.BackupFileName = this.Filename;
                    data.BackupDirectory = this.Folder;
                    data.BackupMasterkey = this.MasterKey;
                    break;
                case BackupConnectionType.OnlineBackup:
                    data.OnlineBackupDataSourceName = this.BackupName;
                    break;
            }

            return CurrentBackupDescriptor.ValidateDataSource(data);
        }
    }
}
