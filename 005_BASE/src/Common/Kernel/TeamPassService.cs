/*
 * Fetches an item through the registered ITeamPassService. Host, API key and item id are passed on
 * unchanged, and the service's two-dimensional string array is returned to the caller.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ITeamPassService (see ServiceContainer).
    public static class TeamPassService
    {
        public static ITeamPassService Instance => ServiceContainer.Resolve<ITeamPassService>();

        public static string[,] GetItem(string host, string apikey, string id) => Instance.GetItem(host, apikey, id);
    }
}
