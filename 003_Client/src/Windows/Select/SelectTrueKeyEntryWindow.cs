/*
 * Loads the accounts of a vault opened with the connection's email and password into a flat list,
 * and returns the account the user selects. OnRefreshVaultEntries checks the credentials and asks
 * UIService.ShowTrueKeyUI to open the vault, and its callback replaces the cached account list.
 * RefreshTree then fills the list store from that cache, filtered by the search text. A search
 * change rebuilds from the cache only.
 */
using System;
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager;

using Gdk;

using Gtk;

using PasswordManagerAccess.TrueKey;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Daldevel.RemoteDesktopManager.Managers;

using Client.Helpers;

namespace Client.Windows.Select
{
    public class SelectTrueKeyEntryWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_URL = 1;
        private const int MODEL_COLUMN_NOTE = 2;
        /// <summary>
        /// Column 3 holds the Account object behind each row.
        /// </summary>
        private const int MODEL_COLUMN_ACCOUNT = 3;
        
#pragma warning disable 649
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView listAccount;
        [Builder.Object] private readonly ListStore storeAccount;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butRefresh;

        private readonly CredentialsConnection connection;
        private readonly List<Account> accounts;

        public SelectTrueKeyEntryWindow(CredentialsConnection credentialsConnection)
            : this(credentialsConnection, BuilderHelper.CreateBuilder("Windows.Select.SelectTrueKeyEntryWindow"))
        {

        }

        private SelectTrueKeyEntryWindow(CredentialsConnection credentialsConnection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            txtSearch.PlaceholderText = UIResources.mnuSearch;
            // The first three view columns get localized titles.
            listAccount.Columns[0].Title = UIResources.lblName;
            listAccount.Columns[1].Title = UIResources.lblUrl;
            listAccount.Columns[2].Title = UIResources.lblNote;

            connection = credentialsConnection;

            // The list is created before the refresh below is triggered, because the refresh
            // callback fills it.
            accounts = new List<Account>();

            butRefresh.Click();
        }

        public Account SelectedAccount
        {
            get
            {
                if (!listAccount.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                {
                    return null;
                }

                // The direct cast relies on every row in this store carrying an Account in column
                // 3.
                return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

        private void RefreshTree()
        {
            if (accounts == null)
            {
                return;
            }

            storeAccount.Clear();

            foreach (Account account in accounts)
            {
                // The match is a case-insensitive substring test on the name, so an empty search
                // keeps every account.
                if (account.Name.ToUpper().Contains(txtSearch?.Text.ToUpper() ?? string.Empty))
                {
                    storeAccount.AppendValues(account.Name, account.Url, account.Note, account);
                }
            }

            listAccount.ExpandAll();
        }

        private void OnRefreshVaultEntries(object sender, EventArgs args)
        {
            // Both the email and the password must be non-empty; otherwise an error is shown and
            // the cached accounts stay as they were.
            if (string.IsNullOrEmpty(connection.TrueKeyEmail) || string.IsNullOrEmpty(connection.TrueKeyPassword))
            {
                UIService.ShowErrorMessage(MsgResources.TheCredentialsAreInvalid);
                return;
            }

            UIService.ShowTrueKeyUI(connection, (result) =>
            {
                // Each callback replaces the list, and a null vault leaves it empty.
                accounts.Clear();

                if (result.Vault == null)
                {
                    return;
                }

                if (result.Vault.Accounts != null)
                {
                    accounts.AddRange(result.Vault.Accounts);
                }
            });

            // Rebuilds from whatever the accounts list holds when ShowTrueKeyUI returns.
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
