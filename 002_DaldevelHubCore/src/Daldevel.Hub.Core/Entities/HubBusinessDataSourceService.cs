/*
 * A minimal IBusinessDataSourceService whose only settable values are the repository IDs and the
 * time zone, and which always requires sensitive properties to be resolved. HubClientUtils keeps
 * one shared instance and points its RepositoryID at the vault being written.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using System;

namespace Daldevel.Hub.Core.Entities
{
    public class HubBusinessDataSourceService : IBusinessDataSourceService
    {
        public Guid? DataSourceID { get; }

        public DataSourceSettings DataSourceSettings { get; }

        public bool IsOffline { get; }

        public bool MustResolveSensitiveProperties => true;

        public string PrivateRepositoryID { get; set; }

        public string RepositoryID { get; set; }

        public bool SupportRemoteTRPRecording { get; }

        public TimeZoneInfo TimeZone { get; set; }
    }
}
