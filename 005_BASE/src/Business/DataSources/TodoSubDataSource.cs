namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// To-do items of entries; the base keeps none.
    /// </summary>
    public class TodoSubDataSource : SubDataSource
    {
        public virtual bool IsSupported => false;
    }
}
