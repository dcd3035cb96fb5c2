using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>Outcome of a sign-in to the online service.</summary>
    public enum RDMOLoginResult
    {
        Failed = 0,
        Success = 1,
        Authorized = 2,
        Canceled = 3,
        InvalidCredentials = 4,
    }

    /// <summary>Product of the online account's subscription, as the service sends it.</summary>
    public enum SubscriptionProductType
    {
        Unknown = 0,
        Free = 1,
        Basic = 2,
        Professional = 3,
        Enterprise = 4,
    }

    /// <summary>Answer of the online service to a backup.</summary>
    [Serializable]
    public class RDMOSaveBackupResult
    {
        public bool Success { get; set; }

        public int HistoryId { get; set; }

        public string Message { get; set; }
    }

    /// <summary>One backup kept by the online service.</summary>
    [Serializable]
    public class RDMOBackupHistory
    {
        public int Id { get; set; }

        public string DataSourceName { get; set; }

        public DateTime Date { get; set; }

        public int EntryCount { get; set; }

        public int ItemCount { get; set; }

        public bool ManualBackup { get; set; }

        public override string ToString() => string.Format("{0:g} ({1})", Date.ToLocalTime(), EntryCount);
    }
}
