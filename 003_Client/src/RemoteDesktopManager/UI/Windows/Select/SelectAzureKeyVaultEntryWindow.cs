using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Core;
using Microsoft.Azure.KeyVault.Models;
using Microsoft.Rest.Azure;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows.Select
{
    /// <summary>
    /// Modal dialog listing the secrets of one Key Vault. By default it loads a few pages at a time
    /// and more on request. With "search entire vault" checked, it loads every page.
    /// </summary>
    public class SelectAzureKeyVaultEntryWindow : BaseModalDialog
    {
        /// <summary>
        /// Turns an item count into a page count in GetNextSecrets: 75 items gives ceil(75/25) = 3
        /// pages, and 100 gives 4.
        /// </summary>
        private  const int SECRET_ITEMS_PER_PAGES = 25;

        #region Model
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        private const int MODEL_COLUMN_ITEM = 2;
        #endregion

        #region UI (Gtk.Builder.ObjectAttribute)
        [Gtk.Builder.ObjectAttribute]
        private readonly SearchEntry txtSearch = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly CheckButton chkSearchEntireVault = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeView treeAuthAnvil = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeModelFilter filterAuthAnvil = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly TreeStore storeAuthAnvil = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Button butNextHundred = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Button butOk = null;

        [Gtk.Builder.ObjectAttribute]
        private readonly Button butRefresh = null;
        #endregion

        private readonly string url;

        private IPage<SecretItem> currentLastPage;
        private readonly List<IPage<SecretItem>> currentSecretList = new List<IPage<SecretItem>>();
        private readonly List<IPage<SecretItem>> fullSecretList = new List<IPage<SecretItem>>();

        public SelectAzureKeyVaultEntryWindow(string url, string clientID, string clientSecret) : this(url, clientID, clientSecret, BuilderHelper.CreateBuilder("Windows.Select.SelectAzureKeyVaultEntryWindow")) { }
        private SelectAzureKeyVaultEntryWindow(string url, string clientID, string clientSecret, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;
            this.url = url;
            Client = AzureKeyVaultManager.InitializeClient(clientID, clientSecret);

            // Case-insensitive substring match on the name. Rows with a null name are hidden, and
            // an empty search text shows every named row.
            filterAuthAnvil.VisibleFunc = (ITreeModel model, TreeIter iter) => { return  ((string)model.GetValue(iter, MODEL_COLUMN_NAME))?.ToUpper().Contains(txtSearch.Text.ToUpper()) ?? false; };

            try
            {
                // Runs OnRefresh synchronously, so the first pages are loaded before the
                // constructor returns. An exception escaping it cancels and hides the dialog.
                butRefresh.Click();
            }
            catch (Exception e)
            {
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(e.Message);
                Respond(ResponseType.Cancel);
                Hide();
            }
        }

        public SecretItem SelectedItem
        {
            get
            {
                ITreeModel model;
                TreeIter iter;

                if (!treeAuthAnvil.Selection.GetSelected(out model, out iter))
                    return null;

                return model.GetValue(iter, MODEL_COLUMN_ITEM) as SecretItem;
            }
        }

        public Microsoft.Azure.KeyVault.KeyVaultClient Client { get; }

        /// <summary>
        /// The store is cleared first, so a null or empty list leaves the tree empty. Refiltering
        /// afterwards applies the current search text to the new rows.
        /// </summary>
        private void RefreshTree(List<IPage<SecretItem>> pageList)
        {
            this.storeAuthAnvil.Clear();

            if (pageList is null || pageList.IsEmpty())
                return;

            foreach (IPage<SecretItem> pages in pageList)
            {
                foreach (SecretItem item in pages)
                {
                    this.storeAuthAnvil.AppendValues(item.Identifier.Name,
                        Daldevel.RemoteDesktopManager.Managers.ImageResources.RibbonCredentialsSmall.ToPixbuf(),
                        item);
                }
            }

            filterAuthAnvil.Refilter();

        }

        private void GetSecretList()
        {
            Tuple<IPage<SecretItem>, string> data;

            try
            {
                // Result blocks the UI thread until the request ends. The await runs on a pool
                // thread, so it does not wait on a continuation queued to this thread.
                data = Task.Run(async () => { return await AzureKeyVaultManager.RetrieveFirstPageSecrets(url, Client); }).Result;
            }
            catch (Exception e)
            {
                // A failed request leaves currentSecretList untouched, so the following
                // RefreshTree shows the previous pages again.
                Daldevel.RemoteDesktopManager.Managers.LogManager.LogSilentError(e);
                return;
            }
            var error = data.Item2;

            if (!string.IsNullOrEmpty(error)) 
            {
                Daldevel.RemoteDesktopManager.Managers.LogManager.LogError(error);
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(error);
                Respond(ResponseType.Cancel);
                Hide();
                return;
            }

            // The list is cleared only after the first page arrived without error.
            this.currentSecretList.Clear();
            var page = data.Item1;
            this.currentSecretList.Add(page);
            this.currentLastPage = page;
            // Loads up to three more pages (75 / 25) beyond the first.
            GetNextSecrets(page, 75);
        }
        private void GetFullSecretList()
        {
            // There is no try/catch here. Exceptions reach the caller, such as the constructor's
            // catch around the refresh.
            var data = Task.Run(async () => { return await AzureKeyVaultManager.RetrieveFirstPageSecrets(url, Client); }).Result;
            var error = data.Item2;

            // Unlike GetSecretList, an error only shows a message and the dialog stays open.
            // fullSecretList keeps its previous pages.
            if (!string.IsNullOrEmpty(error))
            {
                Daldevel.RemoteDesktopManager.Managers.LogManager.LogError(error);
                Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(error);
                return;
            }

            var page = data.Item1;
            this.fullSecretList.Clear();
            this.fullSecretList.Add(page);

            // Follows NextPageLink until it is empty. An error part way through keeps the pages
            // loaded so far.
            while (!string.IsNullOrEmpty(page.NextPageLink))
            {
                // Per-iteration copy, so the lambda reads the link of this page and not of the
                // variable reassigned below.
                var clonePage = page;
                data = Task.Run(async () => { return await AzureKeyVaultManager.RetrieveNextPageSecrets(clonePage.NextPageLink, Client); }).Result;
                error = data.Item2;
                
                if (!string.IsNullOrEmpty(error))
                {
                    Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(error);
                    return;
                }
                page = data.Item1;
                this.fullSecretList.Add(page);
            }
        }
        /// <summary>
        /// Appends up to ceil(quantity / 25) pages after secretPage and moves currentLastPage along
        /// with them. Stops early at the last page or on the first error.
        /// </summary>
        private void GetNextSecrets(IPage<SecretItem> secretPage, decimal quantity)
        {
            if (string.IsNullOrEmpty(secretPage.NextPageLink))
                return;

            for (int i = 0; i < Math.Ceiling(quantity / SECRET_ITEMS_PER_PAGES); i++)
            {
                var clonePage = secretPage;
                var data = Task.Run(async () => { return await AzureKeyVaultManager.RetrieveNextPageSecrets(clonePage.NextPageLink, Client); }).Result;
                var error = data.Item2;

                if (!string.IsNullOrEmpty(error))
                {
                    Daldevel.RemoteDesktopManager.Kernel.UIService.ShowErrorMessage(error);
                    return;
                }

                secretPage = data.Item1;
                this.currentLastPage = secretPage;
                this.currentSecretList.Add(secretPage);

                if (string.IsNullOrEmpty(secretPage.NextPageLink))
                    break;
            }
        }

        #region Events
        private void OnRefresh(object sender, EventArgs args)
        {
            if (chkSearchEntireVault.Active)
            {
                GetFullSecretList();
                RefreshTree(this.fullSecretList);
            }
            else
            {
                GetSecretList();
                RefreshTree(this.currentSecretList);
            }
        }

        private void OnNextHundred(object sender, EventArgs args)
        {
            // The whole-vault list already holds every page, and nothing can be continued before a
            // first page exists.
            if (currentLastPage is null || chkSearchEntireVault.Active)
                return;

            GetNextSecrets(currentLastPage, 100);
            RefreshTree(this.currentSecretList);

            // The button stays enabled only while the last loaded page links to another.
            this.butNextHundred.Sensitive = !string.IsNullOrEmpty(this.currentLastPage.NextPageLink);
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            filterAuthAnvil.Refilter();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedItem != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
            {
                this.butOk.Click();
            }
        }
        #endregion

    }
}
