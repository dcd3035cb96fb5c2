using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A saved search: criteria (each a search item type and a value) with a name and a description.</summary>
    [Serializable]
    public class SearchItemParameters
    {
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public List<SearchItemData> Data { get; set; } = new List<SearchItemData>();

        public SearchItemParameters Clone()
        {
            var clone = new SearchItemParameters { Name = this.Name, Description = this.Description };
            foreach (var item in this.Data)
            {
                clone.Data.Add(new SearchItemData { SearchItemType = item.SearchItemType, Value = item.Value });
            }

            return clone;
        }
    }

    /// <summary>One criterion of a search.</summary>
    [Serializable]
    public class SearchItemData
    {
        public SearchItemType SearchItemType { get; set; }

        public string Value { get; set; } = string.Empty;
    }
}
