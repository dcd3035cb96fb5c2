/*
 * Edits one data-source security right: a combo picks the override mode, and for Custom a label
 * and a browse button show the chosen roles or users. Each public constructor binds the view
 * either to a connection's root or to a data source. LoadPermission then reads the stored
 * permission, fills the combo and relabels its first row. The shared roles array is changed by
 * BatchEdit and OnBrowseUser and read by Save. Save writes the permission back through the same
 * target it was loaded from, or rejects Custom when no roles are chosen.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Gtk;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using GLib;

namespace Client.Views.Connections
{
    public class PermissionsDataSourceEditorView : Grid, ISettingPage
    {
        [Builder.Object] readonly Label lblPermissionName;
        [Builder.Object] readonly Label lblRolesUsers;
        [Builder.Object] readonly ComboBox cbSecurityRoleOverride;
        [Builder.Object] readonly Button butBrowseUser;
        /// <summary>
        /// BatchEdit walks these rows and makes them active in cbSecurityRoleOverride; column 0
        /// holds display text and column 1 the SecurityRoleOverride value.
        /// </summary>
        [Builder.Object] readonly ListStore securityRoleStore;

        public readonly SecurityRoleDataSourceRight RoleRight;
        readonly Connection connection;
        private BaseConnectionDataSource dataSource;
        /// <summary>
        /// True when bound to a connection; it decides whether loading and saving go through
        /// connection.Root or the data source's permissions provider.
        /// </summary>
        readonly bool isConnectionSettings;
        /// <summary>
        /// Only the connection constructor sets this, so it stays false in data-source mode.
        /// </summary>
        readonly bool isRoot;
        /// <summary>
        /// Roles or users used by the Custom override; OnBrowseUser replaces it, BatchEdit merges
        /// into it and Save writes it.
        /// </summary>
        string[] roles;
        private SecurityRoleOverride securityRoleOverride;

        public PermissionsDataSourceEditorView(Connection connection, SecurityRoleDataSourceRight roleRight)
            : this(roleRight, BuilderHelper.CreateBuilder("Views.Connections.PermissionsDataSourceEditorView"))
        {
            // The chained constructor has already run, so LoadPermission, called last, sees the
            // target and the mode flag set here.
            this.connection = connection;

            this.isConnectionSettings = true;
            this.isRoot = connection.ConnectionType == ConnectionType.Root;
            LoadPermission();
        }

        public PermissionsDataSourceEditorView(BaseConnectionDataSource dataSource, SecurityRoleDataSourceRight roleRight)
            : this(roleRight, BuilderHelper.CreateBuilder("Views.Connections.PermissionsDataSourceEditorView"))
        {
            this.dataSource = dataSource;
            this.isConnectionSettings = false;

            LoadPermission();
        }

        /// <summary>
        /// Shared setup for both modes: binds the builder's widgets and handlers, translates them
        /// and shows the right's localized name followed by a colon.
        /// </summary>
        PermissionsDataSourceEditorView(SecurityRoleDataSourceRight roleRight, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Fills the [Builder.Object] fields, so it must come before lblPermissionName is used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            RoleRight = roleRight;
            lblPermissionName.Text = LocalizationService.GetEnumText(RoleRight) + ":";
        }

        public bool Save()
        {
            // Custom needs at least one role; for example Custom with roles null or empty falls to
            // the else branch, while any other override saves even with no roles.
            if (GetCurrentOverride() != SecurityRoleOverride.Custom || !ArrayUtils.IsNullOrEmpty(roles))
            {
                PermissionDataSourceSecurityRoleInfo info = new PermissionDataSourceSecurityRoleInfo(RoleRight);
                info.Roles = roles;
                info.Override = GetCurrentOverride();

                if (isConnectionSettings)
                {
                    connection.Root.SetPermissions(info);
                }
                else
                {
                    // The provider is fetched, updated, and then handed back to the data source to
                    // persist.
                    IPermissionsProvider p = GetCurrentPermissionsProvider();
                    p.SetPermissions(info);
                    this.dataSource.SavePermissions(p);
                }
            }
            else
            {
                // The right's localized name in brackets tells the user which permission row
                // failed.
                UIManager.ShowValidationMessage(MsgResources.SelectRoleOrUserForCustomSecurity + " [" + LocalizationManager.GetEnumText(RoleRight) + "]");
                return false;
            }

            return true;
        }

        public void BatchEdit(string[] batchRoles)
        {
            // A null or empty batch leaves both the combo and roles untouched.
            if (ArrayUtils.IsNullOrEmpty(batchRoles))
            {
                return;
            }

            TreeIter firstIter;
            if (securityRoleStore.GetIterFirst(out firstIter))
            {
                do
                {
                    // Finds the Custom row by its column 1 value; if none exists, the combo keeps
                    // its current choice but the roles are still merged.
                    if ((SecurityRoleOverride)securityRoleStore.GetValue(firstIter, 1) == SecurityRoleOverride.Custom)
                    {
                        cbSecurityRoleOverride.SetActiveIter(firstIter);
                        break;
                    }
                } while (securityRoleStore.IterNext(ref firstIter));
            }

            roles = ArrayUtils.Merge(roles, batchRoles);
            RefreshRoleLabel();
        }

        IPermissionsProvider GetCurrentPermissionsProvider()
        {
            return this.dataSource.GetPermissionsProvider();
        }

        /// <summary>
        /// Reads the enum from column 1 of the active row; both Save and OnSecurityRoleChanged rely
        /// on this.
        /// </summary>
        SecurityRoleOverride GetCurrentOverride()
        {
            TreeIter iter;
            cbSecurityRoleOverride.GetActiveIter(out iter);
            return (SecurityRoleOverride)cbSecurityRoleOverride.Model.GetValue(iter, 1);
        }

        void LoadPermission()
        {
            var valid = new System.Collections.Generic.List<SecurityRoleOverride>();
            // Only Everyone is added; the list goes to PopulateLocalized together with the
            // selector that marks the stored override.
            valid.Add(SecurityRoleOverride.Everyone);

            var permission = isConnectionSettings ? connection.Root.GetPermissions(this.RoleRight) : GetCurrentPermissionsProvider().GetPermissions(this.RoleRight);

            this.roles = permission.Roles;
            RefreshRoleLabel();

            // Fills the combo and selects the entry equal to the stored override.
            EnumHelper.PopulateLocalized<SecurityRoleOverride>(cbSecurityRoleOverride, value => value == permission.Override, valid.ToArray());

            // Must run after the combo is populated, because it rewrites the first row of that
            // model.
            SetDefaultLabel();
        }

        void RefreshRoleLabel()
        {
            // FormatRoles receives a copy, so whatever it does to its argument leaves the field's
            // array as it was.
            lblRolesUsers.Text = SecurityRoleManager.FormatRoles(roles.Clone() as string[]);
        }

        private void SetDefaultLabel()
        {
            string roleInherited;

            // Data-source mode and a root connection have nothing above them, so the first row
            // shows "Default (Allowed)" or "Default (Disallowed)" from the right's default value
            // instead of "Inherited".
            if (isRoot || !isConnectionSettings)
            {
                roleInherited = SecurityRoleManager.GetDefaultValue(RoleRight)
                    ? BusinessResources.SecurityRoleOverride_Allowed
                    : BusinessResources.SecurityRoleOverride_Disallowed;
                roleInherited = BusinessResources.SecurityRoleOverride_Default + " (" + roleInherited + ")";
            }
            else
            {
                roleInherited = BusinessResources.SecurityRoleOverride_Inherited;
            }

            TreeIter iter;
            cbSecurityRoleOverride.Model.GetIterFirst(out iter);
            cbSecurityRoleOverride.Model.SetValue(iter, 0, roleInherited);
        }

        void OnSecurityRoleChanged(object sender, EventArgs args)
        {
            // The roles label and the browse button are shown only while Custom is selected.
            lblRolesUsers.Visible = GetCurrentOverride() == SecurityRoleOverride.Custom;
            butBrowseUser.Visible = GetCurrentOverride() == SecurityRoleOverride.Custom;
        }

        void OnBrowseUser(object sender, EventArgs args)
        {
            SecurityRoleBrowserWindow browser = new SecurityRoleBrowserWindow(SecurityManager.DefaultManager, null);
            // The browser starts with the current roles already selected.
            browser.LoadUserRolesToSelection(roles);
            try
            {
                if (browser.Run() == (int)ResponseType.Ok)
                {
                    // Only OK replaces roles; on cancel the refresh below just redraws the
                    // unchanged list.
                    roles = browser.Roles;
                }
            }
            finally
            {
                // Runs even if Run throws, so the window is always destroyed.
                browser.Destroy();
            }
            RefreshRoleLabel();
        }
    }
}
