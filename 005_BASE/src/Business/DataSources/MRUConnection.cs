using System;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A most recently used entry: which entry, when, and a copy of it to show when the entry is not loaded.
    /// </summary>
    [Serializable]
    public class MRUConnection
    {
        public MRUConnection()
        {
            Date = DateTime.Now;
        }

        public MRUConnection(Connection connection) : this()
        {
            if (connection == null)
            {
                return;
            }

            ID = connection.ID.ToString();
            Name = connection.Name;
            ConnectionType = connection.ConnectionType;
            RepositoryID = connection.RepositoryID;
            Data = SerializationManager.SaveObjectToString(connection);
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public string RepositoryID { get; set; }

        public DateTime Date { get; set; }

        /// <summary>The entry as it was when used (XML).</summary>
        public string Data { get; set; }

        /// <summary>The entry rebuilt from the copy kept (or a bare entry with its id and name).</summary>
        public Connection CreateConnection()
        {
            if (!string.IsNullOrEmpty(Data))
            {
                try
                {
                    return SerializationManager.LoadObjectFromString<Connection>(Data);
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            }

            var connection = new Connection { Name = Name ?? string.Empty, ConnectionType = ConnectionType, RepositoryID = RepositoryID };
            if (Guid.TryParse(ID, out Guid id))
            {
                connection.ID = id;
            }

            return connection;
        }
    }
}
