/*
 * Serves the program's images from one locked dictionary. Each named property calls Get with its
 * own name, which on first use stores a transparent Blank square sized by the name's suffix and
 * afterwards returns that same instance. The SVG path runs GetSvg*Image, then GetSvgImage, then
 * GetSvgRaw, which accepts only names declared in SvgNames and colours a fixed template from the
 * palette. It then hands the text to SvgConverterService and caches the result, or a blank when
 * nothing comes back. GetCustomSvgRaw reads a user file instead and caches nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gdk;
using Color = Daldevel.Drawing.Color;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // The program's built-in images. No artwork ships with this edition: each named image is a transparent square
    // (32 px for names ending in "Large", 16 px otherwise) and each built-in SVG icon is a rounded square filled with
    // its palette colour, rendered through SvgConverterService when the client has registered one.
    public static class ImageResources
    {
        /// <summary>
        /// Pixel edge of the squares: 16 for small images, 32 for names ending in "Large" and for
        /// GetSvgLargeImage.
        /// </summary>
        private const int SmallSize = 16;
        private const int LargeSize = 32;
        /// <summary>
        /// Shared by Get and GetSvgImage and guarded by locking on itself; entries are never
        /// removed. Named keys end in "Small" or "Large" while SVG keys end in the size digits, so
        /// the two kinds cannot overwrite each other.
        /// </summary>
        private static readonly Dictionary<string, Image> cache = new Dictionary<string, Image>();
        /// <summary>
        /// Filled once at type initialisation from every public static field of SvgNames, so each
        /// constant declared there becomes a recognised icon name, matched without regard to case;
        /// the cast needs every such field to hold a string.
        /// </summary>
        private static readonly HashSet<string> builtInSvgNames = new HashSet<string>(
            typeof(SvgNames).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (string)f.GetValue(null)), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Read on each uncached SVG request. A name rendered while this is null is cached as a
        /// blank and stays blank after a converter is registered, so it must be set before the
        /// first icon is asked for.
        /// </summary>
        public static ISvgConverterService SvgConverterService { get; set; }

        /// <summary>
        /// Each property passes its own name to Get, so the suffix of the property name alone sets
        /// the size: ApplicationLarge is 32 px and ApplicationSmall is 16 px.
        /// </summary>
        public static Image ApplicationLarge => Get(nameof(ApplicationLarge));
        public static Image ApplicationSmall => Get(nameof(ApplicationSmall));
        public static Image CredentialCyberArkSmall => Get(nameof(CredentialCyberArkSmall));
        public static Image CredentialDefaultSmall => Get(nameof(CredentialDefaultSmall));
        public static Image CredentialKeeperSmall => Get(nameof(CredentialKeeperSmall));
        public static Image CredentialOnePasswordLarge => Get(nameof(CredentialOnePasswordLarge));
        public static Image CredentialPMProSmall => Get(nameof(CredentialPMProSmall));
        public static Image CredentialPasswordstateSmall => Get(nameof(CredentialPasswordstateSmall));
        public static Image CredentialTeampassSmall => Get(nameof(CredentialTeampassSmall));
        public static Image DashboardDataSourcesLarge => Get(nameof(DashboardDataSourcesLarge));
        public static Image DashboardDuoLarge => Get(nameof(DashboardDuoLarge));
        public static Image DashboardGoogleAuthenticatorLarge => Get(nameof(DashboardGoogleAuthenticatorLarge));
        public static Image DashboardKeeperLarge => Get(nameof(DashboardKeeperLarge));
        public static Image DashboardMariaDBLarge => Get(nameof(DashboardMariaDBLarge));
        public static Image DashboardYubikeyLarge => Get(nameof(DashboardYubikeyLarge));
        public static Image DataEntryCreditCardSmall => Get(nameof(DataEntryCreditCardSmall));
        public static Image DataEntrySerialSmall => Get(nameof(DataEntrySerialSmall));
        public static Image DataEntryWebSmall => Get(nameof(DataEntryWebSmall));
        public static Image DataSourceDPSLarge => Get(nameof(DataSourceDPSLarge));
        public static Image DataSourceMariaDBLarge => Get(nameof(DataSourceMariaDBLarge));
        public static Image DataSourceMariaDBSmall => Get(nameof(DataSourceMariaDBSmall));
        public static Image DataSourceMySQLLarge => Get(nameof(DataSourceMySQLLarge));
        public static Image DataSourceSQLServerLarge => Get(nameof(DataSourceSQLServerLarge));
        public static Image GroupFolderSmall => Get(nameof(GroupFolderSmall));
        public static Image NavAllSmall => Get(nameof(NavAllSmall));
        public static Image NavDataSourcesSmall => Get(nameof(NavDataSourcesSmall));
        public static Image NavDocumentSmall => Get(nameof(NavDocumentSmall));
        public static Image NavFavoritesSmall => Get(nameof(NavFavoritesSmall));
        public static Image RibbonAddLarge => Get(nameof(RibbonAddLarge));
        public static Image RibbonAddSmall => Get(nameof(RibbonAddSmall));
        public static Image RibbonAllEntriesLarge => Get(nameof(RibbonAllEntriesLarge));
        public static Image RibbonBackupLarge => Get(nameof(RibbonBackupLarge));
        public static Image RibbonChangePasswordLarge => Get(nameof(RibbonChangePasswordLarge));
        public static Image RibbonConnectLarge => Get(nameof(RibbonConnectLarge));
        public static Image RibbonContactLarge => Get(nameof(RibbonContactLarge));
        public static Image RibbonCopyDomainLarge => Get(nameof(RibbonCopyDomainLarge));
        public static Image RibbonCopyPasswordLarge => Get(nameof(RibbonCopyPasswordLarge));
        public static Image RibbonCopySmall => Get(nameof(RibbonCopySmall));
        public static Image RibbonCopyUserNameLarge => Get(nameof(RibbonCopyUserNameLarge));
        public static Image RibbonCopyUserNamePasswordLarge => Get(nameof(RibbonCopyUserNamePasswordLarge));
        public static Image RibbonCredentialsLarge => Get(nameof(RibbonCredentialsLarge));
        public static Image RibbonCredentialsSmall => Get(nameof(RibbonCredentialsSmall));
        public static Image RibbonDashboardSmall => Get(nameof(RibbonDashboardSmall));
        public static Image RibbonDataEntryLarge => Get(nameof(RibbonDataEntryLarge));
        public static Image RibbonDataSourceSettingsLarge => Get(nameof(RibbonDataSourceSettingsLarge));
        public static Image RibbonDataSourcesLarge => Get(nameof(RibbonDataSourcesLarge));
        public static Image RibbonDeleteSmall => Get(nameof(RibbonDeleteSmall));
        public static Image RibbonDisconnectLarge => Get(nameof(RibbonDisconnectLarge));
        public static Image RibbonEditLarge => Get(nameof(RibbonEditLarge));
        public static Image RibbonEditSmall => Get(nameof(RibbonEditSmall));
        public static Image RibbonExecuteMacroLarge => Get(nameof(RibbonExecuteMacroLarge));
        public static Image RibbonFolderSmall => Get(nameof(RibbonFolderSmall));
        public static Image RibbonGoOfflineLarge => Get(nameof(RibbonGoOfflineLarge));
        public static Image RibbonGroupLarge => Get(nameof(RibbonGroupLarge));
        public static Image RibbonGroupSmall => Get(nameof(RibbonGroupSmall));
        public static Image RibbonImportSmall => Get(nameof(RibbonImportSmall));
        public static Image RibbonInformationSmall => Get(nameof(RibbonInformationSmall));
        public static Image RibbonLockLarge => Get(nameof(RibbonLockLarge));
        public static Image RibbonLockSmall => Get(nameof(RibbonLockSmall));
        public static Image RibbonMagnifierZoomSmall => Get(nameof(RibbonMagnifierZoomSmall));
        public static Image RibbonNotificationSmall => Get(nameof(RibbonNotificationSmall));
        public static Image RibbonPasswordGeneratorLarge => Get(nameof(RibbonPasswordGeneratorLarge));
        public static Image RibbonPasswordGeneratorSmall => Get(nameof(RibbonPasswordGeneratorSmall));
        public static Image RibbonRDMOBackupLarge => Get(nameof(RibbonRDMOBackupLarge));
        public static Image RibbonRDMOBackupSmall => Get(nameof(RibbonRDMOBackupSmall));
        public static Image RibbonRDPLarge => Get(nameof(RibbonRDPLarge));
        public static Image RibbonRepositoryLarge => Get(nameof(RibbonRepositoryLarge));
        public static Image RibbonRepositorySmall => Get(nameof(RibbonRepositorySmall));
        public static Image RibbonSaveAsLarge => Get(nameof(RibbonSaveAsLarge));
        public static Image RibbonSecurityProviderLarge => Get(nameof(RibbonSecurityProviderLarge));
        public static Image RibbonSessionLarge => Get(nameof(RibbonSessionLarge));
        public static Image RibbonTVPlaySmall => Get(nameof(RibbonTVPlaySmall));
        public static Image RibbonTVStopSmall => Get(nameof(RibbonTVStopSmall));
        public static Image RibbonThumbnailsSmall => Get(nameof(RibbonThumbnailsSmall));
        public static Image RibbonTrashSmall => Get(nameof(RibbonTrashSmall));
        public static Image RibbonUnlockSmall => Get(nameof(RibbonUnlockSmall));
        public static Image RibbonUpdateDocumentLarge => Get(nameof(RibbonUpdateDocumentLarge));
        public static Image RibbonViewApplicationLogSmall => Get(nameof(RibbonViewApplicationLogSmall));
        public static Image RibbonViewPasswordLarge => Get(nameof(RibbonViewPasswordLarge));
        public static Image RibbonViewPasswordSmall => Get(nameof(RibbonViewPasswordSmall));
        public static Image RibbonViewSmall => Get(nameof(RibbonViewSmall));
        public static Image SectionHardwareSmall => Get(nameof(SectionHardwareSmall));
        public static Image SectionInformationSmall => Get(nameof(SectionInformationSmall));
        public static Image SessionAppleRemoteDesktopSmall => Get(nameof(SessionAppleRemoteDesktopSmall));
        public static Image SessionRDPSmall => Get(nameof(SessionRDPSmall));
        public static Image SessionSshShellSmall => Get(nameof(SessionSshShellSmall));
        public static Image SessionVNCSmall => Get(nameof(SessionVNCSmall));
        public static Image SessionWaykSmall => Get(nameof(SessionWaykSmall));
        public static Image SessionWebBrowserSmall => Get(nameof(SessionWebBrowserSmall));
        public static Image StatusConnectedSmall => Get(nameof(StatusConnectedSmall));
        public static Image StatusEmbeddedSmall => Get(nameof(StatusEmbeddedSmall));

        /// <summary>
        /// Example: GetLargeImage("RibbonAdd") looks up "RibbonAddLarge" and returns the same
        /// cached image as the RibbonAddLarge property; a name with no such property still gets a
        /// 32 px blank.
        /// </summary>
        public static Image GetLargeImage(string name) => Get(name + "Large");

        public static Image GetSvgSmallImage(string svgName, ImagePaletteType palette = ImagePaletteType.Default) => GetSvgImage(svgName, palette, SmallSize);

        public static Image GetSvgLargeImage(string svgName, ImagePaletteType palette = ImagePaletteType.Default) => GetSvgImage(svgName, palette, LargeSize);

        /// <summary>
        /// Palettes without their own case, Default included, take GetPaletteHex's fallback colour.
        /// </summary>
        public static string GetSvgRaw(string svgName, ImagePaletteType palette = ImagePaletteType.Default) => GetSvgRaw(svgName, ImagePaletteManager.GetPaletteHex(palette));

        public static string GetSvgRaw(string svgName, Color color) => GetSvgRaw(svgName, ImagePaletteManager.ToHex(color));

        public static string GetSvgRaw(string svgName, string hexColor)
        {
            // Null or empty names and names not in builtInSvgNames give null, so only SvgNames
            // values, which are plain letters, ever reach the markup below; "accept" passes as
            // well as "Accept".
            if (string.IsNullOrEmpty(svgName) || !builtInSvgNames.Contains(svgName))
                return null;

            // A 24 by 24 view box holds an 18 by 18 square inset by 3, with corners of radius 4,
            // and the title keeps the caller's spelling of the name. A leading '#' on hexColor is
            // removed before one is added, so "#16A085" and "16A085" give the same fill, while a
            // null colour leaves the fill as a bare '#'.
            return "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\">" +
                   $"<title>{svgName}</title><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"4\" fill=\"#{hexColor?.TrimStart('#')}\"/></svg>";
        }

        // A user's own icon: <custom SVG folder>/<name>.svg with its black fill recoloured.
        public static string GetCustomSvgRaw(string svgName, string hexColor)
        {
            // Null when there is no name or no custom SVG folder is set.
            if (string.IsNullOrEmpty(svgName) || string.IsNullOrEmpty(FileManager.CustomSvgImagePath))
                return null;

            string path = Path.Combine(FileManager.CustomSvgImagePath, svgName + ".svg");
            // A missing file gives null; read errors on an existing file are not caught and reach
            // the caller.
            if (!File.Exists(path))
                return null;

            string color = "#" + hexColor?.TrimStart('#');
            // Only these two exact spellings are recoloured; other ways of writing black, such as
            // "#000" or "black", keep their colour.
            return File.ReadAllText(path).Replace("#000000", color).Replace("#010101", color);
        }

        private static Image GetSvgImage(string svgName, ImagePaletteType palette, int size)
        {
            // Example: GetSvgLargeImage("Accept", ImagePaletteType.Group) uses the key
            // "Accept_Group_32"; the name keeps the caller's case, so "accept" gets an entry of
            // its own.
            string key = $"{svgName}_{palette}_{size}";
            // The lock covers only the lookup and the store, not the rendering; two threads
            // missing the same key may both render, and the later store replaces the earlier one.
            lock (cache)
            {
                if (cache.TryGetValue(key, out Image image))
                    return image;
            }

            string svg = GetSvgRaw(svgName, palette);
            // The converter is called only for known names, with an image name such as
            // "Accept32x32". An unknown name, no converter or a null result all fall through to a
            // blank of the requested size.
            Image result = svg != null ? SvgConverterService?.Convert(svg, $"{svgName}{size}x{size}", size) : null;
            result = result ?? Blank(size);
            lock (cache)
            {
                // Blanks are stored too, so a skipped or failed render is not retried for this
                // key.
                cache[key] = result;
            }

            return result;
        }

        private static Image Get(string name)
        {
            lock (cache)
            {
                // The whole lookup-or-create runs under the lock, so each name gets one image and
                // every call returns that instance; the suffix test is case-sensitive, so
                // "applicationlarge" would be 16 px.
                if (!cache.TryGetValue(name, out Image image))
                {
                    image = Blank(name.EndsWith("Large", StringComparison.Ordinal) ? LargeSize : SmallSize);
                    cache[name] = image;
                }

                return image;
            }
        }

        private static Image Blank(int size)
        {
            // RGB with an alpha channel, 8 bits per sample, size by size pixels.
            var pixbuf = new Pixbuf(Colorspace.Rgb, true, 8, size, size);
            // Filling with 0 sets every pixel, alpha included, to zero, which makes the square
            // fully transparent.
            pixbuf.Fill(0);
            return (Image)pixbuf;
        }
    }
}
