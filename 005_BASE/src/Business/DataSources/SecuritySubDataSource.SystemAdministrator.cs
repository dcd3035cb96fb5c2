namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public partial class SecuritySubDataSource
    {
        /// <summary>
        /// The signed-in database account administers the whole server (gets every right even without a user of
        /// the program). Data sources without server accounts have no such administrator.
        /// </summary>
        public virtual bool IsSystemAdministrator => false;

        /// <summary>The signed-in database account owns the data source's database (see <see cref="IsSystemAdministrator"/>).</summary>
        public virtual bool IsDatabaseAdministrator => false;
    }
}
