/*
 * Builds the permissions page from a Builder layout and packs one PermissionsEditorView per right
 * of EntryRights into boxPermissions, in the array's order. Save asks each editor to save and
 * reports whether every one succeeded.
 */
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>The permissions page of an entry's settings: one role editor per right of the entry.</summary>
    public class ConnectionPermissionsSettingsView : Box, ISettingPage
    {
        /// <summary>
        /// The array order is the top-to-bottom order of the editors on the page.
        /// </summary>
        private static readonly SecurityRoleRight[] EntryRights =
        {
            SecurityRoleRight.View,
            SecurityRoleRight.Add,
            SecurityRoleRight.Edit,
            SecurityRoleRight.Delete,
            SecurityRoleRight.Execute,
            SecurityRoleRight.ViewCredentials,
            SecurityRoleRight.ViewCredentialsHistory,
            SecurityRoleRight.EditConnectionInformation,
            SecurityRoleRight.EditPermissions,
            SecurityRoleRight.EditPromptCredentials,
            SecurityRoleRight.EditSecuritySensitiveField,
        };

        [Builder.Object] private readonly Box boxPermissions;

        public ConnectionPermissionsSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionPermissionsSettingsView"))
        {
        }

        private ConnectionPermissionsSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            foreach (SecurityRoleRight right in EntryRights)
            {
                // No expand, no fill and no padding, so the editors stack at their natural height.
                this.boxPermissions.PackStart(new PermissionsEditorView(connection, right), false, false, 0);
            }

            // The editors are created after the layout was loaded, and GTK widgets start hidden,
            // so they need this call to appear.
            this.boxPermissions.ShowAll();
        }

        public bool Save()
        {
            // All stops at the first editor returning false: the editors before it have already
            // saved and the later ones are skipped. Only children of type PermissionsEditorView
            // are counted.
            return this.boxPermissions.Children.OfType<PermissionsEditorView>().All(editor => editor.Save());
        }
    }
}
