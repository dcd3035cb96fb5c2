/*
 * Edits an XML file data source: its name, file path, master key and several flags, plus a backup
 * tab supplied by BackupDataSourceView. The constructor fills the widgets from the data source.
 * Save writes the widgets back, checks that the name and file name are not blank, and then lets
 * the backup view save its part. A browse handler picks the file, and a check box handler greys
 * out the master key entry while the key is always prompted for.
 */
using System;
using System.IO;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSources
{
    public class XmlConnectionView : BaseDataSourceView
    {
        #region UI variables
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Entry txtMasterKey;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly CheckButton ckbAlwaysAskMasterKey;
        [Builder.Object] private readonly CheckButton ckbAutoRefresh;
        [Builder.Object] private readonly CheckButton ckbReadOnly;
        [Builder.Object] private readonly CheckButton ckbDisableRevealPassword;
        [Builder.Object] private readonly CheckButton ckbAllowCustomImages;
        [Builder.Object] private readonly Notebook notebook;
        #endregion

        private readonly BackupDataSourceView backupView;

        private readonly XmlConnectionDataSource dataSource;

        public XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly)
            : this(dataSource, isReadOnly, BuilderHelper.CreateBuilder("Views.DataSources." + nameof(XmlConnectionView)))
        {
        }

        private XmlConnectionView(BaseConnectionDataSource dataSource, bool isReadOnly, Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            this.dataSource = dataSource as XmlConnectionDataSource;

            // When the data source is not an XmlConnectionDataSource, the constructor stops here,
            // before the backup tab is added, labels are translated or fields are filled.
            if (this.dataSource == null)
                return;

            backupView = new BackupDataSourceView(this.dataSource);
            // The backup tab goes in at index 1, the same index Save switches to when the backup
            // settings fail to save.
            notebook.InsertPage(backupView, new Label { Text = "[Backup]", Name = "gbBackup" }, 1);

            #region translation

            BuilderHelper.Translate(this);

            #endregion

            if (isReadOnly)
                BuilderHelper.SetReadOnly(this);

            #region Constructor

            txtName.Text = this.dataSource.Name;
            txtMasterKey.Text = this.dataSource.MasterKeyPassword;
            txtFilename.Text = this.dataSource.FileName;
            ckbAlwaysAskMasterKey.Active = this.dataSource.PromptForMasterKeyPassword;
            ckbAutoRefresh.Active = this.dataSource.AutoRefresh;
            ckbReadOnly.Active = this.dataSource.IsReadOnly;
            ckbDisableRevealPassword.Active = this.dataSource.DisableRevealPassword;
            // AllowCustomImage is a DefaultBoolean, and only True checks the box; Save writes back
            // True or False, never any other value.
            ckbAllowCustomImages.Active = this.dataSource.AllowCustomImage == DefaultBoolean.True;

            #endregion
        }

        /// <summary>
        /// Every field is copied onto the data source before validation, so a failed check still
        /// leaves the edited values on the object. Returns false on a blank name, a blank file name
        /// or a failed backup save, and true otherwise.
        /// </summary>
        public override bool Save()
        {
            // With the always-ask option checked, the key is cleared in the entry here and again
            // on the data source further down, so no key is stored.
            if (ckbAlwaysAskMasterKey.Active)
                txtMasterKey.Text = string.Empty;

            this.dataSource.Name = txtName.Text;
            this.dataSource.MasterKeyPassword = txtMasterKey.Text;
            this.dataSource.FileName = txtFilename.Text;
            this.dataSource.PromptForMasterKeyPassword = ckbAlwaysAskMasterKey.Active;
            this.dataSource.AutoRefresh = ckbAutoRefresh.Active;
            this.dataSource.IsReadOnly = ckbReadOnly.Active;
            this.dataSource.DisableRevealPassword = ckbDisableRevealPassword.Active;
            this.dataSource.AllowCustomImage = ckbAllowCustomImages.Active ? DefaultBoolean.True : DefaultBoolean.False;

            if (string.IsNullOrWhiteSpace(this.dataSource.Name))
            {
                UIManager.ShowValidationMessage(MsgResources.TheDataSourceNameIsRequired);
                return false;
            }

            if (string.IsNullOrWhiteSpace(this.dataSource.FileName))
            {
                UIService.ShowValidationMessage(MsgResources.TheDataSourceFilenameIsRequired);
                return false;
            }

            if (this.dataSource.PromptForMasterKeyPassword)
                this.dataSource.MasterKeyPassword = string.Empty;

            // Backup settings are saved last. On failure the notebook switches to the backup tab
            // at index 1 so the user sees where the problem is.
            if (!backupView.SaveDataSource(this.dataSource))
            {
                notebook.Page = 1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a file chooser for connection files and remembers the current file's name, which
        /// is appended if the user picks a folder instead of a file.
        /// </summary>
        private void OnBrowseFile(object sender, EventArgs args)
        {
            string filename = "Connections.xml";
            string currentFile = dataSource.FileName;
            // The name starts after the last slash. For "/data/a/list.xml" the last slash is at 7,
            // so pos is 8 and the name is "list.xml". A path with no slash gives pos 0 and the
            // whole string.
            int pos = (currentFile.LastIndexOf ("/", StringComparison.Ordinal)) + 1;
            try
            {
                // The default name is kept when the current path is a directory or ends with a
                // slash (pos equals Length). GetAttributes throws for a missing path, and the
                // empty catch then also keeps "Connections.xml".
                if ((File.GetAttributes(currentFile) & FileAttributes.Directory) != FileAttributes.Directory && pos < currentFile.Length)
                    filename = currentFile.Substring(pos);
            }
            catch{ }

            // Union merges the two extension lists and drops duplicates, and every remaining
            // extension becomes a "*.ext" pattern on the dialog's single filter.
            string[] supportedExtensions = FilterConsts.XML_CONNECTION_FILTER.Union(FilterConsts.RTS_FILTER).ToArray();
            
            FileChooserDialog dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow (), FileChooserAction.Open, new object [] { UIResources.lblCancel, ResponseType.Cancel, UIResources.lblOpen, ResponseType.Accept }) {Filter = new FileFilter()};

            // The dialog always opens in the user's home folder, not in the folder of the current
            // file.
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            Array.ForEach(supportedExtensions, ext => dialog.Filter.AddPattern("*." + ext));
                                         
            if (dialog.Run() == (int)ResponseType.Accept)
            {
                string fullPath = dialog.Filename;
                // A chosen directory gets the remembered name appended; for example, folder
                // "/data/b" plus "list.xml" gives "/data/b/list.xml".
                if ((File.GetAttributes(fullPath) & FileAttributes.Directory) == FileAttributes.Directory)
                    fullPath = System.IO.Path.Combine(fullPath, filename);
                txtFilename.Text = fullPath;
            }
            dialog.Destroy();
        }

        /// <summary>
        /// Keeps the master key entry editable only while the key is not always prompted for.
        /// </summary>
        private void OnAlwaysAskMasterKeyCheck(object sender, EventArgs args)
        {
            txtMasterKey.Sensitive = !ckbAlwaysAskMasterKey.Active;
        }
    }
}
