using System.Globalization;
using System.Resources;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.Resources
{
    // Finds the text of a resource key (a widget name such as "lblName" or "butPort", a message name, an enum text
    // such as "PasswordQualityEstimator_Weak") in the program's resource classes; null when no class has the key.
    public static class ResourceLookup
    {
        /// <summary>
        /// Order sets precedence: a key found in several classes resolves to UIResources first,
        /// then MsgResources, then BusinessResources.
        /// </summary>
        private static readonly ResourceManager[] managers =
        {
            UIResources.ResourceManager, MsgResources.ResourceManager, BusinessResources.ResourceManager
        };

        public static string GetString(string key, CultureInfo culture = null)
        {
            foreach (ResourceManager manager in managers)
            {
                // When culture is null, ResourceManager uses the current UI culture.
                string text = manager.GetString(key, culture);
                if (text != null)
                    return text;
            }

            return null;
        }
    }
}
