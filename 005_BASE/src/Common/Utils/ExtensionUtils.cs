/*
 * Extension helpers over sequences and lists: ForEach runs its action at once, while DistinctBy
 * yields lazily as its result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.Utils
{
    public static partial class ExtensionUtils
    {
        // Runs the action on every item now and hands the items back.
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (items == null)
            {
                return Enumerable.Empty<T>();
            }

            // A list is used as it is. Any other sequence is copied once, so the action and the
            // caller see the same items without the source being enumerated twice.
            var list = items as IList<T> ?? items.ToList();
            foreach (T item in list)
            {
                action(item);
            }

            return list;
        }

        // Removes every item that matches and tells how many were removed.
        public static int Remove<T>(this List<T> items, Predicate<T> match)
        {
            return items.RemoveAll(match);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            // Nothing runs until the result is enumerated. The first item for each key is kept and
            // later ones are dropped, so keys "a", "b", "a" keep the first and second items.
            var seen = new HashSet<TKey>();
            foreach (T item in items)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}
