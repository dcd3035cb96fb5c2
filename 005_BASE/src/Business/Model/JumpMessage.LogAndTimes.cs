using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    public partial class JumpMessage
    {
        /// <summary>The log line carried by a <see cref="JumpMessageType.LogInfo"/> message.</summary>
        public JumpMessageLogInformation LogInfo { get; set; }

        /// <summary>The jump command the message belongs to.</summary>
        public Guid JumpID { get; set; }

        /// <summary>When the jump command was made, on the jump host's clock (UTC).</summary>
        public DateTime LocalDateTimeUtc { get; set; }

        /// <summary>When the message was sent, on this computer's clock (UTC).</summary>
        public DateTime ServerUtcDateTime { get; set; }
    }
}
