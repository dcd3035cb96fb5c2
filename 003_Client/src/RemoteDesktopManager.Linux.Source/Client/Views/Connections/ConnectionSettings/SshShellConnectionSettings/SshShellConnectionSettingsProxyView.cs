/*
 * Edits the proxy settings of a connection's terminal in a GTK form: the proxy mode, a linked
 * proxy connection, and a custom proxy's type, host, port, credentials and DNS lookup type.
 * LoadSettings fills three combo boxes with localized enum values and fills the linked-proxy list
 * from the RDPProxy connections in ConnectionService, sorted by display text. Save reads the
 * active rows of the proxy mode, proxy type and DNS combo boxes in that order and returns false at
 * the first one without a selection, after the earlier values are already stored. Two helpers show
 * a widget only in the proxy-server mode or only in the jump-server mode.
 */
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsProxyView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// The default proxy port is 0, so a port of 0 shows the translated button text, and the
        /// port window resets to 0.
        /// </summary>
        private const int DEFAULT_PORT = 0;
        /// <summary>
        /// Column of each ListStore that holds the typed value read back by the getters and Save.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;
#pragma warning disable 649, 169
        [Builder.Object]
        private readonly ComboBox cbProxyMode;
        [Builder.Object]
        private readonly ListStore proxyModeStore;
        [Builder.Object]
        private readonly ComboBox cbProxy;
        [Builder.Object]
        private readonly ListStore proxyStore;
        [Builder.Object]
        private readonly ComboBox cbProxyType;
        [Builder.Object]
        private readonly ListStore proxyTypeStore;
        [Builder.Object] 
        private readonly SizeGroup sgLink;
        [Builder.Object] 
        private readonly SizeGroup sgCustom;
        [Builder.Object]
        private readonly Entry txtHost;
        [Builder.Object]
        private readonly Button butPort;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtPassword;
        [Builder.Object]
        private readonly Button butShowPassword;
        [Builder.Object]
        private readonly Button butPasswordGen;
        [Builder.Object]
        private readonly Image imgShowPassword;
        [Builder.Object]
        private readonly CheckButton ckbAlwaysAskPassword;
        [Builder.Object]
        private readonly ComboBox cbDNSName;
        [Builder.Object]
        private readonly ListStore dnsNameStore;
        private int port;

        private ProxyMode CurrentProxyMode
        {
            get
            {
                // With no active row, the mode counts as None.
                if (!cbProxyMode.GetActiveIter(out var value))
                {
                    return ProxyMode.None;
                }

                return (ProxyMode)proxyModeStore.GetValue(value, COMBOBOX_INDEX_VALUE);
            }
        }

        /// <summary>
        /// Gives the ID text of the selected proxy connection. With no selection it gives an empty
        /// string, so Save clears the linked proxy.
        /// </summary>
        private string CurrentSelectedProxy
        {
            get
            {
                if (!cbProxy.GetActiveIter(out var value))
                {
                    return string.Empty;
                }

                Connection connection = (Connection)proxyStore.GetValue(value, COMBOBOX_INDEX_VALUE);
                return connection.ID.ToString();
            }
        }

        public SshShellConnectionSettingsProxyView(Connection connection)
            : this(connection,
                BuilderHelper.CreateBuilder(
                    "Views.Connections.ConnectionSettings.SshShellConnectionSettings.SshShellConnectionSettingsProxyView"))
        {
        }

        private SshShellConnectionSettingsProxyView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            this.Translate();
            LoadSettings(connection);
        }

        public override bool Save(Connection connection)
        {
            //proxy mode
            if (!cbProxyMode.GetActiveIter(out var value))
            {
                // With no mode selected, nothing is written to the terminal.
                return false;
            }
            connection.Terminal.ProxyMode = (ProxyMode)proxyModeStore.GetValue(value, COMBOBOX_INDEX_VALUE);
            // The linked proxy ID is stored whatever the mode is.
            connection.Terminal.LinkedProxyID = CurrentSelectedProxy;
            //proxy type
            if (!cbProxyType.GetActiveIter(out var value2))
            {
                // At this point the mode and the linked proxy are already stored.
                return false;
            }

            connection.Terminal.ProxyType = (TelnetTerminalProxyType)proxyTypeStore.GetValue(value2, COMBOBOX_INDEX_VALUE);
            connection.Terminal.ProxyHost = txtHost.Text;
            connection.Terminal.ProxyHostPort = port;
            connection.Terminal.ProxyUsername = txtUsername.Text;
            connection.Terminal.ProxyPassword = txtPassword.Text;
            connection.Terminal.ProxyPromptForPassword = ckbAlwaysAskPassword.Active;
            // At this point the custom host, port and credentials are already stored.
            if (!cbDNSName.GetActiveIter(out var value3))
            {
                return false;
            }
            connection.Terminal.ProxyDnsLookupType = (TelnetTerminalDnsLookupType)dnsNameStore.GetValue(value3, COMBOBOX_INDEX_VALUE);
            return true;
        }

        private void LoadSettings(Connection connection)
        {
            //proxy mode
            cbProxyMode.PopulateLocalized<ProxyMode>((value) => value == connection.Terminal.ProxyMode, null);
            //proxy
            List<Connection> proxies = new List<Connection>();

            // Only connections of type RDPProxy are offered as linked proxies.
            ConnectionService.Connections.Where(value => value.ConnectionType == ConnectionType.RDPProxy).ForEach((credential) => { proxies.Add(credential); });

            // The sort is ordinal, so capital letters come first: "Zeta" sorts before "alpha".
            proxies.Sort((a, b) => String.Compare(a.ToString(), b.ToString(), StringComparison.Ordinal));
            proxies.ForEach((value) =>
            {
                // Each row holds the display text in column 0 and the Connection in column 1. The
                // row whose ID text equals LinkedProxyID becomes active; if none matches, no row
                // is active.
                var iter = proxyStore.AppendValues(value.ToString(), value);
                if (value.ID.ToString() == connection.Terminal.LinkedProxyID)
                {
                    cbProxy.SetActiveIter(iter);
                }

            });
            //proxy type

            cbProxyType.PopulateLocalized(value => value == connection.Terminal.ProxyType, new[] { TelnetTerminalProxyType.Custom, TelnetTerminalProxyType.HTTP_CONNECT, TelnetTerminalProxyType.Socks4a });
            // A stored type outside Custom, HTTP_CONNECT and Socks4a leaves no row active. Falling
            // back to the first row lets Save pass its proxy-type check.
            if (cbProxyType.Active < 0)
            {
                cbProxyType.Active = 0;
            }
            //others
            txtHost.Text = connection.Terminal.ProxyHost;
            port = connection.Terminal.ProxyHostPort;
            // At the default port 0 the button keeps its existing text.
            if (port != DEFAULT_PORT)
            {
                butPort.Label = connection.Terminal.ProxyHostPort.ToString();
            }
            txtUsername.Text = connection.Terminal.ProxyUsername;
            txtPassword.Text = connection.Terminal.ProxyPassword;
            ckbAlwaysAskPassword.Active = connection.Terminal.ProxyPromptForPassword;
            //dns name
            cbDNSName.PopulateLocalized<TelnetTerminalDnsLookupType>(value => value == connection.Terminal.ProxyDnsLookupType, null);
        }

        private void OnProxyBrowse(object sender, EventArgs args)
        {
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port; a result of 0 shows the translated default
            // text.
            int num = UIManager.GeneratePort(port);
            port = ((num == -1) ? port : num);
            butPort.Label = ((port == DEFAULT_PORT) ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString());
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // Apply takes the chosen port, Accept resets it to 0 with the default label, and other
            // responses change nothing. The window is destroyed in every case.
            PortSelectionWindow portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            var lpButTextEmpty = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
            int num = portSelectionWindow.Run();
            if (num == (int) ResponseType.Apply)
            {
                port = portSelectionWindow.Port;
                butPort.Label = ((port == DEFAULT_PORT) ? lpButTextEmpty : portSelectionWindow.Port.ToString());
            }
            else if (num == (int) ResponseType.Accept)
            {
                port = portSelectionWindow.DefaultPort;
                butPort.Label = lpButTextEmpty;
            }

            portSelectionWindow.Destroy();
        }

        private void OnShowPassword(object sender, EventArgs args)
        {
            // Masked text gets the RibbonViewSmall icon; revealed text gets RibbonLockSmall.
            if (txtPassword.Visibility)
            {
                imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
                txtPassword.Visibility = false;
                return;
            }

            imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
            txtPassword.Visibility = true;
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            string text = UIManager.ShowPasswordGenerator();
            // An empty generator result keeps the existing password.
            txtPassword.Text = (!string.IsNullOrEmpty(text) ? text : txtPassword.Text);
        }

        private void OnAlwaysAskPasswordToggle(object sender, EventArgs args)
        {
            // Checking always-ask disables the password entry, the generator button and the reveal
            // button together.
            txtPassword.Sensitive = butPasswordGen.Sensitive = butShowPassword.Sensitive = !ckbAlwaysAskPassword.Active;
        }

        private void UpdateProxyServerVisibility(Widget widget)
        {
            // Shows the widget only while the active mode is ProxyServer. With no mode selected it
            // counts as None, so the widget is hidden.
            widget.Visible = CurrentProxyMode == ProxyMode.ProxyServer;
        }

        private void UpdateJumpServerVisibility(Widget widget)
        {
            // Shows the widget only while the active mode is JumpServer, and hides it in every
            // other mode.
            widget.Visible = CurrentProxyMode == ProxyMode.JumpServer;
        }
    }
}
