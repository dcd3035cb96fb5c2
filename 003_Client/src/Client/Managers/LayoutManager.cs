/*
 * Reads and writes one layout object per type as indented JSON, in a file named after the type in
 * the configuration directory. I/O, access and JSON errors are logged and turn into a null result
 * or a skipped save.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // Keeps the layout of the windows (sizes, dividers) in a JSON file of the configuration directory, one file per
    // kind of layout.
    public static class LayoutManager
    {
        public static T LoadLayout<T>() where T : class
        {
            string fileName = GetFileName(typeof(T));
            // A missing file gives null, as does an unreadable or malformed one below, so callers
            // must handle null.
            if (!File.Exists(fileName))
                return null;

            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                LogManager.LogError(ex);
                return null;
            }
        }

        public static void SaveLayout<T>(T layout) where T : class
        {
            // A null layout writes nothing and leaves any earlier file in place.
            if (layout == null)
                return;

            try
            {
                File.WriteAllText(GetFileName(typeof(T)), JsonConvert.SerializeObject(layout, Formatting.Indented));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogManager.LogError(ex);
            }
        }

        /// <summary>
        /// Only the type's short name is used, so a type named MainLayout maps to MainLayout.json.
        /// </summary>
        private static string GetFileName(Type layoutType) => Path.Combine(FileManager.ConfigurationDirectory, layoutType.Name + ".json");
    }
}
