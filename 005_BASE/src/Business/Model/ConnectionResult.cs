using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    // An opened session: the entry, how it was opened and the external process running it (if any).
    public class ConnectionResult
    {
        public ConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode mode)
            : this(Guid.NewGuid(), connectionType, connection, mode, null)
        {
        }

        public ConnectionResult(ConnectionType connectionType, Connection connection, OpenConnectionMode mode, Process process)
            : this(Guid.NewGuid(), connectionType, connection, mode, process)
        {
        }

        public ConnectionResult(Guid id, ConnectionType connectionType, Connection connection, OpenConnectionMode mode)
            : this(id, connectionType, connection, mode, null)
        {
        }

        public ConnectionResult(Guid id, ConnectionType connectionType, Connection connection, OpenConnectionMode mode, Process process)
        {
            this.ID = id;
            this.ConnectionType = connectionType;
            this.Connection = connection;
            this.Mode = mode;
            this.Process = process;
            this.StartTime = DateTime.Now;
            this.ForceLocalhost = connection?.VPN?.ForceLocalhostWithDynamicPort ?? DefaultBoolean.Default;
        }

        public event EventHandler Connected;

        public event EventHandler Closed;

        public Guid ID { get; }

        public ConnectionType ConnectionType { get; }

        public Connection Connection { get; set; }

        public OpenConnectionMode Mode { get; set; }

        public Process Process { get; set; }

        public DateTime StartTime { get; }

        // Whether a session used as a VPN (tunnel) must be reached through localhost.
        public DefaultBoolean ForceLocalhost { get; set; }

        // Local port picked by a tunnel session opened with a dynamic port; 0 when none.
        public int VpnDynamicPort { get; set; }

        public virtual bool IsClosed
        {
            get
            {
                if (this.closed)
                {
                    return true;
                }

                try
                {
                    return this.Process != null && this.Process.HasExited;
                }
                catch (InvalidOperationException)
                {
                    // The process object is not bound to a started process any more.
                    return true;
                }
            }
        }

        private bool closed;

        // Called once the session is opened and registered.
        public virtual void AfterConnect()
        {
            this.Connected?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Disconnect()
        {
            this.Close();
        }

        // Ends the session: the external process is asked to close, then killed if it does not.
        public virtual void Close()
        {
            if (this.closed)
            {
                return;
            }

            this.closed = true;
            this.StopProcess();
            this.Closed?.Invoke(this, EventArgs.Empty);
        }

        protected void StopProcess()
        {
            var process = this.Process;
            if (process == null)
            {
                return;
            }

            try
            {
                if (process.HasExited || process.Id == Process.GetCurrentProcess().Id)
                {
                    return;
                }

                if (!process.CloseMainWindow() || !process.WaitForExit(3000))
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // Already gone.
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Not ours to stop (access denied) or already exiting.
            }
        }
    }
}
