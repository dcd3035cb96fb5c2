/*
 * Holds a login outcome: user name, password, the remember-password choice, and canceled and
 * go-offline flags.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSLoginResult
    {
        bool Canceled { get; }
        bool GoOffline { get; }
        string Password { get; }
        bool RememberPassword { get; }
        string UserName { get; }
    }
}
