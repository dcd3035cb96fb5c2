using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
    public partial class ConnectionGeneralSettingsView
    {
        // The display modes a session can be opened in: embedded (tab), external, full screen or undocked window;
        // embedded and external only where the session type supports them. The entry's own mode stays listed.
        private void FillDisplayMode()
        {
            // Modes never offered here, unless the entry already uses one of them (see the filter
            // at the end).
            var hidden = new List<ConnectionDisplayMode>
            {
                ConnectionDisplayMode.Workarea,
                ConnectionDisplayMode.SpanMonitor,
                ConnectionDisplayMode.MultiPresetTab,
                ConnectionDisplayMode.None,
                ConnectionDisplayMode.Connecting,
                ConnectionDisplayMode.Disconnected,
            };

            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(Connection);
            // When no descriptor is found, Embedded and External both stay listed.
            if (descriptor != null && !descriptor.SupportEmbedded)
            {
                hidden.Add(ConnectionDisplayMode.Embedded);
            }

            if (descriptor != null && !descriptor.SupportExternal)
            {
                hidden.Add(ConnectionDisplayMode.External);
            }

            // The entry's current mode is taken out of the hidden set, so the combo can still show
            // and keep it even when the type does not support it.
            EnumHelper.PopulateLocalized<ConnectionDisplayMode>(cbDisplayMode, value => value == Connection.DisplayMode,
                hidden.Where(mode => mode != Connection.DisplayMode).ToArray());
        }
    }
}
