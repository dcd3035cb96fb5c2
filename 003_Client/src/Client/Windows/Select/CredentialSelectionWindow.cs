/*
 * Modal dialog that lets the user pick one non-group connection from a given array, shown in a
 * ConnectionTreeView and narrowed by a search box. The constructor wires the tree's double-click
 * and selection events, then fills the tree. Each search change rebuilds the tree from the full
 * array. Selection changes decide whether OK is enabled, and OK copies the tree's current
 * connection into SelectedConnection before answering Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.Utils;
using Gtk;

namespace Client.Windows.Select
{
	public class CredentialSelectionWindow : BaseModalDialog
	{
		[Builder.Object] private readonly Button butOk;
		[Builder.Object] private readonly SearchEntry txtSearch;

		/// <summary>
		/// Full unfiltered list; every refresh filters from this, so clearing the search brings all
		/// entries back.
		/// </summary>
		private readonly Connection[] connections;

		private readonly ConnectionTreeView treeVault;

		#region Constructors

		public CredentialSelectionWindow(Connection[] connections) : this(connections, BuilderHelper.CreateBuilder("Windows.Select.CredentialSelectionWindow"))
		{
		}

		private CredentialSelectionWindow(Connection[] connections, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connections = connections;

			txtSearch.PlaceholderText = UIResources.lblSearch;

			treeVault = new ConnectionTreeView(builder.GetObject("treeVault").Handle);
			treeVault.OnDoubleClick += OnDoubleClick;
			treeVault.OnSelectionChange += OnSelectionChange;
			treeVault.UseOptionFilter = false;
			
			RefreshConnections();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set only by OnOk, so it stays null when the dialog is closed any other way.
		/// </summary>
		public Connection SelectedConnection { get; private set; }

		#endregion

		#region Events

		private void OnCollapseAll(object sender, EventArgs args)
		{
			treeVault.CollapseAll();
		}

		private void OnCurrentGroup(object sender, EventArgs args)
		{
			string currentGroup = ((IConnectionSource) UIManager.FrmMain).CurrentGroup;

			if (string.IsNullOrEmpty(currentGroup))
			{
				treeVault.Selection.SelectPath(new TreePath("0"));
				return;
			}

			// Walks the backslash path one level at a time from the first top-level row, expanding
			// each level and matching column 0 text; e.g. "Servers\Prod" expands the top row,
			// finds "Servers" among its children, expands that and selects "Prod".
			var currentGroups = new Queue<string>(currentGroup.Split('\\'));

			TreeIter iter;
			treeVault.Model.GetIterFirst(out iter);
			while (currentGroups.Any())
			{
				if (iter.Equals(TreeIter.Zero))
					return;

				TreePath path = treeVault.Model.GetPath(iter);
				treeVault.ExpandRow(path, false);

				string currentGroupName = currentGroups.Dequeue();

				TreeIter childIter;
				// The index is incremented inside the condition, so each pass asks for the next
				// child until IterNthChild reports none.
				for (int i = 0; treeVault.Model.IterNthChild(out childIter, iter, i++);)
				{
					if ((string) treeVault.Model.GetValue(childIter, 0) != currentGroupName)
						continue;

					if (currentGroups.Any())
					{
						iter = childIter;
					}
					else
					{
						var childPath = treeVault.Model.GetPath(childIter);
						treeVault.ExpandRow(childPath, false);
						treeVault.Selection.SelectIter(childIter);
						return;
					}

					break;
				}
			}
		}

		private void OnDoubleClick(IConnectionSource source)
		{
			if (butOk.Sensitive)
				butOk.Click();
		}

		private void OnExpandAll(object sender, EventArgs args)
		{
			treeVault.ExpandAll();
		}

		private void OnOk(object sender, EventArgs args)
		{
			SelectedConnection = treeVault.CurrentConnection;
		
			Respond(ResponseType.Accept);
		}

		private void OnSearchChange(object sender, EventArgs args)
		{
			if (!(sender is Entry))
				return;

			RefreshConnections();
		}

		private void OnSelectionChange(IConnectionSource source)
		{
			SetControlState();
		}

		#endregion

		#region Methods

		private void RefreshConnections()
		{			
			// Empty search text matches every name because Contains with an empty string is true;
			// the test ignores case, so "web" matches "MyWebServer", and group entries are always
			// left out.
			string filter = StringUtils.NullToEmpty(txtSearch.Text);

			var connectionsFiltered = new List<Connection>();
			foreach (Connection connection in connections)
			{
				if (connection.ConnectionType != ConnectionType.Group && connection.NameExpanded.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
					connectionsFiltered.Add(connection);
			}

			treeVault.LoadConnectionList(connectionsFiltered.ToArray(), true);
		}

		private void SetControlState()
		{
			// OK is enabled only for a real connection: not the root row, not a group, and not
			// nothing.
			butOk.Sensitive = !treeVault.IsConnectionRootSelected && !treeVault.IsGroupSelected && treeVault.CurrentConnection != null;
		}

		#endregion
	}
}
