/*
 * Shows CyberArk vault safes as top-level rows of a GTK tree, each storing a CyberArkSafeTreeItem
 * whose filtered Children become the account rows under it. The constructor wraps the given safes,
 * fills tsCredentials and hooks a 250 ms one-shot timer to searching. Each search edit sets
 * Filter, which restarts the timer, so SearchTimerElapsed runs once typing pauses. That method
 * refilters expanded safes, drops unmatched safes while a filter is set, and hands the store
 * rebuild to ThreadManager.Invoke. SelectedAccount reads the item object stored in column 1 of the
 * selected row.
 */
using System;
using System.Linq;
using Client.Helpers;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using GLib;
using Pango;
using Button = Gtk.Button;
using Entry = Gtk.Entry;
using Image = Gtk.Image;

namespace Client.Windows.Select
{
	/// <summary>
	/// Window allowing the user to select an account from vault safes.
	/// </summary>
	/// <seealso cref="Client.BaseModalDialog" />
	public class SelectCyberArkAccountWindow : BaseModalDialog
	{
		#region Constants

		/// <summary>
		/// Column of tsCredentials that holds the row's item object; column 0 holds the display
		/// name, matching the AppendValues(name, item) calls.
		/// </summary>
		private const int TREE_MODEL_OBJECT_ROW = 1;

		#endregion

		#region Widgets

		[Builder.Object] private Button butClear;
		[Builder.Object] private Button butOk;
		[Builder.Object] private Button butCollapseAll;
		[Builder.Object] private Button butExpandAll;
		[Builder.Object] private Entry txtSearch;
		[Builder.Object] private Image imgHeader;
		[Builder.Object] private Label lblHeader;
		[Builder.Object] private TreeView tvCredTree;
		[Builder.Object] private TreeStore tsCredentials;

		#endregion

		#region Fields

		private readonly string credentialTarget;
		private readonly string username;
		private readonly string password;
		private readonly string selectedCredID;
		private TreePath selectedCredPath;
		private KeeperRecord[] credentialsList;
		private string searchString;
		private readonly CyberArkSafe[] cyberArkSafes;
		private readonly CyberArkSafeTreeItem[] cyberArkSafeTreeItems;
		private readonly string token, url, virtualAppName;
		/// <summary>
		/// Debounce timer: AutoReset false makes each Start raise Elapsed once, and the Filter
		/// setter restarts it on every change.
		/// </summary>
		private readonly System.Timers.Timer searchTimer = new System.Timers.Timer(250d) { AutoReset = false };
		private string filter;

		#endregion

		#region Constructor

		public SelectCyberArkAccountWindow(CyberArkSafe[] safes, string url, string virtualAppName, string token, string selectedCredID = null) : this(safes, url, virtualAppName, token, selectedCredID, BuilderHelper.CreateBuilder("Windows.Select.SelectCyberArkAccountWindow"))
		{
		}

		/// <inheritdoc />
		private SelectCyberArkAccountWindow(CyberArkSafe[] safes, string url, string virtualAppName, string token,
			string selectedCredID,
			Builder builder)
			: base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.selectedCredID = selectedCredID;
			this.username = username;
			this.password = password;
			this.cyberArkSafes = safes;
			this.url = url;
			this.virtualAppName = virtualAppName;
			this.token = token;

			if (cyberArkSafes != null)
			{
				// Each safe is wrapped with the url, app name and token its item needs to fetch
				// accounts; a null safes array leaves cyberArkSafeTreeItems null, which
				// SearchTimerElapsed checks.
				cyberArkSafeTreeItems = cyberArkSafes.Select(safe => new CyberArkSafeTreeItem(safe, this.url, this.virtualAppName, this.token)).ToArray();
			}

			if (cyberArkSafeTreeItems != null)
			{
				foreach (var safe in cyberArkSafeTreeItems)
				{
					// AppendValues without a parent adds a top-level safe row and returns its
					// iter, which becomes the parent of that safe's account rows; Children starts
					// as an empty array, so safes open with no account rows.
					this.AddChildNodes(safe.Children, tsCredentials.AppendValues(safe.Name, safe));
				}
			}

			searchTimer.Elapsed += SearchTimerElapsed;
			RefreshList();
	    }

