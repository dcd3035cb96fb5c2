/*
 * Small array and sequence helpers; most of them treat a null array, list or sequence as empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        public static readonly string[] Empty = new string[0];

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return true;
            }

            // Collections answer from Count without enumerating; only other sequences fall through
            // to Any, which starts an enumeration and reads at most one item.
            if (items is ICollection<T> collection)
            {
                return collection.Count == 0;
            }

            if (items is ICollection nonGeneric)
            {
                return nonGeneric.Count == 0;
            }

            return !items.Any();
        }

        public static T[] Concat<T>(T[] first, T[] second)
        {
            // A null array acts as empty, so Concat(null, {1}) gives {1}; duplicates are kept,
            // unlike Merge.
            return (first ?? new T[0]).Concat(second ?? new T[0]).ToArray();
        }

        // The items of both arrays, each once, in their first order.
        public static T[] Merge<T>(T[] first, T[] second)
        {
            // Union uses the default equality of T, so {1,2} and {2,3} give {1,2,3}.
            return (first ?? new T[0]).Union(second ?? new T[0]).ToArray();
        }

        public static int Remove<T>(List<T> list, Predicate<T> match)
        {
            return list == null ? 0 : list.RemoveAll(match);
        }

        public static T[] ToSingleArray<T>(this T item)
        {
            return new[] { item };
        }
    }
}
