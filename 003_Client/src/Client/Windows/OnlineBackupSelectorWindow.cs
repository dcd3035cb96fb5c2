/*
 * Dialog for choosing an online backup data source. The names passed in fill a list, and the user
 * either picks one or types a new name. OnCreate sets isNewBackup and then clicks Select, so both
 * choices end in the same Accept response. BackupDataSourceName then returns either the typed text
 * or the selected list name. Cancel responds Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.RDMConfigurationService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Presenters;
using Gtk;
using Daldevel.Utils;

namespace Client.Windows
{
    public class OnlineBackupSelectorWindow : BaseModalDialog
    {
        public OnlineBackupSelectorWindow(string[] backupDataSources) : this(backupDataSources, BuilderHelper.CreateBuilder("Windows.OnlineBackupSelectorWindow")) { }

        OnlineBackupSelectorWindow(string[] backupDataSources, Builder builder) : base(builder.GetObject("OnlineBackupSelectorWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgOnlineBackup.Pixbuf = ImageResources.RibbonRDMOBackupLarge;
            this.backupDataSources = backupDataSources;

            // With no existing sources there is nothing to select, so Select starts insensitive. A
            // new name still goes through OnCreate.
            if (backupDataSources.IsEmpty())
                butSelect.Sensitive = false;

            BuildTreeView();
        }

        private string SelectedBackupName
        {
            get
            {
                // Returns the first column of the selected row, or null when no row is selected.
                return treeView.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, 0).ToString() : null;
            }   
        }

        private string CreatedBackupName
        {
            get { return txtNewBackup.Text; }
        }

        public string BackupDataSourceName
        {
            // Which name is returned depends on isNewBackup, which only OnCreate sets.
            get { return isNewBackup ? CreatedBackupName : SelectedBackupName; }
        }

        void BuildTreeView()
        {
            foreach (var dataSourceName in backupDataSources)
            {
                backupStore.AppendValues(dataSourceName);
            }
        }

        protected virtual void OnNewBackupChange (object sender, System.EventArgs args)
        {
            // Create is enabled only while the typed name has a non-whitespace character; for
            // example, "   " keeps it disabled.
            butCreate.Sensitive = !string.IsNullOrWhiteSpace(CreatedBackupName);
        }

        protected virtual void OnCancel(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Cancel);

            Hide();
        }

        protected virtual void OnCreate(object sender, System.EventArgs args)
        {
            isNewBackup = true;
            // Clicking Select runs OnSelect, so the Accept response and the hiding happen in one
            // place for both choices.
            butSelect.Click();
        }

        protected virtual void OnSelect(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Accept);
            Hide();
        }

        protected virtual void OnRowSelected(object sender, RowActivatedArgs args)
        {
            butSelect.Click();
        }

        protected virtual void OnCreateBackupCompleted(object sender, System.EventArgs args)
        {
            // The sensitivity check stops an empty or blank name from being created this way,
            // which matches the state of the Create button.
            if (butCreate.Sensitive)
                butCreate.Click();
        }

        [Builder.Object] readonly Button butCancel;
        [Builder.Object] readonly Button butSelect;
        [Builder.Object] readonly Button butCreate;
        [Builder.Object] readonly Entry txtNewBackup;
        [Builder.Object] readonly Image imgOnlineBackup;
        [Builder.Object] readonly TreeView treeView;
        [Builder.Object] readonly TreeStore backupStore;
        private readonly string[] backupDataSources;
        private bool isNewBackup;
    }
}
