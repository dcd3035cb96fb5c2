using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public partial interface IUIService
    {
        /// <summary>Lets the user choose one of the vaults given (those of a server data source that is not the current one).</summary>
        ISelectRepositoryResult ShowSelectRepository(RepositoryEntity[] repositories, RepositoryEntity initialSelection);
    }
}
