/*
 * Converts one text value stored under "!SIN" between this entry and an AssetEntry. The AssetEntry
 * constructor reads the value, and ToAsset writes it back as the only property, typed
 * ProtectedString. UpdateDescription builds a masked summary from it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!SIN")]
    public class SINEntry: HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SIN")]
        public string SIN { get; set; } = "";

        /// <summary>
        /// Reads the entry key from this class's own attribute by reflection.
        /// </summary>
        public SINEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        public SINEntry(AssetEntrySummary assetEntrySummary): base(assetEntrySummary)
        {

        }

        public SINEntry(AssetEntry assetEntry)
            : base(assetEntry)
        {
            // The always-true lambda makes All visit every property; only "!SIN" is read, and a
            // repeated one leaves the last value.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!SIN":
                        SIN = p.StringValues.First();
                        break;
                    default:
                        break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Social Security Number";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            var assetProperties = new List<AssetProperty>();

            assetProperties.Add(new AssetProperty("!SIN", AssetPropertyType.ProtectedString, SIN));

            assetEntry.Properties = assetProperties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            if (string.IsNullOrEmpty(SIN))
            {
                return Description = "";
            }

            // Example: "123456789" gives "***-***-789" (the text after the sixth character), while
            // "12345" gives "*****".
            return Description = SIN.Length > 6 ? "***-***-" + SIN.Substring(6) : new string('*', SIN.Length);
        }
    }
}
