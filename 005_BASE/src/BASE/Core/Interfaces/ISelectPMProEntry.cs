/*
 * Holds a selected entry's account and resource IDs and names, plus a canceled flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISelectPMProEntry
    {
        string AccountID { get; }
        string AccountName { get; }

        bool Canceled { get; }
        string ResourceID { get; }
        string ResourceName { get; }
    }
}
