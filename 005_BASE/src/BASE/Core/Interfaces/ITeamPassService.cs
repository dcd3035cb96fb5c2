/*
 * Fetches an item by host, API key and ID as a two-dimensional string array.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITeamPassService : IService
    {
        string[,] GetItem(string host, string apikey, string id);
    }
}
