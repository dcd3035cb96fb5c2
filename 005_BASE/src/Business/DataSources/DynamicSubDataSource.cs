namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Dynamic (server-computed) parts of a data source; the base has none.
    /// </summary>
    public class DynamicSubDataSource : SubDataSource
    {
        public virtual bool IsSupported => false;
    }
}
