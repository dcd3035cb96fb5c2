/*
 * A modal dialog that lists the accounts of several vaults under one root node and returns the
 * selected account together with its vault id. RefreshTree clears the store and, for each vault
 * info with a non-blank name, appends a vault row, then opens that vault with the stored session
 * to add its matching accounts. Every search change runs RefreshTree again, so each keystroke
 * reopens the vaults.
 */
using System.Collections.Generic;
using PasswordManagerAccess.OnePassword;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectOnePasswordWebEntryWindow : BaseModalDialog
	{
		public SelectOnePasswordWebEntryWindow(VaultInfo[] vaults, Session session) : this(vaults, session, BuilderHelper.CreateBuilder("Windows.Select.SelectOnePasswordWebEntryWindow")) { }

		/// <summary>
		/// Store columns: name, icon, Account (null on the root and vault rows) and vault id (null
		/// only on the root row).
		/// </summary>
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_IMAGE = 1;
		private const int MODEL_COLUMN_ACCOUNT = 2;
		private const int MODEL_COLUMN_VAULTID = 3;

		[Builder.Object] private readonly SearchEntry txtSearch;
		[Builder.Object] private readonly TreeView treeVault;
		[Builder.Object] private readonly TreeStore storeVault;
		[Builder.Object] private readonly Button butOk;
		private readonly Session session;
		private readonly List<Vault> vaults = new List<Vault>();
		private readonly VaultInfo[] vaultsInfo;

		private SelectOnePasswordWebEntryWindow(VaultInfo[] vaults, Session session, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			txtSearch.PlaceholderText = UIResources.mnuSearch;
			
			this.session = session;
			vaultsInfo = vaults;
			RefreshTree();
		}
		
		public Account SelectedAccount
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if (!this.treeVault.Selection.GetSelected(out model, out iter))
					return null;

				return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
			}
		}

		/// <summary>
		/// Vault rows also carry the vault id, so this can be non-null while SelectedAccount is
		/// null.
		/// </summary>
		public string SelectedVaultID
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if(!this.treeVault.Selection.GetSelected(out model, out iter))
				{
					return null;
				}

				return (string)model.GetValue(iter, MODEL_COLUMN_VAULTID);
			}
		}

		private void RefreshTree()
		{
			// With no vault infos the method returns before Clear, so any existing rows stay as
			// they are.
			if (this.vaultsInfo == null)
				return;

			this.storeVault.Clear();

			TreeIter rootNode = this.storeVault.AppendValues(UIResources.lblCredential, ImageResources.GroupFolderSmall.ToPixbuf(), null);

			foreach (VaultInfo vaultInfo in this.vaultsInfo)
			{
				LoadVaultInfo(vaultInfo, rootNode);
			}

			this.treeVault.ExpandAll();
		}

		void LoadVaultInfo(VaultInfo vaultInfo, TreeIter parentNode)
		{
			// A vault without a usable name is skipped entirely, and so are its accounts.
			if (string.IsNullOrWhiteSpace(vaultInfo.Name))
				return;

			TreeIter vaultNode = this.storeVault.AppendValues(parentNode, vaultInfo.Name, ImageResources.GroupFolderSmall.ToPixbuf(), null, vaultInfo.Id);

			LoadAccounts(vaultInfo, vaultNode);
		}

		void LoadAccounts(VaultInfo vaultInfo, TreeIter parentNode)
		{
			if (vaultInfo == null)
				return;

			var vault = PasswordManagerAccess.OnePassword.Client.OpenVault(vaultInfo, this.session);

			vaults.Add(vault);

			foreach (Account account in vault.Accounts)
			{
				// An empty search shows every account; otherwise the match is a case-insensitive
				// substring test on the account name.
				if (string.IsNullOrEmpty(this.txtSearch.Text) || account.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()))
					this.storeVault.AppendValues(parentNode, account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account, vaultInfo.Id);
			}
		}

		private void OnExpendAll(object sender, System.EventArgs args)
		{
			this.treeVault.ExpandAll();
		}

		private void OnCollapseAll(object sender, System.EventArgs args)
		{
			this.treeVault.CollapseAll();
		}

		private void OnSearchChange(object sender, System.EventArgs args)
		{
			this.RefreshTree();
		}

        private void OnSelectionChange(object sender, System.EventArgs args)
        {
            // OK is enabled only for account rows; selecting a vault row or the root leaves it
            // disabled.
            this.butOk.Sensitive = this.SelectedAccount != null;
        }

        private void OnSelect(object sender, Gtk.RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
                this.butOk.Click();
        }
	}
}
