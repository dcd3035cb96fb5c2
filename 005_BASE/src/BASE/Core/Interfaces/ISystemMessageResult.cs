/*
 * Carries the settable don't-show-again choice from a system message.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISystemMessageResult
    {
        bool DontShowMessageAgain { get; set; }
    }
}
