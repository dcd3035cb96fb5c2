/*
 * Stores all entries in one XML file and answers every read and write from a list held in memory.
 * Each operation runs under a per-instance lock; Load reparses the file only when its last-write
 * time differs from the one recorded and hands out a copy, and Write saves through a temporary
 * file, swaps it in, then refreshes the list and time so the next Load need not parse again. Saves
 * insert or replace by entry ID and deletions remove every match, each rewriting the whole file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source kept in one XML file (the entries as an array, optionally compressed and encrypted with a
    /// master key, see BaseXmlConnectionDataSource). Every change rewrites the file.
    /// </summary>
    [Serializable]
    public class XmlConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// Serializes Load and Write within this instance only; another process or another instance
        /// on the same file is not held off by it.
        /// </summary>
        private readonly object fileLock = new object();
        /// <summary>
        /// The last list read or written, and the file's UTC last-write time at that moment; a
        /// different time on disk makes Load reread the file.
        /// </summary>
        private List<Connection> cache;
        private DateTime cacheTimeUtc;

        public XmlConnectionDataSource()
        {
            // An empty string matches the DefaultValue of FileName, so XML serialization leaves an
            // unset file name out.
            FileName = string.Empty;
            SafeMasterKeyPassword = string.Empty;
        }

        public override DataSourceType DataSourceType => DataSourceType.Xml;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Default;

        public override bool SupportMasterKey => true;

        public override string SvgName => "Xml";

        public override string TypeName => "XML";

        /// <summary>Reload the file when another program changed it.</summary>
        [DefaultValue(false)]
        public bool AutoRefresh { get; set; }

        [DefaultValue("")]
        public string FileName { get; set; }

        [XmlIgnore]
        public string FileNameExpanded => string.IsNullOrEmpty(FileName) ? string.Empty : Environment.ExpandEnvironmentVariables(FileName);

        public override bool IsAutoRefreshSupported => AutoRefresh || base.IsAutoRefreshSupported;

        public override string Description => FileNameExpanded;

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            // Copies this instance's FileName and AutoRefresh into the argument, after the base
            // copy, and only when the argument is also an XML data source.
            if (dataSource is XmlConnectionDataSource xml)
            {
                xml.FileName = FileName;
                xml.AutoRefresh = AutoRefresh;
            }
        }

        public override bool DeleteConnection(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            lock (fileLock)
            {
                List<Connection> connections = Load();
                // Removes every entry with that ID; the file is rewritten only when at least one
                // was removed, and false means nothing matched.
                int removed = connections.RemoveAll(c => c.ID == connection.ID);
                if (removed > 0)
                {
                    Write(connections);
                }

                return removed > 0;
            }
        }

        public override Connection[] GetConnections()
        {
            lock (fileLock)
            {
                // A fresh array on each call; changing it does not touch the cache.
                return Load().ToArray();
            }
        }

        public override string GetDataSourceFileName()
        {
            return FileNameExpanded;
        }

        /// <summary>Creates an empty file when the data source has none yet.</summary>
        public override bool Initialize()
        {
            string fileName = FileNameExpanded;
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("The XML data source has no file.");
            }

            // A read-only data source with no file gets none created, and Initialize still returns
            // true.
            if (!File.Exists(fileName) && !IsReadOnly)
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                lock (fileLock)
                {
                    Write(new List<Connection>());
                }
            }

            return true;
        }

        public override bool? SaveConnection(Connection connection)
        {
            // Null and read-only both return null rather than false; otherwise the entry replaces
            // the one with its ID or is appended, and the file is rewritten.
            if (connection == null || IsReadOnly)
            {
                return null;
            }

            lock (fileLock)
            {
                List<Connection> connections = Load();
                int index = connections.FindIndex(c => c.ID == connection.ID);
                if (index < 0)
                {
                    connections.Add(connection);
                }
                else
                {
                    connections[index] = connection;
                }

                Write(connections);
                return true;
            }
        }

        public override bool SaveConnections(Connection[] connections)
        {
            if (connections == null || IsReadOnly)
            {
                return false;
            }

            lock (fileLock)
            {
                List<Connection> all = Load();
                // Null items are skipped and all changes land in one write; when two items share
                // an ID the later one wins, since the first is appended and the second replaces
                // it.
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

                Write(all);
                return true;
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? FileNameExpanded : Name;
        }

        private List<Connection> Load()
        {
            string fileName = FileNameExpanded;
            // A missing file resets the cache to empty and yields an empty list, so a file deleted
            // by another program reads as no entries.
            if (!File.Exists(fileName))
            {
                cache = new List<Connection>();
                return new List<Connection>();
            }

            DateTime written = File.GetLastWriteTimeUtc(fileName);
            if (cache == null || written != cacheTimeUtc)
            {
                // A null result from ReadXml becomes empty and null items are dropped, so callers
                // never see null entries.
                cache = (ReadXml(File.ReadAllText(fileName)) ?? new Connection[0]).Where(c => c != null).ToList();
                cacheTimeUtc = written;
            }

            // A copy, so callers may add or remove items without changing the cache.
            return new List<Connection>(cache);
        }

        private void Write(List<Connection> connections)
        {
            string fileName = FileNameExpanded;
            string temp = fileName + ".tmp";
            // Writing to "<name>.tmp" first and then swapping it in means a failure while writing
            // leaves the existing file as it was.
            File.WriteAllText(temp, WriteXml(connections.ToArray()));
            if (File.Exists(fileName))
            {
                File.Replace(temp, fileName, null);
            }
            else
            {
                File.Move(temp, fileName);
            }

            // Records the new file's time so the next Load trusts the cache instead of parsing
            // what was just written.
            cache = new List<Connection>(connections);
            cacheTimeUtc = File.GetLastWriteTimeUtc(fileName);
        }
    }
}
