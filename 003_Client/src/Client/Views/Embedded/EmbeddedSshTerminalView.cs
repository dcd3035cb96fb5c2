/*
 * Wraps an SshTerminal as an embedded tab view. Setup lets the SSH connector fill the terminal's
 * settings from the entry, and Connect starts it. The terminal's Disconnected event decides
 * whether the tab closes or only the session ends. The special commands add Copy and Paste for the
 * terminal.
 */
using System;
using Client.Interfaces;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Embedded
{
    // An SSH session in a tab: OpenSSH in a terminal (see SshTerminal).
    public class EmbeddedSshTerminalView : BaseEmbeddedView, IDaldevelTerminalView
    {
        public EmbeddedSshTerminalView(EmbeddedConnectionResult result) : base(result)
        {
            this.Terminal = new SshTerminal();
            this.Terminal.Disconnected += (sender, args) => this.OnDisconnected();
            this.Add(this.Terminal);
        }

        public SshTerminal Terminal { get; }

        public override bool Connected => this.Terminal.IsConnected;

        public override bool Setup(Connection connection, OpenConnectionMode mode)
        {
            EmbeddedSshTerminalConnector.SetTerminal(this.Terminal, connection);
            // Setup fails when the connector leaves no host on the terminal.
            return !string.IsNullOrEmpty(this.Terminal.Host);
        }

        public override bool Connect()
        {
            try
            {
                this.Terminal.Connect();
                this.ShowAll();
                return true;
            }
            catch (Exception ex)
            {
                // A failure to start is logged and shown inside the tab, and false tells the
                // caller the session did not open.
                LogManager.LogError(ex);
                this.ShowEmbeddedError(ex.Message);
                return false;
            }
        }

        public override void Disconnect()
        {
            base.Disconnect();
            this.Terminal.Disconnect();
        }

        public override void FocusContent()
        {
            this.Terminal.Terminal.GrabFocus();
        }

        public override MenuItem[] GetSpecialCommands()
        {
            // New menu items are built on each call, each bound to this view's terminal.
            var copy = new MenuItem("Copy") { Name = "mnuCopy" };
            copy.Activated += (sender, args) => this.Terminal.Copy();
            var paste = new MenuItem("Paste") { Name = "mnuPaste" };
            paste.Activated += (sender, args) => this.Terminal.Paste();
            return new[] { copy, paste };
        }

        // ssh ended: the tab closes as by its close button when the preferences say so (unless it is closing already),
        // otherwise only the session ends and the tab keeps what ssh wrote.
        private void OnDisconnected()
        {
            // With a null ConnectionResult, IsClosed == false is false, so the else branch runs,
            // where ?. then does nothing.
            if (OptionManager.Options.AutoCloseTabOnDisconnect && this.ConnectionResult?.IsClosed == false)
                ActionManager.CloseConnection(this.Connection);
            else
                this.ConnectionResult?.Disconnect();
        }
    }
}
