/*
 * Credential entry that writes its Credential object into the asset's Credentials block instead of
 * into properties, and hands encryption and decryption to that object.
 */
using System;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>A user name, password and domain (its own or those of another entry it refers to).</summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!Credential")]
    public class CredentialEntry : HubEntry
    {
        public CredentialEntry()
        {
            // The key is read from this type's own attribute, so the attribute and the stored key
            // cannot drift apart.
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        public override string GetEntryTypeName()
        {
            return "Credential";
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

            // A non-empty SourceCredentialID marks the credentials as referenced, with a summary
            // that carries only that ID.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Referenced;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary { ID = Credential.SourceCredentialID };
            }

            // An empty array rather than null, so HubInstance.WithDocumentation can filter the
            // properties when documentation is added.
            assetEntry.Properties = new AssetProperty[0];
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // A null user name gives an empty description rather than null.
            return Description = Credential.Username ?? string.Empty;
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
