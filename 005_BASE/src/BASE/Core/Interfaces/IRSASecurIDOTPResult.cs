/*
 * Holds a one-time password prompt outcome: a canceled flag and the OTP string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRSASecurIDOTPResult
    {
        bool Canceled { get; }
        string OTP { get; }
    }
}
