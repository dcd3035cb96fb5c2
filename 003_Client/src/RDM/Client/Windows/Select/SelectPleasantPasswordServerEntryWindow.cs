/*
 * Shows a Pleasant Password Server credential hierarchy as a tree of groups and credentials and
 * returns the chosen credential. OnRefresh creates a reader from the credentials connection, loads
 * the root group, reports any LastError and rebuilds the tree. RefreshTree mirrors the groups
 * recursively and is also run on each search change, filtering credentials by name while keeping
 * every group. Group rows store the SCredentialGroup in the item column, so only credential rows
 * give a non-null SelectedPleasantPasswordServerEntry and enable OK.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using GLib;
using Gtk;
using PassMan.Client.ServiceModels;

namespace Client.Windows.Select
{
    public class SelectPleasantPasswordServerEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        /// <summary>
        /// Group rows put an SCredentialGroup here and credential rows put an SCredential. The
        /// selection property relies on that difference.
        /// </summary>
        private const int MODEL_COLUMN_ITEM = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treePleasantPassword;
        [Builder.Object] private readonly TreeStore storePleasantPassword;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly CredentialsConnection credentialConnection;
        private SCredentialGroup rootFolder;

        public SelectPleasantPasswordServerEntryWindow(CredentialsConnection credential) : this(credential, BuilderHelper.CreateBuilder("Windows.Select.SelectPleasantPasswordServerEntryWindow"))
        {
        }

        private SelectPleasantPasswordServerEntryWindow(CredentialsConnection credential, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.credentialConnection = credential;

            // The initial load goes through the refresh button rather than a direct call.
            this.butRefresh.Click();
        }

        /// <summary>
        /// Casting with as gives null for group rows, and also when nothing is selected.
        /// </summary>
        public SCredential SelectedPleasantPasswordServerEntry
        {
            get
            {
                if (!this.treePleasantPassword.Selection.GetSelected(out ITreeModel model, out TreeIter iterContent))
                {
                    return null;
                }

                return model.GetValue(iterContent, MODEL_COLUMN_ITEM) as SCredential;
            }
        }

        private void RefreshTree()
        {
            this.storePleasantPassword.Clear();
            // An empty row is appended before loading. If rootFolder is null, LoadItemInTreeView
            // returns at once and that row stays without values.
            this.LoadItemInTreeView(this.storePleasantPassword.AppendNode(), this.rootFolder);
            this.treePleasantPassword.ExpandAll();
        }

        /// <summary>
        /// Fills the given row with the group, then appends its matching credentials as children,
        /// then appends a new row for each child group and recurses. At every level, credentials
        /// therefore come before subgroups. Groups are added whether or not anything under them
        /// matches the search.
        /// </summary>
        private void LoadItemInTreeView(TreeIter currentNode, SCredentialGroup group)
        {
            if (@group == null)
            {
                return;
            }

            this.storePleasantPassword.SetValues(currentNode, group.Name, ImageResources.GroupFolderSmall.ToPixbuf(), group);

            foreach (var credential in group.Credentials.Where(credential => credential.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper())))
            {
                this.storePleasantPassword.AppendValues(currentNode, credential.Name, ImageResources.RibbonCredentialsSmall.ToPixbuf(), credential);
            }

            group.Children.ForEach(g => this.LoadItemInTreeView(this.storePleasantPassword.AppendNode(currentNode), g));
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            // A new reader is created on every refresh. The hierarchy is cached in rootFolder, so
            // search changes rebuild from it without reading again.
            var pleasantPasswordServerReader = new PleasantPasswordServerReader(this.credentialConnection);
            this.rootFolder = pleasantPasswordServerReader.GetDatabaseHierarchy();
            // The error is shown, but the tree is still rebuilt from whatever GetDatabaseHierarchy
            // returned.
            if (pleasantPasswordServerReader.LastError != null)
            {
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(pleasantPasswordServerReader.LastError.Message);
            }

            this.RefreshTree();
        }


        private void OnSearchChange(object sender, EventArgs args)
        {
            this.RefreshTree();
        }


        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedPleasantPasswordServerEntry != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }
    }
}
