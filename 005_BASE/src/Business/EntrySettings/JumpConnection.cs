using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Jump host settings of an entry: <see cref="Connection.Jump"/>.
    /// </summary>
    public class JumpConnection : BaseEntrySettings
    {
        public JumpType JumpType { get; set; } = JumpType.Inheritance;

        /// <summary>ID of the jump host entry when <see cref="JumpType"/> is <see cref="JumpType.Device"/>.</summary>
        public string ConnectionID { get; set; } = string.Empty;
    }

    /// <summary>
    /// State of an entry being opened through a jump host: <see cref="Connection.JumpCommand"/>. Not stored.
    /// </summary>
    public class JumpCommandInfo
    {
        private Connection parentConnection;

        /// <summary>ID of the current jump (links the log entries of the jump host and of the entry).</summary>
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// The jump host the entry is opened through; null when not opened through a jump host.
        /// Setting it starts a new jump (new <see cref="ID"/> and time).
        /// </summary>
        public Connection ParentConnection
        {
            get => parentConnection;
            set
            {
                parentConnection = value;
                if (value != null)
                {
                    ID = Guid.NewGuid().ToString();
                    LocalDateTimeUtc = DateTime.UtcNow;
                }
            }
        }

        public string DataSourceID { get; set; }

        /// <summary>When the jump started (UTC).</summary>
        public DateTime LocalDateTimeUtc { get; set; }

        public bool IsJump => parentConnection != null;
    }
}
