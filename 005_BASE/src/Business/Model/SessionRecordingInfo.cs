using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What describes a session recording (kept next to the recording file and saved in the data source log).</summary>
    public class SessionRecordingInfo
    {
        public SessionRecordingInfo()
        {
        }

        public SessionRecordingInfo(SessionRecordingInfo other)
        {
            if (other == null)
            {
                return;
            }

            Host = other.Host;
            RecordingType = other.RecordingType;
            Attributes = other.Attributes.Select(a => new SessionRecordingAttribute { Name = a.Name, Value = a.Value }).ToList();
        }

        /// <summary>The named values of the recording (connection, log line, timing, size, hash, ...).</summary>
        public List<SessionRecordingAttribute> Attributes { get; set; } = new List<SessionRecordingAttribute>();

        public string Host { get; set; } = string.Empty;

        public SessionRecordingType RecordingType { get; set; }

        /// <summary>The value of the named attribute; empty when it is not set.</summary>
        public string GetAttribute(string name)
        {
            return Attributes.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
        }

        public void SetAttribute(string name, string value)
        {
            SessionRecordingAttribute attribute = Attributes.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
            if (attribute == null)
            {
                Attributes.Add(new SessionRecordingAttribute { Name = name, Value = value ?? string.Empty });
            }
            else
            {
                attribute.Value = value ?? string.Empty;
            }
        }
    }

    public class SessionRecordingAttribute
    {
        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }

    /// <summary>The entries used last in a data source (kept per data source when the data source does not keep them).</summary>
    public class MRUItem
    {
        public Guid DataSourceID { get; set; }

        public MRUConnection[] MRUConnectionArray
        {
            get => MRUConnections.ToArray();
            set => MRUConnections = value?.ToList() ?? new List<MRUConnection>();
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<MRUConnection> MRUConnections { get; set; } = new List<MRUConnection>();

        /// <summary>Puts the entry first.</summary>
        public void Add(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Remove(connection.ID);
            MRUConnections.Insert(0, new MRUConnection(connection) { Date = DateTime.Now });
        }

        public void Clear()
        {
            MRUConnections.Clear();
        }

        public void Remove(Guid id)
        {
            MRUConnections.RemoveAll(m => string.Equals(m.ID, id.ToString(), StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>An entry used lately and when.</summary>
    public class MRUConnectionDetail
    {
        public Connection Connection { get; set; }

        public DateTime Date { get; set; }
    }
}
