/*
 * Lets the user pick users and user groups plus a set of rights to grant them in one step, and
 * exposes the choices through Roles and Rights once the dialog closes. The constructor loads every
 * role and user into the available list, wraps its filtered store in a sorted view and ties each
 * rights checkbox to its SecurityRoleRight. Activating a row moves its item between the available
 * and the selected list, and each move updates both the backing SortableBindingList and the Gtk
 * ListStore. The search entry only toggles a visibility column. OK stays disabled until at least
 * one item is selected and at least one right is checked.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Client.Helpers;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Client.Interface;
using Core;

namespace Client.Windows
{
	public class BatchGrantPermissionWindow : BaseModalDialog
	{
		#region Models

		/// <summary>
		/// One row in either list: a role when IsRole is set, a user otherwise. The same instance
		/// moves between the two lists and is stored in model column 4, so handlers can get back to
		/// it.
		/// </summary>
		private class UserRoleItem
		{
			public string Description { get; set; }

			public string Email { get; set; }

			public string GravatarEmail { get; set; }

			private Pixbuf image = null;

			/// <summary>
			/// Built on first read and then cached, so the icon is produced once per item even as
			/// the item moves between lists. Roles get the shared roles icon; users get an avatar
			/// built from their name and email addresses.
			/// </summary>
			public Pixbuf Image
			{
				get
				{
					if (this.image == null)
					{
						if (this.IsRole)
						{
                            this.image = ImageResources.GetSvgSmallImage(SvgNames.Roles, ImagePaletteType.Color).ToPixbuf();
                        }
						else
						{
							this.image = AvatarManager.GetUserSmallImage(this.Name, this.Email, this.GravatarEmail);
						}
					}

					return this.image;
				}
			}

			public bool IsRole { get; set; }

			public string Name { get; set; }

			/// <summary>
			/// Users get a "|u" suffix while roles keep their bare name. For example, a user named
			/// admin yields "admin|u" and a role named admin yields "admin", so a user and a role
			/// with the same name give different strings in Roles.
			/// </summary>
			public string NameID
			{
				get
				{
					return this.IsRole ? this.Name : this.Name + "|u";
				}
			}

			public string TypeName
			{
				get
				{
					return this.IsRole ? Daldevel.RemoteDesktopManager.Properties.UIResources.lblUserGroups : Daldevel.RemoteDesktopManager.Properties.UIResources.lblUser;
				}
			}
		}

		#endregion

		#region Private fields

		/// <summary>
		/// Column layout shared by both stores: 0 image, 1 name, 2 type name, 3 description, 4 the
		/// UserRoleItem itself, 5 visibility flag. Column 5 exists only in storeRoles, which sits
		/// under the filter.
		/// </summary>
		private const int MODEL_NAME_COLUMN_ID = 1;
		private const int MODEL_ITEM_COLUMN_ID = 4;
		private const int MODEL_VISIBLE_COLUMN_ID = 5;
		/// <summary>
		/// These lists mirror the rows of storeRoles and storeSelectedRoles. Every add or remove
		/// touches both a list and its store, so the two stay equal.
		/// </summary>
		private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
		private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtSearch = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.TreeView tvRolesList = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.TreeView tvSelectedRolesList = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.TreeModelFilter filteredModel = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.ListStore storeRoles = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.ListStore storeSelectedRoles = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkView = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkAdd = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkEdit = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkDelete = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkViewPassword = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkExecute = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkEditSecurity = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkConnectionHistory = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkPasswordHistory = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkAttachment = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkEditAttachment = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkHandbook = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkEditHandbook = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkEditInformation = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkRemoteTools = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkInventory = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Button butOk = null;
		
		private readonly TreeModelSort sortedModel;
		private readonly TreeModelSort selectedSortedModel;
		/// <summary>
		/// Maps each rights checkbox to the right it grants; filled by RegisterCheckButton and read
		/// by GetRights.
		/// </summary>
		private readonly Dictionary<CheckButton, SecurityRoleRight> checkButtons = new Dictionary<CheckButton, SecurityRoleRight>();

		#endregion
		
		#region Constructor
		
		public BatchGrantPermissionWindow(Daldevel.RemoteDesktopManager.Managers.ISecurityManager manager, List<Guid> excluded = null)
			: this(manager, BuilderHelper.CreateBuilder("Windows.BatchGrantPermissionWindow"), excluded)
		{
		}
		
		private BatchGrantPermissionWindow(Daldevel.RemoteDesktopManager.Managers.ISecurityManager manager, Builder builder, List<Guid> excluded = null)
			: base(builder.GetObject("MainWidget").Handle)
		{
			// Autoconnect binds the Builder.Object fields and the signal handlers, so it must run
			// before any widget below is touched.
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			// Starts disabled because nothing is selected and no right is checked yet.
			this.butOk.Sensitive = false;

			// Each checkbox must be registered only once, because Dictionary.Add throws on a
			// duplicate key.
			this.RegisterCheckButton(this.chkView, SecurityRoleRight.Right_view);
			this.RegisterCheckButton(this.chkAdd, SecurityRoleRight.Right_add);
			this.RegisterCheckButton(this.chkEdit, SecurityRoleRight.Right_edit);
			this.RegisterCheckButton(this.chkDelete, SecurityRoleRight.Right_delete);
			this.RegisterCheckButton(this.chkViewPassword, SecurityRoleRight.Right_viewpassword);
			this.RegisterCheckButton(this.chkExecute, SecurityRoleRight.Right_execute);
			this.RegisterCheckButton(this.chkEditSecurity, SecurityRoleRight.Right_editsecurity);
			this.RegisterCheckButton(this.chkConnectionHistory, SecurityRoleRight.Right_connectionhistory);
			this.RegisterCheckButton(this.chkPasswordHistory, SecurityRoleRight.Right_passwordhistory);
			this.RegisterCheckButton(this.chkAttachment, SecurityRoleRight.Right_attachment);
			this.RegisterCheckButton(this.chkEditAttachment, SecurityRoleRight.Right_editattachment);
			this.RegisterCheckButton(this.chkHandbook, SecurityRoleRight.Right_handbook);
			this.RegisterCheckButton(this.chkEditHandbook, SecurityRoleRight.Right_edithandbook);
			this.RegisterCheckButton(this.chkEditInformation, SecurityRoleRight.Right_editInformation);
			this.RegisterCheckButton(this.chkRemoteTools, SecurityRoleRight.Right_remoteTools);
			this.RegisterCheckButton(this.chkInventory, SecurityRoleRight.Right_inventory);

			// Fills rolesList only; the store stays empty until LoadList runs below.
			this.FillLists(this.rolesList, manager);

			// The filter hides rows whose column 5 is false, which is how FilterRoles hides rows
			// without removing them.
			if (this.tvRolesList.Model is TreeModelFilter filterModel)
			{
				filterModel.VisibleColumn = BatchGrantPermissionWindow.MODEL_VISIBLE_COLUMN_ID;
			}

			// The models stack as storeRoles, then filteredModel, then sortedModel, so row
			// handlers must convert iterators back down two levels to reach the store.
			this.sortedModel = new TreeModelSort(this.filteredModel);
			this.tvRolesList.Model = this.sortedModel;
			this.sortedModel.SetSortColumnId(BatchGrantPermissionWindow.MODEL_NAME_COLUMN_ID, SortType.Ascending);

			this.selectedSortedModel = new TreeModelSort(this.storeSelectedRoles);
			this.tvSelectedRolesList.Model = this.selectedSortedModel;
			this.selectedSortedModel.SetSortColumnId(BatchGrantPermissionWindow.MODEL_NAME_COLUMN_ID, SortType.Ascending);

			// ToArray passes a copy because LoadList clears rolesList before re-adding; passing
			// the list itself would leave it empty. The selected list is still empty here, so
			// LoadSelectedList only clears its store.
			this.LoadList(this.rolesList.ToArray());
			this.LoadSelectedList(this.selectedRolesList.ToArray());
		}
		
		#endregion
		
		#region Properties

		/// <summary>
		/// Selected users and roles as name strings, with users carrying their NameID suffix; empty
		/// when nothing is selected.
		/// </summary>
		public string[] Roles
		{
			get
			{
				return this.GetUserRolesFromSelection(this.selectedRolesList);
			}
		}

		/// <summary>
		/// Rights whose checkboxes are active at the moment of the read.
		/// </summary>
		public SecurityRoleRight[] Rights
		{
			get
			{
				return this.GetRights();
			}
		}
		
		#endregion
		
		#region Methods

		private void AddToList(UserRoleItem item)
		{
			this.rolesList.Add(item);
		    // The trailing true makes a new row visible whatever the current search text; callers
		    // that need filtering run FilterRoles afterwards.
		    this.storeRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item, true);
		}

		private void AddToSelectedList(UserRoleItem item)
		{
			this.selectedRolesList.Add(item);
			// No visibility value here, because the selected store is not filtered.
			this.storeSelectedRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item);
		}
		
		/// <summary>
		/// Load users and user groups ListStore
		/// </summary>
		/// <param name="userListItems"></param>
		private void LoadList(UserRoleItem[] userListItems)
		{
		    if (this.rolesList == null)
		    {
		        return;
		    }

		    // Clears the store and the list first, so repeated loads never duplicate rows; a null
		    // array leaves both empty.
		    this.storeRoles.Clear();
		    this.rolesList.Clear();

		    if (userListItems != null)
		    {
		        userListItems.ForEach(this.AddToList);
		    }
		}
		
		/// <summary>
		/// Load selected users and user groups ListStore
		/// </summary>
		/// <param name="userSelectedListItems"></param>
		private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
		{
		    if (this.storeSelectedRoles == null)
		    {
		        return;
		    }

		    this.storeSelectedRoles.Clear();
		    this.selectedRolesList.Clear();

		    if (userSelectedListItems != null)
		    {
		        userSelectedListItems.ForEach(this.AddToSelectedList);
		    }
		}

		private void FilterRoles()
		{
		    // Recomputes visibility for every row of the unfiltered store. An empty search shows
		    // all rows. Otherwise a row stays visible when the search text appears in its name,
		    // type name or description, compared in upper case so case is ignored; for example,
		    // "adm" keeps a row named "Admin".
		    this.storeRoles.Foreach((model, path, iter) =>
		    {
		        if (string.IsNullOrEmpty(this.txtSearch.Text))
		        {
		            model.SetValue(iter, BatchGrantPermissionWindow.MODEL_VISIBLE_COLUMN_ID, true);
		        }
		        else
		        {
		            var item = (UserRoleItem) model.GetValue(iter, BatchGrantPermissionWindow.MODEL_ITEM_COLUMN_ID);
		            var isVisible = item.Name.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
		                            item.TypeName.ToUpper().Contains(this.txtSearch.Text.ToUpper()) ||
		                            item.Description.ToUpper().Contains(this.txtSearch.Text.ToUpper());
		            model.SetValue(iter, BatchGrantPermissionWindow.MODEL_VISIBLE_COLUMN_ID, isVisible);
		        }

		        // Returning false tells Foreach to go on to the next row.
		        return false;
		    });
        }

		#endregion
		
		#region Event handler
		
		private void OnFilterTextChanged(object sender, EventArgs args)
		{
			this.FilterRoles();
		}

		/// <summary>
		/// Shared by all rights checkboxes: OK needs at least one selected item and at least one
		/// checked right.
		/// </summary>
		private void OnCheckButton(object sender, EventArgs args)
		{
			this.butOk.Sensitive = this.selectedRolesList.Count > 0 && this.GetRights().Length > 0;
		}

		private void OnRowActivated(object sender, RowActivatedArgs args)
		{
			// The selection's model is the sorted view, so its iterator is converted through the
			// sort and filter models to get the storeRoles iterator that Remove needs.
			if (this.tvRolesList.Selection.GetSelected(out var model, out var iter))
			{
				var sortedIter = this.filteredModel.ConvertIterToChildIter(this.sortedModel.ConvertIterToChildIter(iter));
				var item = (UserRoleItem)model.GetValue(iter, BatchGrantPermissionWindow.MODEL_ITEM_COLUMN_ID);

				this.storeRoles.Remove(ref sortedIter);
				// Removes the same instance from rolesList so the list keeps mirroring the store.
				this.rolesList.Remove(item);

				this.AddToSelectedList(item);
			}

			// Re-evaluated even when no row was selected.
			this.butOk.Sensitive = this.selectedRolesList.Count > 0 && this.GetRights().Length > 0;
		}
		
		private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
		{
			if (this.tvSelectedRolesList.Selection.GetSelected(out var model, out var iter))
			{
				// The selected view has only a sort layer, so one conversion reaches
				// storeSelectedRoles.
				var sortedIter = this.selectedSortedModel.ConvertIterToChildIter(iter);
				var item = (UserRoleItem)model.GetValue(iter, BatchGrantPermissionWindow.MODEL_ITEM_COLUMN_ID);
				
				this.storeSelectedRoles.Remove(ref sortedIter);
				this.selectedRolesList.Remove(item);

				this.AddToList(item);
            }

		    // Reapplies the search, so the row just returned to the available list is hidden if it
		    // does not match the current text.
		    this.FilterRoles();
			this.butOk.Sensitive = this.selectedRolesList.Count > 0 && this.GetRights().Length > 0;
		}
		
		#endregion

		#region Helpers

		private void FillLists(SortableBindingList<UserRoleItem> source, Daldevel.RemoteDesktopManager.Managers.ISecurityManager manager)
		{
			Daldevel.RemoteDesktopManager.Business.Entities.RoleEntity[] roles = null;
			IEnumerable<Daldevel.RemoteDesktopManager.Business.Models.UserListItem> users = null;

			// With no manager, the static RoleManager and UserManager supply the data instead.
			if (manager != null)
			{
				roles = manager.GetAllRoles();
				users = manager.GetUsersList(true);
			}
			else
			{
				roles = RoleManager.GetAllRoles();
				users = UserManager.GetUsersList(true);
			}

			// Null results are treated as empty, so the loops below simply add nothing.
			if (roles == null)
			{
				roles = new Daldevel.RemoteDesktopManager.Business.Entities.RoleEntity[0];
			}
			if (users == null)
			{
				users = new Daldevel.RemoteDesktopManager.Business.Models.UserListItem[0];
			}

			foreach (var role in roles)
			{
				// A role's name comes from its UserSecurity and its description from its
				// UserAccount full name. Roles carry no email, so their image is the roles icon.
				source.Add(new UserRoleItem
				{
					Name = role.UserSecurity.Name,
					IsRole = true,
					Description = role.UserAccount.FullName
				});
			}

			foreach (var user in users)
			{
				source.Add(new UserRoleItem
				{
					Name = user.Name,
					IsRole = false,
					Description = user.FullName,
					Email = user.Email,
					GravatarEmail = user.GravatarEmail
				});
			}
		}
		
		/// <summary>
		/// Both branches yield NameID, because a role's NameID is its bare Name.
		/// </summary>
		private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
		{
			if (selection.Count == 0)
			{
				return new string[0];
			}

			var roles = new List<string>();

			foreach (var role in selection)
			{
				if (role.IsRole)
				{
					roles.Add(role.Name);
				}
				else
				{
					roles.Add(role.NameID);
				}
			}

			return roles.ToArray();
		}

		/// <summary>
		/// Collects the rights of every active checkbox. An empty array means none is checked,
		/// which keeps OK disabled.
		/// </summary>
		private SecurityRoleRight[] GetRights()
		{
			var rights = new List<SecurityRoleRight>();
			foreach (var cb in this.checkButtons)
			{
				if (cb.Key.Active)
				{
					rights.Add(cb.Value);
				}
			}

			return rights.ToArray();
		}

		private void RegisterCheckButton(CheckButton chkButton, SecurityRoleRight right)
		{
			// The label is the localized text of the enum value and replaces whatever label the
			// builder set.
			chkButton.Label = LocalizationManager.GetEnumText(right);
			this.checkButtons.Add(chkButton, right);
		}

		#endregion
	}
}
