/*
 * Converts a wireless router entry between its typed form and the keyed-property AssetEntry form.
 * The AssetEntry constructor reads nine keyed string and integer properties, and ToAsset writes
 * them back under the same keys. The three password members are written with the SecureString
 * property type rather than String. ToAsset leaves the credentials from the base conversion
 * untouched, and the class adds no Encrypt or Decrypt override, so the HubEntry behaviour applies
 * there.
 */
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Core;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!Wifi")]
    public class WifiEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!StationName")]
        public string StationName { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!WSecurity")]
        public long WirelessSecurity { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!StationPwd")]
        public string StationPassword { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!WPwd")]
        public string WirelessNetworkPassword { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!IPAddress")]
        public string IPAddress { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!APwd")]
        public string AttachStoragePassword { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AirportID")]
        public string AirportID { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SupportPhone")]
        public string SupportPhone { get; set; }

        /// <summary>
        /// This is the only string member with an initializer, so it is empty rather than null on a
        /// new entry, and UpdateDescription then returns "".
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Network")]
        public string NetworkName { get; set; } = "";

        public WifiEntry()
        {
            // Reads "!Wifi" from the attribute on the runtime type into EntryDefinitionKey.
            EntryDefinitionKey = ((EntryDefinitionKeyAttribute)GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute))).EntryDefinitionKey;
        }

        /// <summary>
        /// Only the base constructor runs, so every router setting stays at its default.
        /// </summary>
        public WifiEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public WifiEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // The lambda always returns true, so all properties are visited. Keys outside the nine
            // listed are skipped, a later duplicate overwrites an earlier one, and an empty value
            // array makes First throw.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!StationName": StationName = p.StringValues.First(); break;
                    case "!WSecurity": WirelessSecurity = p.IntegerValues.First(); break;
                    case "!StationPwd": StationPassword = p.StringValues.First(); break;
                    case "!WPwd": WirelessNetworkPassword = p.StringValues.First(); break;
                    case "!IPAddress": IPAddress = p.StringValues.First(); break;
                    case "!APwd": AttachStoragePassword = p.StringValues.First(); break;
                    case "!AirportID": AirportID = p.StringValues.First(); break;
                    case "!SupportPhone": SupportPhone = p.StringValues.First(); break;
                    case "!Network": NetworkName = p.StringValues.First(); break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "Wireless Router";
        }

        public override AssetEntry ToAsset()
        {
            // Credentials are not set here, so the asset keeps whatever the base conversion put in
            // them; only the property array is replaced.
            AssetEntry assetEntry = base.ToAsset();

            // String members are passed as they stand, so any that were never set are passed as
            // null.
            var properties = new System.Collections.Generic.List<AssetProperty>()
            {
                new AssetProperty("!StationName", AssetPropertyType.String, StationName),
                new AssetProperty("!WSecurity", AssetPropertyType.Integer, WirelessSecurity),
                new AssetProperty("!StationPwd", AssetPropertyType.SecureString, StationPassword),
                new AssetProperty("!WPwd", AssetPropertyType.SecureString, WirelessNetworkPassword),
                new AssetProperty("!IPAddress", AssetPropertyType.String, IPAddress),
                new AssetProperty("!APwd", AssetPropertyType.SecureString, AttachStoragePassword),
                new AssetProperty("!AirportID", AssetPropertyType.String, AirportID),
                new AssetProperty("!SupportPhone", AssetPropertyType.String, SupportPhone),
                new AssetProperty("!Network", AssetPropertyType.String, NetworkName),
            };

            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // The description is the network name alone; the station name and IP address are not
            // used.
            Description = NetworkName;
            
            return Description;
        }
    }
}
