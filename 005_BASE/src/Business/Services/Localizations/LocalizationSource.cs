using System.Globalization;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Localizations
{
    /// <summary>
    /// Texts of the user interface by resource key (a widget name such as "lblName", a message name, an enum text):
    /// the program's resource classes (UIResources, MsgResources, BusinessResources).
    /// </summary>
    public class LocalizationSource
    {
        /// <summary>The text of the key, or the key itself when no resource has it.</summary>
        public string GetTranslation(string key)
        {
            return this.GetTranslation(key, CultureInfo.CurrentUICulture);
        }

        /// <summary>The text of the key, or the key itself when no resource has it.</summary>
        public string GetTranslation(string key, CultureInfo culture)
        {
            // Falling back to the key shows a missing text as its key rather than as an empty
            // string.
            return this.GetTranslationWithNull(key, culture) ?? key;
        }

        /// <summary>The text of the key; null when no resource has it.</summary>
        public string GetTranslationWithNull(string key, CultureInfo culture)
        {
            // A null or empty key skips the lookup and gives null; the overload above then returns
            // that same key.
            return string.IsNullOrEmpty(key) ? null : ResourceLookup.GetString(key, culture);
        }
    }
}
