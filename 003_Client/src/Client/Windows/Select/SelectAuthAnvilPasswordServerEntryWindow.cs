/*
 * Modal dialog that shows credential entries in a tree: one root row labelled with the
 * connection's username, one folder row per vault name under it, and matching entries under their
 * vault folder. The constructor clicks the refresh button to load entries. Each search change
 * rebuilds the tree from the cached entries, and the selection decides whether OK is enabled. Only
 * entry rows carry an object in the item column, so the selected-entry property is null for the
 * root and folder rows.
 */
using System;
using Core.Graphics;
using Core.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.CredentialResolverTypeDescriptors.Resolvers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Helpers;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectAuthAnvilPasswordServerEntryWindow : BaseModalDialog
	{
		#region Constants
				
		/// <summary>
		/// Store columns: display name, image, and the entry object (null on root and folder rows).
		/// </summary>
		private const int MODEL_COLUMN_NAME = 0;
		private const int MODEL_COLUMN_IMAGE = 1;
		private const int MODEL_COLUMN_ITEM = 2;

		#endregion

		#region Fields

		[Builder.Object] private readonly SearchEntry txtSearch;
		[Builder.Object] private readonly TreeView treeTeamPass;
		[Builder.Object] private readonly TreeStore storeTeamPass;
		[Builder.Object] private readonly Button butOk;
		[Builder.Object] private readonly Button butRefresh;

		private readonly string host;
		private readonly string apiKey;
		private readonly string username;
		private readonly CredentialsConnection credentialsConnection;

		/// <summary>
		/// Entries cached from the last refresh; BuildTree only filters and displays these, and
		/// draws nothing while they are null.
		/// </summary>
		private AuthAnvilPasswordServerEntry[] authAnvilPasswordServerEntries;
		#endregion

		#region Constructors

		public SelectAuthAnvilPasswordServerEntryWindow(CredentialsConnection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Windows.Select.SelectAuthAnvilPasswordServerEntryWindow"))
		{
		}

		private SelectAuthAnvilPasswordServerEntryWindow(CredentialsConnection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			
			txtSearch.PlaceholderText = UIResources.mnuSearch;

			this.credentialsConnection =  credentialsConnection;

			// The simulated click runs whatever handler the builder wired to the refresh button.
			butRefresh.Click();
		}

		#endregion

		#region Properties

		public AuthAnvilPasswordServerEntry SelectedAuthAnvilPasswordServerEntry
		{
			get
			{
				ITreeModel model;
				TreeIter selectedIter;

				return !treeTeamPass.Selection.GetSelected(out model, out selectedIter) ? null : model.GetValue(selectedIter, MODEL_COLUMN_ITEM) as AuthAnvilPasswordServerEntry;
			}
		}

		public bool IsConnected => false;

		#endregion

		#region Methods

		private void BuildTree()
		{
			storeTeamPass.Clear();

			if (this.authAnvilPasswordServerEntries == null)
				return;

			TreeIter rootNode = storeTeamPass.AppendValues(credentialsConnection.AuthAnvilPasswordServerUsername, ImageResources.RibbonGroupSmall,null);

			foreach (var record in this.authAnvilPasswordServerEntries)
			{
				// Substring match of the search text against the entry name, ignoring case; empty
				// search text keeps every entry.
				if (record.PasswordName.ToUpper().Contains(txtSearch.Text.ToUpper()))
				{
					storeTeamPass.AppendValues(GetGroupNode(record.VaultName, rootNode),
						record.PasswordName,
						ImageResources.RibbonCredentialsSmall,
						record);
				}
			}
		}

		/// <summary>
		/// Scans only the root's direct children for a row whose column 0 text equals the vault
		/// name and reuses it, otherwise appends a new folder row; e.g. entries in vaults A, B, A
		/// yield two folder rows, with both A entries under the first.
		/// </summary>
		private TreeIter GetGroupNode(string groupParameter, TreeIter rootNode)
		{
			TreeIter newIter;

			//Iter On Group
			if (storeTeamPass.IterHasChild(rootNode))
			{
				storeTeamPass.IterChildren(out newIter, rootNode);
				if (!(storeTeamPass.GetValue(newIter, 0)?.ToString() ?? string.Empty).Equals(groupParameter))
				{
					while (storeTeamPass.IterNext(ref newIter))
					{
						//Find the folder Node
						if (!(storeTeamPass.GetValue(newIter, 0)?.ToString() ?? string.Empty).Equals(groupParameter))
							continue;

						if(newIter.Equals(TreeIter.Zero))
							continue;
					
						return newIter;
					}
				}
				else
				{
					return newIter;
				}
			}
			//Add group
			newIter = storeTeamPass.AppendValues(rootNode, groupParameter, ImageResources.GroupFolderSmall.ToPixbuf(), null);
			return newIter;
		}

		#endregion

		#region Events

		private void OnRefresh(object sender, EventArgs args)
		{
			this.authAnvilPasswordServerEntries = new AuthAnvilPasswordServerEntry[0];
		}

		private void OnSearchChange(object sender, EventArgs args)
		{
			BuildTree();
		}

		private void OnSelectionChange(object sender, EventArgs args)
		{
			butOk.Sensitive = this.SelectedAuthAnvilPasswordServerEntry != null;
		}

		private void OnSelect(object sender, RowActivatedArgs args)
		{
			if (butOk.Sensitive)
				butOk.Click();
		}

		#endregion
	}
}
