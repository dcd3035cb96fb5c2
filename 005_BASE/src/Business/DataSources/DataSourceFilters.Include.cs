using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class DataSourceFilters
    {
        /// <summary>
        /// Whether the entry is loaded: with no filter, every entry is; otherwise an entry whose folder is a filter
        /// folder or under one, whose name matches a filter (* and ? as wildcards, case ignored), or a folder on the
        /// way to a filter folder (so that the tree can show it).
        /// </summary>
        public bool Include(Connection connection)
        {
            if (!HasFilters)
            {
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            string[] folders = (connection.Groups ?? new string[0]).Where(g => !string.IsNullOrEmpty(g)).ToArray();
            bool isFolder = connection.ConnectionType == ConnectionType.Group;
            // Blank filters are skipped, and a trailing backslash is dropped so that
            // "Servers\Web\" matches like "Servers\Web".
            foreach (string filter in Filters.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => f.Trim().TrimEnd('\\')))
            {
                // The second test runs only for folder entries. It keeps the parents of a filter
                // folder in the tree: with filter "A\B", a folder entry whose group is "A" is
                // loaded.
                if (folders.Any(folder => IsSameOrUnder(folder, filter) || (isFolder && IsSameOrUnder(filter, folder))))
                {
                    return true;
                }

                if (MatchesName(connection.Name, filter))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsSameOrUnder(string path, string parent)
        {
            // The separator is appended so that "AB" is not counted as under "A".
            return string.Equals(path, parent, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(parent + "\\", StringComparison.OrdinalIgnoreCase);
        }

        private static bool MatchesName(string name, string filter)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Regex.Escape turns * into \* and ? into \?, which are then turned back into
            // wildcards. The anchors make the whole name match: "web*" matches "Web01" but not
            // "MyWeb".
            string pattern = "^" + Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }
    }
}
