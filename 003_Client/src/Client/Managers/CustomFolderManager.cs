using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // The folders a tree shows instead of the entries' own folders (the favorites view), and their editing.
    public abstract class CustomFolderManager
    {
        public abstract ICustomConnectionFolder[] Folders { get; }

        public abstract void AddFolder(string currentFolder, string name);

        public abstract void DeleteFolder(string name);
    }

    // The favorite folders of the current data source.
    public class FavoriteCustomFolderManager : CustomFolderManager
    {
        public override ICustomConnectionFolder[] Folders => FavoriteManager.Folders;

        public override void AddFolder(string currentFolder, string name)
        {
            if (string.IsNullOrEmpty(name) || FavoriteManager.FolderExists(string.IsNullOrEmpty(currentFolder) ? name : currentFolder.TrimEnd('\\') + "\\" + name))
                return;

            FavoriteManager.AddFolder(currentFolder, name);
            FavoriteManager.SaveFavoriteFolders();
        }

        public override void DeleteFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            FavoriteManager.DeleteFolder(name);
            FavoriteManager.SaveFavoriteFolders();
        }
    }
}
