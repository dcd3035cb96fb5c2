using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SerializationManager
    {
        /// <summary>
        /// Reads several serialized objects (e.g. entries read from a database); ok tells whether every text could be
        /// read. The objects read are returned in order, those that failed are left out.
        /// </summary>
        public static T[] LoadObjectFromString<T>(string[] values, out bool ok, bool silent)
        {
            ok = true;
            var result = new List<T>();
            // A null array gives an empty result with ok still true. Null or empty texts are
            // skipped without clearing ok.
            foreach (string value in values ?? new string[0])
            {
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }

                object item = LoadObjectFromString(value, typeof(T), silent);
                // A text that reads as null or as another type clears ok. With silent false, a bad
                // text throws instead.
                if (item is T typed)
                {
                    result.Add(typed);
                }
                else
                {
                    ok = false;
                }
            }

            return result.ToArray();
        }
    }
}
