/*
 * Modal dialog that shows favorite folders as a tree under a single Favorites root and reports the
 * chosen folder's name. Load adds the root, then inserts each named folder, sorted without regard
 * to case. A backslash in a name makes nested rows, created or reused one level at a time through
 * a cache of path-to-row dictionaries. Rows hold a pixbuf, a display name, the folder object and a
 * flag, in the store behind the tree's filter model. OK answers Ok and Cancel answers Cancel, and
 * the caller reads CurrentCustomFolder afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Graphics;
using Core.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client.Business;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows.Select
{
	public class SelectFavoriteFolderWindow : BaseModalDialog
	{
		private const int CONNECTIONSTORE_COLUMN_NAME = 1;
		private const int CONNECTIONSTORE_COLUMN_VALUE = 2;

		[Builder.Object] private readonly Button butOk;

		private readonly Connection[] connections;

		private readonly ConnectionTreeView treeFolders;

		public SelectFavoriteFolderWindow() : this(BuilderHelper.CreateBuilder("Windows.Select.SelectFavoriteFolderWindow"))
		{
		}

		/// <summary>
		/// Caches rows already created, keyed by full backslash path such as "Work\Dev", in
		/// dictionaries grouped per header iter; each dictionary is created empty on first use.
		/// </summary>
		private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();

		private SelectFavoriteFolderWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			treeFolders = new ConnectionTreeView(builder.GetObject("treeFolders").Handle);
			treeFolders.OnDoubleClick += OnDoubleClick;
			treeFolders.OnSelectionChange += OnSelectionChange;
			
			Load();
		}

		#region Properties

		public string CurrentCustomFolder
		{
			get
			{
				treeFolders.Selection.GetSelected(out var selected);

				treeFolders.Model.GetIterFirst(out var first);
				// Selecting the Favorites root, which is the first row, means no custom folder and
				// yields an empty string.
				if (first.Equals(selected))
					return string.Empty;

				string name = treeFolders.Model.GetValue(selected, CONNECTIONSTORE_COLUMN_NAME) as string;

				// The display name is replaced by the folder object's Name, so a row shown as
				// "Dev" for folder "Work\Dev" returns "Work\Dev"; a row without a folder object
				// yields null.
				treeFolders.Selection.SelectedForeach((model, path, treeIter) =>
				{
					name = (model.GetValue(treeIter, CONNECTIONSTORE_COLUMN_VALUE) as ICustomConnectionFolder)?.Name;
				});

				return name;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The tree's model is a filter; rows are added to the TreeStore beneath it.
		/// </summary>
		private Gtk.TreeStore FoldersStore => (treeFolders.Model as TreeModelFilter)?.ChildModel as Gtk.TreeStore;
		private TreeIter SessionsRoot { get; set; }

		private void Load()
		{
			TreeIter sessionsRoot = FoldersStore.AppendValues(ImageResources.NavFavoritesSmall.ToPixbuf(), UIResources.mnuFavorites, null, true);
			SessionsRoot = sessionsRoot;

			try
			{
				ICustomConnectionFolder[] folders = FavoriteManager.Folders;
				List<(ICustomConnectionFolder CustomFolder, TreeIter TreeIter)> customFolders = new List<(ICustomConnectionFolder CustomFolder, TreeIter TreeIter)>();

				// Sorting puts parent names such as "Work" before "Work\Dev"; unnamed folders are
				// skipped.
				foreach (ICustomConnectionFolder folder in folders.OrderBy(f =>  f.Name, StringComparer.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrEmpty(folder.Name))
					{
						TreeIter teamParentTreeIter = CreateGroupCustomFolder(SessionsRoot, folder);
						customFolders.Add((folder, teamParentTreeIter));
					}
				}
			}
			finally
			{
				ShowAll();
				treeFolders.ExpandToPath(new TreePath("0"));
			}
		}

		private TreeIter CreateGroupCustomFolder(TreeIter root, ICustomConnectionFolder folder)
		{
			if (string.IsNullOrEmpty(folder.Name))
				return root;

			return FindTreeNodeCustomFolder(root, folder.Name, folder);
		}

		private TreeIter FindTreeNodeCustomFolder(TreeIter treeNode, string groupName, ICustomConnectionFolder folder)
		{
			if (treeNode.Equals(null))
				return TreeIter.Zero;

			// Trailing backslashes are dropped so "Work\" and "Work" map to the same rows.
			if (string.IsNullOrEmpty(groupName))
				groupName = "(Default)";

			groupName = groupName.TrimEnd('\\');

			var groups = GetGroupsDictionary(treeNode);

			if (groups.ContainsKey(groupName))
				return groups[groupName];

			string[] splitName = groupName.Split('\\');
			string groupTreeName = string.Empty;

			// Builds the path prefix level by level: "Work\Dev" looks up or creates "Work", then
			// "Work\Dev" beneath it.
			foreach (string subGroupName in splitName)
			{
				if (!string.IsNullOrEmpty(groupTreeName))
				{
					groupTreeName += "\\" + subGroupName;
				}
				else
				{
					groupTreeName = subGroupName;
				}

				treeNode = FindTreeNodeSubGroupCustomFolder(treeNode, groupTreeName, subGroupName, folder);
			}

			// The final row gets this folder as its value even when its last level was reused from
			// the cache.
			FoldersStore.SetValue(treeNode, CONNECTIONSTORE_COLUMN_VALUE, folder);
			return treeNode;
		}

		private TreeIter FindTreeNodeSubGroupCustomFolder(TreeIter root, string groupName, string text, ICustomConnectionFolder folder)
		{
			var groupNameUpper = groupName;

			var groups = GetGroupsDictionary(root);

			if (groups.ContainsKey(groupNameUpper))
				return groups[groupNameUpper];

			// A new row shows only the last path segment via TrimGroup and carries the folder
			// object, which intermediate rows created here also get.
			TreeIter groupParent = FoldersStore.AppendValues(root, ImageResources.GroupFolderSmall.ToPixbuf(), TrimGroup(groupName), folder, true);

			if (!groups.ContainsKey(groupName))
				groups.Add(groupNameUpper, groupParent);

			return groupParent;
		}

		private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeIter)
		{
			var parent = TreeIter.Zero;
			var header = treeIter;
			FoldersStore.IterParent(out parent, header);

			if (!parent.Equals(null))
				header = parent;

			if (!groupNodes.ContainsKey(header))
				groupNodes.Add(header, new Dictionary<string, TreeIter>());

			return groupNodes[header];
		}

		private string TrimGroup(string groupName)
		{
			string[] parts = groupName.Split('\\');
			return parts[parts.Length - 1];
		}

		#endregion

		#region Events

		private void OnCollapseAll(object sender, EventArgs args)
		{
			treeFolders.CollapseAll();
		}

		private void OnDoubleClick(IConnectionSource source)
		{
			if (butOk.Sensitive)
			 	butOk.Click();
		}

		private void OnExpandAll(object sender, EventArgs args)
		{
			treeFolders.ExpandAll();
		}

		private void OnOk(object sender, EventArgs args)
		{
			Respond(ResponseType.Ok);
		}

		private void OnCancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			// OK needs a selected row that is not a group.
			butOk.Sensitive = !treeFolders.IsGroupSelected && treeFolders.Selection.CountSelectedRows() > 0;
		}

		#endregion
	}
}
