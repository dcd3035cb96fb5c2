using Daldevel.RemoteDesktopManager.Managers; // the managers of this edition are in Daldevel.RemoteDesktopManager.Managers

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IQuickConnectService : IService
    {
        /// <summary>
        /// All inputs travel in one parameter object, and the bool result reports the outcome.
        /// </summary>
        bool QuickConnect(QuickConnectParameter parameter);
    }
}
