/*
 * Driver's license entry with a single license number, sent as a protected property under the same
 * key as its attribute.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!DriverLicense")]
    public class DriverLicenseEntry : HubEntry
    {
        public DriverLicenseEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LicenseNumber")]
        public string LicenseNumber { get; set; } = "";

        public override string GetEntryTypeName()
        {
            return "Driver's License";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            var assetProperties = new List<AssetProperty>
            {
                new AssetProperty("!LicenseNumber", AssetPropertyType.ProtectedString, LicenseNumber),
            };

            // Replaces any properties set by base.ToAsset with this one-element array.
            assetEntry.Properties = assetProperties.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Unlike CreditCardEntry, the number is used unmasked as the description; an empty
            // number gives an empty description.
            return Description = LicenseNumber;
        }
    }
}
