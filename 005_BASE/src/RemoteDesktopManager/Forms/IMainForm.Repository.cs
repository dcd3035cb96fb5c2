namespace Daldevel.RemoteDesktopManager.Forms
{
    public partial interface IMainForm
    {
        /// <summary>Reloads the view after the current vault (repository) changed: the tree, then its saved state.</summary>
        void RefreshViewChangeRepository(bool checkOnline);
    }
}
