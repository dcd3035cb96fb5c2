using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Localizations;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The language of the user interface: the languages the program has texts for, the one chosen in the options
    /// (empty for the system's), the culture texts are looked up in, and enum texts.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly string[] supportedCultures = { "en" };
        private static string currentLanguage = string.Empty;

        static LocalizationManager()
        {
            InitialCultureInfo = CultureInfo.CurrentUICulture;
            UICulture = InitialCultureInfo;
        }

        /// <summary>The culture dates and numbers are shown in.</summary>
        public static CultureInfo CurrentCulture => Thread.CurrentThread.CurrentCulture;

        /// <summary>The chosen language as a culture name; empty for the system's. Setting it switches the texts to it.</summary>
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                currentLanguage = value ?? string.Empty;
                UICulture = CreateCultureInfo(currentLanguage);
                Thread.CurrentThread.CurrentUICulture = UICulture;
                CultureInfo.DefaultThreadCurrentUICulture = UICulture;
            }
        }

        /// <summary>The user-interface culture the program started with, before the options chose a language.</summary>
        public static CultureInfo InitialCultureInfo { get; }

        /// <summary>The languages offered in the preferences: the system's, then each language the program has texts for.</summary>
        public static IEnumerable<LanguageInfo> LanguageInfos
        {
            get
            {
                yield return new LanguageInfo(string.Empty);
                foreach (string culture in supportedCultures)
                {
                    yield return new LanguageInfo(culture);
                }
            }
        }

        public static LocalizationSource Source { get; } = new LocalizationSource();

        /// <summary>The culture the texts are looked up in.</summary>
        public static CultureInfo UICulture { get; private set; }

        /// <summary>The culture of a language name; the initial one for an empty or unknown name.</summary>
        public static CultureInfo CreateCultureInfo(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return InitialCultureInfo;
            }

            try
            {
                return CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return InitialCultureInfo;
            }
        }

        public static string GetEnumText<T>(T value)
        {
            return EnumHelper.GetText(value);
        }

        /// <summary>A language of the preferences list; an empty culture name stands for the system's language.</summary>
        public class LanguageInfo
        {
            public LanguageInfo(string cultureName)
            {
                this.CultureName = cultureName ?? string.Empty;
            }

            public string CultureName { get; }

            public override string ToString()
            {
                if (string.IsNullOrEmpty(this.CultureName))
                {
                    return "System (" + InitialCultureInfo.NativeName + ")";
                }

                CultureInfo culture = CreateCultureInfo(this.CultureName);
                return culture.TextInfo.ToTitleCase(culture.NativeName);
            }
        }
    }
}
