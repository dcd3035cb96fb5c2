/*
 * Opens a vault through ZohoVaultService with a user name, password and passphrase, and lists its
 * accounts for the user to pick. OnRefreshVaultEntries initializes the vault and caches its
 * accounts. RefreshTree rebuilds the tree store from that cache, keeping the accounts whose name
 * matches the search text. A search change filters the cache again without reopening the vault.
 */
using System;
using System.Linq;

using Daldevel.RemoteDesktopManager.Kernel;

using Gdk;

using Gtk;


using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

using PasswordManagerAccess.ZohoVault;

using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;

using Client.Helpers;

using Exception = System.Exception;

namespace Client.Windows.Select
{
    public class SelectZohoVaultEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_IMAGE = 1;
        /// <summary>
        /// Column 2 holds the Account object behind each row.
        /// </summary>
        private const int MODEL_COLUMN_ACCOUNT = 2;
        
#pragma warning disable 649
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView treeVault;
        [Builder.Object] private readonly TreeStore storeVault;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;
            
        private readonly string username;
        private readonly string password;
        private readonly string passphrase;

        private Account[] zohoVaultEntries;

        public SelectZohoVaultEntryWindow(string userName, string password, string passphrase)
            : this(userName, password, passphrase, BuilderHelper.CreateBuilder("Windows.Select.SelectZohoVaultEntryWindow"))
        {
            
        }

        private SelectZohoVaultEntryWindow(string userName, string password, string passphrase, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;

            // Null arguments become empty strings, so InitializeVault always receives strings.
            username = userName ?? string.Empty;
            this.password = password ?? string.Empty;
            this.passphrase = passphrase ?? string.Empty;

            butRefresh.Click();
        }

        public Account SelectedAccount
        {
            get
            {
                if (!treeVault.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    return null;
                }

                // The direct cast relies on every row carrying an Account in column 2.
                return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

        private void RefreshTree()
        {
            // With no cached accounts the store is not touched, so rows from an earlier load stay
            // visible.
            if (zohoVaultEntries == null)
            {
                return;
            }

            storeVault.Clear();

            foreach (var account in zohoVaultEntries)
            {
                // The match is a case-insensitive substring test, so an empty search keeps every
                // account.
                if (account.Name.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty))
                {
                    storeVault.AppendValues(account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
                }
            }

            treeVault.ExpandAll();
        }

        private void OnRefreshVaultEntries(object sender, EventArgs args)
        {
            try
            {
                // If initialization returns false, the previous cache is kept and shown again.
                if (ZohoVaultService.InitializeVault(username, password, passphrase))
                {
                    zohoVaultEntries = ZohoVaultService.GetAccounts();
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged at debug level, and clearing the cache makes
                // RefreshTree return early.
                LogManager.LogDebug(ex, false, true);
                zohoVaultEntries = null;
            }

            RefreshTree();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            RefreshTree();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // OK is enabled only while a row is selected.
            butOk.Sensitive = SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            // Activating a row acts like OK only when OK is enabled.
            if (butOk.Sensitive)
            {
                butOk.Click();
            }
        }
    }
}