		/// <summary>
		/// Appends one row per account under parentIter and records the path of the account whose
		/// ID equals selectedCredID; if several match, the last one appended wins.
		/// </summary>
		private void AddChildNodes(CyberArkAccountTreeItem[] children, TreeIter parentIter)
		{
			foreach (var account in children)
			{
				var iter = this.tsCredentials.AppendValues(parentIter, account.Account.Name, account);

				if (this.selectedCredID == account.Account.ID)
				{
					selectedCredPath = tsCredentials.GetPath(iter);
				}
			}
		}

		#endregion

		#region Properties

		public CyberArkAccountV10 SelectedAccount
		{
		    get
		    {
		        if (!tvCredTree.Selection.GetSelected(out ITreeModel model, out var iter))
		        {
		            return null;
		        }

		        // Column 1 holds either a safe item or an account item; the as cast turns safe
		        // rows into null, and an account item with no Account also gives null.
		        return (model.GetValue(iter, TREE_MODEL_OBJECT_ROW) as CyberArkAccountTreeItem)?.Account;
		    }
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Respond comes before Hide so the code running the dialog receives Ok.
		/// </summary>
		private void SelectAndClose(object sender, EventArgs e)
		{
			if (this.SelectKeeperRecord())
			{
				this.Respond(ResponseType.Ok);
				this.Hide();
			}
		}

		private string Filter
		{
			get { return filter; }
			// Stop then Start resets the countdown: typing "a", "ab", "abc" less than 250 ms apart
			// gives one Elapsed, which reads "abc".
			set 
			{
				filter = value;
				searchTimer.Stop();
				searchTimer.Start();
			}
		}

		private void SelectAndClose(object sender, RowActivatedArgs e)
		{
			SelectAndClose(sender, EventArgs.Empty);
		}

		private void OnSearchChanged(object sender, EventArgs args)
		{
			// SearchString is set first because the Filter assignment reads it.
			this.SearchString = txtSearch.Text;
			this.Filter = SearchString;
		}

		private bool SelectKeeperRecord()
		{
			return true;
		}

		private void RefreshList()
		{

		}

		private void SelectedNodeChanged(object sender, EventArgs args)
		{
		}

		public void Cancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private string SearchString
		{
			get => searchString;
			set => searchString = value;
		}

		private void OnCollapseExpandAll(object sender, EventArgs args)
		{
			// The buttons are told apart by widget Name, so the expand button's Name must differ
			// from the collapse button's; any other sender collapses.
			if (((Widget) sender).Name == butExpandAll.Name)
			{
				tvCredTree.ExpandAll();
			}
			else
			{
				tvCredTree.CollapseAll();
			}
		}

		/// <summary>
		/// Elapsed is raised on a thread-pool thread, since the timer has no SynchronizingObject,
		/// so only the data filtering happens here and the store rebuild is passed to
		/// ThreadManager.Invoke.
		/// </summary>
		private void SearchTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (cyberArkSafeTreeItems == null)
			{
				return;
			}

			// Safes are removed from this copy, so the foreach over the original array is never
			// modified while enumerating.
			var filteredSafes = new System.Collections.Generic.List<CyberArkSafeTreeItem>(cyberArkSafeTreeItems);
			var filter = Filter;

			foreach (var safe in cyberArkSafeTreeItems)
			{
				// Only an expanded safe with at least one match is kept unconditionally; others
				// are dropped when the filter is non-empty. With filter "db", an expanded safe
				// holding "db01" stays and a collapsed safe is removed; with an empty filter every
				// safe stays.
				if (safe.Expanded)
				{
					safe.FilterAccounts(filter);
					if (safe.Count > 0)
					{
						continue;
					}
				}

				if (!string.IsNullOrEmpty(filter))
				{
					filteredSafes.Remove(safe);
				}
			}

			ThreadManager.Invoke(() =>
				{
					// The store is rebuilt from scratch, so safe rows follow the order of
					// cyberArkSafeTreeItems and each shows its current filtered Children.
					tsCredentials.Clear();
					foreach (var safe in filteredSafes)
					{
						this.AddChildNodes(safe.Children, tsCredentials.AppendValues(safe.Safe.SafeName, safe));
					}
				}, false, false
			);
		}

		#endregion

		/// <summary>
		/// Row object for one account; the parameterless constructor leaves Account null, which
		/// makes IsExpander true and Name a "double-click to expand" prompt.
		/// </summary>
		private class CyberArkAccountTreeItem
		{
			public CyberArkAccountTreeItem()
			{
			}

			public CyberArkAccountTreeItem(CyberArkAccountV10 account)
			{
			    Account = account;
			}

