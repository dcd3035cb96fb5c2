/*
 * Edits one connection security right through connection.Security. A combo picks the override
 * mode, and for Custom a label and a browse button show the chosen roles or users. The constructor
 * reads the stored permission, fills the combo and relabels its first row as a default or an
 * inherited value. The roles array is shared by BatchEdit, OnBrowseUser and Save. Save writes an
 * info object back, or refuses Custom when no roles are set.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using GLib;

namespace Client.Views.Connections
{
    public class PermissionsEditorView : Grid, ISettingPage
    {
        [Builder.Object] readonly Label lblPermissionName;
        [Builder.Object] readonly Label lblRolesUsers;
        [Builder.Object] readonly ComboBox cbSecurityRoleOverride;
        [Builder.Object] readonly Button butBrowseUser;
        /// <summary>
        /// Rows of the override combo: column 0 is display text, column 1 the SecurityRoleOverride
        /// value.
        /// </summary>
        [Builder.Object] readonly ListStore securityRoleStore;

        public readonly SecurityRoleRight RoleRight;
        readonly Connection connection;
        /// <summary>
        /// Root connections show a default value in the first combo row; all others show
        /// "Inherited".
        /// </summary>
        readonly bool isRoot;
        /// <summary>
        /// Roles or users for the Custom override, filled on load and changed by browsing or batch
        /// edit.
        /// </summary>
        string[] roles;
        private SecurityRoleOverride securityRoleOverride;

        public PermissionsEditorView(Connection connection, SecurityRoleRight roleRight)
            : this(connection, roleRight, BuilderHelper.CreateBuilder("Views.Connections.PermissionsEditorView"))
        { }

        PermissionsEditorView(Connection connection, SecurityRoleRight roleRight, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Binds the builder widgets and handlers; it must precede any use of lblPermissionName
            // and the combo.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.isRoot = connection.ConnectionType == ConnectionType.Root;
            RoleRight = roleRight;
            lblPermissionName.Text = LocalizationService.GetEnumText(RoleRight) + ":";

            // Runs last, once connection, isRoot and RoleRight are set, because loading reads all
            // three.
            LoadSettings(connection);
        }

        public bool Save()
        {
            // Custom with null or empty roles is rejected; every other override saves even with an
            // empty role list.
            if (GetCurrentOverride() != SecurityRoleOverride.Custom || !ArrayUtils.IsNullOrEmpty(roles))
            {
                PermissionSecurityRoleInfo info = new PermissionSecurityRoleInfo(RoleRight);
                info.Roles = roles;
                info.Override = GetCurrentOverride();
                connection.Security.SetPermissions(info);
            }
            else
            {
                // The message ends with the right's name in brackets so the user knows which entry
                // failed.
                UIManager.ShowValidationMessage(MsgResources.SelectRoleOrUserForCustomSecurity + " [" + LocalizationManager.GetEnumText(RoleRight) + "]");
                return false;
            }

            return true;
        }

        public void BatchEdit(string[] batchRoles)
        {
            // Nothing changes for a null or empty batch.
            if (ArrayUtils.IsNullOrEmpty(batchRoles))
            {
                return;
            }

            TreeIter firstIter;
            if (securityRoleStore.GetIterFirst(out firstIter))
            {
                do
                {
                    // Switches the combo to the Custom row, found by its enum in column 1, so the
                    // merged roles take effect on Save; without such a row the selection stays as
                    // it was.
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

        /// <summary>
        /// Assumes an active row exists and reads its enum from column 1.
        /// </summary>
        SecurityRoleOverride GetCurrentOverride()
        {
            TreeIter iter;
            cbSecurityRoleOverride.GetActiveIter(out iter);
            return (SecurityRoleOverride)cbSecurityRoleOverride.Model.GetValue(iter, 1);
        }

        void LoadSettings(Connection connection)
        {
            LoadPermission(connection);
        }

        void LoadPermission(Connection connection)
        {
            var valid = new System.Collections.Generic.List<SecurityRoleOverride>();
            valid.Add(SecurityRoleOverride.Everyone);

            // Supplies both the starting roles and the override that the combo preselects below.
            var permission = connection.Security.GetPermissions(this.RoleRight);

            this.roles = permission.Roles;
            RefreshRoleLabel();

            EnumHelper.PopulateLocalized<SecurityRoleOverride>(cbSecurityRoleOverride, value => value == permission.Override, valid.ToArray());

            // Must follow population because it overwrites the text of the model's first row.
            SetDefaultLabel();
        }

        void RefreshRoleLabel()
        {
            // Formats a copy, leaving the field's array as it is.
            lblRolesUsers.Text = SecurityRoleManager.FormatRoles(roles.Clone() as string[]);
        }

        private void SetDefaultLabel()
        {
            string roleInherited;

            // For a root connection the first row reads "Default (Allowed)" or "Default
            // (Disallowed)", based on the right's default value.
            if (isRoot)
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
            // Role controls are visible only for Custom.
            lblRolesUsers.Visible = GetCurrentOverride() == SecurityRoleOverride.Custom;
            butBrowseUser.Visible = GetCurrentOverride() == SecurityRoleOverride.Custom;
        }

        void OnBrowseUser(object sender, EventArgs args)
        {
            SecurityRoleBrowserWindow browser = new SecurityRoleBrowserWindow(SecurityManager.DefaultManager, null);
            browser.LoadUserRolesToSelection(roles);
            try
            {
                if (browser.Run() == (int)ResponseType.Ok)
                {
                    // Roles change only when the browser returns OK.
                    roles = browser.Roles;
                }
            }
            finally
            {
                // The finally block destroys the browser whether Run returns or throws.
                browser.Destroy();
            }
            RefreshRoleLabel();
        }
    }
}
