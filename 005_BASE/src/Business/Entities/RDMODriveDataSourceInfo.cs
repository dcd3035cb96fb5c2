using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A data source file of the online drive (its name is URL-encoded).</summary>
    public class RDMODriveDataSourceInfo
    {
        public string Name { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>An online database of the account.</summary>
    public class RDMODataSourceInfo
    {
        public string DataSourceDescription { get; set; }

        public string DataSourceID { get; set; }

        public string DataSourceName { get; set; }

        public string DataSourceSubscriptionType { get; set; }
    }

    /// <summary>An entry of an online database: its id and the entry serialized as XML.</summary>
    public class RDMOEntryData
    {
        public string Data { get; set; }

        public Guid ID { get; set; }
    }
}
