/*
 * Carries the result of choosing a terminal target type: a cancel flag and the chosen type.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITerminalTargetTypeResult
    {
        bool Canceled { get; }
        BatchActionDaldevelTerminalConnectionType TargetType { get; }
    }
}
