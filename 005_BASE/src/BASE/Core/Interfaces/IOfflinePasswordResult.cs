/*
 * Holds the outcome of an offline password request: canceled, cleared, or a password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
	public interface IOfflinePasswordResult
    {
        bool Canceled { get; }
        bool Cleared { get; }
        string Password { get; }
    }
}
