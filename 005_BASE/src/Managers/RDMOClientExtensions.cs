using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RDMOClientExtensions
    {
        /// <summary>The data source files of the signed-in account's online drive.</summary>
        public static RDMODriveDataSourceInfo[] GetDriveDataSources(this IRDMOClient client)
        {
            return client.WebClient.GetDriveDataSources();
        }
    }
}
