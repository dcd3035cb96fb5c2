// ReSharper disable once CheckNamespace
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;

    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.Resources;

    /// <summary>
    /// Holds one prototype instance of each data source kind, in registration order, and looks up
    /// their runtime types by short name.
    /// </summary>
    public static class DataSourceTypeManager
    {
        private static readonly List<BaseConnectionDataSource> dataSourceTypes;

        /// <summary>
        /// Registers eleven prototypes; SQLServerConnectionDataSource appears twice, the second
        /// built with true, and both have the same Type.
        /// </summary>
        static DataSourceTypeManager()
        {
            dataSourceTypes = new List<BaseConnectionDataSource>();
            dataSourceTypes.Clear();

            RegisterDataSource(new SQLServerConnectionDataSource());
            RegisterDataSource(new SQLServerConnectionDataSource(true));
            RegisterDataSource(new SQLiteConnectionDataSource());
            RegisterDataSource(new XmlConnectionDataSource());
            RegisterDataSource(new RDMOConnectionDataSource());
            RegisterDataSource(new RDMSConnectionDataSource());
            RegisterDataSource(new DropBoxConnectionDataSource());
            RegisterDataSource(new MySQLConnectionDataSource());
            RegisterDataSource(new MariaDBConnectionDataSource());
            RegisterDataSource(new DaldevelOnlineDriveConnectionDataSource());
            RegisterDataSource(new GoogleDriveConnectionDataSource());
        }

        public static BaseConnectionDataSource[] DataSourceTypes
        {
            get
            {
                // Returns a new array each time, so changing it leaves the registry as it is.
                return dataSourceTypes.ToArray();
            }
        }

        public static Type FindType(string name)
        {
            foreach (var dataSource in DataSourceTypes)
            {
                var t = dataSource.GetType();
                // Compares the short Type.Name and returns the first match in registration order,
                // or null.
                if (t.Name == name)
                {
                    return t;
                }
            }

            return null;
        }

        public static void RegisterDataSource(BaseConnectionDataSource dataSource)
        {
            // Adds without a duplicate check; later registrations come after the built-in ones in
            // lookups.
            dataSourceTypes.Add(dataSource);
        }

        public static void SetDefaultSettings(BaseConnectionDataSource connectionDataSource)
        {
            connectionDataSource.SetDefaultSettings();
        }
    }
}
