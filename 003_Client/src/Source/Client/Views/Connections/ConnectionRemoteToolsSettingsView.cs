/*
 * Builds a GTK settings page for a connection's remote-command options: access mode, server host,
 * port and proxy connection. The constructor loads the widget tree from a builder definition and
 * connects handlers. LoadSettings then copies the connection's RemoteCommand values into the
 * widgets and the private port field, and Save writes them back. Changing the access mode shows
 * the custom-server page or the proxy page of the stack. The mode, server-name and proxy handlers
 * keep the test button's sensitivity in step with what is visible. A stored port of 0 and
 * DEFAULT_PORT in the view both mean the default port, and the code converts between them in each
 * direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Connections
{
    public class ConnectionRemoteToolsSettingsView : Grid, ISettingPage
    {
        #region Private Members

        /// <summary>
        /// The default port is stored as 0 in RemoteCommand.Port and shown as a "default" label
        /// rather than a number; for example, a stored 0 loads as 8999 and saves back as 0.
        /// </summary>
        private const int DEFAULT_PORT = 8999;

        [Builder.Object] private readonly ComboBox cbAccessMode;
        [Builder.Object] private readonly ListStore storeAccessMode;

        [Builder.Object] private readonly Label lblNotSupported;

        [Builder.Object] private readonly Frame frame;
        [Builder.Object] private readonly Gtk.Stack stack;

        [Builder.Object] private readonly Button butTestConnection;
        [Builder.Object] private readonly Entry txtServerName;
        [Builder.Object] private readonly Button butPort;

        [Builder.Object] private readonly ComboBox cbProxy;
        [Builder.Object] private readonly ListStore storeProxy;

        private readonly Connection connection;

        /// <summary>
        /// Holds DEFAULT_PORT rather than 0 while the default applies, so it can be handed straight
        /// to the port window and the port generator.
        /// </summary>
        private int port = DEFAULT_PORT;

        #endregion

        #region Constructors

        public ConnectionRemoteToolsSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionRemoteToolsSettingsView"))
        {
        }

        private ConnectionRemoteToolsSettingsView(Connection connection, Builder builder) : base(
            builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Must run after Autoconnect, because the widget fields it fills are bound there.
            this.LoadSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only Wayk connections qualify, sorted by their display text. The list is re-queried on
        /// every access, so LoadSettings and OnProxyBrowse each see the current ConnectionService
        /// contents.
        /// </summary>
        private Connection[] AvailableProxyConnections => ConnectionService.Connections.Where(c => c.ConnectionType == ConnectionType.Wayk).OrderBy(d => d.ToString()).ToArray();

        private Connection SelectedProxyConnection
        {
            get
            {
                // With no active row the result is null, which Save turns into a null
                // ProxyConnectionID.
                if (!this.cbProxy.GetActiveIter(out var result))
                {
                    return null;
                }

                // Column 1 holds the Connection object and column 0 its display text, matching the
                // AppendValues call in LoadSettings.
                return this.storeProxy.GetValue(result, 1) as Connection;
            }
            set
            {
                // Activates the first row whose Connection has the same ID; returning true stops
                // the walk. If no row matches, the current selection is left as it is. Callers
                // pass a non-null value, because value.ID is read for each row.
                this.storeProxy.Foreach((model, path, iter) =>
                {
                    if (!(model.GetValue(iter, 1) is Connection conn) || conn.ID != value.ID)
                    {
                        return false;
                    }

                    this.cbProxy.SetActiveIter(iter);

                    return true;
                });
            }
        }

        #endregion

        #region ISettingPage implementation

        public bool Save()
        {
            // The mode is only written when a row is active; otherwise the stored mode is kept.
            if (this.cbAccessMode.GetActiveIter(out var iter))
            {
                this.connection.RemoteCommand.Mode = (RemoteCommandMode)this.storeAccessMode.GetValue(iter, 1);
            }

            this.connection.RemoteCommand.Host = this.txtServerName.Text;
            // A port of 8999 is saved as 0 (default), while 3389 is saved as 3389.
            this.connection.RemoteCommand.Port = this.port == DEFAULT_PORT ? 0 : this.port;
            // When no proxy is selected this stores null and clears any earlier proxy.
            this.connection.RemoteCommand.ProxyConnectionID = this.SelectedProxyConnection?.ID.ToString();

            return true;
        }

        #endregion

        #region Private Methods

        private void LoadSettings()
        {
            // The predicate marks the enum value equal to the stored mode.
            EnumHelper.PopulateLocalized<RemoteCommandMode>(this.cbAccessMode, value => value == this.connection.RemoteCommand.Mode);

            this.AvailableProxyConnections.ForEach(conn => this.storeProxy.AppendValues(conn.ToString(), conn));

            this.txtServerName.Text = this.connection.RemoteCommand.Host ?? string.Empty;
            // A stored port of 0 is treated as the default port.
            this.port = this.connection.RemoteCommand.Port == 0 ? DEFAULT_PORT : this.connection.RemoteCommand.Port;
            this.butPort.Label = this.port == DEFAULT_PORT ? UIResources.lblDefault : this.port.ToString();
            // Compares the stored ID string with each candidate's ID.ToString(). If the stored
            // connection is gone or is no longer a Wayk connection, nothing matches and the combo
            // stays unselected.
            var proxy = this.AvailableProxyConnections.FirstOrDefault(conn => conn.ID.ToString() == this.connection.RemoteCommand.ProxyConnectionID);
            if (proxy != null)
            {
                this.SelectedProxyConnection = proxy;
            }
        }

        private void SetTestConnectionButtonState()
        {
            // The button is enabled only on the custom page with a non-empty host, or on the proxy
            // page with a proxy chosen. Any other visible child leaves it insensitive.
            this.butTestConnection.Sensitive = (this.stack.VisibleChildName == "customProxy" && !string.IsNullOrEmpty(this.txtServerName.Text)) ||
                                               (this.stack.VisibleChildName == "proxy" && this.SelectedProxyConnection != null);
        }

        #endregion

        #region Event Handlers

        private void OnAccessModeChange(object sender, EventArgs args)
        {
            if (!this.cbAccessMode.GetActiveIter(out var iter))
            {
                return;
            }

            var mode = (RemoteCommandMode)this.storeAccessMode.GetValue(iter, 1);

            // The frame is shown only for CustomServer and DefaultServer, and the label only for
            // Disabled. Any other mode hides both.
            this.frame.Visible = mode == RemoteCommandMode.CustomServer || mode == RemoteCommandMode.DefaultServer;
            this.lblNotSupported.Visible = mode == RemoteCommandMode.Disabled;

            if (this.frame.Visible)
            {
                // CustomServer maps to the "customProxy" page and DefaultServer to the "proxy"
                // page, with no transition animation.
                this.stack.SetVisibleChildFull(mode == RemoteCommandMode.CustomServer ?  "customProxy" : "proxy", StackTransitionType.None);

                // Has to follow the page switch, because the button rule reads VisibleChildName.
                this.SetTestConnectionButtonState();
            }
        }

        private void OnServerNameChange(object sender, EventArgs args)
        {
            this.SetTestConnectionButtonState();
        }
        
        private void OnServerBrowse(object sender, EventArgs args)
        {
            string host = UIService.SelectHost();

            // A null host means nothing was chosen, and the current text is kept.
            if (host != null)
            {
                this.txtServerName.Text = host;
            }
        }

        private void OnSelectPort(object sender, EventArgs args)
        {
            // The window receives both the default port and the current port.
            var selectWnd = new Windows.PortSelectionWindow(DEFAULT_PORT, this.port);

            int response = selectWnd.Run();

            // Apply takes the chosen port and Accept resets to the default. Any other response
            // keeps the current port.
            if (response == (int)ResponseType.Apply)
            {
                this.port = selectWnd.Port;
                // Choosing 8999 explicitly still shows the default label.
                this.butPort.Label = this.port == DEFAULT_PORT ? UIResources.lblDefault : selectWnd.Port.ToString();
            }
            else if (response == (int)ResponseType.Accept)
            {
                this.port = selectWnd.DefaultPort;
                this.butPort.Label = UIResources.lblDefault;
            }

            selectWnd.Destroy();
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            int newPort = UIService.GeneratePort(new[] { this.port });
            // A result of -1 keeps the current port.
            this.port = newPort == -1 ? this.port : newPort;
            // For the default port, this label comes from a LocalizationManager translation keyed
            // by the button's widget name, not from UIResources.lblDefault.
            this.butPort.Label = this.port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(this.butPort.Name, LocalizationManager.UICulture) : this.port.ToString();
        }

        private void OnProxyChange(object sender, EventArgs args)
        {
            this.SetTestConnectionButtonState();
        }

        private void OnProxyBrowse(object sender, EventArgs args)
        {
            var selectWnd = new Windows.Select.SelectEntryWindow();

            try
            {
                selectWnd.LoadConnectionList(this.AvailableProxyConnections);

                // Cancelling or choosing nothing leaves the proxy unchanged; the finally block
                // still destroys the window.
                if (selectWnd.Run() != (int)ResponseType.Ok || selectWnd.SelectedConnection == null)
                {
                    return;
                }

                // The setter matches by ID, so a different Connection instance with the same ID
                // still selects the right row.
                this.SelectedProxyConnection = selectWnd.SelectedConnection;
            }
            finally
            {
                selectWnd.Destroy();
            }
        }

        private void OnTestConnection(object sender, EventArgs args)
        {
            if (!this.cbAccessMode.GetActiveIter(out var iter))
            {
                return;
            }

            // The mode is read from the combo, not from the saved settings, so unsaved edits are
            // the ones tested.
            var mode = (RemoteCommandMode)this.storeAccessMode.GetValue(iter, 1);

            // For DefaultServer and any other mode, the empty server and DEFAULT_PORT are passed
            // through unchanged.
            var server = string.Empty;
            var port = DEFAULT_PORT;

            switch (mode)
            {
                case RemoteCommandMode.CustomServer:
                    server = this.txtServerName.Text;
                    // Passes the port field, which is 8999 when the default is in effect.
                    port = this.port;
                    break;
                case RemoteCommandMode.DefaultServer:
                    break;
            }

            // The ping's exception is stored in ex rather than thrown from the callback, and is
            // checked after ShowWaitProgress returns.
            Exception ex = null;
            var info = new ClientApplicationInfo
            {
                Version = ApplicationService.Version,
                ApplicationPlatform = ApplicationService.Descriptor.ClientPlatform,
                ApplicationSource = ApplicationService.Descriptor.ClientApplication
            };

            var client = new ServerManagementClient(info, server, port);
            UIService.ShowWaitProgress("Contacting Daldevel Proxy...", () =>
            {
                try
                {
                    client.Ping();
                }
                catch (Exception e)
                {
                    ex = e;
                }
            });

            if (ex == null)
            {
                UIService.ShowMessage(MsgResources.ConnectionSuccessful);
            }
            else
            {
                // The failure text is the localized prefix, a newline, then the exception message.
                UIService.ShowErrorMessage($"{MsgResources.ConnectionFailed}{Environment.NewLine}{ex.Message}");
            }
        }

        #endregion
    }
}
