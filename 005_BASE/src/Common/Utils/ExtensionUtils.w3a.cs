using System;
using System.Collections.Generic;

namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        /// <summary>Sets the value of the key, adding the key if missing.</summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>The local time of a UTC time (a time of unspecified kind is taken as UTC); null stays null.</summary>
        public static DateTime? ConvertUtcToLocalTime(this DateTime? utcDateTime)
        {
            if (!utcDateTime.HasValue)
            {
                return null;
            }

            DateTime value = utcDateTime.Value;
            return value.Kind == DateTimeKind.Local ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
