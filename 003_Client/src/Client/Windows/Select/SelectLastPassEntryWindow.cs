/*
 * A modal dialog that shows credential accounts in a tree of folders and returns the one the user
 * selects. Accounts come from the caller or, given a CredentialsConnection, from LastPassService
 * once it is initialized. BuildTree clears the store and rebuilds it from the account list on
 * every search change, using GetGroupNode to find or create the folder chain for each account
 * path. Root and folder rows hold null in the account column, which keeps OK disabled until a real
 * account row is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess.LastPass;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectLastPassEntryWindow : BaseModalDialog
	{
		public SelectLastPassEntryWindow(IEnumerable<Account> accountList, string accountName) : this(null, accountList, accountName, BuilderHelper.CreateBuilder("Windows.Select.SelectLastPassEntryWindow")){ }
		public SelectLastPassEntryWindow(CredentialsConnection credentialsConnection) : this(credentialsConnection, null, null, BuilderHelper.CreateBuilder("Windows.Select.SelectLastPassEntryWindow")){ }

		/// <summary>
		/// storeAccount columns: display name, icon, and the Account object itself, which is null
		/// on root and folder rows.
		/// </summary>
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_IMAGE = 1;
		private const int MODEL_COLUMN_ACCOUNT = 2;

        [Builder.Object] private readonly SearchEntry txtSearch;
		[Builder.Object] private readonly TreeView treeAccount;
		[Builder.Object] private readonly TreeStore storeAccount;
        [Builder.Object] private readonly Button butOk;

        private readonly string accountName;
        private readonly IEnumerable<Account> accountList;

        private SelectLastPassEntryWindow(CredentialsConnection credentialsConnection, IEnumerable<Account> accountList, string accountName, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
            this.txtSearch.PlaceholderText = UIResources.mnuSearch;

            this.accountList = accountList;
            this.accountName = accountName;

            if (credentialsConnection != null)
            {
                // Accounts are fetched only when the caller did not supply both list and name; if
                // the service fails to initialize, accountList stays null and BuildTree leaves the
                // tree empty.
                if (this.accountList == null || this.accountName == null)
                {
                    LastPassService.Init(credentialsConnection);

                    if (LastPassService.IsInitialized)
                    {
                        this.accountList = LastPassService.AccountList();
                        this.accountName = credentialsConnection.LastPassAccountName;
                    }
                }
            }

            this.BuildTree();
		}

        public Account SelectedAccount
        {
            get
            {
                ITreeModel model;
                TreeIter iter;
                // Returns null when nothing is selected, and also for a root or folder row,
                // because their account column holds null.
                if (!this.treeAccount.Selection.GetSelected(out model, out iter))
                {
                    return null;
                }

                return (Account)model.GetValue(iter, MODEL_COLUMN_ACCOUNT);
            }
        }

		private void BuildTree()
		{
			this.storeAccount.Clear();

			if (this.accountList == null) 
                return;

            TreeIter rootNode = this.storeAccount.AppendValues(this.accountName, ImageResources.GroupFolderSmall.ToPixbuf(), null);
			
			foreach (Account account in this.accountList)
			{
				// Case-insensitive substring match; an empty search text matches every account
				// because Contains of an empty string is true.
				if(account.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()))
				{
					// An account whose path is "(none)" counts as ungrouped and goes straight
					// under the root node.
					string groupString = account.Path == "(none)" ? string.Empty : account.Path;

					// Entries with this Url stand for groups: they only make sure the folder chain
					// exists and add no row of their own.
					if (string.Equals(account.Url, "http://group"))
					{
						this.GetGroupNode(groupString, rootNode);
					}
					else
					{
						TreeIter iter = string.IsNullOrEmpty(groupString) ? rootNode : this.GetGroupNode(groupString, rootNode);
						this.storeAccount.AppendValues(iter, account.Name, ImageResources.CredentialDefaultSmall.ToPixbuf(), account);
					}
				}
			}

			this.treeAccount.ExpandAll();
		}

		private TreeIter GetGroupNode(string groupString, TreeIter rootNode)
		{
			// Splits the path on backslashes and walks down from the root, reusing a child folder
			// whose name matches each segment or appending a new one. For example, "Work\Servers"
			// gives root > Work > Servers, and a later account with the same path finds both nodes
			// instead of duplicating them. An empty path returns rootNode unchanged.
			Queue<string> groupsQueue = new Queue<string>(groupString.Split(new [] { "\\" }, StringSplitOptions.RemoveEmptyEntries));
            TreeIter iter = rootNode, nodeChild;

            foreach (string groupName in groupsQueue)
			{
                // A node with no children cannot hold a match, so the segment is appended at once.
                if (this.storeAccount.IterHasChild(iter) == false)
                {
                    iter = this.storeAccount.AppendValues(iter, groupName, ImageResources.GroupFolderSmall.ToPixbuf(), null);
                    continue;
                }

                this.storeAccount.IterChildren(out nodeChild, iter);

                bool found;
                do
                {
                    found = (this.storeAccount.GetValue(nodeChild, MODEL_COLUMN_NAME)?.ToString() ?? string.Empty).Equals(groupName);
                } while (found == false && this.storeAccount.IterNext(ref nodeChild));

                if (found)
                    iter = nodeChild;
                else
                    iter = this.storeAccount.AppendValues(iter, groupName, ImageResources.GroupFolderSmall.ToPixbuf(), null);
 			}

			return iter;
		}

		private void OnSearchChange(object sender, EventArgs args)
		{
			this.BuildTree();
		}

        private void OnSelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedAccount != null;
        }

        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
                this.butOk.Click();
        }
    }
}
