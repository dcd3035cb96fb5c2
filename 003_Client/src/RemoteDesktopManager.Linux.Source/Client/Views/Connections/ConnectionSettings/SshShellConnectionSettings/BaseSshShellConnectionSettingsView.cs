using System;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>
    /// A tab of the SSH shell entry settings (general, gateway, proxy, private key): a grid loaded from a layout
    /// that writes its part of the settings into the entry.
    /// </summary>
    public abstract class BaseSshShellConnectionSettingsView : Grid
    {
        protected BaseSshShellConnectionSettingsView(IntPtr raw)
            : base(raw)
        {
        }

        /// <summary>Writes the tab's values into the entry; false when a value is invalid.</summary>
        public abstract bool Save(Connection connection);
    }
}
