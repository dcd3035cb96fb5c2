/*
 * Returns a new array of password list items ordered by the chosen priority; a null input yields
 * null, not an empty array.
 */
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordListHelper
    {
        public static PasswordListItem[] SortPasswordListItems(PasswordListItem[] items, PasswordListSortPriority sortPriority)
        {
            if (items == null) { return null; }

            switch (sortPriority)
            {
                case PasswordListSortPriority.User:
                    return items.OrderBy(x => x.User).ToArray();
                case PasswordListSortPriority.Description:
                    return items.OrderBy(x => x.Description).ToArray();
                default:
                    // Any other priority puts the highest SortPriority first and breaks ties by
                    // User in ascending order.
                    return items.OrderByDescending(x => x.SortPriority).ThenBy(x => x.User).ToArray();
            }
        }
    }
}
