/*
 * Converts a command-line entry between its typed properties and the generic AssetEntry form, in
 * which each setting is a property identified by a string key. Each typed property carries its key
 * in a PropertyDefinitionKey attribute. The AssetEntry constructor reads those keys back through a
 * switch, and ToAsset writes them out. The 33 keys that ToAsset writes are the same 33 that the
 * switch handles. Credentials are only copied into the asset here, and Encrypt and Decrypt pass
 * straight through to the inherited Credential object.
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
    /// This key identifies the entry type. The parameterless constructor reads it back from this
    /// attribute, so changing it here changes the key that new entries get.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!CommandLine")]
    public class CommandLineEntry : HubEntry
    {
        /// <summary>
        /// Host starts as an empty string rather than null, and UpdateDescription copies it into
        /// Description. Every other property keeps its type default (null, 0 or false) until it is
        /// set or read from an asset.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")] public string Host { get; set; } = "";
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Run")] public string Run { get; set; }
        /// <summary>
        /// Settings held as long travel as Integer asset properties and are read from IntegerValues
        /// in the AssetEntry constructor.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CaptureOutMode")] public long CaptureOutMode { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UseDefaultWD")] public bool UseDefaultWorkingDirectory { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!WorkingDirec")] public string WorkingDirectory { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProcessName")] public string ProcessName { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EmbeddedWait")] public long EmbeddedWaitTime { get; set; }
        /// <summary>
        /// Each of the five parameter slots has a data type, a default and a label under numbered
        /// keys. Adding a slot needs a property here, a case in the AssetEntry constructor's switch
        /// and an entry in ToAsset.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param1DataType")] public long Param1DataType { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param2DataType")] public long Param2DataType { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param3DataType")] public long Param3DataType { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param4DataType")] public long Param4DataType { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param5DataType")] public long Param5DataType { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param1Default")] public string Param1Default { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param2Default")] public string Param2Default { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param3Default")] public string Param3Default { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param4Default")] public string Param4Default { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param5Default")] public string Param5Default { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param1Label")] public string Param1Label { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param2Label")] public string Param2Label { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param3Label")] public string Param3Label { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param4Label")] public string Param4Label { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Param5Label")] public string Param5Label { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ExecMode")] public long ExecMode { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CaptureOutFP")] public string CaptureOutFP { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RunAsAdmin")] public bool RunAsAdmin { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Run64Bits")] public bool Run64Bits { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UseShellExec")] public bool UseShellExec { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CmdLineWaitExit")] public bool CmdLineWaitExit { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RunAsUserName")] public string RunAsUserName { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RunAsDomain")] public string RunAsDomain { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RunAsPromptCred")] public bool RunAsPromptCred { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CredentialSrc")] public long CredentialSrc { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!NetOnly")] public bool NetOnly { get; set; }

        public CommandLineEntry()
        {
            // Reads the key from the EntryDefinitionKey attribute on the runtime type. If that
            // attribute were missing, GetCustomAttribute would return null and this line would
            // throw. The other two constructors do not set the key here.
            this.EntryDefinitionKey = this.GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Only the base constructor handles the summary, so every command-line property keeps its
        /// default.
        /// </summary>
        public CommandLineEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {

        }

        /// <summary>
        /// Rebuilds the typed entry from the generic asset by matching each property's key.
        /// </summary>
        public CommandLineEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All is used as a loop. The lambda always returns true, so every property is visited.
            // A property missing from the asset leaves its field at the default, and a repeated
            // key leaves the later value. A null Properties array makes All throw
            // ArgumentNullException.
            assetEntry.Properties.All(p => {
            switch (p.PropertyDefinitionKey) {
                // Only the first value of each property is used. First throws
                // InvalidOperationException when the matching value list is empty, for example a
                // "!Run" property with no string values.
                case "!Host": Host = p.StringValues.First(); break;
                case "!Run": Run = p.StringValues.First(); break;
                case "!UseDefaultWD": UseDefaultWorkingDirectory = p.BooleanValues.First(); break;
                case "!WorkingDirec": WorkingDirectory = p.StringValues.First(); break;
                case "!ProcessName": ProcessName = p.StringValues.First(); break;
                case "!EmbeddedWait": EmbeddedWaitTime = p.IntegerValues.First(); break;
                case "!CaptureOutMode": CaptureOutMode = p.IntegerValues.First(); break;
                case "!Param1DataType": Param1DataType = p.IntegerValues.First(); break;
                case "!Param2DataType": Param2DataType = p.IntegerValues.First(); break;
                case "!Param3DataType": Param3DataType = p.IntegerValues.First(); break;
                case "!Param4DataType": Param4DataType = p.IntegerValues.First(); break;
                case "!Param5DataType": Param5DataType = p.IntegerValues.First(); break;
                case "!Param1Default": Param1Default = p.StringValues.First(); break;
                case "!Param2Default": Param2Default = p.StringValues.First(); break;
                case "!Param3Default": Param3Default = p.StringValues.First(); break;
                case "!Param4Default": Param4Default = p.StringValues.First(); break;
                case "!Param5Default": Param5Default = p.StringValues.First(); break;
                case "!Param1Label": Param1Label = p.StringValues.First(); break;
                case "!Param2Label": Param2Label = p.StringValues.First(); break;
                case "!Param3Label": Param3Label = p.StringValues.First(); break;
                case "!Param4Label": Param4Label = p.StringValues.First(); break;
                case "!Param5Label": Param5Label = p.StringValues.First(); break;
                case "!ExecMode": ExecMode = p.IntegerValues.First(); break;
                case "!CaptureOutFP": CaptureOutFP = p.StringValues.First(); break;
                case "!RunAsAdmin": RunAsAdmin = p.BooleanValues.First(); break;
                case "!Run64Bits": Run64Bits = p.BooleanValues.First(); break;
                case "!UseShellExec": UseShellExec = p.BooleanValues.First(); break;
                case "!CmdLineWaitExit": CmdLineWaitExit = p.BooleanValues.First(); break;
                case "!RunAsUserName": RunAsUserName = p.StringValues.First(); break;
                case "!RunAsDomain": RunAsDomain = p.StringValues.First(); break;
                case "!RunAsPromptCred": RunAsPromptCred = p.BooleanValues.First(); break;
                case "!CredentialSrc": CredentialSrc = p.IntegerValues.First(); break;
                case "!NetOnly": NetOnly = p.BooleanValues.First(); break;
                // Unknown keys are ignored, so an asset carrying extra properties still loads.
                default: break;
            }

            return true;
        });
        }

        /// <summary>
        /// Returns the fixed display name of this entry type.
        /// </summary>
        public override string GetEntryTypeName()
        {
            return "Command Line";
        }

        /// <summary>
        /// Starts from the base conversion, then replaces its Credentials and Properties with
        /// values built from this entry.
        /// </summary>
        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            // Copies only the username, password, domain and password quality. No password
            // template settings are set for this entry type.
            assetEntry.Credentials = new AssetCredentials()
            {
                Username = Credential.Username,
                Password = Credential.Password,
                Domain = Credential.Domain,
                PasswordQuality = Credential.PasswordQuality
            };

            // A non-empty SourceCredentialID marks the credentials as coming from another
            // credential entry, referenced by a summary that carries only its ID. With Guid.Empty,
            // Source and SourceEntry keep whatever AssetCredentials gives them.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Credential;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary()
                {
                    ID = Credential.SourceCredentialID
                };
            }


            // Writes all 33 settings, including null strings and zero values, so a rebuilt entry
            // meets every key. The order differs from the switch, but the constructor matches by
            // key, not position. Each type pairs with the list the constructor reads for that key:
            // String with StringValues, Bool with BooleanValues and Integer with IntegerValues.
            assetEntry.Properties = new[]
            {
                new AssetProperty("!Host", AssetPropertyType.String, Host),
                new AssetProperty("!Run", AssetPropertyType.String, Run),
                new AssetProperty("!UseDefaultWD", AssetPropertyType.Bool, UseDefaultWorkingDirectory),
                new AssetProperty("!WorkingDirec", AssetPropertyType.String, WorkingDirectory),
                new AssetProperty("!ProcessName", AssetPropertyType.String, ProcessName),
                new AssetProperty("!EmbeddedWait", AssetPropertyType.Integer, EmbeddedWaitTime),
                new AssetProperty("!Param1DataType", AssetPropertyType.Integer, Param1DataType),
                new AssetProperty("!Param2DataType", AssetPropertyType.Integer, Param2DataType),
                new AssetProperty("!Param3DataType", AssetPropertyType.Integer, Param3DataType),
                new AssetProperty("!Param4DataType", AssetPropertyType.Integer, Param4DataType),
                new AssetProperty("!Param5DataType", AssetPropertyType.Integer, Param5DataType),
                new AssetProperty("!Param1Default", AssetPropertyType.String, Param1Default),
                new AssetProperty("!Param2Default", AssetPropertyType.String, Param2Default),
                new AssetProperty("!Param3Default", AssetPropertyType.String, Param3Default),
                new AssetProperty("!Param4Default", AssetPropertyType.String, Param4Default),
                new AssetProperty("!Param5Default", AssetPropertyType.String, Param5Default),
                new AssetProperty("!Param1Label", AssetPropertyType.String, Param1Label),
                new AssetProperty("!Param2Label", AssetPropertyType.String, Param2Label),
                new AssetProperty("!Param3Label", AssetPropertyType.String, Param3Label),
                new AssetProperty("!Param4Label", AssetPropertyType.String, Param4Label),
                new AssetProperty("!Param5Label", AssetPropertyType.String, Param5Label),
                new AssetProperty("!CaptureOutMode", AssetPropertyType.Integer, CaptureOutMode),
                new AssetProperty("!ExecMode", AssetPropertyType.Integer, ExecMode),
                new AssetProperty("!CaptureOutFP", AssetPropertyType.String, CaptureOutFP),
                new AssetProperty("!RunAsAdmin", AssetPropertyType.Bool, RunAsAdmin),
                new AssetProperty("!Run64Bits", AssetPropertyType.Bool, Run64Bits),
                new AssetProperty("!UseShellExec", AssetPropertyType.Bool, UseShellExec),
                new AssetProperty("!CmdLineWaitExit", AssetPropertyType.Bool, CmdLineWaitExit),
                new AssetProperty("!RunAsUserName", AssetPropertyType.String, RunAsUserName),
                new AssetProperty("!RunAsDomain", AssetPropertyType.String, RunAsDomain),
                new AssetProperty("!RunAsPromptCred", AssetPropertyType.Bool, RunAsPromptCred),
                new AssetProperty("!CredentialSrc", AssetPropertyType.Integer, CredentialSrc),
                new AssetProperty("!NetOnly", AssetPropertyType.Bool, NetOnly)
            }.ToList().ToArray();

            return assetEntry;
        }

        /// <summary>
        /// Sets Description to Host and returns the new value in the same call. With the default
        /// Host, the description becomes an empty string.
        /// </summary>
        public override string UpdateDescription()
        {
            return this.Description = Host;
        }

        /// <summary>
        /// Only the inherited Credential is passed the instance. RunAsUserName and RunAsDomain stay
        /// plain string properties and are not handed to it.
        /// </summary>
        public override void Encrypt(HubInstance instance)
        {
            this.Credential.Encrypt(instance);
        }

        /// <summary>
        /// Passes the instance to Credential.Decrypt and touches no command-line property.
        /// </summary>
        public override void Decrypt(HubInstance instance)
        {
            this.Credential.Decrypt(instance);
        } 
    }
}
