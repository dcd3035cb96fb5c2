using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>One version of an entry in its history: who changed it, when, and the entry as it was (serialized).</summary>
    [Serializable]
    public class ConnectionHistoryEntity
    {
        public Guid ConnectionID { get; set; }

        public string ConnectionSubType { get; set; }

        /// <summary>The entry's <c>ConnectionType</c> as a number.</summary>
        public int ConnectionType { get; set; }

        public DateTime? CreationDate { get; set; }

        /// <summary>The entry as it was in this version, serialized.</summary>
        public string Data { get; set; }

        public string Description { get; set; }

        public string GroupName { get; set; }

        /// <summary>"i" when the version is the entry's creation, "u" for an update, "d" for a deletion.</summary>
        public string HistoryType { get; set; }

        /// <summary>The version number.</summary>
        public int ID { get; set; }

        [XmlIgnore]
        public bool IsDeletion => string.Equals(this.HistoryType, "d", StringComparison.OrdinalIgnoreCase);

        public DateTime ModifiedDate { get; set; }

        public string ModifiedLoggedUserName { get; set; }

        public string ModifiedUsername { get; set; }

        public string Name { get; set; }

        public Guid? RepositoryID { get; set; }

        public Guid Uuid { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
