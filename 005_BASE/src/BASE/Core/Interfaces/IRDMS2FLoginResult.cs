/*
 * Holds a two-factor login outcome: canceled, the go-offline choice, a two-factor flag and the
 * validation code.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMS2FLoginResult
    {
        bool Canceled { get; }
        bool GoOffline { get; }
        bool IsTwoFactor { get; }
        string ValidationCode { get; }
    }
}
