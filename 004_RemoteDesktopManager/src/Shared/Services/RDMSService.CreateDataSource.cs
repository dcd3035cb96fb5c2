using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public partial class RDMSService
    {
        /// <summary>A new, not yet configured, Remote Desktop Manager Server data source.</summary>
        public IRDMSConnectionDataSource CreateRDMSConnectionDataSource()
        {
            // Each call gives a separate instance, which the caller configures.
            return new RDMSConnectionDataSource();
        }
    }
}
