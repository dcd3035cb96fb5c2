/*
 * Maps a safety-deposit record between five typed string properties and the generic AssetEntry
 * form, matched by "!"-prefixed keys. The AssetEntry constructor copies each matching property
 * into its field, and ToAsset writes all five back under the same keys, so the two directions stay
 * in step. The parameterless constructor takes its entry key from the class attribute, and
 * UpdateDescription copies Institution into Description.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!SafetyDeposit")]
    public class SafetyDepositEntry : HubEntry
    {
        public SafetyDepositEntry()
        {
            // Reads "!SafetyDeposit" from the class attribute rather than repeating the literal.
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        public SafetyDepositEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {

        }

        public SafetyDepositEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All serves as a loop here: the lambda always returns true, so every property is
            // visited. Unlisted keys are ignored, a repeated key leaves the last value seen, and
            // First throws if a matched property has no string values.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Institution":
                        Institution = p.StringValues.First();
                        break;
                    case "!Address":
                        Address = p.StringValues.First();
                        break;
                    case "!Phone":
                        Phone = p.StringValues.First();
                        break;
                    case "!BoxNumber":
                        BoxNumber = p.StringValues.First();
                        break;
                    case "!Passcode":
                        Passcode = p.StringValues.First();
                        break;

                }
                return true;
            });
        }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Institution")]
        public string Institution { get; set; } = "";
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Address")]
        public string Address { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Phone")]
        public string Phone { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BoxNumber")]
        public string BoxNumber { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Passcode")]
        public string Passcode { get; set; }

        public override string GetEntryTypeName()
        {
            return "Safety Deposit";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            
            var properties = new List<AssetProperty>();

            properties.Add(new AssetProperty("!Institution", AssetPropertyType.PTHostname, Institution));
            properties.Add(new AssetProperty("!Address", AssetPropertyType.PTHostname, Address));
            properties.Add(new AssetProperty("!Phone", AssetPropertyType.PTHostname, Phone));
            properties.Add(new AssetProperty("!BoxNumber", AssetPropertyType.PTSensitiveString, BoxNumber));
            properties.Add(new AssetProperty("!Passcode", AssetPropertyType.PTSensitiveString, Passcode));
            

            // Overwrites whatever Properties the base call produced, leaving exactly these five,
            // in this order.
            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Assigns and returns in one expression: Description becomes Institution, and that
            // same value is returned.
            return Description = Institution;
        }
    }
}
