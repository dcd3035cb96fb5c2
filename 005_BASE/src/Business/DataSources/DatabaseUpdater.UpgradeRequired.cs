namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public partial class DatabaseUpdater
    {
        /// <summary>The database is older than this program's scripts (see <see cref="NeedUpgrade"/>).</summary>
        public bool IsUpgradeRequired => NeedUpgrade;
    }
}
