/*
 * Converts a Wayk connection entry between its typed form and the keyed-property AssetEntry form,
 * using the three keys declared on its properties in both directions. Its credential carries only
 * a password and its quality, and the description is the Target text.
 */
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Core;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!WaykConnection")]
    public class WaykEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Target")]
        public string Target { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PrefAuthType")]
        public long PrefAuthType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Scaled")]
        public bool Scaled { get; set; }

        public WaykEntry()
        {
            // Takes the "!WaykConnection" key from the attribute on the runtime type, as the other
            // entry types do.
            EntryDefinitionKey = ((EntryDefinitionKeyAttribute)GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute))).EntryDefinitionKey;
        }

        public WaykEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public WaykEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // The lambda always returns true, so every property is visited. Unknown keys are
            // ignored, a repeated key overwrites the earlier value, and an empty value array makes
            // First throw.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Target": Target = p.StringValues.First(); break;
                    case "!PrefAuthType": PrefAuthType = p.IntegerValues.First(); break;
                    case "!Scaled": Scaled = p.BooleanValues.First(); break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Wayk";
        }

        public override AssetEntry ToAsset()
        {
            AssetEntry assetEntry = base.ToAsset();

            // Unlike the VNC and website entries, this copies no username or domain, so any
            // Credential.Username or Credential.Domain is dropped from the asset.
            assetEntry.Credentials = new AssetCredentials
            {
                Password = Credential.Password,
                PasswordQuality = Credential.PasswordQuality,
            };

            // With a non-empty source ID, the credential becomes a reference holding only that ID,
            // and the password copied above is still kept.
            if (Credential.SourceCredentialID != System.Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Referenced;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary
                {
                    ID = Credential.SourceCredentialID
                };
            }

            var properties = new System.Collections.Generic.List<AssetProperty>()
            {
                new AssetProperty("!Target", AssetPropertyType.String, Target),
                new AssetProperty("!PrefAuthType", AssetPropertyType.Integer, PrefAuthType),
                new AssetProperty("!Scaled", AssetPropertyType.Boolean, Scaled),
            };

            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Target is used as it stands, so an empty Target gives an empty description.
            Description = Target;
            
            return Description;
        }

        public override void Encrypt(HubInstance instance)
        {
            // Encryption covers only the credential; Target and the other settings are not
            // changed.
            Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            Credential.Decrypt(instance);
        }
    }
}
