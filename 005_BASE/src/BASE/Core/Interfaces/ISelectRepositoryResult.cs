/*
 * Holds the chosen RepositoryEntity and whether the selection was canceled.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISelectRepositoryResult
    {
        bool Canceled { get; }
        RepositoryEntity Repository { get; }
    }
}
