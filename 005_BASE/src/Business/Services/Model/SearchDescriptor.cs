using System;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>One criterion kind of the advanced search: tells whether an entry matches a value.</summary>
    public class SearchDescriptor
    {
        private readonly Func<Connection, string> field;

        public SearchDescriptor(SearchItemType searchItemType, string name, Func<Connection, string> field)
        {
            this.SearchItemType = searchItemType;
            this.Name = name;
            this.field = field;
        }

        public SearchItemType SearchItemType { get; }

        public string Name { get; }

        /// <summary>True when the entry's field contains the value (case-insensitive); an empty value matches all.</summary>
        public virtual bool IsMatch(Connection connection, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            string text = this.field(connection) ?? string.Empty;
            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, value, CompareOptions.IgnoreCase) >= 0;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
