using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// A session opened from inside another session (the jump host): it lives as long as the host session and is
    /// closed with it.
    /// </summary>
    public class JumpedConnectionResult : ConnectionResult
    {
        public JumpedConnectionResult(Guid id, ConnectionType connectionType, Connection connection, OpenConnectionMode mode, ConnectionResult hostResult)
            : base(id, connectionType, connection, mode)
        {
            this.HostResult = hostResult;
            if (hostResult != null)
            {
                hostResult.Closed += (sender, args) => this.Close();
            }
        }

        /// <summary>The session of the jump host.</summary>
        public ConnectionResult HostResult { get; }

        public override bool IsClosed => base.IsClosed || (this.HostResult != null && this.HostResult.IsClosed);
    }
}
