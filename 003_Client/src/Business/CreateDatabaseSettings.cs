namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The choices made when a new database is created for a data source; they seed its settings.</summary>
    public class CreateDatabaseSettings
    {
        public bool AllowLocalPasswordTemplates { get; set; } = true;

        public bool AllowLocalTemplates { get; set; } = true;

        public bool AllowSubConnection { get; set; } = true;

        public bool AllowVirtualGroups { get; set; } = true;

        public bool EnablePwnedCheckByDefault { get; set; }

        public bool IsLockedDownByDefault { get; set; }

        public bool UseLegacySecurity { get; set; }
    }
}
