namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>A data source file of the online drive (its name is URL-encoded).</summary>
    public class RDMODriveDataSourceInfo
    {
        public string Name { get; set; }
    }
}
