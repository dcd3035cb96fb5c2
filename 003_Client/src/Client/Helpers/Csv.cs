using System.Collections.Generic;
using System.Linq;

namespace Client.Helpers
{
    /// <summary>Comma-separated values (RFC 4180) for the exports of the client's lists.</summary>
    public static class Csv
    {
        public const char Separator = ',';

        /// <summary>One CSV line of the items: an item holding the separator, a quote or a line break is quoted, its quotes doubled.</summary>
        public static string WriteCsvItems(IEnumerable<string> items)
        {
            return string.Join(Separator.ToString(), (items ?? Enumerable.Empty<string>()).Select(Escape));
        }

        private static string Escape(string item)
        {
            if (string.IsNullOrEmpty(item))
                return string.Empty;

            if (item.IndexOfAny(new[] { Separator, '"', '\r', '\n' }) < 0 && item.Trim() == item)
                return item;

            return "\"" + item.Replace("\"", "\"\"") + "\"";
        }
    }
}
