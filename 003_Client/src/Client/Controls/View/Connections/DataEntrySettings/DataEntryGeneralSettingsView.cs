/*
 * Edits the general settings of a data entry connection: its name, parent group, display mode and
 * display monitor. The constructor fills the name, the image and the three combos. Save copies
 * them back onto the Connection and returns false when the name is empty or any combo lacks an
 * active row. LoadGroups builds the group list from the current connection cache, and
 * FillDisplayMode picks the offered display modes from the entry's connection types.
 * OnDisplayModeChanged disables the monitor choice while full screen is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Views.Connections.DataEntrySettings
{
    public class DataEntryGeneralSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Column indices in the list stores. Column 0 holds the shown text, and column 1 holds the
        /// enum value read back in Save and OnDisplayModeChanged.
        /// </summary>
        private const int COLUMN_TEXT = 0;

        private const int COLUMN_ENUM = 1;
        
        [Builder.Object]
        private readonly ComboBox cbFolderList = null;
        [Builder.Object]
        private readonly ComboBox cbDisplayMode = null;
        [Builder.Object]
        private readonly ComboBox cbDisplayMonitor = null;
        
        [Builder.Object]
        private readonly ListStore folderStore = null;
        [Builder.Object]
        private readonly ListStore displayStore = null;
        [Builder.Object]
        private readonly ListStore monitorStore = null;

        [Builder.Object]
        private readonly Entry txtName = null;
        [Builder.Object]
        private readonly Image imgConnectionImage = null;

        private Connection Connection { get; }

        public DataEntryGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView"), selectedGroup)
        {
        }

        private DataEntryGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            Connection = connection;

            imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            txtName.Text = connection.Name;
            
            LoadGroups(connection, selectedGroup);
            FillDisplayMode();
            EnumHelper.PopulateLocalized<DisplayMonitor>(cbDisplayMonitor, value => value == Connection.DisplayMonitor, null);
        }

        public bool Save()
        {
            // Set before any check, so it stays true even when Save returns false.
            Connection.Encrypt = true;

            if (string.IsNullOrEmpty(txtName.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheDataEntryNameIsRequired);
                return false;
            }
            
            // The name is assigned before the combo checks, so a later false return leaves the new
            // name on the connection.
            Connection.Name = txtName.Text;

            if (!cbDisplayMode.GetActiveIter(out var iterDisplayMode))
            {
                return false;
            }
            
            Connection.DisplayMode = (ConnectionDisplayMode)displayStore.GetValue(iterDisplayMode, COLUMN_ENUM);

            if (!cbDisplayMonitor.GetActiveIter(out var iterDisplayMonitor))
            {
                return false;
            }
            
            Connection.DisplayMonitor = (DisplayMonitor)monitorStore.GetValue(iterDisplayMonitor, COLUMN_ENUM);

            if (!cbFolderList.GetActiveIter(out var iterGroup))
            {
                return false;
            }
            
            // Column 0 of the folder model holds the group path. The blank row appended in
            // LoadGroups yields an empty string, meaning no group.
            string selectedgroup = cbFolderList.Model.GetValue(iterGroup, COLUMN_TEXT) as string;
            Connection.Group = selectedgroup == string.Empty ? string.Empty : selectedgroup;
            return true;
        }
        
        private void LoadGroups(Connection connection, string selectedGroup)
        {
            // Shows the full list when no group was preselected or the entry already has a name.
            // Otherwise a new unnamed entry is locked to selectedGroup.
            if (selectedGroup == null || connection.Name != string.Empty)
            {
                // Reads from the private cache while that manager is current, and from the shared
                // cache otherwise.
                var connections = (PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache);
                
                var groups = connections.Where(conn => conn.GroupDetails.AllowAddEntryInGroup).ToList();

                foreach (string group in groups.Select(conn => conn.Group).Distinct().ToArray())
                {
                    // Skips any group path that ends with the entry's name, for example
                    // 'Cards\Bank' when the name is 'Bank'.
                    if (connection.Name != string.Empty && group.EndsWith(connection.Name))
                    {
                        continue;
                    }

                    var iter = folderStore.AppendValues(group);
                    
                    // When choosing the active row, selectedGroup wins over the connection's
                    // current group.
                    if (group == (selectedGroup ?? connection.Group))
                    {
                        cbFolderList.SetActiveIter(iter);
                    }
                }
                
                // The blank row always goes last and is made active when the connection has no
                // group.
                var none = folderStore.AppendValues(string.Empty);

                if (connection.Group == string.Empty)
                {
                    cbFolderList.SetActiveIter(none);
                }
            }
            else
            {
                cbFolderList.SetActiveIter(folderStore.AppendValues(selectedGroup));
                cbFolderList.Sensitive = false;
            }
        }
        
        private void FillDisplayMode()
        {
            // Connecting and Disconnected are never offered. External joins them unless a
            // connection type supports it.
            var hidden = new List<ConnectionDisplayMode>
            {
                ConnectionDisplayMode.Connecting, 
                ConnectionDisplayMode.Disconnected
            };
            
            var external = false;

            foreach (var type in Connection.DataEntry.ConnectionTypeInfos)
            {
                // One supporting type is enough, hence the break.
                if (Daldevel.RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.Find(type.DataEntryConnectionType, type.SubConnectionType).SupportExternal)
                {
                    external = true;
                    break;
                }
            }
            
            if (!external)
            {
                hidden.Add(ConnectionDisplayMode.External);
            }

            EnumHelper.PopulateLocalized<ConnectionDisplayMode>(cbDisplayMode, value => value == Connection.DisplayMode, hidden.ToArray());
        }

        private void OnBrowseFolder(object sender, EventArgs args)
        {
        }
        
        private void OnDisplayModeChanged(object sender, EventArgs args)
        {
            if (!this.cbDisplayMode.GetActiveIter(out var iter))
            {
                return;
            }

            // The monitor choice is disabled for full screen and enabled for every other mode.
            this.cbDisplayMonitor.Sensitive = (ConnectionDisplayMode)this.displayStore.GetValue(iter, COLUMN_ENUM) != ConnectionDisplayMode.FullScreen;
        }
    }
}
