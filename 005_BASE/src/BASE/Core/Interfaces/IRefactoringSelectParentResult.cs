/*
 * Settable result of choosing a new parent Connection, with flags for using the inherited VPN and
 * parent credentials, plus cancel.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRefactoringSelectParentResult
    {
        bool Canceled { get; set; }
        Connection NewParent { get; set; }
        bool UseInheritedVPN { get; set; }
        bool UseParentCredentials { get; set; }
    }
}
