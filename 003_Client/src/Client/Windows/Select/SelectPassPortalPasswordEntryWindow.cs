/*
 * A modal dialog that browses password entries by client and folder and returns the entry the user
 * picks. The constructor titles the list columns, binds the filter's visible flag to a column and
 * calls RefreshClients, which authenticates through PassPortalHelper step by step and fills the
 * left tree with clients and their nested folders. Selecting a tree row or pressing refresh runs
 * RefreshPasswords, which authenticates again, fetches passwords through GetAllPasswords and keeps
 * those matching the selected client and folder. The search box only toggles a visibility flag on
 * rows already loaded, so filtering sends no new request. RefreshPasswords reuses
 * requestUserResult once it is set.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectPassPortalPasswordEntryWindow : BaseModalDialog
	{
		public SelectPassPortalPasswordEntryWindow(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult) : this(url, username, password, passphrase, requestUserResult, BuilderHelper.CreateBuilder("Windows.Select.SelectPassPortalPasswordEntryWindow")) {}

		/// <summary>
		/// Tree store columns: name, icon, owning client, and folder (null on client rows). List
		/// store columns: username, description, type, the password object, and a visibility flag
		/// read by filterPassword.
		/// </summary>
		private const int TREE_COLUMN_NAME = 0;
		private const int TREE_COLUMN_IMAGE = 1;
		private const int TREE_COLUMN_CLIENT = 2;
		private const int TREE_COLUMN_FOLDER = 3;
		private const int LIST_COLUMN_USERNAME = 0;
		private const int LIST_COLUMN_DESCRIPTION = 1;
		private const int LIST_COLUMN_TYPE = 2;
		private const int LIST_COLUMN_PASSWORD = 3;
        private const int LIST_COLUMN_VISIBLE = 4;

        [Builder.Object] private readonly SearchEntry txtSearch;
		[Builder.Object] private readonly TreeView treeFolder;
		[Builder.Object] private readonly TreeStore storeFolder;
		[Builder.Object] private readonly TreeView listPassword;
		[Builder.Object] private readonly TreeModelFilter filterPassword;
		[Builder.Object] private readonly ListStore storePassword;
		[Builder.Object] private readonly Button butRefresh;
        [Builder.Object] private readonly Button butOk;

        private readonly string url;
		private readonly string username;
        private readonly string password;
        private readonly string passphrase;
		private PassPortalRequestUserResult requestUserResult;
		private PassPortalPasswordsResult passwordsResult;

		private SelectPassPortalPasswordEntryWindow(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			txtSearch.PlaceholderText = UIResources.mnuSearch;

			this.url = url;
			this.username = username;
			this.password = password;
			this.passphrase = passphrase;
			this.requestUserResult = requestUserResult;

			this.listPassword.Columns[LIST_COLUMN_USERNAME].Title = UIResources.lblUserName;
			this.listPassword.Columns[LIST_COLUMN_DESCRIPTION].Title = UIResources.lblDescription;
			this.listPassword.Columns[LIST_COLUMN_TYPE].Title = UIResources.lblType;
            // With VisibleColumn set, the filter model shows only rows whose flag in this column
            // is true, and OnSearchChange is what updates that flag.
            this.filterPassword.VisibleColumn = LIST_COLUMN_VISIBLE;

			// A user result supplied by the caller is reused instead of asking the server again.
			this.RefreshClients(this.requestUserResult != null);
		}

		public PassPortalPassword SelectedPassword
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
                if (!this.listPassword.Selection.GetSelected(out model, out iter))
                    return null;

                return model.GetValue(iter, LIST_COLUMN_PASSWORD) as PassPortalPassword;
			}
		}

		private PassPortalFolder SelectedFolder
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if (!this.treeFolder.Selection.GetSelected(out model, out iter))
					return null;

				// Client rows hold null in the folder column, so this is null when a client rather
				// than a folder is selected.
				return model.GetValue(iter, TREE_COLUMN_FOLDER) as PassPortalFolder;
			}
		}

		private PassPortalClient SelectedClient
		{
			get
			{
				ITreeModel model;
				TreeIter iter;
				if (!this.treeFolder.Selection.GetSelected(out model, out iter))
					return null;

				// Folder rows repeat their client in this column, so the client is found at
				// whatever depth the selection is.
				return model.GetValue(iter, TREE_COLUMN_CLIENT) as PassPortalClient;
			}
		}

		private void RefreshClients(bool fromCache = false)
		{
			try
			{
				this.storePassword.Clear();

				// A fresh user request is made unless a cached result exists and the caller allows
				// its use.
				if (this.requestUserResult == null || fromCache == false)
				{
					this.requestUserResult = PassPortalHelper.RequestUser(this.url, this.username, this.password, this.passphrase);
				}

				// Each step stops at the first failure: a null user result is only logged, a
				// failed response shows that result's message, and a null or empty client list
				// shows its own message; nothing is added to the tree in those cases.
				if (this.requestUserResult == null)
				{
					LogManager.LogDebug("RefreshClients: this.requestUserResult is null.", DebugLevel.Warning);
					return;
				}

				if (!this.requestUserResult.Response)
				{
					UIService.ShowErrorMessage(this.requestUserResult.Message);
					return;
				}

				PassPortalAuthenticationResult authenticationToken = PassPortalHelper.GetAuthenticationToken(this.url, this.requestUserResult.Key, this.requestUserResult.Secret);

				if (!authenticationToken.Response)
				{
					UIService.ShowErrorMessage(authenticationToken.Message);
					return;
				}

				PassPortalClientsResult clientResponse = PassPortalHelper.GetClients(this.url, authenticationToken.Token, authenticationToken.UserId);

				if (!clientResponse.Response)
				{
					UIService.ShowErrorMessage(clientResponse.Message);
					return;
				}

				PassPortalClient[] passPortalClients = clientResponse.Clients;

				if (passPortalClients == null)
				{
					UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToFetchTheClients);
					return;
				}

				if (passPortalClients.Any() == false)
				{
					UIService.ShowErrorMessage(Daldevel.RemoteDesktopManager.Properties.MsgResources.NoAssignedClientsCouldBeFound);
					return;
				}

				PassPortalFoldersResult foldersResult = PassPortalHelper.GetFolders(this.url, authenticationToken.Token);

				if (foldersResult.Response == false)
				{
					UIService.ShowErrorMessage(foldersResult.Message);
					return;
				}

				foreach (PassPortalClient passPortalClient in passPortalClients)
				{
					// Client rows carry the client and a null folder; AddChildrenNodes relies on
					// that null to pick the top-level folders.
					TreeIter iter = this.storeFolder.AppendValues(passPortalClient.Name, ImageResources.RibbonFolderSmall.ToPixbuf(), passPortalClient, null);
					this.AddChildrenNodes(iter, passPortalClient, foldersResult.Folders);
				}

				this.treeFolder.ExpandAll();
			}
			catch (Exception ex)
			{
				// Any exception is logged without a prompt, and rows already added stay in place.
				LogManager.LogSilentError(ex);
			}
		}

		private void RefreshPasswords(bool isFiltering = false)
		{
			try
			{
				this.storePassword.Clear();

				PassPortalPasswordsResult response;

				// Only a filtering call reuses the cached passwords; any other call fetches them
				// again and replaces the cache.
				bool isValid = isFiltering == true;
				if (isValid && this.passwordsResult != null)
				{
					response = this.passwordsResult;
				}
				else
				{
					if (this.requestUserResult == null)
					{
						this.requestUserResult = PassPortalHelper.RequestUser(this.url, this.username, this.password, this.passphrase);
					}

					if (this.requestUserResult == null)
					{
						LogManager.LogDebug("RefreshPasswords: this.requestUserResult is null.", DebugLevel.Warning);
						return;
					}

					if (this.requestUserResult.Response == false)
					{
						UIService.ShowErrorMessage(this.requestUserResult.Message);
						return;
					}

					PassPortalAuthenticationResult authenticationToken = PassPortalHelper.GetAuthenticationToken(this.url, this.requestUserResult.Key, this.requestUserResult.Secret);

					if (authenticationToken.Response == false)
					{
						UIService.ShowErrorMessage(authenticationToken.Message);
						return;
					}

					// With no tree row selected the method stops after authenticating and before
					// fetching, so the list stays empty.
					if (this.SelectedClient == null)
						return;

					response = PassPortalHelper.GetAllPasswords(this.url, authenticationToken.Token);
					this.passwordsResult = response;
				}

				if (!response.Response)
					return;

				// A client row has no folder, so the entries at the client's root are those with
				// FolderID "0". For example, selecting client C shows entries with ClientId C.Id
				// and FolderID "0", while selecting folder F of C shows those with FolderID F.Id.
				string folderId = SelectedFolder?.Id ?? "0";

				foreach (PassPortalPassword passPortalpassword in response.Passwords.Where(p => p.ClientId == this.SelectedClient?.Id && p.FolderID == folderId).ToArray())
				{
                    // The last value seeds the visibility flag from the current search text, so
                    // new rows follow a filter that is already active.
                    this.storePassword.AppendValues(passPortalpassword.Username, passPortalpassword.Description, passPortalpassword.CredentialName, passPortalpassword, passPortalpassword.Description.ToUpper().Contains(this.txtSearch.Text.ToUpper()) || passPortalpassword.Username.ToUpper().Contains(this.txtSearch.Text.ToUpper()));
                }
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex);
			}
		}

		private void AddChildrenNodes(TreeIter iter, PassPortalClient client, PassPortalFolder[] folders)
		{
			System.Collections.Generic.List<PassPortalFolder> list;
			// Builds the folder hierarchy depth first: under a client row it adds that client's
			// folders that have no parent, and under a folder row the folders whose ParentId is
			// that folder's Id, then recurses into each. For example, folders A (no parent) and B
			// (parent A) of client C give C > A > B.
			if(this.storeFolder.GetValue(iter, TREE_COLUMN_FOLDER) == null)
			{
                list = folders.Where(f =>
                {
                    return string.IsNullOrEmpty(f.ParentId) && f.ClientId == client.Id;
                }).ToList();
			}
			else
			{
                list = folders.Where(f =>
                {
                    return f.ParentId == (this.storeFolder.GetValue(iter, TREE_COLUMN_FOLDER) as PassPortalFolder)?.Id && f.ClientId == client.Id;
                }).ToList();
			}

			foreach (var passPortalFolder in list)
			{
				TreeIter newIter = storeFolder.AppendValues(iter, passPortalFolder.Name, ImageResources.RibbonFolderSmall.ToPixbuf(), client, passPortalFolder);
				this.AddChildrenNodes(newIter, client, folders);
			}
        }

		private void OnRefresh(object sender, EventArgs args)
		{
            this.RefreshPasswords();
		}

        private void OnSearchChange(object sender, EventArgs args)
        {
            TreeIter iter;
            // Nothing happens when the list is empty; otherwise each row's flag is recomputed from
            // a case-insensitive match on its username or description.
            if(!this.storePassword.GetIterFirst(out iter))
                return;

            do
            {
                string username = (string)this.storePassword.GetValue(iter, LIST_COLUMN_USERNAME);
                string description = (string)this.storePassword.GetValue(iter, LIST_COLUMN_DESCRIPTION);
                this.storePassword.SetValue(iter, LIST_COLUMN_VISIBLE, username.ToUpper().Contains(this.txtSearch.Text.ToUpper()) || description.ToUpper().Contains(this.txtSearch.Text.ToUpper()));
            } while (this.storePassword.IterNext(ref iter));
        }

        private void OnFolderSelectionChange(object sender, EventArgs args)
        {
			this.RefreshPasswords();
        }

        private void OnEntrySelectionChange(object sender, EventArgs args)
        {
            this.butOk.Sensitive = this.SelectedPassword != null;
        }


        private void OnSelect(object sender, RowActivatedArgs args)
        {
            if (this.butOk.Sensitive)
                this.butOk.Click();
        }
    }
}
