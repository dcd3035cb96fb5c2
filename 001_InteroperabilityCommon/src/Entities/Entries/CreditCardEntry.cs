/*
 * Credit card entry whose fields are each tagged with a property key and written by ToAsset as a
 * typed property under that same key. The number, PIN, password and codes are sent as
 * ProtectedString, owner, type, phones and bank as plain String, and the two validity dates as
 * DateAndTimeInSeconds. UpdateDescription builds a masked card number.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!CreditCard")]
    public class CreditCardEntry : HubEntry
    {
        public CreditCardEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// String fields start as empty strings, so a new entry sends "" rather than null for each
        /// value never set.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CardNumber")]
        public string CardNumber { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CardOwner")]
        public string CardOwner { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CardType")]
        public string CardType { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CustomerPhone")]
        public string CustomerPhone { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!InternationalPhone")]
        public string InternationalPhone { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IssuingBank")]
        public string IssuingBank { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PIN")]
        public string PIN { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Password")]
        public string Password { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SecureCode")]
        public string SecureCode { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ValidationCode")]
        public string ValidationCode { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!VerifiedBy")]
        public string VerifiedBy { get; set; } = "";

        /// <summary>
        /// Nullable, unlike the strings: an unset date reaches AssetProperty as null.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ValidFrom")]
        public DateTime? ValidFrom { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ValidUntil")]
        public DateTime? ValidUntil { get; set; }

        public override string GetEntryTypeName()
        {
            return "Credit Card";
        }

        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();
            // Each key here must equal the attribute key on its field, so adding a field means
            // adding it in both places.
            var assetProperties = new List<AssetProperty>
            {
                new AssetProperty("!CardNumber", AssetPropertyType.ProtectedString, CardNumber),
                new AssetProperty("!CardOwner", AssetPropertyType.String, CardOwner),
                new AssetProperty("!CardType", AssetPropertyType.String, CardType),
                new AssetProperty("!CustomerPhone", AssetPropertyType.String, CustomerPhone),
                new AssetProperty("!InternationalPhone", AssetPropertyType.String, InternationalPhone),
                new AssetProperty("!IssuingBank", AssetPropertyType.String, IssuingBank),
                new AssetProperty("!PIN", AssetPropertyType.ProtectedString, PIN),
                new AssetProperty("!Password", AssetPropertyType.ProtectedString, Password),
                new AssetProperty("!SecureCode", AssetPropertyType.ProtectedString, SecureCode),
                new AssetProperty("!ValidationCode", AssetPropertyType.ProtectedString, ValidationCode),
                new AssetProperty("!VerifiedBy", AssetPropertyType.ProtectedString, VerifiedBy),
                new AssetProperty("!ValidFrom", AssetPropertyType.DateAndTimeInSeconds, ValidFrom),
                new AssetProperty("!ValidUntil", AssetPropertyType.DateAndTimeInSeconds, ValidUntil),
            };

            // Replaces any Properties set by base.ToAsset with exactly these thirteen.
            assetEntry.Properties = assetProperties.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Keeps only the last four characters visible: 1234567890123456 (16 characters)
            // becomes twelve asterisks followed by 3456. A null or empty number, or one of up to
            // four characters, is shown unmasked, so 123 stays 123.
            return Description = CardNumber == null || CardNumber.Length <= 4 ? CardNumber : new string('*', CardNumber.Length - 4) + CardNumber.Substring(CardNumber.Length - 4);
        }
    }
}
