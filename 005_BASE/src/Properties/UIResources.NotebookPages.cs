// Titles of notebook pages that views add in code (their tab label is named after the key and translated).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class UIResources
    {
        /// <summary>
        /// The tab label is looked up by this key, so renaming the key changes what the label
        /// finds.
        /// </summary>
        public static string gbBackup => "Backup";
        public static string gbPrivateKey => "Private key";
    }
}
