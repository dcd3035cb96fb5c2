/*
 * Settable outcome of a password reset: a canceled flag and the new password.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IResetPasswordResult {
        bool Canceled { get; set; }
        string Password { get; set; }
    }
}
