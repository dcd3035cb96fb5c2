using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class SortableBindingListExtensions
    {
        /// <summary>A sortable binding list holding the items in their order.</summary>
        public static SortableBindingList<T> ToSortableBindingList<T>(this IEnumerable<T> items)
        {
            return new SortableBindingList<T>(items?.ToList() ?? new List<T>());
        }
    }
}
