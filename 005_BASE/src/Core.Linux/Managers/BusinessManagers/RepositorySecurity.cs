using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The lock state of a vault protected by a master password, for this session.</summary>
    public class RepositorySecurity
    {
        public RepositorySecurity(Guid id, bool locked, byte[] lastConfirmedPasswordHash)
        {
            ID = id;
            Locked = locked;
            LastConfirmedPasswordHash = lastConfirmedPasswordHash ?? new byte[0];
        }

        /// <summary>Ask for the master password again even when the vault was unlocked.</summary>
        public bool ForcePrompt { get; set; }

        public Guid ID { get; }

        /// <summary>The hash of the master password last given for the vault.</summary>
        public byte[] LastConfirmedPasswordHash { get; set; }

        public bool Locked { get; set; }
    }
}
