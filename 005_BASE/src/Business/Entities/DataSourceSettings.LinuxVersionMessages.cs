namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class DataSourceSettings
    {
        /// <summary>The administrator's message shown to Linux users whose version is above the data source's maximal version; the standard message when empty.</summary>
        public string MaximalLinuxVersionMessage { get; set; }

        /// <summary>The administrator's message shown to Linux users whose version is below the data source's minimal version; the standard message when empty.</summary>
        public string MinimalLinuxVersionMessage { get; set; }
    }
}