			private static readonly Daldevel.Drawing.Image image = ImageResources.CredentialCyberArkSmall;

		    public CyberArkAccountV10 Account { get; private set; }

			public bool IsExpander => Account == null;

			private string Address => Account?.Address ?? string.Empty;

			private int Count => 0;

			private Daldevel.Drawing.Image Image => this.IsExpander ? null : image;

			private bool Leaf => true;

			private string Name => Account?.Name ?? "<< " + UIResources.lblDoubleClickToExpand + " >>";

			private string Username => Account?.Username ?? string.Empty;
		}

		/// <summary>
		/// Row object for one safe: fetched accounts accumulate in childrenList, while Children
		/// exposes only the filtered subset.
		/// </summary>
		private class CyberArkSafeTreeItem
		{
			private static readonly Daldevel.Drawing.Image image = ImageResources.GroupFolderSmall;

			private readonly string token;
			private readonly string url;
			private readonly string virtualAppName;
			/// <summary>
			/// Set once a fetched page holds fewer than 500 accounts; loadedBatches counts pages
			/// fetched and sets the next offset.
			/// </summary>
			private bool fullyLoaded;
			private int loadedBatches;
			private readonly System.Collections.Generic.List<CyberArkAccountTreeItem> childrenList = new System.Collections.Generic.List<CyberArkAccountTreeItem>();

			private CyberArkAccountTreeItem[] filteredChildren = new CyberArkAccountTreeItem[0];

			public CyberArkSafeTreeItem(CyberArkSafe safe, string url, string virtualAppName, string token)
			{
				this.Safe = safe;
				this.url = url;
				this.virtualAppName = virtualAppName;
				this.token = token;
			}

			public int Count => this.Children.Length;

			public bool Expanded { get; set; }

			public CyberArkSafe Safe { get; private set; }

			public string Address => string.Empty;

			public CyberArkAccountTreeItem[] Children
			{
				get => this.filteredChildren;
				set => this.filteredChildren = value;
			}

			public Daldevel.Drawing.Image Image => image;

			public bool Leaf => false;

			public string Name => Safe?.SafeName ?? string.Empty;

			public string Username => string.Empty;

			/// <summary>
			/// An empty filter keeps every loaded account and appends a placeholder item while more
			/// pages may remain; otherwise it keeps accounts whose Name, Address or Username
			/// contains the filter, ignoring case. The else-if chain adds each account at most
			/// once.
			/// </summary>
			public void FilterAccounts(string filter)
			{
				var filteredAccounts = new System.Collections.Generic.List<CyberArkAccountTreeItem>();
				if (string.IsNullOrEmpty(filter))
				{
					filteredAccounts.AddRange(this.childrenList);

					if (!this.fullyLoaded)
					{
						filteredAccounts.Add(new CyberArkAccountTreeItem());
					}
				}
				else
				{			
					foreach (var account in this.childrenList)
					{
						var lowerCaseFilter = filter.ToLower();
						if (account.Account.Name.ToLower().Contains(lowerCaseFilter))
						{
							filteredAccounts.Add(account);
						}
						else if (account.Account.Address.ToLower().Contains(lowerCaseFilter))
						{
							filteredAccounts.Add(account);
						}
						else if (account.Account.Username.ToLower().Contains(lowerCaseFilter))
						{
							filteredAccounts.Add(account);
						}
					}
				}

				ThreadManager.Invoke(() => { Children = filteredAccounts.ToArray(); }, false, false);
			}

			public void LoadBatch(string filter)
			{
				if (!fullyLoaded)
				{
					// Offset is loadedBatches * 500: the first call asks from 0, the second from
					// 500, the third from 1000.
					var batchList = CyberArkManager.GetAccounts(url, virtualAppName, token, this.Safe.SafeName, this.loadedBatches * 500);
					// With 1,200 accounts the pages hold 500, 500 and 200, and only the third sets
					// fullyLoaded; with exactly 1,000 the third page is empty and sets it.
					fullyLoaded = batchList.Count < 500;
					this.loadedBatches++;
					AddChildren(batchList);
				}

				// Refiltering runs even when nothing is fetched, so Children always matches the
				// given filter.
				FilterAccounts(filter);
			}

			private void AddChildren(System.Collections.Generic.IEnumerable<CyberArkAccountV10> accounts)
			{
				this.childrenList.AddRange(accounts.Select(account => new CyberArkAccountTreeItem(account)));
			}
		}
	}
}
