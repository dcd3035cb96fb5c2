/*
 * Maps a VNC connection entry between its typed HubEntry form and the generic AssetEntry form,
 * where each setting is a keyed property holding typed value arrays. The AssetEntry constructor
 * reads properties by key into the typed members, and ToAsset writes those members back under the
 * same keys along with the credential. A key added in one place must be added in the other, or its
 * value is lost on a round trip. UpdateDescription builds the description from Host and Port, and
 * Encrypt and Decrypt act only on the Credential object.
 */
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Core;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// The default constructor reads this key back by reflection, so changing it here changes the
    /// EntryDefinitionKey of every new VNCEntry.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!VNCConnection")]
    public class VNCEntry : HubEntry
    {
        /// <summary>
        /// Each attribute key in this class matches a case in the AssetEntry constructor and an
        /// entry in ToAsset, and all three must stay in step for a value to survive a round trip.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Host")]
        public string Host { get; set; } = "";

        /// <summary>
        /// Read from IntegerValues and written with the Integer type; UpdateDescription leaves it
        /// out of the description when it is 22 or 0.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Port")]
        public long Port { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!UseVNCPwd")]
        public bool UseVNCPwd { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Fullscreen")]
        public bool Fullscreen { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Scaled")]
        public bool Scaled { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ColorDepth")]
        public long ColorDepth { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ViewOnly")]
        public bool ViewOnly { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ReqSSession")]
        public bool ReqSSession { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!DisClip")]
        public bool DisClip { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!ShowStatWd")]
        public bool ShowStatWd { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!HideToolStrip")]
        public bool HideToolStrip { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CursorMode")]
        public long CursorMode { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Emul3BTN")]
        public bool Emul3BTN { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!SwapButtons")]
        public bool SwapButtons { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!TrMouseMove")]
        public bool TrMouseMove { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Encoding")]
        public long Encoding { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!CusCompLvl")]
        public long CusCompLvl { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!JpegCompLvl")]
        public long JpegCompLvl { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless the asset supplies "!ProxyHost"; ToAsset
        /// writes an empty string in that case.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ProxyHost")]
        public string ProxyHost { get; set; }

        [PropertyDefinitionKey(PropertyDefinitionKey = "!Keyboard")]
        public long Keyboard { get; set; }

        public VNCEntry()
        {
            // Reads the key from the EntryDefinitionKey attribute on the runtime type. If that
            // type had no such attribute, the cast would yield null and the member access would
            // throw.
            EntryDefinitionKey = ((EntryDefinitionKeyAttribute)GetType().GetCustomAttribute(typeof(EntryDefinitionKeyAttribute))).EntryDefinitionKey;
        }

        /// <summary>
        /// Only the base constructor runs, so every VNC setting keeps its initializer or default
        /// value: Host is empty, numbers are 0 and flags are false.
        /// </summary>
        public VNCEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {
        }

        public VNCEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All is used only to visit each property, and the lambda always returns true, so no
            // property stops the scan. Keys not listed are skipped, and if a key appears twice the
            // later value wins. First throws when a matched property has an empty value array, and
            // only the first value of each array is kept.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!Host": Host = p.StringValues.First(); break;
                    case "!Port": Port = p.IntegerValues.First(); break;
                    case "!UseVNCPwd": UseVNCPwd = p.BooleanValues.First(); break;
                    case "!Fullscreen": Fullscreen = p.BooleanValues.First(); break;
                    case "!Scaled": Scaled = p.BooleanValues.First(); break;
                    case "!ColorDepth": ColorDepth = p.IntegerValues.First(); break;
                    case "!ViewOnly": ViewOnly = p.BooleanValues.First(); break;
                    case "!ReqSSession": ReqSSession = p.BooleanValues.First(); break;
                    case "!DisClip": DisClip = p.BooleanValues.First(); break;
                    case "!ShowStatWd": ShowStatWd = p.BooleanValues.First(); break;
                    case "!HideToolStrip": HideToolStrip = p.BooleanValues.First(); break;
                    case "!CursorMode": CursorMode = p.IntegerValues.First(); break;
                    case "!Emul3BTN": Emul3BTN = p.BooleanValues.First(); break;
                    case "!SwapButtons": SwapButtons = p.BooleanValues.First(); break;
                    case "!TrMouseMove": TrMouseMove = p.BooleanValues.First(); break;
                    case "!Encoding": Encoding = p.IntegerValues.First(); break;
                    case "!CusCompLvl": CusCompLvl = p.IntegerValues.First(); break;
                    case "!JpegCompLvl": JpegCompLvl = p.IntegerValues.First(); break;
                    case "!ProxyHost": ProxyHost = p.StringValues.First(); break;
                    case "!Keyboard": Keyboard = p.IntegerValues.First(); break;
                }

                return true;
            });
        }

        public override string GetEntryTypeName()
        {
            return "VNC";
        }

        public override AssetEntry ToAsset()
        {
            // The base call builds the shared part of the asset. The credentials and the property
            // array set below replace whatever it put in those two members.
            AssetEntry assetEntry = base.ToAsset();

            // Credential is dereferenced without a check, so it must be set before ToAsset is
            // called.
            assetEntry.Credentials = new AssetCredentials
            {
                Username = Credential.Username,
                Domain = Credential.Domain,
                Password = Credential.Password,
                PasswordQuality = Credential.PasswordQuality,
            };

            // A non-empty source ID marks the credential as a reference to another entry that
            // carries only that entry's ID. The username and password copied above stay in the
            // object as well.
            if (Credential.SourceCredentialID != System.Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.Referenced;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary
                {
                    ID = Credential.SourceCredentialID
                };
            }

            // Each key here is read back by the matching case in the AssetEntry constructor; Port
            // alone adds the NoDataEntry flag to its type.
            var properties = new System.Collections.Generic.List<AssetProperty>()
            {
                new AssetProperty("!Host", AssetPropertyType.String, Host),
                new AssetProperty("!Port", AssetPropertyType.NoDataEntry | AssetPropertyType.Integer, Port),
                new AssetProperty("!UseVNCPwd", AssetPropertyType.Boolean, UseVNCPwd),
                new AssetProperty("!Fullscreen", AssetPropertyType.Boolean, Fullscreen),
                new AssetProperty("!Scaled", AssetPropertyType.Boolean, Scaled),
                new AssetProperty("!ColorDepth", AssetPropertyType.Integer, ColorDepth),
                new AssetProperty("!ViewOnly", AssetPropertyType.Boolean, ViewOnly),
                new AssetProperty("!ReqSSession", AssetPropertyType.Boolean, ReqSSession),
                new AssetProperty("!DisClip", AssetPropertyType.Boolean, DisClip),
                new AssetProperty("!ShowStatWd", AssetPropertyType.Boolean, ShowStatWd),
                new AssetProperty("!HideToolStrip", AssetPropertyType.Boolean, HideToolStrip),
                new AssetProperty("!CursorMode", AssetPropertyType.Integer, CursorMode),
                new AssetProperty("!Emul3BTN", AssetPropertyType.Boolean, Emul3BTN),
                new AssetProperty("!SwapButtons", AssetPropertyType.Boolean, SwapButtons),
                new AssetProperty("!TrMouseMove", AssetPropertyType.Boolean, TrMouseMove),
                new AssetProperty("!Encoding", AssetPropertyType.Integer, Encoding),
                new AssetProperty("!CusCompLvl", AssetPropertyType.Integer, CusCompLvl),
                new AssetProperty("!JpegCompLvl", AssetPropertyType.Integer, JpegCompLvl),
                new AssetProperty("!ProxyHost", AssetPropertyType.String, ProxyHost ?? ""),
                new AssetProperty("!Keyboard", AssetPropertyType.Integer, Keyboard),
            };

            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        public override string UpdateDescription()
        {
            // Appends the port unless it is 22 or 0. For example, Host "srv" with Port 5900 gives
            // "srv:5900", and with Port 0 it gives "srv". The result is stored in Description and
            // also returned.
            Description = Host + (Port != 22 && Port != 0 ? $":{Port}" : "");

            return Description;
        }

        /// <summary>
        /// Only the credential is encrypted; the connection settings, including ProxyHost, are left
        /// as they are.
        /// </summary>
        public override void Encrypt(HubInstance instance)
        {
            Credential.Encrypt(instance);
        }

        /// <summary>
        /// Mirrors Encrypt and acts on the credential alone.
        /// </summary>
        public override void Decrypt(HubInstance instance)
        {
            Credential.Decrypt(instance);
        }
    }
}
