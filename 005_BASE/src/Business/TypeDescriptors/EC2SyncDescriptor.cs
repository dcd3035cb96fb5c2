using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Synchronizer of the instances of an Amazon EC2 account. The EC2 service cannot be called from this build
    /// (AWSSDK.EC2 is a stand-in without a client, see stubs/AWSSDK.EC2): synchronizing says so and changes nothing.
    /// </summary>
    public class EC2SyncDescriptor : SyncTypeDescriptor
    {
        public EC2SyncDescriptor()
            : base("Amazon EC2", SyncConnectionType.AmazonEC2, SvgNames.SyncAmazonEC2)
        {
        }

        public override void Sync(SyncConnectionResult result, Connection connection)
        {
            string message = string.Format("{0}: Amazon EC2 cannot be reached from this edition; nothing was synchronized.", connection?.Name);
            if (connection != null && !connection.Sync.IsSilent)
            {
                UIService.ShowErrorMessage(message);
            }
            else
            {
                LogManager.LogError(message);
            }

            result?.CompleteTask();
        }
    }
}
