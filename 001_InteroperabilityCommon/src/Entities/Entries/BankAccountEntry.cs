/*
 * Models a bank account hub entry, keyed "!BankInformation", as ten string fields. ToAsset turns
 * each field into a named asset property, and UpdateDescription uses the bank name as the display
 * text.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Attributes;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!BankInformation")]
    public class BankAccountEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BankName")]
        public string BankName { get; set; } = "";

        public BankAccountEntry() : base()
        {
            // The key comes from the class's own EntryDefinitionKey attribute; if the attribute is
            // absent, the cast yields null and this line throws.
            EntryDefinitionKey = (GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute)) as EntryDefinitionKeyAttribute).EntryDefinitionKey;            
        }

        /// <summary>
        /// Leaves the key and fields to the base constructor; BankName keeps its "" initializer and
        /// the other nine fields remain null.
        /// </summary>
        public BankAccountEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
         }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BankBranch")]
        public string BankBranch { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AccountType")]
        public string AccountType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AccountOwner")]
        public string AccountOwner { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!RoutingNumber")]
        public string RoutingNumber { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PIN")]
        public string PIN { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SWIFT")]
        public string SWIFT { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Phone")]
        public string Phone { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Address")]
        public string Address { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Contact")]
        public string Contact { get; set; }

        public override string GetEntryTypeName()
        {
            return "Bank Account";
        }

        public override AssetEntry ToAsset()
        {
            var asset = base.ToAsset();
            // Emits one property per field in a fixed order, each wrapping its value in a
            // one-element array, so a null field yields an array holding null. PIN is the only
            // property typed Sensitive and all others are Text. The key strings repeat the
            // PropertyDefinitionKey attributes, so renaming a key means changing both places.
            asset.Properties = new List<AssetProperty>() {
                new AssetProperty("!BankName", AssetPropertyType.Text, new[] { BankName }),
                new AssetProperty("!BankBranch", AssetPropertyType.Text, new[] { BankBranch }),
                new AssetProperty("!AccountType", AssetPropertyType.Text, new[] { AccountType }),
                new AssetProperty("!AccountOwner", AssetPropertyType.Text, new[] { AccountOwner }),
                new AssetProperty("!RoutingNumber", AssetPropertyType.Text, new[] { RoutingNumber }),
                new AssetProperty("!PIN", AssetPropertyType.Sensitive, new[] { PIN }),
                new AssetProperty("!SWIFT", AssetPropertyType.Text, new[] { SWIFT }),
                new AssetProperty("!Phone", AssetPropertyType.Text, new[] { Phone }),
                new AssetProperty("!Address", AssetPropertyType.Text, new[] { Address }),
                new AssetProperty("!Contact", AssetPropertyType.Text, new[] { Contact }),
            }.ToArray();

            return asset;
        }

        public override string UpdateDescription()
        {
            // Description becomes just BankName, which defaults to "", so an entry with no bank
            // name has an empty description.
            return Description = BankName;
        }
    }
}
