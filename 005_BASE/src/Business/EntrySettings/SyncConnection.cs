namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Synchronizer settings of an entry: <see cref="Connection.Sync"/>.
    /// </summary>
    public class SyncConnection : BaseEntrySettings
    {
        public SyncConnectionType SyncType { get; set; }

        public string ConnectionSubType { get; set; }

        /// <summary>Synchronize when the data source is refreshed.</summary>
        public bool AutomaticSync { get; set; }

        /// <summary>Do not show the result of a synchronization.</summary>
        public bool IsSilent { get; set; }

        /// <summary>Folder where entries that no longer match the source are moved.</summary>
        public string EntryMismatchDestinationGroup { get; set; }
    }
}
