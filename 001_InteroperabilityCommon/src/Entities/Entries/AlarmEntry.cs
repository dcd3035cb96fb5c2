/*
 * Models an alarm hub entry, keyed "!Alarm", that holds an alarm code and an employee name and
 * code. ToAsset flattens these fields into asset properties, and UpdateDescription builds the
 * display text from the employee fields.
 */
using System.Reflection;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Attributes;
using System.Collections.Generic;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Alarm")]
    public class AlarmEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EmpName")]
        public string EmpName { get; set; } = "";
        
        public AlarmEntry() : base()
        {
            // The key is read from the runtime type's EntryDefinitionKey attribute, so the type
            // must carry that attribute or the null cast result throws here.
            EntryDefinitionKey = (GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute)) as EntryDefinitionKeyAttribute).EntryDefinitionKey;            
        }

        public AlarmEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
         }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlarmCode")]
        public string AlarmCode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!EmpCode")]
        public string EmpCode { get; set; }

        public override string GetEntryTypeName()
        {
            return "Alarm";
        }

        public override AssetEntry ToAsset()
        {
            var asset = base.ToAsset();
            // Replaces any properties base.ToAsset set with exactly these three; AlarmCode is the
            // only one typed Sensitive.
            asset.Properties = new List<AssetProperty>() {
                new AssetProperty("!AlarmCode", AssetPropertyType.Sensitive, new[] { AlarmCode }),
                new AssetProperty("!EmpName", AssetPropertyType.Text, new[] { EmpName }),
                new AssetProperty("!EmpCode", AssetPropertyType.Text, new[] { EmpCode }),
            }.ToArray();

            return asset;
        }

        public override string UpdateDescription()
        {
            // Example: EmpName "Lobby" and EmpCode "7" give "Lobby (7)", while a null or empty
            // EmpCode gives just "Lobby". The result is also stored in Description.
            return Description = $"{EmpName}{(!string.IsNullOrEmpty(EmpCode) ? $" ({EmpCode})" : "")}";
        }
    }
}
