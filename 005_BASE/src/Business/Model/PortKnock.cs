using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    // One knock of a port knocking sequence sent before connecting (or after disconnecting).
    [Serializable]
    public class PortKnock
    {
        public PortKnockProtocolType ProtocolType { get; set; }

        public int Port { get; set; }

        // Position in the sequence.
        public int SortPriority { get; set; }

        public override string ToString()
        {
            return this.ProtocolType + ":" + this.Port;
        }
    }
}
