/*
 * Edits a connection's wake-on-LAN broadcast address and port. The port lives in a field rather
 * than a widget; the button only displays it, showing the number when it differs from the default
 * of 7. The port generator and the port selection window both update that field. Save writes the
 * address text and the field back to the connection and always returns true.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionWakeOnLanSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Port 7 counts as the default: the button shows a label instead of the number for it.
        /// </summary>
        private const int DEFAULT_PORT = 7;

#pragma warning disable 649
        [Builder.Object] private readonly Entry txtLanBroadcastIp;
        [Builder.Object] private readonly Button butPort;
#pragma warning restore 649

        private readonly Connection connection;
        private int port;

        public ConnectionWakeOnLanSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionWakeOnLanSettingsView"))
        {

        }

        private ConnectionWakeOnLanSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {

            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            LoadSettings();
        }

        public bool Save()
        {
            connection.WakeOnLANBroadcastIPAddress = txtLanBroadcastIp.Text;
            connection.WakeOnLANPort = port;
            return true;
        }

        private void LoadSettings()
        {
            txtLanBroadcastIp.Text = connection.WakeOnLANBroadcastIPAddress;
            port = connection.WakeOnLANPort;
            // For port 7 the button keeps its label from the builder; any other port replaces it
            // with the number.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = port.ToString();
            }
        }
      
        private void OnPortGenerator(object sender, System.EventArgs args)
        {
            // The current port is passed in as the only entry of an array; a -1 result keeps the
            // current port, so a failed generation changes nothing.
            var genPort = UIService.GeneratePort(new[] { port });
            port = genPort == -1 ? port : genPort;
            // When the generated port is 7, the default label comes from a localization lookup
            // keyed by the button's widget name.
            butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        private void OnSelectPort(object sender, System.EventArgs args)
        {
            // Apply takes the chosen port, Accept resets to the default, and any other response
            // leaves the port unchanged; the window is destroyed afterwards in every case.
            PortSelectionWindow portSelection = new PortSelectionWindow(DEFAULT_PORT, port);

            var response = portSelection.Run();

            if (response == (int)ResponseType.Apply)
            {
                port = portSelection.Port;
                butPort.Label = port == DEFAULT_PORT ? UIResources.lblDefault : portSelection.Port.ToString();
            }
            else if (response == (int)ResponseType.Accept)
            {
                port = portSelection.DefaultPort;
                butPort.Label = UIResources.lblDefault;
            }

            portSelection.Destroy();
        }
    }
}
