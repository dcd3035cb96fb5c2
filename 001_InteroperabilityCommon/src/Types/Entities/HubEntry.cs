/*
 * Converts between the hub's abstract entry model and the asset DTOs (AssetEntry,
 * AssetEntrySummary) in both directions. The constructors copy identity, naming, tags and
 * credential data from an asset. ToAsset either builds a new asset or merges this entry into an
 * existing one. The merge writes scalar fields and credentials first. It then uses reflection to
 * push each attribute-tagged property into the asset's property array, and finally rebuilds the
 * SSH port-forward properties for the two SSH entry definition keys.
 */
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Cryptography.Exceptions;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Document;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Common;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// Base for concrete entry types; derived classes supply descriptions, type names, encryption
    /// hooks and their own property-bearing members.
    /// </summary>
    public abstract class HubEntry : ISensitiveDataHolder
    {
        /// <summary>
        /// Initialized here so Credential is non-null after the parameterless constructor and after
        /// either mapping constructor returns early on null input.
        /// </summary>
        public PropCredential Credential { get; set; } = new PropCredential();

        protected HubEntry()
        {
        }

        /// <summary>
        /// Expects assetEntry.Credentials to be non-null, since its members are read without a
        /// check.
        /// </summary>
        protected HubEntry(AssetEntry assetEntry)
        {
            // A null asset leaves every property at its default instead of throwing.
            if (assetEntry == null)
            {
                return;
            }

            ID = assetEntry.ID;
            VaultID = assetEntry.ParentFolderID;
            EntryDefinitionKey = assetEntry.EntryDefinitionKey;
            Name = assetEntry.Name;
            Description = assetEntry.Description;
            Credential = new PropCredential()
            {
                Domain = assetEntry.Credentials.Domain,
                Password = assetEntry.Credentials.Password,
                Username = assetEntry.Credentials.Username,
                PasswordQuality = assetEntry.Credentials.PasswordQuality,
                passwordTemplateEnforcementEnum = assetEntry.Credentials.PasswordTemplateEnforcement,
                PasswrodTemplateSelectionEnum = assetEntry.Credentials.PasswordTemplateSelection
            };

            // The template and source entry are optional references, so only their IDs are copied
            // and only when present.
            if (assetEntry.Credentials.PasswordTemplate != null)
            {
                Credential.PasswordTemplateID = assetEntry.Credentials.PasswordTemplate.ID;
            }

            if (assetEntry.Credentials.SourceEntry != null)
            {
                Credential.SourceCredentialID = assetEntry.Credentials.SourceEntry.ID;
            }

            Tags = assetEntry.Tags;
            SecurityRight = assetEntry.SecurityRightKeys;
        }

        /// <summary>
        /// A summary carries no credentials or security rights, so Credential stays the empty
        /// default and SecurityRight stays null.
        /// </summary>
        protected HubEntry(AssetEntrySummary assetEntrySummary)
        {
            if (assetEntrySummary == null)
            {
                return;
            }

            ID = assetEntrySummary.ID;
            VaultID = assetEntrySummary.ParentFolderID;
            EntryDefinitionKey = assetEntrySummary.EntryDefinitionKey;
            Name = assetEntrySummary.Name;
            Description = assetEntrySummary.Description;
            Tags = assetEntrySummary.Tags;
        }

        public Guid? VaultID { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Documentation { get; set; }
        public string EntryDefinitionKey { get; set; }
        public string[] Tags { get; set; }
        public string[] SecurityRight { get; set; }

        public virtual AssetEntry ToAsset()
        {
            UpdateDescription();

            return new AssetEntry
            {
                Name = Name,
                EntryDefinitionKey = EntryDefinitionKey,
                ParentFolderID = VaultID,
                ID = ID,
                Tags = Tags,
                SecurityRightKeys = SecurityRight,
                Description = Description
            };
        }
        /// <summary>
        /// ToAsset(AssetEntry) writes this return value into the target's Description, so a type
        /// that does not override it ends up with an empty description.
        /// </summary>
        public virtual string UpdateDescription() 
        {
            return string.Empty;
        }

        public virtual string GetEntryTypeName()
        {
            return "";
        }

        /// <summary>
        /// No-op hooks that derived types can override to transform sensitive values using the
        /// given instance.
        /// </summary>
        public virtual void Encrypt(HubInstance instance) { }
        public virtual void Decrypt(HubInstance instance) { }

        /// <summary>
        /// Merges this entry into an existing asset in place and returns that same instance.
        /// Properties the asset already has are overwritten, and missing ones are appended.
        /// </summary>
        public AssetEntry ToAsset(AssetEntry assetEntryToUpdate)
        {
            // The freshly built asset serves only as the source of AssetProperty objects that the
            // target does not contain yet.
            var assetEntryAllProperties = ToAsset();
            
            assetEntryToUpdate.ID = ID;
            assetEntryToUpdate.ParentFolderID = this.VaultID;
            assetEntryToUpdate.EntryDefinitionKey = this.EntryDefinitionKey;
            assetEntryToUpdate.Name = this.Name;
            assetEntryToUpdate.Description = this.UpdateDescription();

            // A non-empty SourceCredentialID means credentials are linked from another entry. In
            // that case the inline domain, username and password on the target are left as they
            // were.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntryToUpdate.Credentials.Source = AssetCredentialsSource.Entry;

                var sourceAssetEntry = new AssetEntrySummary
                {
                    ID = Credential.SourceCredentialID
                };

                assetEntryToUpdate.Credentials.SourceEntry = sourceAssetEntry;
            }
            else
            {
                assetEntryToUpdate.Credentials.Source = AssetCredentialsSource.Inline;
                assetEntryToUpdate.Credentials.Domain = Credential.Domain;
                assetEntryToUpdate.Credentials.Password = Credential.Password;
                assetEntryToUpdate.Credentials.Username = Credential.Username;
            }

            assetEntryToUpdate.Credentials.PasswordQuality = Credential.PasswordQuality;

            assetEntryToUpdate.Tags = Tags;
            assetEntryToUpdate.SecurityRightKeys = SecurityRight;

            assetEntryToUpdate.Credentials.PasswordTemplateSelection = Credential.PasswrodTemplateSelectionEnum;
            assetEntryToUpdate.Credentials.PasswordTemplateEnforcement = Credential.passwordTemplateEnforcementEnum;

            // The template reference is set only for SpecificTemplate with a real ID. In every
            // other case it is replaced by a summary with Guid.Empty, so a previous template does
            // not survive.
            if (Credential.PasswrodTemplateSelectionEnum == PasswordTemplateSelectionEnum.SpecificTemplate &&
                Credential.PasswordTemplateID != Guid.Empty)
            {
                assetEntryToUpdate.Credentials.PasswordTemplate = new AssetPasswordTemplateSummary
                {
                    ID = Credential.PasswordTemplateID
                };
            }
            else
            {
                assetEntryToUpdate.Credentials.PasswordTemplate = new AssetPasswordTemplateSummary
                {
                    ID = Guid.Empty
                };
            }

            // Assumes that any asset with a document corresponds to a DocumentEntry. For other
            // derived types this cast throws InvalidCastException.
            if (assetEntryToUpdate.HasDocument)
            {
                var myDocumentEntry = (DocumentEntry)this;

                assetEntryToUpdate.DocumentWithContent.Content = myDocumentEntry.File;
                assetEntryToUpdate.DocumentWithContent.MediaType = myDocumentEntry.MediaType;
                assetEntryToUpdate.DocumentWithContent.Filename = myDocumentEntry.Filename;
            }

            var assetEntryToUpdatePropertiesList = assetEntryToUpdate.Properties.ToList();

            // All is used only to visit every public property carrying
            // PropertyDefinitionKeyAttribute. The lambda always returns true, so iteration never
            // stops early.
            GetType().GetProperties().Where(p => p.GetCustomAttribute<PropertyDefinitionKeyAttribute>() != null).All(p =>
            {
                dynamic propertyValue = p.GetValue(this);
                // The lookup runs against assetEntryToUpdate.Properties, which is reassigned after
                // each append. As a result, a key added earlier in this loop is found again by a
                // later property with the same key.
                var assetPropertyToUpdate = assetEntryToUpdate.Properties.FirstOrDefault(pp => pp?.PropertyDefinitionKey == p.GetCustomAttribute<PropertyDefinitionKeyAttribute>()?.PropertyDefinitionKey);
                if (assetPropertyToUpdate != null)
                {
                    SetHubPropertyToAssetEntryProperty(propertyValue, ref assetPropertyToUpdate);
                }
                else
                {
                    // Null values and a default DateTime are treated as unset, so no new property
                    // is created for them. Existing properties, by contrast, are always passed to
                    // the setter.
                    if (propertyValue != null && (!(propertyValue is DateTime) || propertyValue != default(DateTime)))
                    {
                        var newAssetProperty = assetEntryAllProperties.Properties.FirstOrDefault(ppp => ppp.PropertyDefinitionKey == p.GetCustomAttribute<PropertyDefinitionKeyAttribute>()?.PropertyDefinitionKey);

                        assetEntryToUpdatePropertiesList.Add(newAssetProperty);
                        assetEntryToUpdate.Properties = assetEntryToUpdatePropertiesList.ToArray();
                    }
                }
                
                return true;
            });

            // The port-forward list is not tagged with the attribute, so it is rebuilt here. The
            // first existing "!PortForwards" property is dropped and a new one is added holding
            // every PortForwards item as an embedded entry.
            if (assetEntryToUpdate.EntryDefinitionKey == "!SshPortForward")
            {
                //Add or Modify the Port forward property
                var portForwardsIndex = assetEntryToUpdatePropertiesList.FindIndex(pf => pf.PropertyDefinitionKey == "!PortForwards");
                if (portForwardsIndex >= 0)
                {
                    assetEntryToUpdatePropertiesList.RemoveAt(portForwardsIndex);
                }
                var portForwards = ((SSHPortForwardEntry)this).PortForwards.Select(portForward => new AssetEmbeddedOrReferencedEntry { EmbeddedEntry = portForward.ToEmbeddedEntry() }).ToList();
                assetEntryToUpdatePropertiesList.Add(new AssetProperty("!PortForwards",portForwards.ToArray()));
            }

            // Same replacement for tunnels, except there is a single PortForward, wrapped in a
            // one-element array under "!PortForward".
            if (assetEntryToUpdate.EntryDefinitionKey == "!SshTunnel")
            {
                //Add or Modify the Port forward property
                var portForwardIndex = assetEntryToUpdatePropertiesList.FindIndex(pf => pf.PropertyDefinitionKey == "!PortForward");
                if (portForwardIndex >= 0)
                {
                    assetEntryToUpdatePropertiesList.RemoveAt(portForwardIndex);
                }
                var portForward = new AssetEmbeddedOrReferencedEntry { EmbeddedEntry = ((SSHTunnelEntry)this).PortForward.ToEmbeddedEntry() };
                assetEntryToUpdatePropertiesList.Add(new AssetProperty("!PortForward", new[] { portForward }));
            }

            // Final write-back; the SSH changes above exist only in the list until this line.
            assetEntryToUpdate.Properties = assetEntryToUpdatePropertiesList.ToArray();

            return assetEntryToUpdate;
        }

        /// <summary>
        /// Branches run in order string, bool, DateTime, long, then enum. Each match replaces the
        /// whole typed array with a single value. For example, a long 5 becomes IntegerValues {5}.
        /// A null value matches no branch and leaves the property unchanged.
        /// </summary>
        private void SetHubPropertyToAssetEntryProperty(dynamic propertyValue, ref AssetProperty assetPropertyToUpdate)
        {
            if (propertyValue is string)
            {
                assetPropertyToUpdate.StringValues = new[] { (string)propertyValue };
            }
            else if (propertyValue is bool)
            {
                assetPropertyToUpdate.BooleanValues = new[] {(bool)propertyValue};
            }
            else if (propertyValue is DateTime)
            {
                assetPropertyToUpdate.DateValues = new[] {(DateTime)propertyValue};
            }
            else if (propertyValue is long)
            {
                assetPropertyToUpdate.IntegerValues = new[] {(long)propertyValue};
            }
            else if (propertyValue != null && Enum.IsDefined(propertyValue.GetType(), propertyValue))
            {
                assetPropertyToUpdate.IntegerValues = new[] {(long) propertyValue};
            }
        }
    }
}
