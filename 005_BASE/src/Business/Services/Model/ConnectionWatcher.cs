using System;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An opened session followed by the opened-sessions list: the session, the VPN opened for it and the ticket
    /// number of its log entry. <see cref="Closed"/> is raised once, when the session or its process ends.
    /// </summary>
    public class ConnectionWatcher
    {
        private bool closedRaised;

        public ConnectionWatcher(ConnectionResult connectionResult, VpnResult vpnResult, string ticketNumber)
        {
            this.ConnectionResult = connectionResult ?? throw new ArgumentNullException(nameof(connectionResult));
            this.VpnResult = vpnResult;
            this.TicketNumber = ticketNumber ?? string.Empty;

            this.ConnectionResult.Closed += (sender, args) => this.RaiseClosed();
            var process = this.ConnectionResult.Process;
            if (process != null)
            {
                try
                {
                    process.EnableRaisingEvents = true;
                    process.Exited += (sender, args) => this.RaiseClosed();
                }
                catch (InvalidOperationException)
                {
                    // The process is not running any more: IsClosed tells it.
                }
            }
        }

        public event EventHandler Closed;

        public ConnectionResult ConnectionResult { get; }

        public VpnResult VpnResult { get; }

        public string TicketNumber { get; }

        /// <summary>The data source current when the session opened, whose log holds its opening.</summary>
        public string DataSourceID { get; } = Kernel.DataSourceService.DataSourceID;

        public Guid ConnectionID => this.ConnectionResult.Connection?.ID ?? Guid.Empty;

        public ConnectionType ConnectionType => this.ConnectionResult.ConnectionType;

        public bool IsClosed => this.ConnectionResult.IsClosed;

        public void Close()
        {
            this.ConnectionResult.Close();
            this.RaiseClosed();
        }

        private void RaiseClosed()
        {
            lock (this)
            {
                if (this.closedRaised)
                {
                    return;
                }

                this.closedRaised = true;
            }

            this.Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
