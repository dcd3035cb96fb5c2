/*
 * Converts a Telnet connection entry to and from the generic AssetEntry form, in which each
 * setting is a property looked up by a string key. The AssetEntry constructor reads every property
 * whose key it knows into a typed member. ToAsset writes the same fifteen keys back out with their
 * asset property types, together with the credentials. The keys in the attributes, in the
 * constructor's switch and in ToAsset match one for one, so adding a setting means adding it in
 * all three places. UpdateDescription derives a display text from the host and port, and Encrypt
 * and Decrypt pass the shared Credential to the hub instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// The parameterless constructor reads this key back by reflection, so it is the single source
    /// of the entry's definition key.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!Telnet")]
    public class TelnetEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")]
        public String Host { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!HostPort")]
        public long HostPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAskForPw")]
        public bool AlwaysAskForPassword { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyType")]
        public long ProxyType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyHost")]
        public String ProxyHost { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyPort")]
        public long ProxyPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyUsername")]
        public String ProxyUsername { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyPwd")]
        public String ProxyPassword { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyExclusion")]
        public String ProxyExcludedHosts { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyIncludeLoc")]
        public bool ProxyIncludeLocaleHostConnection { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyDnsLookup")]
        public long ProxyDnsLookup { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyConCmd")]
        public String ProxyCommand { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!InternetProt")]
        public long InternetProt { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TcpKeepAlive")]
        public bool TcpKeepAlive { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Verbose")]
        public bool Verbose { get; set; }

        public TelnetEntry()
        {
            // Only this constructor sets EntryDefinitionKey explicitly; the other two leave it to
            // the base constructor.
            this.EntryDefinitionKey = this.GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Builds from a summary alone, so every Telnet setting keeps its default value.
        /// </summary>
        public TelnetEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public TelnetEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All is used here only as a loop: the lambda always returns true, so every property
            // is visited. Keys not named in the switch are ignored. If a key appears twice, the
            // later property wins. Only the first value of each list is read, and First throws if
            // that list is empty.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Host":
                        Host = p.StringValues.First();
                        break;
                    case "!ProxyHost":
                        ProxyHost = p.StringValues.First();
                        break;
                    case "!ProxyUsername":
                        ProxyUsername = p.StringValues.First();
                        break;
                    case "!ProxyPwd":
                        ProxyPassword = p.StringValues.First();
                        break;
                    case "!ProxyExclusion":
                        ProxyExcludedHosts = p.StringValues.First();
                        break;
                    case "!ProxyConCmd":
                        ProxyCommand = p.StringValues.First();
                        break;
                    // Numeric settings come from IntegerValues and are stored as long, including
                    // ports and the proxy type codes.
                    case "!HostPort":
                        HostPort = p.IntegerValues.First();
                        break;
                    case "!ProxyType":
                        ProxyType = p.IntegerValues.First();
                        break;
                    case "!ProxyPort":
                        ProxyPort = p.IntegerValues.First();
                        break;
                    case "!ProxyDnsLookup":
                        ProxyDnsLookup = p.IntegerValues.First();
                        break;
                    case "!AlwaysAskForPw":
                        AlwaysAskForPassword = p.BooleanValues.First();
                        break;
                    case "!ProxyIncludeLoc":
                        ProxyIncludeLocaleHostConnection = p.BooleanValues.First();
                        break;
                    case "!InternetProt":
                        InternetProt = p.IntegerValues.First();
                        break;
                    case "!TcpKeepAlive":
                        TcpKeepAlive = p.BooleanValues.First();
                        break;
                    case "!Verbose":
                        Verbose = p.BooleanValues.First();
                        break;
                    
                }
                // Returning false would make All stop at this property and skip the rest.
                return true;
            });
        }

        public override String GetEntryTypeName()
        {
            return "Telnet";
        }

        public override AssetEntry ToAsset()
        {
            // The base builds the common asset fields; this method then adds the credentials and
            // the Telnet settings. It requires Credential to be non-null.
            var asset = base.ToAsset();

            asset.Credentials = new AssetCredentials()
            {
                Username = this.Credential.Username,
                Password = this.Credential.Password,
                PasswordQuality = this.Credential.PasswordQuality,
            };
             
            // A non-empty source ID marks the credentials as inherited from another entry. The
            // summary that points to that entry carries only its ID.
            if (this.Credential.SourceCredentialID != Guid.Empty)
            {
                asset.Credentials.Source = AssetCredentialsSource.InheritedAssetEntry;
                AssetEntrySummary sourceEntry = new AssetEntrySummary
                {
                    ID = (Guid)this.Credential.SourceCredentialID
                };
                asset.Credentials.SourceEntry = sourceEntry;
            }

            // Every setting is written, even when it is null or zero, so a round trip through the
            // AssetEntry constructor restores the same values. HostPort is typed as Port, but
            // ProxyPort is typed as Int64, and ProxyPwd is typed as EncryptedString.
            List<AssetProperty> properties = new List<AssetProperty>();
            properties.Add(new AssetProperty("!Host", AssetPropertyType.String, Host));
            properties.Add(new AssetProperty("!HostPort", AssetPropertyType.Port, HostPort));
            properties.Add(new AssetProperty("!AlwaysAskForPw", AssetPropertyType.Boolean, AlwaysAskForPassword));
            properties.Add(new AssetProperty("!ProxyType", AssetPropertyType.ProxyType, ProxyType));
            properties.Add(new AssetProperty("!ProxyHost", AssetPropertyType.String, ProxyHost));
            properties.Add(new AssetProperty("!ProxyPort", AssetPropertyType.Int64, ProxyPort));
            properties.Add(new AssetProperty("!ProxyUsername", AssetPropertyType.String, ProxyUsername));
            properties.Add(new AssetProperty("!ProxyPwd", AssetPropertyType.EncryptedString, ProxyPassword));
            properties.Add(new AssetProperty("!ProxyExclusion", AssetPropertyType.String, ProxyExcludedHosts));
            properties.Add(new AssetProperty("!ProxyIncludeLoc", AssetPropertyType.Boolean, ProxyIncludeLocaleHostConnection));
            properties.Add(new AssetProperty("!ProxyDnsLookup", AssetPropertyType.ProxyDnsLookup, ProxyDnsLookup));
            properties.Add(new AssetProperty("!ProxyConCmd", AssetPropertyType.String, ProxyCommand));
            properties.Add(new AssetProperty("!InternetProt", AssetPropertyType.Int64, InternetProt));
            properties.Add(new AssetProperty("!TcpKeepAlive", AssetPropertyType.Boolean, TcpKeepAlive));
            properties.Add(new AssetProperty("!Verbose", AssetPropertyType.Boolean, Verbose));
            // The assignment replaces whatever Properties array the base call left on the asset.
            asset.Properties = properties.ToArray();
            
            return asset;
        }

        /// <summary>
        /// Sets Description and also returns it, and the port is shown only when it is neither 23
        /// nor 0. With Host "srv", a port of 2323 gives "srv:2323", while 23 or 0 gives "srv".
        /// </summary>
        public override String UpdateDescription() => Description = this.Host + ((HostPort != 23 && HostPort != 0) ? $":{HostPort}" : "");
        public override void Encrypt(HubInstance instance)
        {
            // Only the Credential is handed to the instance here; the Telnet settings themselves
            // are left unchanged.
            this.Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            // Mirrors Encrypt, passing the same Credential to the instance.
            this.Credential.Decrypt(instance);
        }
    }
}
