using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The language of the user interface and the texts of enum values.</summary>
    public static class LocalizationManager
    {
        private static readonly LanguageInfo[] languages =
        {
            new LanguageInfo(string.Empty, "System default"),
            new LanguageInfo("en", "English")
        };

        private static string currentLanguage = string.Empty;
        private static LocalizationSource source;

        /// <summary>The culture the program started with (the system's).</summary>
        public static CultureInfo InitialCultureInfo { get; } = CultureInfo.CurrentUICulture;

        public static CultureInfo CurrentCulture => UICulture;

        /// <summary>The language chosen in the options (a culture name; empty for the system's).</summary>
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                currentLanguage = value ?? string.Empty;
                CultureInfo culture = CreateCultureInfo(currentLanguage);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        /// <summary>The languages the user interface can be shown in.</summary>
        public static IEnumerable<LanguageInfo> LanguageInfos => languages;

        /// <summary>Where the texts of the user interface come from.</summary>
        public static LocalizationSource Source => source ?? (source = new LocalizationSource());

        public static CultureInfo UICulture => CreateCultureInfo(currentLanguage);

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

        /// <summary>The text of an enum value ("Type_Value" in the resources), or its name when there is none.</summary>
        public static string GetEnumText<T>(T enumValue)
        {
            if (enumValue == null)
            {
                return string.Empty;
            }

            Type type = enumValue.GetType();
            return ResourceLookup.GetString(type.Name + "_" + enumValue) ?? enumValue.ToString();
        }

        /// <summary>A language the user interface can be shown in.</summary>
        public class LanguageInfo
        {
            public LanguageInfo(string cultureName, string displayName)
            {
                CultureName = cultureName;
                DisplayName = displayName;
            }

            public string CultureName { get; }

            public string DisplayName { get; }

            public override string ToString()
            {
                return DisplayName;
            }
        }
    }
}
