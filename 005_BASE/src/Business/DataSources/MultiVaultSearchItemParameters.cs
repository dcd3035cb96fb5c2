using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Criteria of a search through all vaults of a data source.</summary>
    public class MultiVaultSearchItemParameters
    {
        public MultiVaultSearchItemData[] Data { get; set; } = new MultiVaultSearchItemData[0];

        /// <summary>True when the entry matches every criterion holding a value (text criteria: name, host, user, ...).</summary>
        public bool Matches(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            foreach (MultiVaultSearchItemData item in Data ?? new MultiVaultSearchItemData[0])
            {
                if (string.IsNullOrEmpty(item?.Value))
                {
                    continue;
                }

                string[] fields = { connection.Name, connection.Group, connection.Url, connection.Description, connection.HostUserName };
                if (!fields.Any(f => !string.IsNullOrEmpty(f) && f.IndexOf(item.Value, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class MultiVaultSearchItemData
    {
        public SearchItemType SearchItemType { get; set; }

        public string Value { get; set; }
    }
}
