/*
 * Maps each data source model type to the editor view that edits it and creates that view on
 * demand. The static constructor fills the table once, on first use of the class. CreateView looks
 * up the data source's runtime type and builds the view by reflection, passing the data source and
 * a read-only flag to its constructor.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Client.Views.DataSources
{

    public static class DataSourceConnectionFactory
    {
        static DataSourceConnectionFactory()
        {
            // Dictionary.Add throws on a duplicate key, which would fail the type initializer and
            // make every later use of this class throw.
            ModelViewMapping = new Dictionary<Type, Type>();
            ModelViewMapping.Add(typeof(XmlConnectionDataSource), typeof(XmlConnectionView));
            ModelViewMapping.Add(typeof(DaldevelOnlineDriveConnectionDataSource), typeof(DODConnectionView));
            ModelViewMapping.Add(typeof(RDMOConnectionDataSource), typeof(RDMOConnectionView));
            ModelViewMapping.Add(typeof(RDMSConnectionDataSource), typeof(RDMSConnectionView));
            ModelViewMapping.Add(typeof(SQLiteConnectionDataSource), typeof(SQLiteConnectionView));
            ModelViewMapping.Add(typeof(DropBoxConnectionDataSource), typeof(DropboxConnectionView));
            ModelViewMapping.Add(typeof(SQLServerConnectionDataSource), typeof(SQLServerConnectionView));
            ModelViewMapping.Add(typeof(MySQLConnectionDataSource), typeof(MySQLConnectionView));
            // MariaDB data sources reuse the MySQL editor view.
            ModelViewMapping.Add(typeof(MariaDBConnectionDataSource), typeof(MySQLConnectionView));
            ModelViewMapping.Add(typeof(GoogleDriveConnectionDataSource), typeof(GoogleDriveConnectionView));
        }

        private static Dictionary<Type, Type> ModelViewMapping { get; }


        internal static BaseDataSourceView CreateView(BaseConnectionDataSource dataSource, bool isReadOnly = false)
        {
            // The lookup uses the exact runtime type, so a subclass of a mapped type is not found
            // and gets null.
            var dataSourceType = dataSource.GetType();

            if (!ModelViewMapping.ContainsKey(dataSourceType))
            {
                return null;
            }

            // The mapped view must have a constructor that takes these two arguments; Activator
            // fails at run time if it does not.
            return (BaseDataSourceView)Activator.CreateInstance(ModelViewMapping[dataSourceType], dataSource, isReadOnly);
        }
    }
}
