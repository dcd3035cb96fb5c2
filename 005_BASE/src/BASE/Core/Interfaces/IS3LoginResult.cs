/*
 * Holds a login outcome: email, password and a canceled flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IS3LoginResult
    {
        bool Canceled { get; }
        string Email { get; }
        string Password { get; }
    }
}
