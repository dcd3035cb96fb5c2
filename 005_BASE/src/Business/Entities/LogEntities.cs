using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A message of the data source server's own log.</summary>
    [Serializable]
    public class LogMessageEntity
    {
        public DateTime CreationDate { get; set; }
        public int ID { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public string Username { get; set; }
    }

    /// <summary>A sign-in attempt on the data source.</summary>
    [Serializable]
    public class LoginAttemptEntity
    {
        public DateTime AttemptDate { get; set; }
        public string HostName { get; set; }
        public Guid ID { get; set; }
        public string IpAddress { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public string Username { get; set; }
    }

    /// <summary>Filter of a query of sign-in attempts.</summary>
    [Serializable]
    public class LoginAttemptFilterEntity
    {
        public DateTime? FromDate { get; set; }
        public bool? Success { get; set; }
        public DateTime? ToDate { get; set; }
        public string Username { get; set; }
    }

    /// <summary>Filter of a query of log lines.</summary>
    [Serializable]
    public class LogFilterEntity
    {
        public Guid? ConnectionID { get; set; }
        public DateTime? FromDate { get; set; }
        public int MaxRecords { get; set; }
        public DateTime? ToDate { get; set; }
        public string Username { get; set; }
    }

    /// <summary>When an entry was last opened, and by whom.</summary>
    [Serializable]
    public class ConnectionLastUsageEntity
    {
        public Guid ConnectionID { get; set; }
        public string ConnectionName { get; set; }
        public string GroupName { get; set; }
        public DateTime? LastUsageDate { get; set; }
        public string Username { get; set; }
    }

    /// <summary>A recorded part of a session.</summary>
    [Serializable]
    public class SessionRecordingEpisodeEntity
    {
        public Guid ConnectionID { get; set; }
        public DateTime? EndDateTime { get; set; }
        public Guid ID { get; set; }
        public Guid? RecordingID { get; set; }
        public DateTime StartDateTime { get; set; }
        public string Username { get; set; }
    }
}
