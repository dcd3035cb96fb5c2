/*
 * Holds a login outcome: email, password, a canceled flag and the automatic sign-in choice.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOLoginResult
    {
        bool AutomaticSignIn { get; }
        bool Canceled { get; }
        string Email { get; }
        string Password { get; }
    }
}
