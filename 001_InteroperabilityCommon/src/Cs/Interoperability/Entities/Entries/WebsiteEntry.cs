/*
 * Converts a website login entry between its typed form and the AssetEntry form, where URLs and
 * match detection types travel as arrays and custom fields travel as embedded entries. The
 * AssetEntry constructor fills the members from keyed properties, and ToAsset writes them back
 * under the same keys. UpdateDescription takes the first URL.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Core;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!WebLogin")]
    public partial class WebsiteEntry : HubEntry
    {
        /// <summary>
        /// Enum values travel as integers. The constructor casts each integer to
        /// MatchDetectionType, so an integer outside the enum still loads as that numeric value,
        /// and ToAsset casts each one back to long.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!MatchDtcType")]
        public MatchDetectionType[] MatchDetectionTypes { get; set; } = new MatchDetectionType[]{};

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Url")]
        public string[] Urls { get; set; } = new string[]{};

        /// <summary>
        /// Defaults to true, so an asset without an "!ExtEnabled" property loads with this flag
        /// enabled.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ExtEnabled")]
        public bool ExtEnabled { get; set; } = true;

        /// <summary>
        /// Has no property key attribute, but the constructor and ToAsset still read and write it
        /// under "!CustomFields".
        /// </summary>
        public List<PropCustomField> CustomFields { get; set; } = new List<PropCustomField>();

        public WebsiteEntry()
        {
            EntryDefinitionKey = ((EntryDefinitionKeyAttribute)GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute))).EntryDefinitionKey;
        }

        public WebsiteEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public WebsiteEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    // Converts the whole integer array, not just its first value, and keeps the
                    // order.
                    case "!MatchDtcType": MatchDetectionTypes = System.Array.ConvertAll(p.IntegerValues, intValue => (MatchDetectionType)intValue); break;
                    // Assigns the array that StringValues returns directly, without copying it
                    // here.
                    case "!Url": Urls = p.StringValues; break;
                    case "!ExtEnabled": ExtEnabled = p.BooleanValues.First(); break;
                    // Each embedded entry becomes a PropCustomField, and the new list replaces the
                    // empty default.
                    case "!CustomFields": CustomFields = p.Entries.Select(pc => new PropCustomField(pc)).ToList(); break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Website";
        }

        public override AssetEntry ToAsset()
        {
            AssetEntry assetEntry = base.ToAsset();

            assetEntry.Credentials = new AssetCredentials
            {
                Username = Credential.Username,
                Password = Credential.Password,
                Domain = Credential.Domain,
                PasswordQuality = Credential.PasswordQuality,
            };

            if (Credential.SourceCredentialID != System.Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Referenced;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary
                {
                    ID = Credential.SourceCredentialID
                };
            }

            // The custom fields property uses an overload with no type flag and wraps each field's
            // ToEmbeddedEntry result as an embedded entry rather than a referenced one.
            var properties = new System.Collections.Generic.List<AssetProperty>()
            {
                new AssetProperty("!MatchDtcType", AssetPropertyType.NoDataEntry | AssetPropertyType.Integer | AssetPropertyType.Array, System.Array.ConvertAll(MatchDetectionTypes, mdt => (long)mdt)),
                new AssetProperty("!Url", AssetPropertyType.NoDataEntry | AssetPropertyType.String | AssetPropertyType.Array, Urls),
                new AssetProperty("!ExtEnabled", AssetPropertyType.NoDataEntry | AssetPropertyType.Boolean, ExtEnabled),
                new AssetProperty("!CustomFields", CustomFields.Select(customField => new AssetEmbeddedOrReferencedEntry { EmbeddedEntry = customField.ToEmbeddedEntry() }).ToArray()),
            };

            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // FirstOrDefault gives null when Urls is empty, so a new entry with no URL gets a null
            // description. With Urls ["a", "b"], the description is "a".
            Description = Urls.FirstOrDefault();

            return Description;
        }

        public override void Encrypt(HubInstance instance)
        {
            Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            Credential.Decrypt(instance);
        }
    }
}
