/*
 * A modal picker that shows the entries of one hub vault as a tree, with the vault name as the
 * root and its entries beneath it. Construction clicks the refresh button, and the refresh fetches
 * the entries, keeps only the supported types and rebuilds entryStore. filterStore hides rows
 * whose name does not match the search text. OK is enabled only while a row holding an entry
 * object is selected, and SelectedEntry returns that object to the caller.
 */
using System;
using System.Linq;
using Client.Helpers;
using Devolution.RemoteDesktopManager.Managers;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using DaldevelHubCredentialManager = Devolution.RemoteDesktopManager.Managers.DaldevelHubCredentialManager;
using Daldevel.Utils;
using Gtk;
using Application = Gtk.Application;

namespace Client.Windows.Select
{
    public class SelectDaldevelHubEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Store columns: the name is at 0, the icon at 1 and the HubEntry at 2. The vault root row
        /// holds null in column 2.
        /// </summary>
        private const int NAME_COL_INDEX = 0;
        private const int OBJECT_COL_INDEX = 2;

        [Builder.ObjectAttribute]
        private readonly Button butOk = null;

        [Builder.ObjectAttribute]
        private readonly Button butRefresh = null;

        [Builder.ObjectAttribute]
        private readonly Label lblTitle = null;

        [Builder.ObjectAttribute]
        private readonly SearchEntry txtSearch = null;

        [Builder.ObjectAttribute]
        private readonly TreeStore entryStore = null;

        [Builder.ObjectAttribute]
        private readonly TreeModelFilter filterStore = null;

        [Builder.ObjectAttribute]
        private readonly TreeView treeVault = null;

        readonly HubVault hubVault;
        readonly HubInstance instance;

        /// <summary>
        /// The last fetched entries, already filtered to supported types; BuildTree reads them.
        /// </summary>
        private HubEntry[] hubEntries;

        public SelectDaldevelHubEntryWindow(HubInstance hubInstance, HubVault hubVault) : this(hubInstance, hubVault, BuilderHelper.CreateBuilder("Windows.Select.SelectDaldevelHubEntryWindow"))
        {
        }

        /// <summary>
        /// Entry definition keys the picker accepts; GetImage maps each one to an icon.
        /// </summary>
        readonly string[] supportedEntryType = new[] {"!WebLogin", "!Credentials"};
        private SelectDaldevelHubEntryWindow(HubInstance hubInstance, HubVault hubVault, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.instance = hubInstance;
            this.hubVault = hubVault;

            this.lblTitle.Text = BusinessResources.CredentialResolverConnectionType_Hub;

            // A row is visible if its name equals the vault name, which keeps the root shown, or
            // contains the search text ignoring case. For example, the search "mail" keeps
            // "Gmail". Rows with a null name are hidden.
            this.filterStore.VisibleFunc = (model, iter) =>
            {
                var name = model.GetValue(iter, NAME_COL_INDEX) as string;
                return name != null && (name == this.hubVault.Name || name.ToLower().Contains(this.txtSearch.Text.ToLower()));
            };

            // Emits a click on the refresh button so that the first load follows the same path as
            // a manual refresh.
            butRefresh.Click();
        }

        /// <summary>
        /// Null when nothing is selected or the vault root is selected, since the root's object
        /// column is null.
        /// </summary>
        public HubEntry SelectedEntry
        {
            get
            {
                if (!this.treeVault.Selection.GetSelected(out var model, out var iter))
                {
                    return null;
                }

                return model.GetValue(iter, OBJECT_COL_INDEX) as HubEntry;
            }
        }

        /// <summary>
        /// Returns null for any key other than the two in the switch.
        /// </summary>
        private Daldevel.Drawing.Image GetImage(string entryDefinitionKey)
        {
            Daldevel.Drawing.Image dvImage = null;

            switch (entryDefinitionKey)
            {
                case "!WebLogin":
                {
                    dvImage = ImageResources.DataEntryWebSmall;
                    break;
                }
                case "!Credentials":
                {
                    dvImage = ImageResources.CredentialDefaultSmall;
                    break;
                }
            }

            return dvImage;
        }

        private void BuildTree()
        {
            this.entryStore.Clear();

            // The root row carries no entry object, so selecting it leaves OK disabled.
            var vaultIter = this.entryStore.AppendValues(this.hubVault.Name, ImageResources.GroupFolderSmall.ToPixbuf(), null);

            foreach (var entry in hubEntries)
            {
                this.entryStore.AppendValues(vaultIter, entry.Name, GetImage(entry.EntryDefinitionKey).ToPixbuf(), entry);
            }

            treeVault.ExpandAll();
        }

        void OnRefreshEntries(object sender, EventArgs args)
        {
            this.hubEntries = DaldevelHubCredentialManager.GetEntries(this.instance, this.hubVault.ID);

            // A null or empty result returns early and leaves the current tree as it was.
            if(this.hubEntries == null || this.hubEntries.IsEmpty())
            {
                return;
            }

            this.hubEntries = this.hubEntries.Where(h => supportedEntryType.Contains(h.EntryDefinitionKey)).ToArray();

            this.BuildTree();
        }

        void OnSearchChange(object sender, EventArgs args)
        {
            this.filterStore.Refilter();
            treeVault.ExpandAll();
        }

        void OnSelectionChanged(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedEntry != null;
        }

        /// <summary>
        /// Row activation acts as a press of OK, but only when OK is already enabled.
        /// </summary>
        void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }

    }
}
