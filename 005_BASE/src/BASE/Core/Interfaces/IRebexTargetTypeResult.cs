/*
 * Holds the chosen BatchActionPuttyRebexConnectionType and whether the choice was canceled.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRebexTargetTypeResult
    {
        bool Canceled { get; }
        BatchActionPuttyRebexConnectionType TargetType { get; }
    }
}
