/*
 * Lets the user move security roles and users between an available list and a selected list, then
 * read the selection back as name identifiers. The UserRoleItem objects live in two lists,
 * rolesList and selectedRolesList, which the ListStores storeRoles and storeSelectedRoles mirror.
 * Every move updates both the list and its store. The available view shows storeRoles through a
 * filter model and then a sort model, while the selected view uses a sort model only. The search
 * box toggles a visibility column instead of removing rows.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Resources;
using Client.Helpers;
using Gtk;
using System;
using Daldevel.Utils;
using Gdk;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class SecurityRoleBrowserWindow : BaseModalDialog
    {
        /// <summary>
        /// Store columns are 0 image, 1 name, 2 type label, 3 description, 4 the UserRoleItem
        /// itself and 5 the visibility flag, which only storeRoles has.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        private const int MODEL_ITEM_COLUMN_ID = 4;
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly TreeView tvRolesList;
        [Builder.Object] private readonly TreeView tvSelectedRolesList;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly ListStore storeRoles;
        [Builder.Object] private readonly ListStore storeSelectedRoles;

        /// <summary>
        /// Sort wrappers created in the constructor. Row activation must convert their iters down
        /// to the underlying store before it removes rows.
        /// </summary>
        private readonly TreeModelSort sortedModel;
        private readonly TreeModelSort selectedSortedModel;

        public SecurityRoleBrowserWindow(ISecurityManager manager, List<Guid> excluded = null) : this(manager, BuilderHelper.CreateBuilder("Windows.SecurityRoleBrowserWindow"), excluded)
        {
        }

        /// <summary>
        /// The field initializers have already created rolesList, so FillLists can fill it before
        /// the stores are rebuilt from it.
        /// </summary>
        private SecurityRoleBrowserWindow(ISecurityManager manager, Builder builder, List<Guid> excluded = null) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            FillLists(rolesList, manager);

            // The visible column is set on the view's filter model before the view is switched to
            // the sort wrapper below.
            if (tvRolesList.Model is TreeModelFilter roleTreeFilter)
            {
                roleTreeFilter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }

            sortedModel = new TreeModelSort(filteredModel);
            tvRolesList.Model = sortedModel;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            selectedSortedModel = new TreeModelSort(storeSelectedRoles);
            tvSelectedRolesList.Model = selectedSortedModel;
            selectedSortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            // The ToArray snapshots are needed because LoadList and LoadSelectedList clear the
            // same lists that they then refill.
            LoadList(rolesList.ToArray());
            LoadSelectedList(selectedRolesList.ToArray());
        }

        /// <summary>
        /// Returns NameID strings, the same form that LoadUserRolesToSelection accepts, so a
        /// selection can be passed back in unchanged.
        /// </summary>
        public string[] Roles
        {
            get
            {
                return GetUserRolesFromSelection(selectedRolesList);
            }
        }

        /// <summary>
        /// Moves each matching available item to the selected list and skips names that are not
        /// found, including names already selected. Both stores are then rebuilt, so every
        /// available row becomes visible again whatever the search text.
        /// </summary>
        public void LoadUserRolesToSelection(string[] values)
        {
            foreach (var value in values)
            {
                var element = FindUserRoleFromList(value);
                if (element != null)
                {
                    rolesList.Remove(element);
                    selectedRolesList.Add(element);
                }
            }

            LoadList(rolesList.ToArray());
            LoadSelectedList(selectedRolesList.ToArray());
        }

        private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
        private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();

        /// <summary>
        /// One row in either list, standing for either a role or a user.
        /// </summary>
        private class UserRoleItem
        {
            private Pixbuf image;

            public string Description { get; set; }

            public string Email { get; set; }

            public string GravatarEmail { get; set; }

            /// <summary>
            /// The image is loaded on first access and then cached. Roles get the SVG role icon,
            /// and users get an avatar built from their name and email addresses.
            /// </summary>
            public Pixbuf Image
            {
                get
                {
                    if (image == null)
                    {
                        if (IsRole)
                        {
                            image = ImageResources.GetSvgSmallImage(SvgNames.Roles, ImagePaletteType.Role).ToPixbuf();
                        }
                        else
                        {
                            image = (Pixbuf)AvatarManager.GetUserSmallImage(Name, Email, GravatarEmail);
                        }
                    }

                    return image;
                }
            }

            public bool IsRole { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Users get a "|u" suffix so that a role and a user with the same name stay distinct.
            /// For example, role "Ops" gives "Ops" and user "Ops" gives "Ops|u".
            /// </summary>
            public string NameID
            {
                get
                {
                    if (IsRole)
                    {
                        return Name;
                    }
                    return Name + "|u";
                }
            }

            public string TypeName
            {
                get
                {
                    if (IsRole)
                    {
                        return UIResources.lblRole;
                    }
                    return UIResources.lblUser;
                }
            }
        }

        /// <summary>
        /// Appends the item to rolesList and storeRoles together, with the row visible by default.
        /// Rows in the selected store have no visibility column.
        /// </summary>
        private void AddToList(UserRoleItem item)
        {
            rolesList.Add(item);
            storeRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item, true);
        }

        private void AddToSelectedList(UserRoleItem item)
        {
            selectedRolesList.Add(item);
            storeSelectedRoles.AppendValues(item.Image, item.Name, item.TypeName, item.Description, item);
        }

        /// <summary>
        /// Clears storeRoles and rolesList and refills them from the given items. A null array
        /// leaves both empty.
        /// </summary>
        private void LoadList(UserRoleItem[] userListItems)
        {
            if (rolesList == null) { return; }

            storeRoles.Clear();
            rolesList.Clear();

            if (userListItems != null)
            {
                userListItems.ForEach(AddToList);
            }
        }

        private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
        {
            if (storeSelectedRoles == null) { return; }

            storeSelectedRoles.Clear();
            selectedRolesList.Clear();

            if (userSelectedListItems != null)
            {
                userSelectedListItems.ForEach(AddToSelectedList);
            }
        }

        /// <summary>
        /// Matches the search text as a substring of the name, type label and description, ignoring
        /// case by comparing ToUpper forms. An empty search shows every row. Returning false from
        /// the callback keeps Foreach running over all rows.
        /// </summary>
        private void FilterRoles()
        {
            storeRoles.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    storeRoles.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                    return false;
                }

                var item = (UserRoleItem)storeRoles.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                bool visible = item.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                               item.TypeName.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                               item.Description.ToUpper().Contains(txtSearch.Text.ToUpper());

                storeRoles.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, visible);

                return false;
            });
        }

        private void OnFilterTextChanged(object sender, System.EventArgs args)
        {
            FilterRoles();
        }

        /// <summary>
        /// The selected iter belongs to the sort model, so it is converted through the sort model
        /// and then the filter model to reach the storeRoles row to remove. The item itself is read
        /// from the sort model with the original iter.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            ITreeModel model;
            TreeIter iter;

            if (tvRolesList.Selection.GetSelected(out model, out iter))
            {
                var filteredIter = filteredModel.ConvertIterToChildIter(sortedModel.ConvertIterToChildIter(iter));
                var item = (UserRoleItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                storeRoles.Remove(ref filteredIter);
                rolesList.Remove(item);

                AddToSelectedList(item);
            }
        }

        /// <summary>
        /// Moves a row back to the available list. The new row is added as visible, so FilterRoles
        /// runs afterwards to hide it if it does not match the current search.
        /// </summary>
        private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
        {
            ITreeModel model;
            TreeIter iter;

            if (tvSelectedRolesList.Selection.GetSelected(out model, out iter))
            {
                var sortedIter = selectedSortedModel.ConvertIterToChildIter(iter);
                var item = (UserRoleItem)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                storeSelectedRoles.Remove(ref sortedIter);
                selectedRolesList.Remove(item);

                AddToList(item);
            }

            FilterRoles();
        }

        /// <summary>
        /// Fills source with all roles followed by all users. Without a manager, the global
        /// RoleManager and UserManager are queried instead, and null results become empty arrays.
        /// </summary>
        private void FillLists(SortableBindingList<UserRoleItem> source, ISecurityManager manager)
        {
            RoleEntity[] roles;
            IEnumerable<UserListItem> users;

            if (manager != null)
            {
                roles = manager.GetAllRoles(false);
                users = manager.GetUsersList(true);
            }
            else
            {
                roles = RoleManager.GetAllRoles();
                users = UserManager.GetUsersList(true);
            }

            if (roles == null)
            {
                roles = Array.Empty<RoleEntity>();
            }
            
            if (users == null)
            {
                users = Array.Empty<UserListItem>();
            }

            foreach (var role in roles)
            {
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
        /// Searches the available list one item at a time by NameID, so a user name must carry the
        /// "|u" suffix to match.
        /// </summary>
        private UserRoleItem FindUserRoleFromList(string name)
        {
            foreach (var item in rolesList)
            {
                if (item.NameID == name)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Roles contribute Name and users contribute NameID, and for a role these are the same
        /// value, so every entry is a NameID. An empty selection returns an empty array.
        /// </summary>
        private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
        {
            if (selection.Count == 0)
            {
                return Array.Empty<string>();
            }

            List<string> values = new List<string>();

            foreach (var item in selection)
            {
                if (item.IsRole)
                {
                    values.Add(item.Name);
                }
                else
                {
                    values.Add(item.NameID);
                }
            }

            return values.ToArray();
        }
    }
}
