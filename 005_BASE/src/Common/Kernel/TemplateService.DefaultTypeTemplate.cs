namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;

    public static partial class TemplateService
    {
        /// <summary>A new entry of the data entry kind from its default template (none to fall back on: null), in no folder.</summary>
        public static Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType) => CreateDefaultTypeTemplate(connectionType, string.Empty, false, string.Empty);
    }
}
