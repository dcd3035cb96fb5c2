/*
 * A general settings page for a document entry that edits its name, folder, display mode and
 * target monitor. The constructor fills the name box and image, builds the folder list from cached
 * connections, and fills the display mode and monitor combos with the entry's current values
 * preselected. Save checks the name and needs a selection in all three combos before writing back.
 * OnDisplayModeChanged disables the monitor combo whenever Embedded is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Networks;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Resources;
using Gdk;
using Gtk;

namespace Client.Views.Connections.DocumentSettings
{
    public class GeneralDocumentSettingsView : Grid, ISettingPage
    {
        private Connection Connection { get; }


        /// <summary>
        /// Model column indexes: column 0 holds the displayed text (the group name in folderStore),
        /// and column 1 holds the enum value in the display and monitor stores.
        /// </summary>
        private const int COLUMN_TEXT = 0;
        private const int COLUMN_ENUM = 1;

        [Builder.Object]
        private readonly ComboBox cbFolderList;
        [Builder.Object]
        private readonly ComboBox cbDisplayMode;
        [Builder.Object]
        private readonly ComboBox cbDisplayMonitor;
        [Builder.Object]
        private readonly ListStore folderStore;
        [Builder.Object]
        private readonly ListStore displayStore;
        [Builder.Object]
        private readonly ListStore monitorStore;
        [Builder.Object]
        private readonly Entry txtName;
        [Builder.Object]
        private readonly Image imgConnectionImage;

        public GeneralDocumentSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DocumentSettings.GeneralDocumentSettingsView"), selectedGroup) { }

        private GeneralDocumentSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.Connection = connection;
            this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            this.txtName.Text = connection.Name;

            this.LoadGroups(connection, selectedGroup);

            this.FillDisplayMode();

            this.cbDisplayMonitor.PopulateLocalized<DisplayMonitor>(value => value == this.Connection.DisplayMonitor);
        }

        public bool Save()
        {
            // Encrypt is set to true on every call, before any check, so it sticks even when Save
            // returns false.
            this.Connection.Encrypt = true;

            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataEntryNameIsRequired);
                return false;
            }
            this.Connection.Name = this.txtName.Text;

            // Each combo must have an active row. The first combo without a selection ends Save
            // with false and leaves the remaining fields unchanged.
            if (!this.cbDisplayMode.GetActiveIter(out TreeIter iter))
            {
                return false;
            }
            this.Connection.DisplayMode = (ConnectionDisplayMode)this.displayStore.GetValue(iter, COLUMN_ENUM);

            if (!this.cbDisplayMonitor.GetActiveIter(out TreeIter iter2))
            {
                return false;
            }
            this.Connection.DisplayMonitor = (DisplayMonitor)this.monitorStore.GetValue(iter2, COLUMN_ENUM);

            if (!this.cbFolderList.GetActiveIter(out TreeIter iter3))
            {
                return false;
            }
            // The folder is the text column of the chosen row; the empty row appended by
            // LoadGroups stands for no group.
            string group = this.cbFolderList.Model.GetValue(iter3, COLUMN_TEXT) as string;

            this.Connection.Group = group == string.Empty ? string.Empty : group;

            return true;
        }

        private void LoadGroups(Connection connection, string selectedGroup)
        {
            // The full folder list is built unless a group was passed in for an entry with no name
            // yet. In that case only the given group is offered, and the combo is locked.
            if (selectedGroup == null || connection.Name != string.Empty)
            {
                // Uses the private connection cache when PrivateConnectionManager is current,
                // otherwise the shared ConnectionManager cache.
                Connection[] cnns = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;

                List<Connection> conn = new List<Connection>();
                foreach (Connection c in cnns)
                {
                    // Only groups of connections that allow adding entries are offered; Distinct
                    // below removes repeats.
                    if (c.GroupDetails.AllowAddEntryInGroup)
                    {
                        conn.Add(c);
                    }
                }

                foreach (string group in conn.Select(c => c.Group).Distinct().ToArray())
                {
                    // Groups whose path ends with this entry's own name are left out: with the
                    // name "Docs", a group "Team/Docs" is skipped. An unnamed entry keeps every
                    // group.
                    if (connection.Name == string.Empty || !group.EndsWith(connection.Name))
                    {
                        TreeIter item = this.folderStore.AppendValues(group);
                        // A passed-in group takes precedence over the entry's current group when
                        // choosing the row to activate.
                        if (group == (selectedGroup ?? connection.Group))
                        {
                            this.cbFolderList.SetActiveIter(item);
                        }
                    }
                }
                // An empty row always ends the list, and it is selected when the entry has no
                // group.
                TreeIter lastFolderStore = this.folderStore.AppendValues(string.Empty);

                if (connection.Group == string.Empty)
                {
                    this.cbFolderList.SetActiveIter(lastFolderStore);
                }
            }
            else
            {
                this.cbFolderList.SetActiveIter(this.folderStore.AppendValues(selectedGroup));
                this.cbFolderList.Sensitive = false;
            }                                    
        }

        private void FillDisplayMode()
        {
            // MultiPresetTab and FullScreen are always offered. External is appended only when
            // none of the data entry's connection types reports SupportExternal.
            List<ConnectionDisplayMode> value = new List<ConnectionDisplayMode>(new []{ ConnectionDisplayMode.MultiPresetTab, ConnectionDisplayMode.FullScreen});
             
            bool bexternal = false;
            foreach (DataEntryConnectionTypeInfo info in this.Connection.DataEntry.ConnectionTypeInfos)
            {
                if (DataEntryConnectionTypeManager.Find(info.DataEntryConnectionType, info.SubConnectionType).SupportExternal)
                {
                    bexternal = true;
                    break;
                }
            }

            if(!bexternal)
            {
                value.Add(ConnectionDisplayMode.External);
            }


            // The row equal to the entry's current display mode becomes the active one.
            this.cbDisplayMode.PopulateLocalized(v => v == this.Connection.DisplayMode, value.ToArray());
        }

        private void OnBrowseFolder(object sender, EventArgs args)
        {
        }
        private void OnDisplayModeChanged(object sender, EventArgs args)
        {
            if (!this.cbDisplayMode.GetActiveIter(out TreeIter iter))
            {
                return;
            }
            // The monitor choice is editable only for display modes other than Embedded.
            this.cbDisplayMonitor.Sensitive = (ConnectionDisplayMode)this.displayStore.GetValue(iter, COLUMN_ENUM) != ConnectionDisplayMode.Embedded;
        }
    }
}
