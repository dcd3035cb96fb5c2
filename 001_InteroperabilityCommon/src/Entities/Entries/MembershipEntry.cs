/*
 * Membership entry with one value that serves both as its protected property and as its
 * description; entry and property share the key !Membership.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Membership")]
    public class MembershipEntry : HubEntry
    {
        public MembershipEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Same string as the class's entry key, but here it names the property, not the entry
        /// type.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Membership")]
        public string Membership { get; set; } = "";

        public override string GetEntryTypeName()
        {
            return "Membership";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            var assetProperties = new List<AssetProperty>
            {
                new AssetProperty("!Membership", AssetPropertyType.ProtectedString, Membership),
            };

            assetEntry.Properties = assetProperties.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // The description repeats the value itself.
            return Description = Membership;
        }
    }
}
