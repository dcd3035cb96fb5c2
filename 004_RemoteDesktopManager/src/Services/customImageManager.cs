/*
 * Manages custom connection images from three sources. A fixed table of named colors, a table of
 * built-in connection type descriptors keyed by "SYS_" plus type ID, and per-size caches of images
 * rendered from SVG files. The static constructor fills the colors and descriptors once. A request
 * for a system name returns the descriptor's default image. Any other name is turned into a cache
 * key under the custom image path; on a miss, the SVG is read, its black fills are recolored with
 * the color named in the image name, and the result is rendered at a DPI-scaled size and cached.
 * The list of available SVG sets is built on first request and kept from then on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Image = Daldevel.Drawing.Image;
using Color = Daldevel.Drawing.Color;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CustomImageManager
    {
        public const string SystemPrefix = "SYS_";
        public static string DefaultColorName { get { return "Blue"; } }
        public static string DefaultSamplePrefix { get { return "Sample"; } }

        static CustomImageManager()
        {
            // Order matters: every lookup below takes the first definition whose name appears in
            // the image name, so Blue is always tried first.
            definitions.Add(new CustomImageColorDefinition("Blue", "2481EB", Color.FromArgb(36, 129, 235)));
            definitions.Add(new CustomImageColorDefinition("Forest", "339900", Color.FromArgb(51, 153, 0)));
            definitions.Add(new CustomImageColorDefinition("Green", "00FF00", Color.FromArgb(0, 255, 0)));
            definitions.Add(new CustomImageColorDefinition("Grey", "787878", Color.FromArgb(120, 120, 120)));
            definitions.Add(new CustomImageColorDefinition("Orange", "FF9900", Color.FromArgb(255, 153, 0)));
            definitions.Add(new CustomImageColorDefinition("Purple", "CC66CC", Color.FromArgb(204, 102, 204)));
            definitions.Add(new CustomImageColorDefinition("Red", "FF0000", Color.FromArgb(255, 0, 0)));
            definitions.Add(new CustomImageColorDefinition("Royal", "3300CC", Color.FromArgb(51, 0, 204)));
            definitions.Add(new CustomImageColorDefinition("Yellow", "EAB766", Color.FromArgb(234, 183, 102)));

            // By default, we store system descriptors in the bitmap table as well
            foreach (var descriptor in DataEntryConnectionTypeManager.Descriptors)
            {
                // AddDescriptor ignores keys it already holds, so when a type ID appears in both
                // managers, the data-entry descriptor registered first is kept.
                AddDescriptor(SystemPrefix + descriptor.TypeID, descriptor);
            } 

            foreach (var descriptor in ConnectionTypeManager.Descriptors)
            {
                AddDescriptor(SystemPrefix + descriptor.TypeID, descriptor);
            }
        }

        /// <summary>
        /// Returns a new array on each call, so changing it does not touch the internal list.
        /// </summary>
        public static CustomImageColorDefinition[] Definitions => definitions.ToArray();

        /// <summary>
        /// Returns null for a null or empty name, or when no color name ends the image name; for
        /// example, "ServerRed" gives (255, 0, 0).
        /// </summary>
        public static Color ExtractColor(string imageName)
        {
            if (string.IsNullOrEmpty(imageName))
                return null;

            foreach (var definition in definitions)
            {
                if (imageName.EndsWith(definition.Name))
                {
                    return definition.Color;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches a color name anywhere in the image name, unlike ExtractColor, and falls back to
        /// "000000"; for example, "ServerOrange" gives "FF9900".
        /// </summary>
        public static string GetCustomImageColorHex(string imageName)
        {
            var name = imageName;

            foreach (var definition in definitions)
            {
                if (name.Contains(definition.Name))
                {
                    return definition.ColorHex;
                }
            }

            return "000000";
        }

        /// <summary>
        /// Built once on first call; this class never rebuilds it, so SVG files added later are not
        /// listed.
        /// </summary>
        public static CustomImageSet[] GetCustomLargesImages()
        {
            if (customImageSets == null)
                customImageSets = LoadCustomSvgImageSets();

            return customImageSets.ToArray();
        }

        public static Image LoadCustomLargeImage(string imageName)
        {
            // Hashtable returns null for a missing key, so an unknown "SYS_" name fails the type
            // test and falls through to the file-based lookup.
            if (imageName.StartsWith(SystemPrefix))
            {
                if (descriptors[imageName] is IConnectionTypeDescriptor descriptor)
                {
                    return descriptor.DefaultLargeImage.ToPixbuf();
                }
            }

            // The cache key uses a PNG-style path even though the image comes from an SVG;
            // "ServerBlue" becomes ServerBlueLarge.png under the custom image path.
            var path = FileUtils.Combine(FileManager.CustomImagePath, imageName) + "Large.png";
            
            if (largeImages.ContainsKey(path))
            {
                return largeImages[path];
            }

            return LoadSvgImage(imageName, 32, path, largeImages);
        }

        public static Image LoadCustomSmallImage(string imageName)
        {
            if (imageName.StartsWith(SystemPrefix))
            {
                if (descriptors[imageName] is IConnectionTypeDescriptor descriptor)
                {
                    return descriptor.DefaultSmallImage.ToPixbuf();
                }
            }

            var path = FileUtils.Combine(FileManager.CustomImagePath, imageName) + "Small.png";

            if (smallImages.ContainsKey(path))
            {
                return smallImages[path];
            }

            // Same flow as the large image, but at 16 pixels and with a separate cache, so the two
            // sizes never share entries.
            return LoadSvgImage(imageName, 16, path, smallImages);
        }

        private static void AddDescriptor(string key, IConnectionTypeDescriptor connectionTypeDescriptor)
        {
            if (descriptors.ContainsKey(key))
                return;

            descriptors.Add(key, connectionTypeDescriptor);
        }

        /// <summary>
        /// Returns an empty list when the folder is missing. Each SVG becomes one set named with
        /// the default color, so "Server.svg" gives ImageName "ServerBlue", and the MD5 is taken
        /// from the plain base name.
        /// </summary>
        private static List<CustomImageSet> LoadCustomSvgImageSets()
        {
            var list = new List<CustomImageSet>();

            if (!Directory.Exists(FileManager.CustomSvgImagePath))
                return list;
            
            foreach (var file in Directory.EnumerateFiles(FileManager.CustomSvgImagePath, "*.svg"))
            {
                var customSet = new CustomImageSet();
                var svgName = Path.GetFileNameWithoutExtension(file);

                if (string.IsNullOrEmpty(svgName))
                    continue;

                var name = svgName;

                customSet.ImageName = name + DefaultColorName;
                customSet.ImageMD5 = EncryptionManager.CalculateMD5(name);
                customSet.SvgImagePath = file;
                list.Add(customSet);
            }

            return list;
        }

        private static Image LoadSvgImage(string imageName, int size, string fileName, Dictionary<string, Image> cache)
        {
            // Strips the first matching color name to find the SVG base name, so "ServerOrange"
            // looks for Server.svg with hex "FF9900"; without a match, the name is used as is.
            var name = imageName;
            var hexColor = "#000000";

            foreach (var definition in definitions)
            {
                if (name.Contains(definition.Name))
                {
                    name = name.Replace(definition.Name, string.Empty);
                    hexColor = definition.ColorHex;
                    break;
                }
            }

            var svgPath = FileUtils.Combine(FileManager.CustomSvgImagePath, name) + ".svg";

            // No entry is cached when the SVG is missing, so later calls check the disk again.
            if (!File.Exists(svgPath))
                return null;

            var content = File.ReadAllText(svgPath);
            // Both the #000000 and #010101 fills take the chosen color.
            content = content.Replace("#000000", "#" + hexColor)
                .Replace("#010101", "#" + hexColor);
            // The render key includes the full image name and the logical size, and the pixel size
            // is scaled by DpiManager, e.g. 32 for large.
            var image = ImageResources.SvgConverterService.Convert(content, $"{imageName}{size}x{size}", DpiManager.ScaleSize(size));
            // Keyed by the caller's PNG-style path, which is what the cache checks in
            // LoadCustomLargeImage and LoadCustomSmallImage.
            cache.AddOrUpdate(fileName, image);
            return image;
        }

        public class CustomImageColorDefinition
        {
            public CustomImageColorDefinition(string name, string colorHex, Color color)
            {
                Name = name;
                ColorHex = colorHex;
                Color = color;
            }

            public Color Color { get; set; }
            public string ColorHex { get; set; }
            public string Name { get; set; }
        }

        private static readonly List<CustomImageColorDefinition> definitions = new List<CustomImageColorDefinition>();
        /// <summary>
        /// Maps "SYS_" plus type ID to a connection type descriptor; it is filled only by the
        /// static constructor.
        /// </summary>
        private static readonly Hashtable descriptors = new Hashtable();
        private static readonly Dictionary<string, Image> largeImages = new Dictionary<string, Image>();
        private static readonly Dictionary<string, Image> smallImages = new Dictionary<string, Image>();

        /// <summary>
        /// Stays null until GetCustomLargesImages first runs.
        /// </summary>
        private static List<CustomImageSet> customImageSets;
    }
}
