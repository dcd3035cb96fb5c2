using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The user's favorite folders of a data source (saved per data source, also as roaming settings).</summary>
    public class FavoriteFolderContainer
    {
        /// <summary>Changes at every save, so that the server copy is only read again when it changed.</summary>
        public string CacheID { get; set; } = string.Empty;

        public List<FavoriteFolder> Folders { get; set; } = new List<FavoriteFolder>();

        public FavoriteFolder Find(string name)
        {
            return Folders.FirstOrDefault(f => string.Equals(f.Name, name ?? string.Empty, StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// A favorite folder: the ids of its entries and, for each, a small copy (name, kind, folder, host) used to show the
    /// entry while it is not loaded.
    /// </summary>
    public class FavoriteFolder : ICustomConnectionFolder
    {
        public FavoriteFolder()
        {
        }

        public FavoriteFolder(string name)
        {
            Name = name ?? string.Empty;
        }

        public FavoriteFolder(string currentGroup, string name)
        {
            Name = string.IsNullOrEmpty(currentGroup) ? name ?? string.Empty : currentGroup.TrimEnd('\\') + "\\" + name;
        }

        /// <summary>The ids of the entries, separated by ';' (lower case).</summary>
        public string IDList { get; set; } = string.Empty;

        [XmlIgnore]
        public string[] IDs => (IDList ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>The folder path ("A\B" for a sub folder).</summary>
        public string Name { get; set; } = string.Empty;

        public FavoritePayload[] Payloads { get; set; } = new FavoritePayload[0];

        public void Add(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            string id = connection.ID.ToString().ToLowerInvariant();
            if (!IDs.Contains(id))
            {
                IDList = string.Join(";", IDs.Concat(new[] { id }));
            }

            UpdatePayload(connection);
        }

        /// <summary>An entry made from the copy kept for the id (null when there is none).</summary>
        public Connection CreateFromPayload(string id)
        {
            FavoritePayload payload = FindPayload(id);
            if (payload == null)
            {
                return null;
            }

            return new Connection
            {
                ID = Guid.TryParse(payload.ID, out Guid guid) ? guid : Guid.Empty,
                Name = payload.Name,
                ConnectionType = payload.ConnectionType,
                ConnectionSubType = payload.ConnectionSubType ?? string.Empty,
                Group = payload.Group ?? string.Empty,
                Host = payload.Host ?? string.Empty,
                RepositoryID = payload.RepositoryID ?? string.Empty
            };
        }

        public void Remove(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            string id = connection.ID.ToString().ToLowerInvariant();
            IDList = string.Join(";", IDs.Where(i => i != id));
            Payloads = (Payloads ?? new FavoritePayload[0]).Where(p => !p.IsFor(id)).ToArray();
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>Refreshes the copy kept for the entry; true when it changed.</summary>
        public bool UpdatePayload(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            FavoritePayload current = FindPayload(connection.ID.ToString());
            var updated = new FavoritePayload
            {
                ID = connection.ID.ToString(),
                Name = connection.Name,
                ConnectionType = connection.ConnectionType,
                ConnectionSubType = connection.ConnectionSubType,
                Group = connection.Group,
                Host = connection.Host,
                RepositoryID = connection.RepositoryID
            };

            if (current != null && current.SameAs(updated))
            {
                return false;
            }

            Payloads = (Payloads ?? new FavoritePayload[0]).Where(p => !p.IsFor(updated.ID)).Concat(new[] { updated }).ToArray();
            return true;
        }

        private FavoritePayload FindPayload(string id)
        {
            return string.IsNullOrEmpty(id) ? null : (Payloads ?? new FavoritePayload[0]).FirstOrDefault(p => p.IsFor(id));
        }
    }

    /// <summary>The copy of a favorite entry kept with its folder.</summary>
    public class FavoritePayload
    {
        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string Group { get; set; } = string.Empty;

        public string Host { get; set; } = string.Empty;

        /// <summary>The entry's id, as <see cref="Guid.ToString()"/> writes it.</summary>
        public string ID { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string RepositoryID { get; set; } = string.Empty;

        /// <summary>Whether the copy is the one of the entry of this id (case ignored).</summary>
        public bool IsFor(string id)
        {
            return string.Equals(ID, id, StringComparison.OrdinalIgnoreCase);
        }

        public bool SameAs(FavoritePayload other)
        {
            return other != null && ID == other.ID && Name == other.Name && ConnectionType == other.ConnectionType
                && ConnectionSubType == other.ConnectionSubType && Group == other.Group && Host == other.Host && RepositoryID == other.RepositoryID;
        }
    }
}
