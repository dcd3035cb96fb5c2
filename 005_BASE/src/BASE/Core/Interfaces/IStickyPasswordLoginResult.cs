/*
 * Holds a login outcome: a password and a canceled flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IStickyPasswordLoginResult
    {
        bool Canceled { get; }
        string Password { get; }
    }
}
