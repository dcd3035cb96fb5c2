using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// What the entry model needs to know of the data source it is read from or written to (when it runs outside
    /// the program's own data source manager, e.g. with the Hub core).
    /// </summary>
    public interface IBusinessDataSourceService
    {
        Guid? DataSourceID { get; }

        DataSourceSettings DataSourceSettings { get; }

        bool IsOffline { get; }

        bool MustResolveSensitiveProperties { get; }

        string PrivateRepositoryID { get; set; }

        string RepositoryID { get; set; }

        bool SupportRemoteTRPRecording { get; }

        TimeZoneInfo TimeZone { get; set; }
    }
}
