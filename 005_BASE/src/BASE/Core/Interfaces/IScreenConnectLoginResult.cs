/*
 * Holds a login outcome: username, password, one-time password and a canceled flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IScreenConnectLoginResult
    {
        bool Canceled { get; }
        string OneTimePassword { get; }
        string Password { get; }
        string Username { get; }
    }
}
