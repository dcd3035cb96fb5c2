/*
 * Shows the SSH shell settings of one entry as a notebook of tabs, each built from the same entry
 * and each writing its own part back into it. The page's Save asks the tabs in order and stops at
 * the first one that refuses its values.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    /// <summary>The SSH shell page of the entry settings window: its general, gateway and proxy tabs.</summary>
    [EditorForTypeDescriptor(typeof(NativeSshShellConnectionTypeDescriptor))]
    public class SshShellConnectionSettingsView : Notebook, ISettingPage
    {
        private readonly Connection connection;
        private readonly BaseSshShellConnectionSettingsView[] tabs;

        public SshShellConnectionSettingsView(Connection connection)
        {
            this.connection = connection;
            tabs = new BaseSshShellConnectionSettingsView[]
            {
                new SshShellConnectionSettingsGeneralView(connection),
                new SshShellConnectionSettingsGatewayView(connection),
                new SshShellConnectionSettingsProxyView(connection),
            };
            // Titles are matched to tabs by index, so this array must keep the same order and
            // length as tabs.
            string[] titles = { UIResources.gbGeneral, UIResources.gbGateway, "Proxy" };
            for (int i = 0; i < tabs.Length; i++)
            {
                AppendPage(tabs[i], new Label(titles[i]));
            }

            ShowAll();
        }

        public bool Save()
        {
            // A tab that saved before a failing one has already written into the entry, and
            // nothing here undoes that.
            foreach (BaseSshShellConnectionSettingsView tab in tabs)
            {
                if (!tab.Save(connection))
                    return false;
            }

            return true;
        }
    }
}
