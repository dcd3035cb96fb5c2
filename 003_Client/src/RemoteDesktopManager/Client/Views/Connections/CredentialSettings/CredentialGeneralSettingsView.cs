/*
 * Edits the name and folder of a credential entry on a GTK page loaded from a builder resource.
 * The constructor shows the connection's large image and name, then fills the folder combo through
 * LoadGroups. LoadGroups works in one of two ways. It either lists the distinct groups of cached
 * connections that allow adding entries, or it shows only a preselected group and locks the combo.
 * Save rejects an empty name without touching the connection; otherwise it writes the name and, if
 * a folder row is active, the chosen group.
 */
namespace Client.Views.Connections.CredentialSettings;

using System;
using System.Linq;

using Gtk;

using Client.Helpers;
using Client.Interfaces;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

using Resx = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using Widget = Gtk.Widget;

public class CredentialGeneralSettingsView : Grid, ISettingPage
{
#pragma warning disable 649
    [Builder.ObjectAttribute] private readonly ComboBox cbFolderList;
    [Builder.ObjectAttribute] private readonly Entry txtName;
    [Builder.ObjectAttribute] private readonly Image imgConnectionImage;
#pragma warning restore 649

    public CredentialGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.CredentialGeneralSettingsView"), selectedGroup) { }

    /// <summary>
    /// Autoconnect binds the ObjectAttribute fields, so it has to run before any field is read. The
    /// base call wraps the builder's "MainWidget", so this Grid is that widget.
    /// </summary>
    private CredentialGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetObject("MainWidget").Handle)
    {
        builder.Autoconnect(this);
        this.Translate();

        this.Connection = connection;
        this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
        this.txtName.Text = connection.Name;
        this.LoadGroups(connection, selectedGroup);
    }

    private Connection Connection { get; }

    public bool Save()
    {
        if (string.IsNullOrEmpty(this.txtName.Text))
        {
            UIService.ShowErrorMessage(Resx.TheCredentialEntryNameIsRequired);
            return false;
        }

        this.Connection.Name = this.txtName.Text;
        
        // When no row is active, Group keeps whatever value it already had.
        if (this.cbFolderList.GetActiveIter(out var iter))
        {
            var folderName = this.cbFolderList.Model.GetValue(iter, 0) as string;
            this.Connection.Group = folderName == string.Empty ? string.Empty : folderName;
        }

        return true;
    }

    private void LoadGroups(Connection connection, string selectedGroup)
    {
        // If the model is not a ListStore, every append below is skipped and TreeIter.Zero is used
        // in place of a real row.
        var listStore = this.cbFolderList.Model as ListStore;

        // Only a new entry (empty name) opened with a preselected group takes the else branch. For
        // example, Name "" with selectedGroup "Servers" shows the single row "Servers" with the
        // combo disabled. Every other case lists the folders.
        if (selectedGroup == null || connection.Name != string.Empty)
        {
            // The private cache is used while PrivateConnectionManager.IsCurrent is true;
            // otherwise the shared cache is used.
            var allConnections = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;
            var connectionCollectionForCombobox = new System.Collections.Generic.List<Connection>();

            foreach (var conn in allConnections)
            {
                if (conn.GroupDetails.AllowAddEntryInGroup)
                {
                    connectionCollectionForCombobox.Add(conn);
                }
            }

            // Distinct gives one row per group even when many connections share it. A group ending
            // with the entry's own name is skipped, so an entry named "Db" hides "Prod\Db" and
            // also "MyDb".
            foreach (var currentGroup in connectionCollectionForCombobox.Select(conn => conn.Group).Distinct().ToArray())
            {
                if (!string.IsNullOrEmpty(connection.Name) && currentGroup.EndsWith(connection.Name))
                {
                    continue;
                }

                var iter = listStore?.AppendValues(currentGroup) ?? TreeIter.Zero;

                // Groups are distinct, so at most one row matches selectedGroup here.
                if (currentGroup == selectedGroup)
                {
                    this.cbFolderList.SetActiveIter(iter);
                }
            }

            // The empty-string root row is appended after the named folders. When the connection
            // has no group, it becomes active and replaces any match made in the loop.
            TreeIter rootIter = listStore?.AppendValues(string.Empty) ?? TreeIter.Zero;

            if (connection.Group == string.Empty)
            {
                this.cbFolderList.SetActiveIter(rootIter);
            }
        }
        else
        {
            this.cbFolderList.SetActiveIter(listStore?.AppendValues(selectedGroup) ?? TreeIter.Zero);
            this.cbFolderList.Sensitive = false;
        }
    }

    private void OnBrowseFolder(object sender, EventArgs args)
    {
    }
}
