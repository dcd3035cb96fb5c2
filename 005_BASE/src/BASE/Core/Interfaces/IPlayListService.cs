/*
 * Manages named ConnectionPlayList items: list, edit, delete by name, and save. On save, overwrite
 * defaults to true and a bool result is returned.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPlayListService : IService
    {
        void DeletePlayList(string name);
        ConnectionPlayList EditPlayList(ConnectionPlayList playList);
        ConnectionPlayList[] GetPlayLists();
        bool SavePlayList(ConnectionPlayList playList, bool overwrite = true);
    }
}
