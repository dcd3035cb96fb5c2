using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A log line (session opened or closed, VPN, macro, information) recorded while the data source was offline;
    /// kept in an encrypted file and written to the data source's log once it is back online.
    /// </summary>
    [Serializable]
    public class OfflineData
    {
        public OfflineData()
        {
        }

        public OfflineData(LogConnectionInfoType logType)
        {
            this.LogType = logType;
        }

        /// <summary>Seconds the session was active.</summary>
        public int? ActiveTime { get; set; }

        public LogConnectionClosedMode CloseMode { get; set; }

        public string ClosePrompt { get; set; }

        public string Comment { get; set; }

        /// <summary>The entry the line is about, looked up by <see cref="ConnectionID"/>.</summary>
        [XmlIgnore]
        public Connection Connection => string.IsNullOrEmpty(this.ConnectionID) ? null : Kernel.ConnectionService.FindConnection(this.ConnectionID);

        public string ConnectionID { get; set; }

        public string DataSourceID { get; set; }

        public DateTime? EndDateTime { get; set; }

        public DateTime? EndDateTimeUtc { get; set; }

        public bool? IsEmbedded { get; set; }

        public LogConnectionInfoType LogType { get; set; }

        public string Message { get; set; }

        public OpenConnectionMode OpenConnectionMode { get; set; }

        public string Prompt { get; set; }

        public string RepositoryID { get; set; }

        /// <summary>The id of the session the line belongs to.</summary>
        public string ResultID { get; set; }

        [XmlIgnore]
        public Guid? ResultIDAsGuid => Guid.TryParse(this.ResultID, out var id) ? id : (Guid?)null;

        public DateTime StartDateTime { get; set; }

        public DateTime StartDateTimeUtc { get; set; }

        public bool SupportClose { get; set; }
    }
}
