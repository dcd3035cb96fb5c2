/*
 * Shows a data source's permissions as five pages in a stack, each a DataSourcePermissionsView for
 * one category. OK asks each page in stack order to save and closes only if every page succeeds.
 * The batch-grant handler runs a second modal to pick rights and roles. It then hands each right
 * to the first editor on any page that owns it.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Views;
using Client.Views.Connections;
using Client.Views.DataSourcesPermissions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using AppMessages = Daldevel.RemoteDesktopManager.Properties.AppMessages;

namespace Client.Windows
{
    public class DataSourcePermissionsWindow : BaseModalDialog
    {

        #region const
        /// <summary>
        /// Each constant is both the category passed to a view and that view's name in the stack.
        /// </summary>
        private const string ENTRIES = "entries";
        private const string MISCELLANEOUS = "miscellaneous";
        private const string TOOLS = "tools";
        private const string TEMPLATES = "templates";
        private const string MANAGEMENT = "management";
        #endregion

        #region Private

        [Builder.Object] private readonly Stack stack;

        private BaseConnectionDataSource dataSource;
        #endregion

        #region Constructor

        public DataSourcePermissionsWindow(BaseConnectionDataSource dataSource)
            : this(dataSource, BuilderHelper.CreateBuilder("Windows." + nameof(DataSourcePermissionsWindow)))
        {
        }

        private DataSourcePermissionsWindow(BaseConnectionDataSource dataSource, Builder builder)
            : base(builder.GetObject("SystemPermissionsDialog").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Pages are added in this order, which is also the order OnOk saves them and
            // FindPermissionEditor searches them.
            stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, ENTRIES), ENTRIES, UIResources.gbEntries);
            stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, MISCELLANEOUS), MISCELLANEOUS, UIResources.gbMiscellaneous);
            stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, TOOLS), TOOLS, UIResources.gbTools);
            stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, TEMPLATES), TEMPLATES, UIResources.gbTemplates);
            stack.AddTitled(new DataSourcePermissionsView(dataSource, SecurityManager.DefaultManager, MANAGEMENT), MANAGEMENT, UIResources.gbManagement);
        }

        #endregion

        #region Events

        private void OnOk(object sender, System.EventArgs args)
        {
            foreach (Widget child in stack.Children)
            {
                // A child that is not an ISettingPage, or a Save that returns false, stops the
                // loop and leaves the dialog open; pages before it have already saved.
                if ((child as ISettingPage)?.Save() != true)
                {
                    return;
                }
            }

            Respond(ResponseType.Ok);
            Hide();
        }

        /// <summary>
        /// Apply a batch permission edit to any available permission editor that supports batch edit with the same role
        /// </summary>
        private void ApplyBatchPermissionEdit(BatchPermissionEdit batch)
        {
            // A cancelled batch window leaves Rights and Roles null, so nothing is applied.
            if (batch == null || batch.Rights.IsNullOrEmpty() || batch.Roles.IsNullOrEmpty())
            {
                return;
            }

            foreach (var right in batch.Rights)
            {
                var editor = FindPermissionEditor(right);

                // A right that no page owns is skipped.
                editor?.BatchEdit(batch.Roles);
            }
        }

        /// <summary>
        /// Find a permission editor
        /// </summary>
        private PermissionsDataSourceEditorView FindPermissionEditor(SecurityRoleDataSourceRight right)
        {
            // Returns the first match in stack order, so if two pages own the same right, only the
            // earlier one is edited.
            foreach (var child in stack.Children)
            {
                if (child is DataSourcePermissionsView view)
                {
                    PermissionsDataSourceEditorView editor = view.FindPermissionEditor(right);
                    if (editor != null)
                    {
                        return editor;
                    }
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Carries the rights and roles chosen in the batch window to ApplyBatchPermissionEdit;
        /// both stay null unless that window returns Ok.
        /// </summary>
        private class BatchPermissionEdit
        {
            public SecurityRoleDataSourceRight[] Rights { get; set; }
            public string[] Roles { get; set; }
        }

        /// <summary>
        /// Batch grant a permission to many roles
        /// </summary>
        private void OnBatchGrantPermission(object sender, System.EventArgs args)
        {
            BatchPermissionEdit batch = new BatchPermissionEdit();

            var modal = new BatchGrantDataSourcePermissionWindow(SecurityManager.DefaultManager, null);
            try
            {
                if (modal.Run() == (int)ResponseType.Ok)
                {
                    batch.Rights = modal.Rights;
                    batch.Roles = modal.Roles;
                }
            }
            finally
            {
                // Destroy runs in finally, so the batch window is released even if Run or the copy
                // throws; Rights and Roles are read before it.
                modal.Destroy();
            }

            ApplyBatchPermissionEdit(batch);
        }
    }
}
