/*
 * Reads localization data from the registered ILocalizationService: the OriginalCultureInfo, the
 * LocalizationSource, two fixed VPN messages, and display text for enum values.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Localizations;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Globalization;

    // Static access to the registered ILocalizationService (see ServiceContainer).
    public static class LocalizationService
    {
        /// <summary>
        /// Resolved on every access. Each property below therefore does one lookup per read.
        /// </summary>
        public static ILocalizationService Instance => ServiceContainer.Resolve<ILocalizationService>();

        public static CultureInfo OriginalCultureInfo
        {
            get => Instance.OriginalCultureInfo;
        }

        public static LocalizationSource Source
        {
            get => Instance.Source;
        }

        public static string UnableToConnectSonicWallVPN
        {
            get => Instance.UnableToConnectSonicWallVPN;
        }

        public static string UnableToDisconnectSonicWallVPN
        {
            get => Instance.UnableToDisconnectSonicWallVPN;
        }

        /// <summary>
        /// T is inferred at the caller and passed on explicitly, so the implementation sees the
        /// caller's static type. For example, for a value held in an object variable, T is object
        /// rather than the enum type.
        /// </summary>
        public static string GetEnumText<T>(T enumValue) => Instance.GetEnumText<T>(enumValue);
    }
}
