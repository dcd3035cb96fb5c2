/*
 * Converts a computer entry, whose one setting is a hostname, between its typed form and the
 * generic AssetEntry form. The AssetEntry constructor picks the "!Hostname" property from the
 * asset. ToAsset writes that property back along with credentials that also carry a password
 * template reference, enforcement and selection. Encrypt and Decrypt only pass the instance to the
 * inherited Credential.
 */
using System;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// "!Host" is the entry definition key, while the hostname itself sits under the separate
    /// property key "!Hostname".
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!Host")]
        public class ComputerEntry : HubEntry
        {
            [PropertyDefinitionKey(PropertyDefinitionKey = "!Hostname")]
            public string Computer { get; set; } = "";

            public ComputerEntry()
            {
                // Takes the key from the attribute on the runtime type. A type without that
                // attribute would make this line throw.
                this.EntryDefinitionKey = this.GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
            }

            public ComputerEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
            {

            }

            public ComputerEntry(AssetEntry assetEntry) : base(assetEntry)
            {
                // Both branches return true, so All visits every property. Other keys are skipped,
                // a repeated "!Hostname" leaves the last value, and an empty StringValues makes
                // First throw.
                assetEntry.Properties.All(p => {
                if (p.PropertyDefinitionKey == "!Hostname")
                {
                    Computer = p.StringValues.First();
                }
                else
                {
                    return true;
                }
                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Computer";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            // Beyond the basic fields, the password template is referenced by a summary carrying
            // only PasswordTemplateID.
            assetEntry.Credentials = new AssetCredentials()
            {
                Username = Credential.Username,
                Password = Credential.Password,
                Domain = Credential.Domain,
                PasswordQuality = Credential.PasswordQuality,
                PasswordTemplate = new AssetPasswordTemplateSummary()
                {
                    ID = Credential.PasswordTemplateID
                },
                PasswordTemplateEnforcement = Credential.passwordTemplateEnforcementEnum,
                PasswordTemplateSelection = Credential.PasswrodTemplateSelectionEnum
            };

            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Credential;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary()
                {
                    ID = Credential.SourceCredentialID
                };
            }

            // The hostname is written with AssetPropertyType.Host, not String, while the
            // constructor reads it from StringValues.
            assetEntry.Properties = new[]
            {
                new AssetProperty("!Hostname", AssetPropertyType.Host, Computer)
            }.ToList().ToArray();


            return assetEntry;
        }

        /// <summary>
        /// Description becomes the hostname and is returned; a new entry yields an empty string.
        /// </summary>
        public override string UpdateDescription()
        {
            return this.Description = Computer;
        }

        public override void Encrypt(HubInstance instance)
        {
            this.Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            this.Credential.Decrypt(instance);
        }
    } 

}
