using System;
using System.Collections.Generic;

namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        /// <summary>Sets the value of the key, adding the key if missing.</summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The indexer setter adds a missing key and overwrites an existing one, so no lookup
            // is needed first.
            dictionary[key] = value;
        }

        /// <summary>Whether the array holds the value (compared with its Equals); false for no array.</summary>
        public static bool Exists<T>(this T[] array, T value)
        {
            // Array.IndexOf compares with the default equality comparer, so a null value matches a
            // null element.
            return array != null && Array.IndexOf(array, value) >= 0;
        }

        /// <summary>The texts joined with the separator between them (empty for none).</summary>
        public static string Concat(this IEnumerable<string> items, string separator)
        {
            // A null separator joins with nothing between. Null items inside the sequence come out
            // as empty text.
            return items == null ? string.Empty : string.Join(separator ?? string.Empty, items);
        }

        /// <summary>The local time of a UTC time (a time of unspecified kind is taken as UTC); null stays null.</summary>
        public static DateTime? ConvertUtcToLocalTime(this DateTime? utcDateTime)
        {
            if (!utcDateTime.HasValue)
            {
                return null;
            }

            DateTime value = utcDateTime.Value;
            // A Local value is returned untouched. An Unspecified value is relabelled as UTC
            // without shifting its clock time, then converted.
            return value.Kind == DateTimeKind.Local ? value : DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
