/*
 * Holds the settings of an SSH port forwarding connection and converts them to and from an
 * AssetEntry. The AssetEntry constructor copies each recognised property into a typed field and
 * rebuilds the forward list from embedded entries. ToAsset does the reverse and also copies the
 * base class's Credential into the asset's credentials. When that credential points at another
 * entry, ToAsset records the reference by ID. UpdateDescription summarises host and port, and
 * Encrypt and Decrypt pass the HubInstance through to Credential.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    [EntryDefinitionKey(EntryDefinitionKey = "!SshPortForward")]
    public class SSHPortForwardEntry : HubEntry
    {
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")]
        public string Host { get; set; } = "";
        /// <summary>
        /// UpdateDescription leaves 0 and 22 out of the description, and ToAsset writes the value
        /// with the PositiveInteger type.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!HostPort")]
        public long HostPort { get; set; }
        /// <summary>
        /// Starts as an empty list so that ToAsset's Select works on a new entry; loading
        /// "!PortForwards" replaces the list with a fresh one rather than appending.
        /// </summary>
        public List<PropPortForward> PortForwards { get; set; } = new List<PropPortForward>();
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PortForwards")]
        public bool AlwaysAskForPassword { get; set; }
        /// <summary>
        /// The key data and its passphrase are written as ProtectedString, and ToAsset turns null
        /// into an empty string.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKData")]
        public string PrivateKeyData { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPP")]
        public string PrivateKeyPassPhrase { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPromptForPP")]
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        /// <summary>
        /// PrivateKeyType and the other long settings are read from IntegerValues and written with
        /// the Integer type.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKType")]
        public long PrivateKeyType { get; set; }
        /// <summary>
        /// These keys are matched as exact strings in both the constructor and ToAsset, so a key
        /// changed in one place must be changed in the other too.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!InternetProtoco")]
        public long InternetProtoco { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!DcAction")]
        public long TerminalDisconnectAction { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ReconnectDelay")]
        public long ReconnectDelay { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableLogging")]
        public bool EnableLogging { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!LogPath")]
        public string LogPath { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Verbose")]
        public bool Verbose { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ShowLogs")]
        public bool ShowLogs { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!HideOnCon")]
        public bool HideOnCon { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GssApiAuth")]
        public bool GssApiAuth { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!TCPKeepaliveInt")]
        public long TCPKeepaliveInt { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableTCPKeepal")]
        public bool EnableTCPKeepal { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAcceptFin")]
        public long AlwaysAcceptFin { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!TryAgent")]
        public bool TryAgent { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AllowAgentForwa")]
        public bool AllowAgentForwa { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!NoShell")]
        public bool NoShell { get; set; }

        /// <summary>
        /// For a new entry: takes EntryDefinitionKey ("!SshPortForward") from the class attribute
        /// by reflection.
        /// </summary>
        public SSHPortForwardEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Summary form: only base fields are set. Host stays "", the forward list stays empty and
        /// the other settings keep their defaults.
        /// </summary>
        public SSHPortForwardEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public SSHPortForwardEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All with an always-true lambda visits every property. Keys with no case are skipped,
            // and a repeated key keeps its last value. Scalar cases take the first element of
            // their value list, which must not be empty for First().
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Host":
                        Host = p.StringValues.First();
                        break;
                    case "!HostPort":
                        HostPort = p.IntegerValues.First();
                        break;
                    // The key read here is "!AlwaysAskForPas", the same string ToAsset writes for
                    // this flag.
                    case "!AlwaysAskForPas":
                        AlwaysAskForPassword = p.BooleanValues.First();
                        break;
                    case "!PortForwards":
                        // Each embedded entry of the property becomes one PropPortForward, in the
                        // same order.
                        PortForwards = p.Entries.Select(pf=> new PropPortForward(pf)).ToList();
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
                    case "!InternetProtoco":
                        InternetProtoco = p.IntegerValues.First();
                        break;
                    case "!DcAction":
                        TerminalDisconnectAction = p.IntegerValues.First();
                        break;
                    case "!ReconnectDelay":
                        ReconnectDelay = p.IntegerValues.First();
                        break;
                    case "!EnableLogging":
                        EnableLogging = p.BooleanValues.First();
                        break;
                    case "!LogPath":
                        LogPath = p.StringValues.First();
                        break;
                    case "!Verbose":
                        Verbose = p.BooleanValues.First();
                        break;
                    case "!ShowLogs":
                        ShowLogs = p.BooleanValues.First();
                        break;
                    case "!HideOnCon":
                        HideOnCon = p.BooleanValues.First();
                        break;
                    case "!GssApiAuth":
                        GssApiAuth = p.BooleanValues.First();
                        break;
                    case "!TCPKeepaliveInt":
                        TCPKeepaliveInt = p.IntegerValues.First();
                        break;
                    case "!EnableTCPKeepal":
                        EnableTCPKeepal = p.BooleanValues.First();
                        break;
                    case "!AlwaysAcceptFin":
                        AlwaysAcceptFin = p.IntegerValues.First();
                        break;
                    case "!TryAgent":
                        TryAgent = p.BooleanValues.First();
                        break;
                    case "!AllowAgentForwa":
                        AllowAgentForwa = p.BooleanValues.First();
                        break;
                    case "!NoShell":
                        NoShell = p.BooleanValues.First();
                        break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "SSH Port Forward";
        }

        /// <summary>
        /// Starts from the base asset, then sets its credentials and replaces its property array
        /// with the list built below.
        /// </summary>
        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            // Copies username, password, domain and password quality from Credential into a new
            // AssetCredentials, replacing whatever the base asset held.
            assetEntry.Credentials = new AssetCredentials()
            {
                Username = Credential.Username,
                Password = Credential.Password,
                Domain = Credential.Domain,
                PasswordQuality = Credential.PasswordQuality
            };

            // A non-empty source ID means the credential comes from another entry. In that case
            // the source is marked HubEntry and the reference is a summary carrying only that ID.
            // With Guid.Empty, Source keeps the default of AssetCredentials.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.HubEntry;
                var assetEntrySummary = new AssetEntrySummary{ID = Credential.SourceCredentialID};
                assetEntry.Credentials.SourceEntry = assetEntrySummary;
            }

            // Each forward is written as an embedded entry, not a referenced one, built by
            // PropPortForward.ToEmbeddedEntry; list order is kept.
            var portForwards = PortForwards.Select(portForward => new AssetEmbeddedOrReferencedEntry { EmbeddedEntry = portForward.ToEmbeddedEntry()}).ToList();

            var assetProperties = new List<AssetProperty>();

            // Null strings are written as empty strings, and every flag and number is written even
            // when false or zero.
            assetProperties.Add(new AssetProperty("!Host", AssetPropertyType.String, Host ?? ""));
            assetProperties.Add(new AssetProperty("!HostPort", AssetPropertyType.PositiveInteger, HostPort));
            assetProperties.Add(new AssetProperty("!AlwaysAskForPas", AssetPropertyType.Boolean, AlwaysAskForPassword));
            // This overload takes the embedded entries directly, with no AssetPropertyType
            // argument.
            assetProperties.Add(new AssetProperty("!PortForwards", portForwards.ToArray()));
            // ProtectedString marks the key material and passphrase, while Host and LogPath use
            // plain String.
            assetProperties.Add(new AssetProperty("!PKData", AssetPropertyType.ProtectedString, PrivateKeyData ?? ""));
            assetProperties.Add(new AssetProperty("!PKPP", AssetPropertyType.ProtectedString, PrivateKeyPassPhrase ?? ""));
            assetProperties.Add(new AssetProperty("!PKPromptForPP", AssetPropertyType.Boolean, PrivateKeyPromptForPassPhrase));
            assetProperties.Add(new AssetProperty("!PKType", AssetPropertyType.Integer, PrivateKeyType));
            assetProperties.Add(new AssetProperty("!InternetProtoco", AssetPropertyType.Integer, InternetProtoco));
            assetProperties.Add(new AssetProperty("!DcAction", AssetPropertyType.Integer, TerminalDisconnectAction));
            assetProperties.Add(new AssetProperty("!ReconnectDelay", AssetPropertyType.Integer, ReconnectDelay));
            assetProperties.Add(new AssetProperty("!EnableLogging", AssetPropertyType.Boolean, EnableLogging));
            assetProperties.Add(new AssetProperty("!LogPath", AssetPropertyType.String, LogPath ?? ""));
            assetProperties.Add(new AssetProperty("!Verbose", AssetPropertyType.Boolean, Verbose));
            assetProperties.Add(new AssetProperty("!ShowLogs", AssetPropertyType.Boolean, ShowLogs));
            assetProperties.Add(new AssetProperty("!HideOnCon", AssetPropertyType.Boolean, HideOnCon));
            assetProperties.Add(new AssetProperty("!GssApiAuth", AssetPropertyType.Boolean, GssApiAuth));
            assetProperties.Add(new AssetProperty("!TCPKeepaliveInt", AssetPropertyType.Integer, TCPKeepaliveInt));
            assetProperties.Add(new AssetProperty("!EnableTCPKeepal", AssetPropertyType.Boolean, EnableTCPKeepal));
            assetProperties.Add(new AssetProperty("!AlwaysAcceptFin", AssetPropertyType.Integer, AlwaysAcceptFin));
            assetProperties.Add(new AssetProperty("!TryAgent", AssetPropertyType.Boolean, TryAgent));
            assetProperties.Add(new AssetProperty("!AllowAgentForwa", AssetPropertyType.Boolean, AllowAgentForwa));
            assetProperties.Add(new AssetProperty("!NoShell", AssetPropertyType.Boolean, NoShell));

            assetEntry.Properties = assetProperties.ToArray();

            return assetEntry;
        }

        /// <summary>
        /// Examples: Host "srv" with port 2222 gives "srv:2222", and port 22 or 0 gives just "srv".
        /// A null Host concatenates as empty, so a null Host with port 0 gives "".
        /// </summary>
        public override string UpdateDescription()
        {
            return Description = Host + (HostPort !=22 && HostPort !=0 ? $":{HostPort}" : "");
        }

        /// <summary>
        /// Only the credential is encrypted with the instance; the private key data and passphrase
        /// properties are left as they are.
        /// </summary>
        public override void Encrypt(HubInstance instance)
        {
            Credential.Encrypt(instance);
        }

        /// <summary>
        /// Mirror of Encrypt: hands the instance to Credential.Decrypt and does nothing else.
        /// </summary>
        public override void Decrypt(HubInstance instance)
        {
            Credential.Decrypt(instance);
        }
    }
}
