/*
 * Builds one page of data source permission editors, choosing the set of rights from a category
 * string. For each right of that category, the constructor adds one
 * PermissionsDataSourceEditorView to a box and records the same view in a list, in the same order.
 * Some editors are hidden, depending on what the data source, its log, the global settings or the
 * security manager support. Save asks each recorded editor to save in turn, and
 * FindPermissionEditor looks an editor up by its right. Hidden editors stay in the list, so both
 * methods reach them as well.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.DataSourcesPermissions
{
    public class DataSourcePermissionsView: Grid, ISettingPage
    {
        /// <summary>
        /// These are the category keys matched against the permissionsCategory argument; any other
        /// string leaves the page with no editors.
        /// </summary>
        private const string ENTRIES = "entries";
        private const string MISCELLANEOUS = "miscellaneous";
        private const string TOOLS = "tools";
        private const string TEMPLATES = "templates";
        private const string MANAGEMENT = "management";
        
        #region UI Variables
        
        /// <summary>
        /// This box is filled by the constructor, so editors are displayed in the order they are
        /// added.
        /// </summary>
        [Builder.Object] private Box permissionsBox;
        #endregion
        public DataSourcePermissionsView(BaseConnectionDataSource dataSource, ISecurityManager securityManager, string permissionsCategory) : this(dataSource, securityManager, permissionsCategory, BuilderHelper.CreateBuilder("Views.DataSourcesPermissions." + nameof(DataSourcePermissionsView)))
        {
        }

        /// <summary>
        /// Every editor added to permissionsBox is also added here. Save and FindPermissionEditor
        /// work only from this list, not from the box's children.
        /// </summary>
        private readonly List<PermissionsDataSourceEditorView> dataSourcePermissionEditors = new List<PermissionsDataSourceEditorView>();
        
        private DataSourcePermissionsView(BaseConnectionDataSource dataSource, ISecurityManager securityManager, string permissionsCategory, Builder builder): base (builder.GetObject ("MainWidget").Handle)
        {
            builder.Autoconnect (this);
            BuilderHelper.Translate (this);

            // A null or unknown category adds nothing, so Save then returns true without saving
            // anything and FindPermissionEditor returns null for every right.
            if (permissionsCategory != null)
            {
                PermissionsDataSourceEditorView view;
                switch (permissionsCategory)
                {
                    // Entry rights give five editors; the manual connection definition editor is
                    // shown only for an RDMS data source that supports a recording server.
                    case ENTRIES:
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ConnectionManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ConnectionDataEntry);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ConnectionSensitiveDataEntry);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ConnectionSensitiveDataView);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ManualConnectionDefinition) { Visible = dataSource is RDMSConnectionDataSource && dataSource.SupportRecordingServer };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        break;
                    // Log and check-out rights give seven editors, and four of them are shown only
                    // when the data source's log or state reports the matching support.
                    case MISCELLANEOUS:
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LogAccess) { Visible = dataSource.Log.IsSupported };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LogView);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LogManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LogServerView) { Visible = dataSource.Log.IsServerLogSupported };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.LogAdministrationView) { Visible = dataSource.Log.IsAdministrationLogSupported };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        // Unlike the other checks in this case, this one also reads the global
                        // ConnectionManager settings, which must allow connection states.
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.CheckOutOverride) { Visible = ConnectionManager.DataSourceSettings.AllowConnectionStates && dataSource.State.IsSupportedCheckInOverride };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView (dataSource, SecurityRoleDataSourceRight.LogFlagAsClosed) {
                            Visible = dataSource.Log.IsFlagAsClosedPermissionSupported,
                        };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        break;
                    // Macro script and external tool rights give five editors, all of them
                    // visible.
                    case TOOLS:
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.MacroScriptUsage);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.MacroScriptManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.MacroScriptCyclingUsage);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ExternalToolUsage);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.ExternalToolManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);

                        break;
                    // Default values template and credential repository rights give two editors,
                    // both visible.
                    case TEMPLATES:
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.DefaultValuesTemplate);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.CredentialRepository);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        break;
                    // Management rights give six editors; direct access is shown only when the
                    // security manager uses legacy security.
                    case MANAGEMENT:
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.DataSourceManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.DataSourceDirectAccess) { Visible = securityManager.UseLegacySecurity };
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.DataSourceDirectManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.UserManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        view = new PermissionsDataSourceEditorView (dataSource, SecurityRoleDataSourceRight.AllowExport);
                        permissionsBox.Add (view);
                        dataSourcePermissionEditors.Add (view);
                        view = new PermissionsDataSourceEditorView(dataSource, SecurityRoleDataSourceRight.RepositoryManagement);
                        permissionsBox.Add(view);
                        dataSourcePermissionEditors.Add(view);
                        break;
                }
            }
        }

        /// <summary>
        /// Editors are saved in list order, and saving stops at the first one that returns false.
        /// Editors before it have already saved, and later ones are never called. An empty list
        /// yields true.
        /// </summary>
        public bool Save()
        {
            foreach (PermissionsDataSourceEditorView editor in dataSourcePermissionEditors)
            {
                if (!editor.Save())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A linear search returns the first editor holding the given right, hidden ones included,
        /// or null when this page's category did not create one.
        /// </summary>
        public PermissionsDataSourceEditorView FindPermissionEditor(SecurityRoleDataSourceRight right)
        {
            foreach (PermissionsDataSourceEditorView grdPermissionEditor in dataSourcePermissionEditors)
            {
                if (grdPermissionEditor.RoleRight == right)
                {
                    return grdPermissionEditor;
                }
            }
            return null;
        }

    }
}
