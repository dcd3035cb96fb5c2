/*
 * Read-only result holding a password, its confirmation copy and a canceled flag.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IChangeVaultPasswordResult
    {
        string Password { get; }
        
        string ConfirmPassword { get; }
        
        bool Canceled { get; }
    }
}
