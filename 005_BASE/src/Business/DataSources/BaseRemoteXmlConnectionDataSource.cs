using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// An XML data source whose file lives in an online storage: the file is read whole from the storage and written
    /// back whole after each change (see BaseXmlConnectionDataSource for the XML, compression and master key).
    /// </summary>
    public abstract class BaseRemoteXmlConnectionDataSource : BaseXmlConnectionDataSource
    {
        private readonly object contentLock = new object();

        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null || IsReadOnly)
            {
                return false;
            }

            lock (contentLock)
            {
                List<Connection> connections = this.Load();
                bool removed = connections.RemoveAll(c => c.ID == connection.ID) > 0;
                if (removed)
                {
                    this.WriteContent(WriteXml(connections.ToArray()));
                }

                return removed;
            }
        }

        public override Connection[] GetConnections()
        {
            lock (contentLock)
            {
                return this.Load().ToArray();
            }
        }

        public override bool? SaveConnection(Connection connection)
        {
            if (connection == null || IsReadOnly)
            {
                return null;
            }

            lock (contentLock)
            {
                List<Connection> connections = this.Load();
                int index = connections.FindIndex(c => c.ID == connection.ID);
                if (index < 0)
                {
                    connections.Add(connection);
                }
                else
                {
                    connections[index] = connection;
                }

                this.WriteContent(WriteXml(connections.ToArray()));
                return true;
            }
        }

        public override bool SaveConnections(Connection[] connections)
        {
            if (connections == null || IsReadOnly)
            {
                return false;
            }

            lock (contentLock)
            {
                List<Connection> all = this.Load();
                foreach (Connection connection in connections.Where(c => c != null))
                {
                    int index = all.FindIndex(c => c.ID == connection.ID);
                    if (index < 0)
                    {
                        all.Add(connection);
                    }
                    else
                    {
                        all[index] = connection;
                    }
                }

                this.WriteContent(WriteXml(all.ToArray()));
                return true;
            }
        }

        /// <summary>The XML of the file in the storage; empty when the file does not exist yet.</summary>
        protected abstract string ReadContent();

        /// <summary>Replaces (or creates) the file in the storage with the XML.</summary>
        protected abstract void WriteContent(string content);

        private List<Connection> Load()
        {
            string content = this.ReadContent();
            return string.IsNullOrWhiteSpace(content)
                ? new List<Connection>()
                : (ReadXml(content) ?? new Connection[0]).Where(c => c != null).ToList();
        }
    }
}
