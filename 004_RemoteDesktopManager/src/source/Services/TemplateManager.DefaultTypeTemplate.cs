using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class TemplateManager
    {
        /// <summary>A new entry from the default template of the type (no sub type, no folder); null when the type has none.</summary>
        public static Connection CreateDefaultTypeTemplate(ConnectionType connectionType)
        {
            // No sub type and no folder are passed as null and an empty string.
            return CreateDefaultTypeTemplate(connectionType, null, true, string.Empty);
        }
    }
}
