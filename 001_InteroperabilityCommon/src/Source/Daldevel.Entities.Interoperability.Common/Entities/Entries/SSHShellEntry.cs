/*
 * Converts one SSH shell entry between typed properties and the generic AssetEntry form, in which
 * each setting is a property with a short string key such as "!Host" and an array of integer,
 * string or boolean values. The AssetEntry constructor visits each incoming property and copies
 * the first value of each key it recognises into the matching typed property. ToAsset does the
 * reverse: it starts from the base class's asset, replaces its credentials and writes every
 * setting back with a storage type for each key. Each key string appears three times, in the
 * property attributes, in the constructor's switch and in ToAsset, and all three must match for a
 * value to survive a round trip. UpdateDescription builds the display text from Host and HostPort,
 * and Encrypt and Decrypt pass straight through to the inherited Credential.
 */
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;
using System;
using System.Linq;
using System.Reflection;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// Entry type marked with the "!SshShell" key, which the parameterless constructor copies into
    /// EntryDefinitionKey through reflection. Each property below carries its own key attribute,
    /// but the switch in the AssetEntry constructor and the list in ToAsset repeat those keys as
    /// string literals and do not read the attributes. Adding a setting therefore means adding the
    /// property, a case and an AssetProperty line with the same key.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!SshShell")]
    public class SSHShellEntry : HubEntry
    {
        /// <summary>
        /// Port of the target host. It stays 0 when no "!HostPort" property is loaded.
        /// UpdateDescription leaves out both 0 and 22. ToAsset stores it with a numeric
        /// AssetPropertyType cast rather than a named member.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!HostPort")]
        public long HostPort { get; set; }

        /// <summary>
        /// This is the only string setting with an initializer, so a new or partly loaded entry has
        /// an empty host instead of null. The initializer runs before any constructor body, and the
        /// AssetEntry constructor overwrites it only when a "!Host" property is present.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")]
        public string Host { get; set; } = "";

        /// <summary>
        /// The stored key is "!AlwaysAskForPas", not the property name. The switch and ToAsset use
        /// this exact spelling, so the property can be renamed freely. Changing the key string
        /// would leave values stored under the old key unread, because unmatched keys are skipped.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAskForPas")]
        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// ProxyMode, ProxyType and ProxyDnsLookup are each written in ToAsset with their own
        /// numeric AssetPropertyType cast. The plain numeric settings instead share
        /// NumberMultiValueStringEncryptDataProtection.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyMode")]
        public long ProxyMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyType")]
        public long ProxyType { get; set; }

        /// <summary>
        /// Unlike Host, this string and every string setting after it default to null. ToAsset
        /// writes that null into a one-element array rather than leaving the property out.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyHost")]
        public string ProxyHost { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyHostPort")]
        public long ProxyHostPort { get; set; }

        /// <summary>
        /// The key is spelled "!ProxyUserName" with a capital N, while the property is
        /// ProxyUsername. The switch matches case-sensitively, so the key's spelling is the one
        /// that counts.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyUserName")]
        public string ProxyUsername { get; set; }

        /// <summary>
        /// Written as a PasswordCredential-typed property. The Encrypt and Decrypt overrides in
        /// this class only touch Credential, so they do not process this value.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyPwd")]
        public string ProxyPassword { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyExcludedHo")]
        public string ProxyExcludedHosts { get; set; }

        /// <summary>
        /// Stored under "!ProxyLocalHostC", a key that does not follow the property name. It is
        /// read from BooleanValues and written as a yes/no property.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyLocalHostC")]
        public bool ProxyIncludeLocaleHostConnection { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyDnsLookupT")]
        public long ProxyDnsLookup { get; set; }

        /// <summary>
        /// Stored under "!ProxyTelnetComm" even though the property is ProxyCommand. The case in
        /// the switch and the line in ToAsset both use that key.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyTelnetComm")]
        public string ProxyCommand { get; set; }

        /// <summary>
        /// PrivateKeyData and PrivateKeyPassPhrase are written as PasswordCredential-typed
        /// properties, as are the two gateway key strings further down. PrivateKeyType goes out as
        /// a plain number.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKData")]
        public string PrivateKeyData { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPP")]
        public string PrivateKeyPassPhrase { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKPromptForPP")]
        public bool PrivateKeyPromptForPassPhrase { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!PKType")]
        public long PrivateKeyType { get; set; }

        /// <summary>
        /// The SSHGw properties form a second set of host, port, username and key settings. Each
        /// name matches its stored key without the leading "!". UseSSHGw is stored as a separate
        /// flag, and nothing in this class checks it, so every gateway value is read and written
        /// whether the flag is true or false.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwCredSrc")]
        public long SSHGwCredSrc { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwHost")]
        public string SSHGwHost { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwPort")]
        public long SSHGwPort { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwPKData")]
        public string SSHGwPKData { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwPKPP")]
        public string SSHGwPKPP { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwPKPromptFo")]
        public bool SSHGwPKPromptFo { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwPKType")]
        public long SSHGwPKType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SSHGwUsername")]
        public string SSHGwUsername { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!UseSSHGw")]
        public bool UseSSHGw { get; set; }

        /// <summary>
        /// The macro settings come as yes/no flags, numbers and texts. Each one is read and written
        /// on its own, with no check that a macro text is present when its flag is true.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BeforeDcMacroEn")]
        public bool BeforeDcMacroEn { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AftConMacroEnte")]
        public bool AftConMacroEnte { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AftConMacroDela")]
        public long AftConMacroDela { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!BeforeDcMacroDe")]
        public long BeforeDcMacroDe { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!BeforeDcMacros")]
        public string BeforeDcMacros { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AftConMacros")]
        public string AftConMacros { get; set; }

        /// <summary>
        /// From here to KeypadMode, every numeric setting is written as
        /// NumberMultiValueStringEncryptDataProtection, every flag as
        /// YesNoMultiValueStringEncryptDataProtection and every string as
        /// TextMultiValueStringEncryptDataProtection. Unset values go out as 0, false or null.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!OverrideTermina")]
        public string OverrideTermina { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Encoding")]
        public long Encoding { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AutoWrap")]
        public long AutoWrap { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LocalEcho")]
        public long LocalEcho { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!DisableKeypadMo")]
        public long DisableKeypadMo { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CursorBlink")]
        public long CursorBlink { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CursorKeyMode")]
        public long CursorKeyMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CursorType")]
        public long CursorType { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ForceNonDestruc")]
        public bool ForceNonDestruc { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ImplicitCRinLF")]
        public bool ImplicitCRinLF { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ImplicitLFinCR")]
        public bool ImplicitLFinCR { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!MaxScrollbackLi")]
        public long MaxScrollbackLi { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!DoubleClickDeli")]
        public string DoubleClickDeli { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!FontMode")]
        public long FontMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!BellMode")]
        public long BellMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!RemoteCommand")]
        public string RemoteCommand { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!BackspaceKeyMod")]
        public long BackspaceKeyMod { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!HomeEndKeyMode")]
        public long HomeEndKeyMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!FunctionKeysMod")]
        public long FunctionKeysMod { get; set; }

        /// <summary>
        /// The X11 settings are a flag, two strings and a number, and they are independent like the
        /// rest. X11AuthorityFil and X11DisplayLocat stay null unless loaded or set.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UseX11Forwardin")]
        public bool UseX11Forwardin { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!X11AuthorityFil")]
        public string X11AuthorityFil { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!X11DisplayLocat")]
        public string X11DisplayLocat { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!X11Protocol")]
        public long X11Protocol { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!InternetProtoco")]
        public long InternetProtoco { get; set; }

        /// <summary>
        /// The logging flag, path and two numeric modes round-trip separately. LogPath is written
        /// as plain text whether or not EnableLogging is true.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableLogging")]
        public bool EnableLogging { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LogPath")]
        public string LogPath { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LogMode")]
        public long LogMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!LogOverwriteMod")]
        public long LogOverwriteMod { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Verbose")]
        public bool Verbose { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!GssApiAuth")]
        public bool GssApiAuth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CloseOnDc")]
        public bool CloseOnDc { get; set; }

        /// <summary>
        /// The keepalive flag and its numeric setting are separate properties. TCPKeepaliveInt
        /// keeps its value when EnableTCPKeepal is false.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableTCPKeepal")]
        public bool EnableTCPKeepal { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TCPKeepaliveInt")]
        public long TCPKeepaliveInt { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AlwaysAcceptFin")]
        public long AlwaysAcceptFin { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!MouseClickMode")]
        public long MouseClickMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TryAgent")]
        public bool TryAgent { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!AllowAgentForwa")]
        public bool AllowAgentForwa { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!KeypadMode")]
        public long KeypadMode { get; set; }

        /// <summary>
        /// Used for a fresh entry. It only sets EntryDefinitionKey, so every setting keeps its
        /// declared default: Host is "", numbers are 0, flags are false and the other strings are
        /// null.
        /// </summary>
        public SSHShellEntry()
        {
            // GetType() returns the runtime type, and GetCustomAttribute finds the
            // EntryDefinitionKeyAttribute on it. For this class that yields "!SshShell".
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Builds the entry from a summary. Only the base constructor runs, so all SSH settings
        /// stay at their defaults, and EntryDefinitionKey is not set from the attribute here.
        /// </summary>
        public SSHShellEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        /// <summary>
        /// Loads the settings from a stored asset after the base constructor has handled its parts.
        /// A key that is absent from the asset leaves its property at the default, and a key that
        /// appears twice keeps the value from its last occurrence.
        /// </summary>
        public SSHShellEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All is used only as a loop: the lambda always returns true, so every property in the
            // array is visited in order and none are filtered.
            assetEntry.Properties.All(p =>
            {
                // A C# switch on strings compares ordinally and case-sensitively, so a key such as
                // "!proxymode" matches no case. Keys with no case, including any the base class
                // handles, fall through and are ignored.
                switch (p.PropertyDefinitionKey)
                {
                    case "!ProxyMode":
                        // Only the first element is used, so any further values in a multi-value
                        // property are dropped. ToAsset later writes back a one-element array. If
                        // the array is empty, First throws InvalidOperationException and
                        // construction fails; the same applies to every case below.
                        ProxyMode = p.IntegerValues.First();
                        break;
                    case "!ProxyType":
                        ProxyType = p.IntegerValues.First();
                        break;
                    case "!ProxyHostPort":
                        ProxyHostPort = p.IntegerValues.First();
                        break;
                    case "!ProxyDnsLookupT":
                        ProxyDnsLookup = p.IntegerValues.First();
                        break;
                    case "!Host":
                        // Replaces the "" default. If the stored first element is null, Host
                        // becomes null, and UpdateDescription then yields only the port part, for
                        // example ":2222".
                        Host = p.StringValues.First();
                        break;
                    case "!ProxyHost":
                        ProxyHost = p.StringValues.First();
                        break;
                    case "!ProxyUserName":
                        ProxyUsername = p.StringValues.First();
                        break;
                    case "!ProxyPwd":
                        ProxyPassword = p.StringValues.First();
                        break;
                    case "!ProxyExcludedHo":
                        ProxyExcludedHosts = p.StringValues.First();
                        break;
                    case "!ProxyTelnetComm":
                        ProxyCommand = p.StringValues.First();
                        break;
                    // The order of cases does not matter, because each key maps to exactly one
                    // property. The switch's order differs from both the attribute order and the
                    // order in ToAsset.
                    case "!HostPort":
                        HostPort = p.IntegerValues.First();
                        break;
                    case "!ProxyLocalHostC":
                        // Boolean settings read BooleanValues, integer settings IntegerValues and
                        // string settings StringValues. Each choice matches the array type ToAsset
                        // writes for the same key.
                        ProxyIncludeLocaleHostConnection = p.BooleanValues.First();
                        break;
                    case "!AlwaysAskForPas":
                        AlwaysAskForPassword = p.BooleanValues.First();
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
                    case "!SSHGwCredSrc":
                        SSHGwCredSrc = p.IntegerValues.First();
                        break;
                    case "!SSHGwHost":
                        SSHGwHost = p.StringValues.First();
                        break;
                    case "!SSHGwPort":
                        SSHGwPort = p.IntegerValues.First();
                        break;
                    case "!SSHGwPKData":
                        SSHGwPKData = p.StringValues.First();
                        break;
                    case "!SSHGwPKPP":
                        SSHGwPKPP = p.StringValues.First();
                        break;
                    case "!SSHGwPKPromptFo":
                        SSHGwPKPromptFo = p.BooleanValues.First();
                        break;
                    case "!SSHGwPKType":
                        SSHGwPKType = p.IntegerValues.First();
                        break;
                    case "!SSHGwUsername":
                        SSHGwUsername = p.StringValues.First();
                        break;
                    case "!UseSSHGw":
                        UseSSHGw = p.BooleanValues.First();
                        break;
                    case "!BeforeDcMacroEn":
                        BeforeDcMacroEn = p.BooleanValues.First();
                        break;
                    case "!AftConMacroEnte":
                        AftConMacroEnte = p.BooleanValues.First();
                        break;
                    case "!AftConMacroDela":
                        AftConMacroDela = p.IntegerValues.First();
                        break;
                    case "!BeforeDcMacroDe":
                        BeforeDcMacroDe = p.IntegerValues.First();
                        break;
                    case "!BeforeDcMacros":
                        BeforeDcMacros = p.StringValues.First();
                        break;
                    case "!AftConMacros":
                        AftConMacros = p.StringValues.First();
                        break;
                    case "!OverrideTermina":
                        OverrideTermina = p.StringValues.First();
                        break;
                    case "!Encoding":
                        Encoding = p.IntegerValues.First();
                        break;
                    case "!AutoWrap":
                        AutoWrap = p.IntegerValues.First();
                        break;
                    case "!LocalEcho":
                        LocalEcho = p.IntegerValues.First();
                        break;
                    case "!DisableKeypadMo":
                        DisableKeypadMo = p.IntegerValues.First();
                        break;
                    case "!CursorBlink":
                        CursorBlink = p.IntegerValues.First();
                        break;
                    case "!CursorKeyMode":
                        CursorKeyMode = p.IntegerValues.First();
                        break;
                    case "!CursorType":
                        CursorType = p.IntegerValues.First();
                        break;
                    case "!ForceNonDestruc":
                        ForceNonDestruc = p.BooleanValues.First();
                        break;
                    case "!ImplicitCRinLF":
                        ImplicitCRinLF = p.BooleanValues.First();
                        break;
                    case "!ImplicitLFinCR":
                        ImplicitLFinCR = p.BooleanValues.First();
                        break;
                    case "!MaxScrollbackLi":
                        MaxScrollbackLi = p.IntegerValues.First();
                        break;
                    case "!DoubleClickDeli":
                        DoubleClickDeli = p.StringValues.First();
                        break;
                    case "!FontMode":
                        FontMode = p.IntegerValues.First();
                        break;
                    case "!BellMode":
                        BellMode = p.IntegerValues.First();
                        break;
                    case "!RemoteCommand":
                        RemoteCommand = p.StringValues.First();
                        break;
                    case "!BackspaceKeyMod":
                        BackspaceKeyMod = p.IntegerValues.First();
                        break;
                    case "!HomeEndKeyMode":
                        HomeEndKeyMode = p.IntegerValues.First();
                        break;
                    case "!FunctionKeysMod":
                        FunctionKeysMod = p.IntegerValues.First();
                        break;
                    case "!UseX11Forwardin":
                        UseX11Forwardin = p.BooleanValues.First();
                        break;
                    case "!X11AuthorityFil":
                        X11AuthorityFil = p.StringValues.First();
                        break;
                    case "!X11DisplayLocat":
                        X11DisplayLocat = p.StringValues.First();
                        break;
                    case "!X11Protocol":
                        X11Protocol = p.IntegerValues.First();
                        break;
                    case "!InternetProtoco":
                        InternetProtoco = p.IntegerValues.First();
                        break;
                    case "!EnableLogging":
                        EnableLogging = p.BooleanValues.First();
                        break;
                    case "!LogPath":
                        LogPath = p.StringValues.First();
                        break;
                    case "!LogMode":
                        LogMode = p.IntegerValues.First();
                        break;
                    case "!LogOverwriteMod":
                        LogOverwriteMod = p.IntegerValues.First();
                        break;
                    case "!Verbose":
                        Verbose = p.BooleanValues.First();
                        break;
                    case "!GssApiAuth":
                        GssApiAuth = p.BooleanValues.First();
                        break;
                    case "!CloseOnDc":
                        CloseOnDc = p.BooleanValues.First();
                        break;
                    case "!EnableTCPKeepal":
                        EnableTCPKeepal = p.BooleanValues.First();
                        break;
                    case "!TCPKeepaliveInt":
                        TCPKeepaliveInt = p.IntegerValues.First();
                        break;
                    case "!AlwaysAcceptFin":
                        AlwaysAcceptFin = p.IntegerValues.First();
                        break;
                    case "!MouseClickMode":
                        MouseClickMode = p.IntegerValues.First();
                        break;
                    case "!TryAgent":
                        TryAgent = p.BooleanValues.First();
                        break;
                    case "!AllowAgentForwa":
                        AllowAgentForwa = p.BooleanValues.First();
                        break;
                    case "!KeypadMode":
                        KeypadMode = p.IntegerValues.First();
                        break;
                }

                // Returning true keeps All from stopping early. Returning false would leave every
                // later property in the array unread.
                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            // A fixed display name for the entry type, independent of the EntryDefinitionKey
            // value.
            return "SSH Shell";
        }

        public override AssetEntry ToAsset()
        {
            // The base asset is built first, so the credentials and properties assigned below
            // replace any values it set, while its other fields are kept.
            AssetEntry assetEntry = base.ToAsset();

            //Credential
            assetEntry.Credentials = new AssetCredentials() { Username = Credential.Username, Password = Credential.Password, Domain = Credential.Domain, PasswordQuality = Credential.PasswordQuality };
            // Guid.Empty means no linked credential entry, and in that case Source keeps the
            // AssetCredentials default. Otherwise the credentials point to another entry through a
            // summary that carries only its ID. Username, password, domain and quality are copied
            // in both cases.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Entry;
                AssetEntrySummary assetSummary = new AssetEntrySummary { ID = Credential.SourceCredentialID };
                assetEntry.Credentials.SourceEntry = assetSummary;
            }

            //Properties
            var assetProperty = new System.Collections.Generic.List<AssetProperty>();
            // Every setting is written on each call, including null strings, zeros and false
            // flags, in a fixed order. Each array holds exactly one value, which is the element
            // the AssetEntry constructor reads back. Each key here has a case in that constructor
            // that reads the same value kind.
            assetProperty.Add(new AssetProperty("!Host", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { Host }));
            // Stored with a numeric AssetPropertyType cast instead of a named member, like
            // ProxyMode, ProxyType and ProxyDnsLookupT below. The exact number decides the type
            // each of these properties is stored with, so it must be kept as written.
            assetProperty.Add(new AssetProperty("!HostPort", (AssetPropertyType)197504, new long[] { HostPort }));
            assetProperty.Add(new AssetProperty("!AlwaysAskForPas", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { AlwaysAskForPassword }));
            assetProperty.Add(new AssetProperty("!ProxyMode", (AssetPropertyType)4195074, new long[] { ProxyMode }));
            assetProperty.Add(new AssetProperty("!ProxyType", (AssetPropertyType)3801858, new long[] { ProxyType }));
            assetProperty.Add(new AssetProperty("!ProxyHost", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { ProxyHost }));
            // Unlike HostPort, ProxyHostPort uses the named numeric type shared by most number
            // settings.
            assetProperty.Add(new AssetProperty("!ProxyHostPort", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { ProxyHostPort }));
            assetProperty.Add(new AssetProperty("!ProxyUserName", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { ProxyUsername }));
            // ProxyPwd, PKData, PKPP, SSHGwPKData and SSHGwPKPP are the only properties written
            // with the PasswordCredential type. Every other string setting uses
            // TextMultiValueStringEncryptDataProtection.
            assetProperty.Add(new AssetProperty("!ProxyPwd", AssetPropertyType.PasswordCredentialMultiValueStringEncryptDataProtection, new string[] { ProxyPassword }));
            assetProperty.Add(new AssetProperty("!ProxyExcludedHo", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { ProxyExcludedHosts }));
            assetProperty.Add(new AssetProperty("!ProxyLocalHostC", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { ProxyIncludeLocaleHostConnection }));
            assetProperty.Add(new AssetProperty("!ProxyDnsLookupT", (AssetPropertyType)3670786, new long[] { ProxyDnsLookup }));
            assetProperty.Add(new AssetProperty("!ProxyTelnetComm", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { ProxyCommand }));
            assetProperty.Add(new AssetProperty("!PKData", AssetPropertyType.PasswordCredentialMultiValueStringEncryptDataProtection, new string[] { PrivateKeyData }));
            assetProperty.Add(new AssetProperty("!PKPP", AssetPropertyType.PasswordCredentialMultiValueStringEncryptDataProtection, new string[] { PrivateKeyPassPhrase }));
            assetProperty.Add(new AssetProperty("!PKPromptForPP", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { PrivateKeyPromptForPassPhrase }));
            assetProperty.Add(new AssetProperty("!PKType", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { PrivateKeyType }));
            assetProperty.Add(new AssetProperty("!SSHGwCredSrc", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { SSHGwCredSrc }));
            assetProperty.Add(new AssetProperty("!SSHGwHost", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { SSHGwHost }));
            assetProperty.Add(new AssetProperty("!SSHGwPort", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { SSHGwPort }));
            assetProperty.Add(new AssetProperty("!SSHGwPKData", AssetPropertyType.PasswordCredentialMultiValueStringEncryptDataProtection, new string[] { SSHGwPKData }));
            assetProperty.Add(new AssetProperty("!SSHGwPKPP", AssetPropertyType.PasswordCredentialMultiValueStringEncryptDataProtection, new string[] { SSHGwPKPP }));
            assetProperty.Add(new AssetProperty("!SSHGwPKPromptFo", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { SSHGwPKPromptFo }));
            assetProperty.Add(new AssetProperty("!SSHGwPKType", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { SSHGwPKType }));
            assetProperty.Add(new AssetProperty("!SSHGwUsername", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { SSHGwUsername }));
            assetProperty.Add(new AssetProperty("!UseSSHGw", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { UseSSHGw }));
            assetProperty.Add(new AssetProperty("!BeforeDcMacroEn", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { BeforeDcMacroEn }));
            assetProperty.Add(new AssetProperty("!AftConMacroEnte", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { AftConMacroEnte }));
            assetProperty.Add(new AssetProperty("!AftConMacroDela", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { AftConMacroDela }));
            assetProperty.Add(new AssetProperty("!BeforeDcMacroDe", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { BeforeDcMacroDe }));
            assetProperty.Add(new AssetProperty("!BeforeDcMacros", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { BeforeDcMacros }));
            assetProperty.Add(new AssetProperty("!AftConMacros", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { AftConMacros }));
            assetProperty.Add(new AssetProperty("!OverrideTermina", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { OverrideTermina }));
            assetProperty.Add(new AssetProperty("!Encoding", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { Encoding }));
            assetProperty.Add(new AssetProperty("!AutoWrap", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { AutoWrap }));
            assetProperty.Add(new AssetProperty("!LocalEcho", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { LocalEcho }));
            assetProperty.Add(new AssetProperty("!DisableKeypadMo", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { DisableKeypadMo }));
            assetProperty.Add(new AssetProperty("!CursorBlink", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { CursorBlink }));
            assetProperty.Add(new AssetProperty("!CursorKeyMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { CursorKeyMode }));
            assetProperty.Add(new AssetProperty("!CursorType", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { CursorType }));
            assetProperty.Add(new AssetProperty("!ForceNonDestruc", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { ForceNonDestruc }));
            assetProperty.Add(new AssetProperty("!ImplicitCRinLF", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { ImplicitCRinLF }));
            assetProperty.Add(new AssetProperty("!ImplicitLFinCR", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { ImplicitLFinCR }));
            assetProperty.Add(new AssetProperty("!MaxScrollbackLi", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { MaxScrollbackLi }));
            assetProperty.Add(new AssetProperty("!DoubleClickDeli", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { DoubleClickDeli }));
            assetProperty.Add(new AssetProperty("!FontMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { FontMode }));
            assetProperty.Add(new AssetProperty("!BellMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { BellMode }));
            assetProperty.Add(new AssetProperty("!RemoteCommand", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { RemoteCommand }));
            assetProperty.Add(new AssetProperty("!BackspaceKeyMod", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { BackspaceKeyMod }));
            assetProperty.Add(new AssetProperty("!HomeEndKeyMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { HomeEndKeyMode }));
            assetProperty.Add(new AssetProperty("!FunctionKeysMod", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { FunctionKeysMod }));
            assetProperty.Add(new AssetProperty("!UseX11Forwardin", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { UseX11Forwardin }));
            assetProperty.Add(new AssetProperty("!X11AuthorityFil", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { X11AuthorityFil }));
            assetProperty.Add(new AssetProperty("!X11DisplayLocat", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { X11DisplayLocat }));
            assetProperty.Add(new AssetProperty("!X11Protocol", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { X11Protocol }));
            assetProperty.Add(new AssetProperty("!InternetProtoco", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { InternetProtoco }));
            assetProperty.Add(new AssetProperty("!EnableLogging", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { EnableLogging }));
            assetProperty.Add(new AssetProperty("!LogPath", AssetPropertyType.TextMultiValueStringEncryptDataProtection, new string[] { LogPath }));
            assetProperty.Add(new AssetProperty("!LogMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { LogMode }));
            assetProperty.Add(new AssetProperty("!LogOverwriteMod", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { LogOverwriteMod }));
            assetProperty.Add(new AssetProperty("!Verbose", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { Verbose }));
            assetProperty.Add(new AssetProperty("!GssApiAuth", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { GssApiAuth }));
            assetProperty.Add(new AssetProperty("!CloseOnDc", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { CloseOnDc }));
            assetProperty.Add(new AssetProperty("!EnableTCPKeepal", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { EnableTCPKeepal }));
            assetProperty.Add(new AssetProperty("!TCPKeepaliveInt", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { TCPKeepaliveInt }));
            assetProperty.Add(new AssetProperty("!AlwaysAcceptFin", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { AlwaysAcceptFin }));
            assetProperty.Add(new AssetProperty("!MouseClickMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { MouseClickMode }));
            assetProperty.Add(new AssetProperty("!TryAgent", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { TryAgent }));
            assetProperty.Add(new AssetProperty("!AllowAgentForwa", AssetPropertyType.YesNoMultiValueStringEncryptDataProtection, new bool[] { AllowAgentForwa }));
            assetProperty.Add(new AssetProperty("!KeypadMode", AssetPropertyType.NumberMultiValueStringEncryptDataProtection, new long[] { KeypadMode }));

            // Replaces the base asset's property array entirely, so the result contains only the
            // keys listed above.
            assetEntry.Properties = assetProperty.ToArray();
            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Sets Description and also returns it. For example, Host "srv" with port 22 or 0
            // gives "srv", and with port 2222 gives "srv:2222". A null Host concatenates as an
            // empty string.
            return Description = (Host + (HostPort != 22 && HostPort != 0 ? string.Format(":{0}", HostPort) : ""));
        }

        public override void Encrypt(HubInstance instance)
        {
            // Only the inherited Credential is encrypted. This method leaves the SSH settings as
            // they are, including the PasswordCredential-typed ones.
            Credential.Encrypt(instance);
        }

        public override void Decrypt(HubInstance instance)
        {
            // The counterpart of Encrypt, also limited to Credential. The PasswordCredential-typed
            // SSH settings are not touched here.
            Credential.Decrypt(instance);
        }
    }
}
