/*
 * Turns objects into JSON text and back through Newtonsoft.Json, using one shared set of settings
 * so that text written here reads back the same way.
 */
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// JSON form of objects (entries, attachments, handbook pages) as the Hub stores them.
    /// </summary>
    public static class JsonManager
    {
        /// <summary>
        /// Null members are left out of the text, and unknown JSON members are skipped on reading.
        /// Collections that are read replace what the constructor made instead of being added to
        /// it.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string SaveObjectToString(object value, Formatting formatting = Formatting.Indented)
        {
            return JsonConvert.SerializeObject(value, formatting, Settings);
        }

        public static T LoadObjectFromString<T>(string value)
        {
            // Null or empty text gives default(T): null for classes, zero for numbers.
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(value, Settings);
        }
    }
}
