using System;

namespace Daldevel.RemoteDesktopManager.Business.Models.DPS
{
    /// <summary>
    /// A node of the credential tree of a vault on the server: an entry or folder (type, sub type and, for credential,
    /// folder and data entries, the kind's own sub type in MasterSubType) with its children.
    /// </summary>
    public class EntrySummary
    {
        public EntrySummary[] Children { get; set; } = new EntrySummary[0];

        public string ConnectionSubType { get; set; } = string.Empty;

        public ConnectionType ConnectionType { get; set; }

        public Guid Id { get; set; }

        public string MasterSubType { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public override string ToString()
        {
            return this.Name;
        }
    }
}
