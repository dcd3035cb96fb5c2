/*
 * Dialog for picking an online drive data source by name or entering a new one. Names from the
 * constructor fill dataSourceStore. DataSourceInfoName reports the typed name when isNewDataSource
 * is set, and the selected row otherwise. Create, Select, row activation and
 * OnCreateDataSourceActivated all lead to OnSelect, which responds Accept; Cancel responds Cancel.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.RDMConfigurationService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Presenters;
using Daldevel.Utils;
using Gdk;
using Gtk;

namespace Client.Windows
{
    public class OnlineDriveSelectorWindow : BaseModalDialog
    {
        public OnlineDriveSelectorWindow(string[] dataSourcesInfos) : this(dataSourcesInfos, BuilderHelper.CreateBuilder("Windows.OnlineDriveSelectorWindow")) { }

        OnlineDriveSelectorWindow(string[] dataSourcesInfos, Builder builder) : base(builder.GetObject("OnlineDriveSelectorWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgOnlineDataSource.Pixbuf = ImageResources.GetLargeImage("Ribbon" + SvgNames.DOD);

            this.dataSourcesInfos = dataSourcesInfos;

            // An empty list leaves Select disabled from the start.
            if (dataSourcesInfos.IsEmpty())
                butSelect.Sensitive = false;

            BuildTreeView();
        }

        public string DataSourceInfoName
        {
            get { return isNewDataSource ? CreatedDriveName : SelectedDataSource; }
        }

        private string SelectedDataSource
        {
            get 
            { 
                // Returns null when no row is selected; otherwise it returns column 0 of that row
                // as a string.
                return treeView.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, 0).ToString() : null; 
            }
        }

        private string CreatedDriveName
        {
            get { return txtNewDataSource.Text; }
        }

        void BuildTreeView()
        {
            foreach (var datasource in dataSourcesInfos)
            {
                dataSourceStore.AppendValues(datasource);
            }
        }

        protected virtual void OnNewDataSourceChange (object sender, System.EventArgs args)
        {
            // Runs whenever the new name changes. A whitespace-only name such as " " leaves Create
            // disabled.
            butCreate.Sensitive = !string.IsNullOrWhiteSpace(CreatedDriveName);
        }

        protected virtual void OnCancel(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Cancel);

            Hide();
        }

        protected virtual void OnCreate(object sender, System.EventArgs args)
        {
            // DataSourceInfoName switches on this flag, so it is set before Select responds
            // Accept.
            isNewDataSource = true;
            butSelect.Click();
        }

        protected virtual void OnSelect(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Accept);
            Hide();
        }

        protected virtual void OnRowSelected(object sender, RowActivatedArgs args)
        {
            // Activating a row in the list counts as pressing Select.
            butSelect.Click();
        }

        protected virtual void OnCreateDataSourceActivated(object sender, System.EventArgs args)
        {
            // Forwards to Create only when the name is non-blank, the same rule that
            // OnNewDataSourceChange applies.
            if (butCreate.Sensitive)
                butCreate.Click();
        }

        [Builder.Object] readonly Button butCancel;
        [Builder.Object] readonly Button butSelect;
        [Builder.Object] readonly Button butCreate;
        [Builder.Object] readonly Entry txtNewDataSource;
        [Builder.Object] readonly Image imgOnlineDataSource;
        [Builder.Object] readonly TreeView treeView;
        [Builder.Object] readonly TreeStore dataSourceStore;
        private readonly string[] dataSourcesInfos;
        private bool isNewDataSource;
    }
}
