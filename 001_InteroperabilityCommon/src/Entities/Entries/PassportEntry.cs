/*
 * Passport entry with holder names, country, a gender number, an expiry date and the passport
 * number. ToAsset sends them as typed properties under their attribute keys, with only the number
 * as ProtectedString, and the number also becomes the description.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Passport")]
    public class PassportEntry : HubEntry
    {
        public PassportEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Country")]
        public string Country { get; set; } = "";

        /// <summary>
        /// Non-nullable, so an entry whose date is never set holds DateTime.MinValue and sends
        /// that, unlike the nullable dates of CreditCardEntry.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ExpirationDate")]
        public DateTime ExpirationDate { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!FirstName")]
        public string FirstName { get; set; } = "";

        /// <summary>
        /// A long sent as an Integer property, 0 by default; this class gives its values no
        /// meaning.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Gender")]
        public long Gender { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LastName")]
        public string LastName { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!MiddleName")]
        public string MiddleName { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PassportNumber")]
        public string PassportNumber { get; set; } = "";

        public override string GetEntryTypeName()
        {
            return "Passport";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            // Seven properties, listed in the same alphabetical order as the fields; each key must
            // equal the matching attribute's.
            var assetProperties = new List<AssetProperty>
            {
                new AssetProperty("!Country", AssetPropertyType.String, Country),
                new AssetProperty("!ExpirationDate", AssetPropertyType.DateAndTimeInSeconds, ExpirationDate),
                new AssetProperty("!FirstName", AssetPropertyType.String, FirstName),
                new AssetProperty("!Gender", AssetPropertyType.Integer, Gender),
                new AssetProperty("!LastName", AssetPropertyType.String, LastName),
                new AssetProperty("!MiddleName", AssetPropertyType.String, MiddleName),
                new AssetProperty("!PassportNumber", AssetPropertyType.ProtectedString, PassportNumber),
            };

            assetEntry.Properties = assetProperties.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // The number, unmasked, becomes the description.
            return Description = PassportNumber;
        }
    }
}
