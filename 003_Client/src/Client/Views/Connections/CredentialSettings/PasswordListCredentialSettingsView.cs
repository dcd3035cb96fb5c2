/*
 * Edits a connection's password list: host, user and password items shown in a tree view and
 * edited through a popover. Items live in a ListStore wrapped by a TreeModelFilter for search and
 * a TreeModelSort for column sorting. A parallel passwordsList holds the same items, so the whole
 * list can be re-sorted by PasswordListHelper and reloaded. Iterators from the view's selection
 * belong to the sort model, so they are converted down through the filter to reach the store
 * before it is changed. Save writes the store's items and the chosen sort priority back to the
 * connection.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using UI = Daldevel.RemoteDesktopManager.Kernel.UIService;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(PasswordListResolverConnectionTypeDescriptor))]
	public class PasswordListCredentialSettingsView : Notebook, ISettingPage
    {
		/// <summary>
		/// These are the ListStore column indexes: three displayed text columns, the expiration
		/// date, the PasswordListItem itself, and a bool that the filter reads as row visibility.
		/// </summary>
		private const int MODEL_HOST_COLUMN_ID = 0;
		private const int MODEL_USER_COLUMN_ID = 1;
		private const int MODEL_DESCRIPTION_COLUMN_ID = 2;
		private const int MODEL_EXPIRATION_COLUMN_ID = 3;
		private const int MODEL_ITEM_COLUMN_ID = 4;
		private const int MODEL_VISIBLE_COLUMN_ID = 5;

		[Builder.Object] private readonly Button butAdd;
		[Builder.Object] private readonly Button butDelete;
		[Builder.Object] private readonly Button butEdit;
		[Builder.Object] private readonly Button butOk;
		[Builder.Object] private readonly Calendar calPopExpireDate;
		[Builder.Object] private readonly ComboBox cbSortPriority;
		[Builder.Object] private readonly CheckButton chkPopExpire;
		[Builder.Object] private readonly Entry txtSearch;
		[Builder.Object] private readonly Entry txtPopHost;
		[Builder.Object] private readonly Entry txtPopUsername;
		[Builder.Object] private readonly Entry txtPopDomain;
		[Builder.Object] private readonly Entry txtPopPassword;
		[Builder.Object] private readonly Image imgPassword;
		[Builder.Object] private readonly Popover popAddEdit;
		[Builder.Object] private readonly SpinButton sbPopSortPriority;
		[Builder.Object] private readonly TreeView tvPasswordList;
		[Builder.Object] private readonly TextView txtPopDescription;

		/// <summary>
		/// This is the filter over the ListStore, taken from the layout; the constructor wraps it
		/// in sortedModel and makes that the view's model.
		/// </summary>
		[Builder.Object] private readonly TreeModelFilter filteredModel;

		private readonly Connection credentialsConnection;
		/// <summary>
		/// True while the private constructor runs; the public constructor sets it to false
		/// afterwards, so FilterPasswords and OnSortChange do nothing during setup.
		/// </summary>
		private readonly bool isLoading;
		private readonly TreeModelSort sortedModel;
		
		/// <summary>
		/// Set by OnEdit and cleared by OnAddToList; it tells OnAddToList to update the selected
		/// row instead of appending a new one.
		/// </summary>
		private bool editingEntry;

		public PasswordListCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.PasswordListCredentialSettingsView"))
		{
			isLoading = false;
		}
		
		private PasswordListCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			isLoading = true;
			builder.Autoconnect(this);
            BuilderHelper.Translate(this);
			BuilderHelper.Translate(popAddEdit);
			this.credentialsConnection = credentialsConnection;
			editingEntry = false;
			// View columns 0 to 2 are titled using the same indexes as their model columns.
			tvPasswordList.Columns[MODEL_HOST_COLUMN_ID].Title = UIResources.lblHost;
			tvPasswordList.Columns[MODEL_USER_COLUMN_ID].Title = UIResources.lblUser;
			tvPasswordList.Columns[MODEL_DESCRIPTION_COLUMN_ID].Title = UIResources.lblDescription;
			PasswordVisibilityButton butPasswordVisibility = new PasswordVisibilityButton(builder.GetObject("butRevealPassword").Handle, txtPopPassword);
			butPasswordVisibility.Connection = this.credentialsConnection;
			// Fills the combo with localized sort priorities, the predicate marking the
			// connection's current one; Save and OnSortChange read the enum value from combo model
			// column 1.
			EnumHelper.PopulateLocalized<PasswordListSortPriority>(cbSortPriority, value => value == this.credentialsConnection.Credentials.PasswordListSortPriority);
		    // This runs while the view's model is still the layout's filter, before sortedModel
		    // replaces it below; from here on, row visibility comes from column 5.
		    if (tvPasswordList.Model is TreeModelFilter treeModelFilter)
		    {
		        treeModelFilter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
		    }
			// Brings the calendar's sensitivity into line with the expire check before the popover
			// is first used.
			OnExpireToggle(this, EventArgs.Empty);
			sortedModel = new TreeModelSort(filteredModel);
			tvPasswordList.Model = sortedModel;
			LoadList(credentialsConnection.Credentials.PasswordList);
		}

		/// <summary>
		/// Unwraps the sort model and then the filter to reach the store, so it depends on the
		/// model chain built in the constructor.
		/// </summary>
		private ListStore DataModel => ((TreeModelFilter)((TreeModelSort)tvPasswordList.Model).Model).Model as ListStore;

		public bool Save()
		{
			// Walks the store rather than the view, so rows hidden by the search are saved too, in
			// store order. A User or Host column sort does not change the saved order; the
			// combined priorities, which reload the store sorted, do.
			System.Collections.Generic.List<PasswordListItem> list = new System.Collections.Generic.List<PasswordListItem>();
			
			DataModel.Foreach((model, path, iter) =>
			{
				list.Add(model.GetValue(iter, MODEL_ITEM_COLUMN_ID) as PasswordListItem);
				return false;
			});

			credentialsConnection.Credentials.PasswordList = list.ToArray();
			// If no combo entry is active, the stored priority is left unchanged.
			if (cbSortPriority.GetActiveIter(out TreeIter sortIter))
			{
				credentialsConnection.Credentials.PasswordListSortPriority = (PasswordListSortPriority) cbSortPriority.Model.GetValue(sortIter, 1);
			}
			return true;
		}

	    /// <summary>
	    /// Holds the same items as the store, kept in step by AddToList, LoadList and OnRemove;
	    /// OnSortChange sorts this list, not the store.
	    /// </summary>
	    private readonly System.Collections.Generic.List<PasswordListItem> passwordsList = new System.Collections.Generic.List<PasswordListItem>();

		/// <summary>
		/// Appends the values in column order with visible set to true, so a new row shows even
		/// under an active search until the filter runs again.
		/// </summary>
		private void AddToList(PasswordListItem item)
		{
		    passwordsList.Add(item);
            DataModel.AppendValues(item.Host, item.User, item.Description, item.ExpirationDateTime, item, true);
		}

		private void FilterPasswords()
		{
			if (isLoading)
			{
				return;
			}
			
			// Sets each row's visible flag. Contains is case-sensitive, so searching "web" keeps
			// Host "webserver" but hides "WebServer" unless its user or description matches.
			DataModel.Foreach((model, path, iter) =>
			{
				if (string.IsNullOrEmpty(txtSearch.Text))
				{
					model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
				}

				var item = (PasswordListItem) model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
				bool contains = item.Host.Contains(txtSearch.Text) || item.User.Contains(txtSearch.Text) || item.Description.Contains(txtSearch.Text);
					
				model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, contains);
				return false;
			});
		}

		/// <summary>
		/// Clears both the store and passwordsList before refilling them, so a null array leaves
		/// the list empty.
		/// </summary>
		private void LoadList(PasswordListItem[] passwordListItems)
		{
			DataModel.Clear();
			passwordsList.Clear();
			if (passwordListItems != null)
			{
				passwordListItems.ForEach(AddToList);
			}
		}

		/// <summary>
		/// Opens a blank popover anchored to the clicked button; editingEntry stays false, so OK
		/// appends a new item.
		/// </summary>
		private void OnAdd(object sender, EventArgs args)
		{
			popAddEdit.RelativeTo = sender as Widget;
			SetPopOverControls(null);
			popAddEdit.Show();
		}

		private void OnAddToList(object sender, EventArgs args)
		{
			PasswordListItem item = new PasswordListItem();
			TreeIter iter = TreeIter.Zero;

			// The selection iterator belongs to sortedModel, so the item being edited is read from
			// that model.
			if (editingEntry && tvPasswordList.Selection.GetSelected(out iter))
			{
				item = (PasswordListItem) sortedModel.GetValue(iter, MODEL_ITEM_COLUMN_ID);
			}

			item.Host = txtPopHost.Text;
			item.User = txtPopUsername.Text;
			item.Domain = txtPopDomain.Text;
			item.Password = txtPopPassword.Text;
			item.Description = txtPopDescription.Buffer.Text;
			item.Expire = chkPopExpire.Active;
			// An unchecked expiry is stored as DateTime.MinValue instead of the calendar date.
			item.ExpirationDateTime = chkPopExpire.Active ? calPopExpireDate.Date : DateTime.MinValue;
			item.SortPriority = sbPopSortPriority.ValueAsInt;

			if (editingEntry)
			{
				// Converts the sort iterator to a filter iterator and then to a store iterator
				// before rewriting the four displayed columns.
				TreeIter filteredIter = filteredModel.ConvertIterToChildIter(sortedModel.ConvertIterToChildIter(iter));
				DataModel.SetValue(filteredIter, MODEL_HOST_COLUMN_ID, item.Host);
				DataModel.SetValue(filteredIter, MODEL_USER_COLUMN_ID, item.User);
				DataModel.SetValue(filteredIter, MODEL_DESCRIPTION_COLUMN_ID, item.Description);
				DataModel.SetValue(filteredIter, MODEL_EXPIRATION_COLUMN_ID, item.ExpirationDateTime);
			}
			else
			{
				AddToList(item);
			}
			editingEntry = false;
			// Reapplies the chosen sort so new or edited rows take their place; for the combined
			// priorities this reloads the whole store.
			OnSortChange(null, EventArgs.Empty);
			popAddEdit.Hide();
		}

		private void OnCancel(object sender, EventArgs args)
		{
			popAddEdit.Hide();
		}

		private void OnCursorChanged(object sender, EventArgs args)
		{
			// Edit and Delete are enabled only while a row is selected.
			var selected = tvPasswordList.Selection.GetSelected(out _);
			butEdit.Sensitive = selected;
			butDelete.Sensitive = selected;
		}

		private void OnEdit(object sender, EventArgs args)
		{
			if (!tvPasswordList.Selection.GetSelected(out var iter))
			{
				return;
			}
			popAddEdit.RelativeTo = sender as Widget;
			editingEntry = true;

			// Reads through the view's model, which is the sort model that the selection iterator
			// belongs to.
			PasswordListItem item = (PasswordListItem) tvPasswordList.Model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
			
			// Populate fields with list entry's values
			SetPopOverControls(item);
			popAddEdit.Show();
		}

		
		private void OnExpireToggle(object sender, EventArgs args)
		{
			calPopExpireDate.Sensitive = chkPopExpire.Active;
		}

		private void OnFilterTextChanged(object sender, EventArgs args)
		{
			FilterPasswords();
		}

		private void OnRemove(object sender, EventArgs args)
		{
			if (tvPasswordList.Selection.GetSelected(out var iter))
			{
				// Uses the same sort-to-filter-to-store conversion as editing. The item is read
				// before the row is removed, so passwordsList can drop it too.
				TreeIter filteredIter = filteredModel.ConvertIterToChildIter(sortedModel.ConvertIterToChildIter(iter));
			    var item = (PasswordListItem)DataModel.GetValue(filteredIter, MODEL_ITEM_COLUMN_ID);
                DataModel.Remove(ref filteredIter);
			    passwordsList.Remove(item);
			}
		}

		private void OnRowActivated(object sender, RowActivatedArgs args)
		{
			// Passes the Edit button as the sender so the popover is anchored to it.
			OnEdit(butEdit, EventArgs.Empty);
		}

		private void OnToggleOkButton(object sender, EventArgs args)
		{
			// OK needs only a username; host and password may be left empty.
			butOk.Sensitive = !(string.IsNullOrEmpty(txtPopUsername.Text));
		}

		/// <summary>
		/// User and Host sort the view by one column, ascending, without touching the store. The
		/// two combined priorities clear the column sort, sort passwordsList with
		/// PasswordListHelper and reload the store in that order. They then reapply the search,
		/// because LoadList marks every row visible.
		/// </summary>
		private void OnSortChange(object sender, EventArgs args)
		{
			if (isLoading)
			{
				return;
			}
			
			if (cbSortPriority.GetActiveIter(out TreeIter iter))
			{
				PasswordListSortPriority priority = (PasswordListSortPriority) cbSortPriority.Model.GetValue(iter, 1);
				
				switch (priority)
				{
					case PasswordListSortPriority.UserHostDescriptionExpired:
					case PasswordListSortPriority.ExpiredUserHostDescription:
						sortedModel.ResetDefaultSortFunc();
						PasswordListItem[] sortedList = PasswordListHelper.SortPasswordListItems(passwordsList.ToArray(), priority);
						LoadList(sortedList);
						FilterPasswords();
		                break;
					
					case PasswordListSortPriority.User:
						sortedModel.SetSortColumnId(MODEL_USER_COLUMN_ID, SortType.Ascending);
						break;
					
					case PasswordListSortPriority.Host:
						sortedModel.SetSortColumnId(MODEL_HOST_COLUMN_ID, SortType.Ascending);
						break;
				}	
			}
		}

		/// <summary>
		/// A null item resets the form: empty texts, no expiry, today's date, priority 0, and OK
		/// disabled because the username is empty.
		/// </summary>
		private void SetPopOverControls(PasswordListItem passwordListItem)
		{
			txtPopHost.Text = passwordListItem?.Host ?? string.Empty;
			txtPopUsername.Text = passwordListItem?.User ?? string.Empty;
			txtPopDomain.Text = passwordListItem?.Domain ?? string.Empty;
			txtPopPassword.Text = passwordListItem?.Password ?? string.Empty;
			txtPopDescription.Buffer.Text = passwordListItem?.Description ?? string.Empty;
			chkPopExpire.Active = passwordListItem?.Expire ?? false;
			calPopExpireDate.Date = passwordListItem?.ExpirationDateTime ?? DateTime.Today;
			sbPopSortPriority.Value = passwordListItem?.SortPriority ?? 0;
			butOk.Sensitive = !string.IsNullOrEmpty(txtPopUsername?.Text);
		}

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			string password = UIManager.ShowPasswordGenerator(true);
			txtPopPassword.Text = password;
		}
	}
}
