/*
 * Runs a modal dialog for granting data-source rights to several users and roles at once. Users
 * and roles are loaded from the given security manager, or from the static role and user managers
 * when none is passed, into an available list. Activating a row moves it between that list and a
 * selected list, and the search box hides available rows by setting a visibility column. A check
 * button registered for each right feeds the Rights property, and Roles turns the selected entries
 * into name strings. OK is enabled only while at least one entry is selected and at least one
 * right is checked.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Presentation;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Services.Cross;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class BatchGrantDataSourcePermissionWindow : BaseModalDialog
    {
        #region Model

        /// <summary>
        /// One entry in either list, standing for a role or a user; the same instance moves between
        /// the two lists and is also stored in each list-store row so handlers can get it back.
        /// </summary>
        private class UserRoleItem
        {
            private Gdk.Pixbuf image;

            public string Description { get; set; }
            public string Email { get; set; }
            public string GravatarEmail { get; set; }

            public Gdk.Pixbuf Image
            {
                // Builds the icon on first read and caches it: roles share the roles SVG icon,
                // while users get an avatar built from name, email and gravatar email.
                get => image ?? (image = IsRole ? ImageResources.GetSvgSmallImage(SvgNames.Roles, ImagePaletteType.DarkEnabled).ToPixbuf() : (Pixbuf)AvatarManager.GetUserSmallImage(Name, Email, GravatarEmail));
            }

            public bool IsRole { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Users get a "|u" suffix so a user and a role with the same name give different
            /// strings, e.g. user "ops" becomes "ops|u" while role "ops" stays "ops".
            /// </summary>
            public string NameID { get => IsRole ? Name : Name + "|u"; }
            public string TypeName { get => IsRole ? UIResources.lblRole : UIResources.lblUser; }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Column positions in the list-store rows as AddToList appends them: image, name, type,
        /// description, item, visible. Column 1 is the sort key for both views.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;
        /// <summary>
        /// Column holding the UserRoleItem itself, read back by the filter and the row-activation
        /// handlers.
        /// </summary>
        private const int MODEL_ITEM_COLUMN_ID = 4;
        /// <summary>
        /// Only the available store has this column; AddToSelectedList appends five values, so the
        /// selected store has no visibility flag.
        /// </summary>
        private const int MODEL_VISIBLE_COLUMN_ID = 5;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Entries in the available and selected lists, kept in step with storeRoles and
        /// storeSelectedRoles by the add, load and row-activation methods.
        /// </summary>
        private readonly SortableBindingList<UserRoleItem> rolesList = new SortableBindingList<UserRoleItem>();
        private readonly SortableBindingList<UserRoleItem> selectedRolesList = new SortableBindingList<UserRoleItem>();
        /// <summary>
        /// Maps each right check button to the right it grants; GetRights walks it to collect the
        /// checked ones.
        /// </summary>
        private readonly Dictionary<CheckButton, SecurityRoleDataSourceRight> checkButtons = new Dictionary<CheckButton, SecurityRoleDataSourceRight>();

        #endregion

        #region Widgets

        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly TreeView tvRolesList;
        [Builder.Object] private readonly TreeView tvSelectedRolesList;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly ListStore storeRoles;
        [Builder.Object] private readonly ListStore storeSelectedRoles;
        [Builder.Object] private readonly CheckButton chkImport;
        [Builder.Object] private readonly CheckButton chkExport;
        [Builder.Object] private readonly CheckButton chkAddInRoot;
        [Builder.Object] private readonly CheckButton chkRoot;
        [Builder.Object] private readonly CheckButton chkViewRecordings;
        [Builder.Object] private readonly CheckButton chkViewLogs;
        [Builder.Object] private readonly CheckButton chkReport;
        [Builder.Object] private readonly CheckButton chkViewDeleted;
        [Builder.Object] private readonly CheckButton chkViewServerLogs;
        [Builder.Object] private readonly CheckButton chkViewAdministrationLogs;
        [Builder.Object] private readonly CheckButton chkAllowCheckinOverride;
        [Builder.Object] private readonly CheckButton chkFlagAsClosed;
        [Builder.Object] private readonly CheckButton chkConsoleManagementTools;
        [Builder.Object] private readonly CheckButton chkMacroScriptTools;
        [Builder.Object] private readonly CheckButton chkMacroScriptToolsEntry;
        [Builder.Object] private readonly CheckButton chkRemoteTools;
        [Builder.Object] private readonly CheckButton chkWebManagementTools;
        [Builder.Object] private readonly CheckButton chkTemplate;
        [Builder.Object] private readonly CheckButton chkPasswordTemplate;
        [Builder.Object] private readonly CheckButton chkUser;
        [Builder.Object] private readonly CheckButton chkSecurityGroup;
        [Builder.Object] private readonly CheckButton chkRepository;
        [Builder.Object] private readonly CheckButton chkRole;
        [Builder.Object] private readonly CheckButton chkLicense;
        [Builder.Object] private readonly CheckButton chkDataSourceSettings;

        [Builder.Object] private readonly Button butOk;

        /// <summary>
        /// Sorting wrappers set as the tree views' models, so iterators from the views must be
        /// converted back before rows are removed from the stores.
        /// </summary>
        private readonly TreeModelSort sortedModel;
        private readonly TreeModelSort selectedSortedModel;

        #endregion

        public BatchGrantDataSourcePermissionWindow(ISecurityManager manager, List<Guid> excluded = null)
            : this(manager, BuilderHelper.CreateBuilder("Windows.BatchGrantDataSourcePermissionWindow"), excluded) { }

        /// <summary>
        /// Connects the builder widgets, registers the right check buttons, loads users and roles,
        /// then puts sort models in front of the stores before filling them.
        /// </summary>
        private BatchGrantDataSourcePermissionWindow(ISecurityManager manager, Builder builder, List<Guid> excluded = null)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            // translate window
            BuilderHelper.Translate(this);

            // Disabled at first because nothing is selected and no right is checked yet.
            butOk.Sensitive = false;

            // register check buttons
            RegisterCheckButton(chkImport, SecurityRoleDataSourceRight.Import);
            RegisterCheckButton(chkExport, SecurityRoleDataSourceRight.Export);
            RegisterCheckButton(chkAddInRoot, SecurityRoleDataSourceRight.AddInRoot);
            RegisterCheckButton(chkRoot, SecurityRoleDataSourceRight.Root);
            RegisterCheckButton(chkViewRecordings, SecurityRoleDataSourceRight.ViewRecordings);
            RegisterCheckButton(chkViewLogs, SecurityRoleDataSourceRight.ViewLogs);
            RegisterCheckButton(chkReport, SecurityRoleDataSourceRight.Report);
            RegisterCheckButton(chkViewDeleted, SecurityRoleDataSourceRight.ViewDeleted);
            RegisterCheckButton(chkViewServerLogs, SecurityRoleDataSourceRight.ViewServerLogs);
            RegisterCheckButton(chkViewAdministrationLogs, SecurityRoleDataSourceRight.AdministrationLogs);
            RegisterCheckButton(chkAllowCheckinOverride, SecurityRoleDataSourceRight.AllowCheckinOverride);
            RegisterCheckButton(chkFlagAsClosed, SecurityRoleDataSourceRight.FallAsClosed);
            RegisterCheckButton(chkConsoleManagementTools, SecurityRoleDataSourceRight.ConsoleManagementTools);
            RegisterCheckButton(chkMacroScriptTools, SecurityRoleDataSourceRight.MacroScriptTools);
            RegisterCheckButton(chkMacroScriptToolsEntry, SecurityRoleDataSourceRight.MacroScriptToolsEntry);
            RegisterCheckButton(chkRemoteTools, SecurityRoleDataSourceRight.RemoteTools);
            RegisterCheckButton(chkWebManagementTools, SecurityRoleDataSourceRight.WebManagementTools);
            RegisterCheckButton(chkTemplate, SecurityRoleDataSourceRight.Template);
            RegisterCheckButton(chkPasswordTemplate, SecurityRoleDataSourceRight.PasswordTemplate);
            RegisterCheckButton(chkUser, SecurityRoleDataSourceRight.User);
            RegisterCheckButton(chkSecurityGroup, SecurityRoleDataSourceRight.SecurityGroup);
            RegisterCheckButton(chkRepository, SecurityRoleDataSourceRight.Repository);
            RegisterCheckButton(chkRole, SecurityRoleDataSourceRight.Role);
            RegisterCheckButton(chkLicense, SecurityRoleDataSourceRight.License);
            RegisterCheckButton(chkDataSourceSettings, SecurityRoleDataSourceRight.DataSourceSettings);            

            // fill lists
            FillLists(rolesList, manager);

            // Reads the model the builder gave the view, before it is replaced below, and marks
            // column 5 as the filter's visibility flag.
            if (tvRolesList.Model is TreeModelFilter filter)
                filter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;

            // View chain for the available list is storeRoles, then filteredModel, then
            // sortedModel, with rows sorted by name ascending.
            sortedModel = new TreeModelSort(filteredModel);
            tvRolesList.Model = sortedModel;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            selectedSortedModel = new TreeModelSort(storeSelectedRoles);
            tvSelectedRolesList.Model = selectedSortedModel;
            selectedSortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            //Display Data
            LoadList(rolesList.ToArray());
            LoadSelectedList(selectedRolesList.ToArray());
        }

        /// <summary>
        /// Both values are rebuilt on each read from the current selection and check button states.
        /// </summary>
        public string[] Roles { get => GetUserRolesFromSelection(selectedRolesList); }
        public SecurityRoleDataSourceRight[] Rights { get => GetRights(); }

        private void AddToList(UserRoleItem item)
        {
            rolesList.Add(item);
            // The last value sets the visibility column to true, so a new row shows until
            // FilterRoles runs again.
            storeRoles.AppendValues(item.Image, item.Name, item.TypeName,
                item.Description, item, true);
        }

        private void AddToSelectedList(UserRoleItem item)
        {
            selectedRolesList.Add(item);
            storeSelectedRoles.AppendValues(item.Image, item.Name, item.TypeName,
                item.Description, item);
        }

        /// <summary>
        /// Replaces the available store and list with the given items; a null array leaves both
        /// empty.
        /// </summary>
        private void LoadList(UserRoleItem[] userListItems)
        {
            if (rolesList == null)
                return;

            storeRoles.Clear();
            rolesList.Clear();

            userListItems?.ForEach(AddToList);
        }

        /// <summary>
        /// Same as LoadList for the selected side. In the constructor it gets an empty array, so it
        /// only clears.
        /// </summary>
        private void LoadSelectedList(UserRoleItem[] userSelectedListItems)
        {
            if (storeSelectedRoles == null)
                return;

            storeSelectedRoles.Clear();
            selectedRolesList.Clear();

            userSelectedListItems?.ForEach(AddToSelectedList);
        }

        /// <summary>
        /// Sets the visibility flag on every row of the underlying store, not the filtered view, so
        /// hidden rows can become visible again. An empty search shows all rows. Otherwise a row
        /// shows if the text occurs in its name, type name or description, ignoring case: searching
        /// "rol" keeps every role through its type name.
        /// </summary>
        private void FilterRoles()
        {
            storeRoles.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }
                else
                {
                    var o = model.GetValue(iter, MODEL_ITEM_COLUMN_ID) as UserRoleItem;
                    var visible = o.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                  o.TypeName.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                  o.Description.ToUpper().Contains(txtSearch.Text.ToUpper());
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, visible);
                }
                // Returning false tells Foreach to keep going to the next row.
                return false;
            });
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterRoles();
        }

        private void OnCheckButton(object sender, EventArgs args)
        {
            // OK needs both a non-empty selection and at least one checked right, the same test
            // the row handlers run after each move.
            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Uses the view's current selection rather than the activated path. The item is read
        /// through the sorted model with the original iterator before the row is removed.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            if (tvRolesList.Selection.GetSelected(out var model, out var iter))
            {
                // Maps the iterator down two levels, sorted to filtered and filtered to store,
                // because only storeRoles can remove the row.
                var q = filteredModel.ConvertIterToChildIter(sortedModel.ConvertIterToChildIter(iter));

                var item = model.GetValue(iter, MODEL_ITEM_COLUMN_ID) as UserRoleItem;

                storeRoles.Remove(ref q);
                rolesList.Remove(item);
                AddToSelectedList(item);
            }

            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Moves the activated entry from the selected list back to the available list.
        /// </summary>
        private void OnSelectedRowActivated(object sender, RowActivatedArgs args)
        {
            if (tvSelectedRolesList.Selection.GetSelected(out var model, out var iter))
            {
                // One conversion is enough here, since the selected sort model wraps
                // storeSelectedRoles directly.
                var q = selectedSortedModel.ConvertIterToChildIter(iter);
                var item = model.GetValue(iter, MODEL_ITEM_COLUMN_ID) as UserRoleItem;

                storeSelectedRoles.Remove(ref q);
                selectedRolesList.Remove(item);
                AddToList(item);
            }

            // The returned row was appended as visible, so the search is applied again to hide it
            // if it does not match the current text.
            FilterRoles();
            butOk.Sensitive = selectedRolesList.Count > 0 && GetRights().Length > 0;
        }

        /// <summary>
        /// Appends one role entry per role and one user entry per user to source, roles first. A
        /// null result from either call counts as empty. A role takes its name from its
        /// UserSecurity and its description from its UserAccount full name; only users carry email
        /// and gravatar email.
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
                roles = new RoleEntity[] { };

            if (users == null)
                users = new UserListItem[] { };

            foreach (var role in roles)
            {
                source.Add(new UserRoleItem
                {
                    Name = role.UserSecurity.Name,
                    IsRole = true,
                    Description = role.UserAccount.FullName,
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
                    GravatarEmail = user.GravatarEmail,
                });
            }
        }

        /// <summary>
        /// Gives roles by plain name and users by their "|u"-suffixed NameID, in the order of the
        /// selection list; an empty selection gives an empty array.
        /// </summary>
        private string[] GetUserRolesFromSelection(SortableBindingList<UserRoleItem> selection)
        {
            if (selection.Count == 0)
                return new string[] { };

            var shares = new List<string>();
            foreach (UserRoleItem item in selection)
            {
                if (item.IsRole)
                    shares.Add(item.Name);
                else
                    shares.Add(item.NameID);
            }

            return shares.ToArray();
        }

        /// <summary>
        /// Collects the right of each checked button in checkButtons; with nothing checked the
        /// array is empty, which keeps OK disabled.
        /// </summary>
        private SecurityRoleDataSourceRight[] GetRights()
        {
            var rights = new List<SecurityRoleDataSourceRight>();
            foreach (var kvp in checkButtons)
            {
                if (kvp.Key.Active)
                    rights.Add(kvp.Value);
            }
            return rights.ToArray();
        }

        /// <summary>
        /// Sets the label from the localized text of the right. Dictionary.Add throws if the same
        /// button is registered twice.
        /// </summary>
        private void RegisterCheckButton(CheckButton chkButton, SecurityRoleDataSourceRight right)
        {
            chkButton.Label = LocalizationManager.GetEnumText(right);
            checkButtons.Add(chkButton, right);
        }
    }
}
