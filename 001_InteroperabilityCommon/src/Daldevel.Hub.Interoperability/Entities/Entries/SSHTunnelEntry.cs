/*
 * Converts an SSH tunnel entry to and from the asset form, where each setting travels as an
 * AssetProperty keyed by a string. The AssetEntry constructor reads those properties back into
 * typed fields by key. ToAsset writes the same keys out again, adding credentials and the embedded
 * port-forward entry. The parameterless constructor takes the entry's definition key from the
 * class attribute. UpdateDescription builds the display text from host and port, and Encrypt and
 * Decrypt hand off to the credential.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// The parameterless constructor reads this key by reflection, so changing it changes the
    /// EntryDefinitionKey stamped on new entries.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!SshTunnel")]
    public class SSHTunnelEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")]
        public String Host { get; set; } = "";

        [PropertyDefinitionKey(PropertyDefinitionKey = "!HostPort")]
        public long HostPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAskForPas")]
        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// It has no PropertyDefinitionKey attribute; the "!PortForward" key is mapped by hand in
        /// the AssetEntry constructor and in ToAsset, and both places must change together.
        /// </summary>
        public PropPortForward PortForward { get; set; } = new PropPortForward();

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKData")]
        public String? PrivateKeyData { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPP")]
        public String? PrivateKeyPassPhrase { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPromptForPP")]
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKType")]
        public long PrivateKeyType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AllowAgentForwa")]
        public bool AllowAgentForwa { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAcceptFin")]
        public long AlwaysAcceptFin { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!DcAction")]
        public long DcAction { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!GssApiAuthentic")]
        public bool GssApiAuthentic { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableLogging")]
        public bool EnableLogging { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableTCPKeepal")]
        public bool EnableTCPKeepal { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!HideOnCon")]
        public bool HideOnCon { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!InternetProtoco")]
        public long InternetProtoco { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TCPKeepaliveInt")]
        public long TCPKeepaliveInt { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LogPath")]
        public String? LogPath { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!NoShell")]
        public bool NoShell { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ReconnectDelay")]
        public long ReconnectDelay { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ShowLogs")]
        public bool ShowLogs { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TryAgent")]
        public bool TryAgent { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Verbose")]
        public bool Verbose { get; set; }

        /// <summary>
        /// For a new, empty entry. Fields keep their initializers: Host is "", PortForward is a
        /// fresh PropPortForward, and numbers and flags are zero or false.
        /// </summary>
        public SSHTunnelEntry()
        {
            // GetCustomAttribute returns null when the attribute is absent, and the member access
            // then throws. For this class it yields "!SshTunnel".
            this.EntryDefinitionKey = this.GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// It passes the summary to the base and sets no tunnel settings, so every field keeps its
        /// default.
        /// </summary>
        public SSHTunnelEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public SSHTunnelEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All is used only to visit every property; the lambda always returns true, so the
            // walk never stops early. Properties are applied in order, so if a key appears twice
            // the later value wins.
            assetEntry.Properties.All(p =>
            {
                // Keys not listed here fall through with no effect, so unknown properties are
                // ignored. Keys missing from the asset leave their fields at the defaults.
                switch (p.PropertyDefinitionKey)
                {
                    case "!Host":
                        // First throws InvalidOperationException when the value list is empty, so
                        // each recognized key must carry at least one value of the matching kind.
                        // The same holds for every case below.
                        Host = p.StringValues.First();
                        break;
                    case "!HostPort":
                        // It is read from IntegerValues, although ToAsset writes it with the Port
                        // type rather than Int64.
                        HostPort = p.IntegerValues.First();
                        break;
                    case "!AlwaysAskForPas":
                        AlwaysAskForPassword = p.BooleanValues.First();
                        break;
                    case "!PortForward":
                        // Only the first nested entry is used to build the port-forward settings;
                        // any others are dropped.
                        this.PortForward = new PropPortForward (p.Entries.First());
                        break;
                    case "!PKData":
                        PrivateKeyData = p.StringValues.First();
                        break;
                    case "!PKPP":
                        PrivateKeyPassPhrase = p.StringValues.First();
                        break;
                    case "!PKPromptForPP":
                        PrivateKeyPromptForPassPhrase = p.BooleanValues.First();
                        break;
                    case "!PKType":
                        PrivateKeyType = p.IntegerValues.First();
                        break;
                    case "!AllowAgentForwa":
                        AllowAgentForwa = p.BooleanValues.First();
                        break;
                    case "!AlwaysAcceptFin":
                        AlwaysAcceptFin = p.IntegerValues.First();
                        break;
                    case "!DcAction":
                        DcAction = p.IntegerValues.First();
                        break;
                    case "!GssApiAuthentic":
                        GssApiAuthentic = p.BooleanValues.First();
                        break;
                    case "!EnableLogging":
                        EnableLogging = p.BooleanValues.First();
                        break;
                    case "!EnableTCPKeepal":
                        EnableTCPKeepal = p.BooleanValues.First();
                        break;
                    case "!HideOnCon":
                        HideOnCon = p.BooleanValues.First();
                        break;
                    case "!InternetProtoco":
                        InternetProtoco = p.IntegerValues.First();
                        break;
                    case "!TCPKeepaliveInt":
                        TCPKeepaliveInt = p.IntegerValues.First();
                        break;
                        
                    case "!LogPath":
                        LogPath = p.StringValues.First();
                        break;
                    case "!NoShell":
                        NoShell = p.BooleanValues.First();
                        break;
                    case "!ReconnectDelay":
                        ReconnectDelay = p.IntegerValues.First();
                        break;
                    case "!ShowLogs":
                        ShowLogs = p.BooleanValues.First();
                        break;
                    case "!TryAgent":
                        TryAgent = p.BooleanValues.First();
                        break;
                    case "!Verbose":
                        Verbose = p.BooleanValues.First();
                        break;
                }
                return true;
            });
        }

        public override String GetEntryTypeName()
        {
            return "SSH Tunnel";
        }

        public override AssetEntry ToAsset()
        {
            // The base builds the common asset fields first; the lines below add credentials and
            // replace the properties.
            var asset = base.ToAsset();

            // A new credentials object is built from this entry's Credential. The username,
            // password, domain and quality are copied field by field.
            asset.Credentials = new AssetCredentials()
            {
                Username = this.Credential.Username,
                Password = this.Credential.Password,
                Domain = this.Credential.Domain,
                PasswordQuality = this.Credential.PasswordQuality,
            };
             
            // An empty GUID means the credential is not taken from another entry. Any other ID
            // marks the source as inherited.
            if (this.Credential.SourceCredentialID != Guid.Empty)
            {
                asset.Credentials.Source = AssetCredentialsSource.InheritedAssetEntry;
                // The summary carries only the ID, which is enough to point at the source entry.
                AssetEntrySummary sourceEntry = new AssetEntrySummary
                {
                    ID = (Guid)this.Credential.SourceCredentialID
                };
                asset.Credentials.SourceEntry = sourceEntry;
            }

            // The port forward is always written as an embedded entry, never as a reference.
            var propPortForward = new AssetEmbeddedOrReferencedEntry
            {
                EmbeddedEntry = this.PortForward.ToEmbeddedEntry(),
            };
       
            List<AssetProperty> properties = new List<AssetProperty>();
            // Null strings are written as "", so a null Host, key data, passphrase or LogPath
            // comes back as "" after a round trip through the AssetEntry constructor.
            properties.Add(new AssetProperty("!Host", AssetPropertyType.String, Host ?? ""));
            properties.Add(new AssetProperty("!HostPort", AssetPropertyType.Port, HostPort));
            properties.Add(new AssetProperty("!AlwaysAskForPas", AssetPropertyType.Boolean, AlwaysAskForPassword));
            properties.Add(new AssetProperty("!PortForward", propPortForward));
            // The key data and passphrase are typed EncryptedString, while other text fields use
            // String.
            properties.Add(new AssetProperty("!PKData", AssetPropertyType.EncryptedString, PrivateKeyData ?? ""));
            properties.Add(new AssetProperty("!PKPP", AssetPropertyType.EncryptedString, PrivateKeyPassPhrase ?? ""));
            properties.Add(new AssetProperty("!PKPromptForPP", AssetPropertyType.Boolean, PrivateKeyPromptForPassPhrase));
            properties.Add(new AssetProperty("!PKType", AssetPropertyType.Int64, PrivateKeyType));
            properties.Add(new AssetProperty("!AllowAgentForwa", AssetPropertyType.Boolean, AllowAgentForwa));
            properties.Add(new AssetProperty("!AlwaysAcceptFin", AssetPropertyType.Int64, AlwaysAcceptFin));
            properties.Add(new AssetProperty("!DcAction", AssetPropertyType.Int64, DcAction));
            properties.Add(new AssetProperty("!GssApiAuthentic", AssetPropertyType.Boolean, GssApiAuthentic));
            properties.Add(new AssetProperty("!EnableLogging", AssetPropertyType.Boolean, EnableLogging));
            properties.Add(new AssetProperty("!EnableTCPKeepal", AssetPropertyType.Boolean, EnableTCPKeepal));
            properties.Add(new AssetProperty("!HideOnCon", AssetPropertyType.Boolean, HideOnCon));
            properties.Add(new AssetProperty("!InternetProtoco", AssetPropertyType.Int64, InternetProtoco));
            properties.Add(new AssetProperty("!TCPKeepaliveInt", AssetPropertyType.Int64, TCPKeepaliveInt));
            properties.Add(new AssetProperty("!LogPath", AssetPropertyType.String, LogPath ?? ""));
            properties.Add(new AssetProperty("!NoShell", AssetPropertyType.Boolean, NoShell));
            properties.Add(new AssetProperty("!ReconnectDelay", AssetPropertyType.Int64, ReconnectDelay));
            properties.Add(new AssetProperty("!ShowLogs", AssetPropertyType.Boolean, ShowLogs));
            properties.Add(new AssetProperty("!TryAgent", AssetPropertyType.Boolean, TryAgent));
            properties.Add(new AssetProperty("!Verbose", AssetPropertyType.Boolean, Verbose));
            
            // The assignment overwrites any Properties already set on the asset.
            asset.Properties = properties.ToArray();
            
            return asset;
        }

        /// <summary>
        /// It both assigns Description and returns it. The port is shown only when it is neither 22
        /// nor 0. For example, Host "gateway" with port 2222 gives "gateway:2222", and with port 22
        /// or 0 it gives "gateway".
        /// </summary>
        public override String UpdateDescription() => Description = this.Host + ((HostPort != 22 && HostPort != 0) ? $":{HostPort}" : "");
        public override void Encrypt(HubInstance instance)
        {
            // Only the Credential is passed to the instance; no other field of this entry is
            // changed here.
            this.Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            // It mirrors Encrypt and should get the same instance that was used to encrypt.
            this.Credential.Decrypt(instance);
        }
    }
}
