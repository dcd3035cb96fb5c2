using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Keywords (tags) of entries. An entry's keywords are one text: words separated by spaces, a keyword holding
    /// spaces between double quotes.
    /// </summary>
    public static class KeywordsManager
    {
        /// <summary>The keywords of the entries with their use counts, those of <paramref name="currentKeywords"/> selected.</summary>
        public static SortableBindingList<Keyword> GetKeywords(string currentKeywords, Connection[] connections)
        {
            var selected = new HashSet<string>(Split(currentKeywords), StringComparer.OrdinalIgnoreCase);
            var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (Connection connection in (connections ?? new Connection[0]).Where(c => c != null))
            {
                foreach (string keyword in Split(connection.MetaInformation.Keywords).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    counts[keyword] = counts.TryGetValue(keyword, out int count) ? count + 1 : 1;
                }
            }

            foreach (string keyword in selected.Where(k => !counts.ContainsKey(k)))
            {
                counts[keyword] = 0;
            }

            var list = new SortableBindingList<Keyword>();
            foreach (var pair in counts.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
            {
                list.Add(new Keyword(pair.Key, pair.Value, selected.Contains(pair.Key)));
            }

            return list;
        }

        /// <summary>The keywords of all the entries of the data source, those of <paramref name="currentKeywords"/> selected.</summary>
        public static Keyword[] GetKeywords(string currentKeywords)
        {
            return GetKeywords(currentKeywords, Kernel.ConnectionService.Connections).ToArray();
        }

        /// <summary>The keywords of a keyword text.</summary>
        public static string[] Split(string keywords)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in keywords ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    Flush();
                }
                else
                {
                    current.Append(c);
                }
            }

            Flush();
            return result.ToArray();

            void Flush()
            {
                if (current.Length > 0)
                {
                    result.Add(current.ToString());
                    current.Clear();
                }
            }
        }

        /// <summary>The keyword text of keywords (quoted when they hold spaces).</summary>
        public static string Join(IEnumerable<string> keywords)
        {
            return string.Join(" ", (keywords ?? Enumerable.Empty<string>()).Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.IndexOf(' ') >= 0 ? "\"" + k + "\"" : k));
        }
    }
}
