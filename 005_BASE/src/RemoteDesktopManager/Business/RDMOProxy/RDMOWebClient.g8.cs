using System;
using System.Net.Http;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public partial class RDMOWebClient
    {
        /// <summary>The data source files kept in the account's online drive.</summary>
        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            return Send<RDMODriveDataSourceInfo[]>(HttpMethod.Get, "drive/datasources", null) ?? new RDMODriveDataSourceInfo[0];
        }
    }
}
