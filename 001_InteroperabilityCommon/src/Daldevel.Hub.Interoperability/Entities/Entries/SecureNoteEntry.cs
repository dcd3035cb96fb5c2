/*
 * Maps a secure note between typed properties and the generic AssetEntry form. The AssetEntry
 * constructor reads the "!Note" text and the "!StartHidden" flag, and ToAsset writes both back as
 * a new property array. The parameterless constructor takes its entry key from the class
 * attribute.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Note")]
    public class SecureNoteEntry : HubEntry
    {
        public SecureNoteEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        public SecureNoteEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {

        }

        public SecureNoteEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // The lambda returns true, so All visits every property. The flag comes from
            // BooleanValues and the text from StringValues, and First throws if the matched list
            // is empty.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Note":
                        Note = p.StringValues.First();
                        break;
                    case "!StartHidden":
                        StartHidden = p.BooleanValues.First();
                        break;

                }
                return true;
            });
        }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Note")]
        public string Note { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!StartHidden")]
        public bool StartHidden { get; set; }

        public override string GetEntryTypeName()
        {
            return "Secure Note";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            var properties = new List<AssetProperty>();

            properties.Add(new AssetProperty("!Note", AssetPropertyType.PTSensitiveString, Note));
            properties.Add(new AssetProperty("!StartHidden", AssetPropertyType.PTMsTsOptionBool, StartHidden));


            // Replaces whatever Properties base.ToAsset set, leaving just these two.
            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }
    }
}
