/*
 * Represents one remote desktop connection entry and converts it to and from the hub's generic
 * asset form, in which every setting is a keyed property holding typed value lists. The AssetEntry
 * constructor reads those properties into typed members by key, and ToAsset writes the same keys
 * back together with the credential block, so the two methods must agree on every key string for a
 * round trip to keep its values. UpdateDescription derives a host and port label, while Encrypt
 * and Decrypt pass the hub instance to the inherited Credential object, whose fields ToAsset
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Entities.Entries
{
    /// <summary>
    /// The parameterless constructor reads this key back by reflection, so changing the string here
    /// changes the definition key of every newly created entry.
    /// </summary>
    [EntryDefinitionKey(EntryDefinitionKey = "!RDPConnection")]
    public class RDPEntry : HubEntry
    {
        /// <summary>
        /// Takes EntryDefinitionKey from the class attribute. GetType() returns the runtime type,
        /// so any type derived from this one must carry its own EntryDefinitionKey attribute;
        /// otherwise GetCustomAttribute returns null and the property access throws.
        /// </summary>
        public RDPEntry()
        {
            EntryDefinitionKey = GetType().GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey;
        }

        /// <summary>
        /// Only the base class handles the summary, so every connection setting keeps its default:
        /// HostName is "", the other strings are null, and numbers and flags are 0 and false.
        /// </summary>
        public RDPEntry(AssetEntrySummary assetEntrySummary) : base(assetEntrySummary)
        {

        }

        /// <summary>
        /// Passes the asset to the base class first, then copies each known property into its typed
        /// member. Keys with no case are skipped, and settings absent from the asset keep their
        /// defaults. When a key appears twice, the later property wins because it is assigned last.
        /// Each case takes the first element of the matching typed list. An empty list throws
        /// InvalidOperationException from First(), and that aborts construction.
        /// </summary>
        public RDPEntry(AssetEntry assetEntry) : base(assetEntry)
        {
            // All() serves as a loop over the properties here. It stops at the first false
            // predicate, so the lambda's constant true result is what makes every property get
            // visited.
            assetEntry.Properties.All(p =>
            {
                switch (p.PropertyDefinitionKey)
                {
                    case "!AdminMode":
                        // Each case reads the value list that matches the member's type:
                        // BooleanValues for bool, StringValues for string, IntegerValues for
                        // Int64. A property stored under the right key but in another list will
                        // fail on First().
                        AdminMode =  p.BooleanValues.First();
                        break;
                    case "!Hostname":
                        HostName = p.StringValues.First();
                        break;
                    case "!Port":
                        Port = p.IntegerValues.First();
                        break;
                    case "!RdpType":
                        RDPType = p.IntegerValues.First();
                        break;
                    case "!AzureRoleName":
                        AzureRoleName =  p.StringValues.First();
                        break;
                    case "!AzureInstID":
                        AzureInstanceID =p.IntegerValues.First();
                        break;
                    case "!Animations":
                        Animations = p.BooleanValues.First();
                        break;
                    case "!CustomHeight":
                        CustomHeight = p.IntegerValues.First();
                        break;
                    case "!CustomWidth":
                        CustomWidth = p.IntegerValues.First();
                        break;
                    case "!DesktopBackgrou":
                        DesktopBackgrou = p.BooleanValues.First();
                        break;
                    case "!DesktopComposit":
                        DesktopComposit = p.BooleanValues.First();
                        break;
                    case "!EnableCredSSPSu":
                        EnableCredSSPSu = p.BooleanValues.First();
                        break;
                    case "!FontSmoothing":
                        FontSmoothing = p.BooleanValues.First();
                        break;
                    case "!GwAccessTo":
                        GwAccessTo =  p.StringValues.First();
                        break;
                    case "!GwCredSource":
                        GwCredSource = p.IntegerValues.First();
                        break;
                    case "!GwHostname":
                        GwHostname =p.StringValues.First();
                        break;
                    case "!KeybrdHook":
                        KeybrdHook = p.IntegerValues.First();
                        break;
                    case "!NwLvlAuth":
                        // The one key fills two members. ToAsset writes this key from
                        // EnableNetworkLevelAuthentication only, so a change made to NwLvlAuth
                        // alone does not reach the asset.
                        EnableNetworkLevelAuthentication = NwLvlAuth = p.BooleanValues.First();
                        break;
                    case "!PersBitmapCache":
                        PersBitmapCache =p.BooleanValues.First();
                        break;
                    case "!PromptCredOnce":
                        PromptCredOnce = p.BooleanValues.First();
                        break;
                    case "!ScreenColor":
                        ScreenColor =p.IntegerValues.First();
                        break;
                    case "!ScrSize":
                        ScrSize =  p.IntegerValues.First();
                        break;
                    case "!ScrSizingMode":
                        ScrSizingMode =p.IntegerValues.First();
                        break;
                    case "!ShowContentDrag":
                        ShowContentDrag =  p.BooleanValues.First();
                        break;
                    case "!SoundHook":
                        SoundHook =p.IntegerValues.First();
                        break;
                    case "!UsesClipboard":
                        UsesClipboard =p.BooleanValues.First();
                        break;
                    case "!UsesDevices":
                        UsesDevices =  p.BooleanValues.First();
                        break;
                    case "!UsesHardDrives":
                        UsesHardDrives =  p.BooleanValues.First();
                        break;
                    case "!UsesPrinters":
                        UsesPrinters =  p.BooleanValues.First();
                        break;
                    case "!UsesSerialPorts":
                        UsesSerialPorts =  p.BooleanValues.First();
                        break;
                    case "!UsesSmartDvcs":
                        UsesSmartDvcs =  p.BooleanValues.First();
                        break;
                    case "!VisualStyles":
                        VisualStyles =  p.BooleanValues.First();
                        break;
                    case "!AuthLevel":
                        AuthLevel =p.IntegerValues.First();
                        break;
                    case "!AllowBGInpt":
                        AllowBGInpt =  p.BooleanValues.First();
                        break;
                    case "!AutoRecon":
                        AutoRecon =  p.BooleanValues.First();
                        break;
                    case "!BandWidthAutoDe":
                        BandWidthAutoDe = p.BooleanValues.First();
                        break;
                    case "!BarPinned":
                        BarPinned = p.BooleanValues.First();
                        break;
                    case "!Compression":
                        Compression = p.BooleanValues.First();
                        break;
                    case "!DisplayConnecti":
                        DisplayConnecti = p.BooleanValues.First();
                        break;
                    case "!EnableSuperPan":
                        EnableSuperPan = p.BooleanValues.First();
                        break;
                    case "!GwBypassLocal":
                        GwBypassLocal =p.BooleanValues.First();
                        break;
                    case "!KeepAliveIntern":
                        KeepAliveIntern = p.IntegerValues.First();
                        break;
                    case "!LoadBalanceInfo":
                        LoadBalanceInfo =  p.StringValues.First();
                        break;
                    case "!MinInputSendInt":
                        MinInputSendInt = p.IntegerValues.First();
                        break;
                    case "!PublicMode":
                        PublicMode = p.BooleanValues.First();
                        break;
                    case "!RestrAdminMode":
                        RestrAdminMode = p.BooleanValues.First();
                        break;
                    case "!GwProfileUsage":
                        GwProfileUsage = p.IntegerValues.First();
                        break;
                    case "!GwUsageMethod":
                        GwUsageMethod = p.IntegerValues.First();
                        break;
                }
                // Returning true on every property, including unknown keys, keeps All() going to
                // the end of the list.
                return true;
            });
        }

        /// <summary>
        /// HostName starts as "" rather than null, so UpdateDescription and ToAsset get a string
        /// even for an entry that never had a host set. The other string members start as null, and
        /// ToAsset replaces null with "" when writing them.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Hostname")]
        public string HostName { set; get; } = "";
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Port")]
        public Int64 Port { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RdpType")]
        public Int64 RDPType { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AzureRoleName")]
        public string AzureRoleName { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AzureInstID")]
        public Int64 AzureInstanceID { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AdminMode")]
        public bool AdminMode { set; get; }
        /// <summary>
        /// Shares the key "!NwLvlAuth" with NwLvlAuth further down. Anything that maps attributes
        /// to keys by reflection will find two members for that key.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!NwLvlAuth")]
        public bool EnableNetworkLevelAuthentication { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Animations")]
        public bool Animations { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CustomHeight")]
        public Int64 CustomHeight { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!CustomWidth")]
        public Int64 CustomWidth { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!DesktopBackgrou")]
        public bool DesktopBackgrou { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!DesktopComposit")]
        public bool DesktopComposit { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableCredSSPSu")]
        public bool EnableCredSSPSu { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!FontSmoothing")]
        public bool FontSmoothing { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwAccessTo")]
        public string GwAccessTo { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwCredSource")]
        public Int64 GwCredSource { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwHostname")]
        public string GwHostname { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!KeybrdHook")]
        public Int64 KeybrdHook { set; get; }
        /// <summary>
        /// Filled by the AssetEntry constructor together with EnableNetworkLevelAuthentication, but
        /// ToAsset never reads it.
        /// </summary>
        [PropertyDefinitionKey(PropertyDefinitionKey = "!NwLvlAuth")]
        public bool NwLvlAuth { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PersBitmapCache")]
        public bool PersBitmapCache { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PromptCredOnce")]
        public bool PromptCredOnce { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ScreenColor")]
        public Int64 ScreenColor { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ScrSize")]
        public Int64 ScrSize { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ScrSizingMode")]
        public Int64 ScrSizingMode { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!ShowContentDrag")]
        public bool ShowContentDrag { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!SoundHook")]
        public Int64 SoundHook { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesClipboard")]
        public bool UsesClipboard { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesDevices")]
        public bool UsesDevices { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesHardDrives")]
        public bool UsesHardDrives { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesPrinters")]
        public bool UsesPrinters { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesSerialPorts")]
        public bool UsesSerialPorts { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!UsesSmartDvcs")]
        public bool UsesSmartDvcs { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!VisualStyles")]
        public bool VisualStyles { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AuthLevel")]
        public Int64 AuthLevel { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AllowBGInpt")]
        public bool AllowBGInpt { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!AutoRecon")]
        public bool AutoRecon { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BandWidthAutoDe")]
        public bool BandWidthAutoDe { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!BarPinned")]
        public bool BarPinned { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!Compression")]
        public bool Compression { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!DisplayConnecti")]
        public bool DisplayConnecti { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!EnableSuperPan")]
        public bool EnableSuperPan { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwBypassLocal")]
        public bool GwBypassLocal { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!KeepAliveIntern")]
        public Int64 KeepAliveIntern { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!LoadBalanceInfo")]
        public string LoadBalanceInfo { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!MinInputSendInt")]
        public Int64 MinInputSendInt { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!PublicMode")]
        public bool PublicMode { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!RestrAdminMode")]
        public bool RestrAdminMode { get; set; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwProfileUsage")]
        public Int64 GwProfileUsage { set; get; }
        [PropertyDefinitionKey(PropertyDefinitionKey = "!GwUsageMethod")]
        public Int64 GwUsageMethod { set; get; }



        /// <summary>
        /// Returns a fixed display name for this entry type, whatever the entry's state.
        /// </summary>
        public override string GetEntryTypeName()
        {
            return "Microsoft Remote Desktop";
        }

        /// <summary>
        /// Lets the base class build the asset, then replaces its credentials and its whole
        /// property array with values taken from this object. Credential must be non-null, because
        /// its fields are read right away with no check.
        /// </summary>
        public override AssetEntry ToAsset()
        {
            var assetEntry = base.ToAsset();

            // Copies the credential fields as they are at call time. Whether the asset holds
            // encrypted or plain values therefore depends on whether Encrypt or Decrypt ran last.
            assetEntry.Credentials = new AssetCredentials()
            {
                Username = Credential.Username,
                Password = Credential.Password,
                Domain = Credential.Domain,
                PasswordQuality = Credential.PasswordQuality
            };

            // A non-empty SourceCredentialID marks the credentials as inherited from another
            // entry. The link holds only that entry's ID, and the username, password and domain
            // copied above stay on the asset as well.
            if (Credential.SourceCredentialID != Guid.Empty)
            {
                assetEntry.Credentials.Source = AssetCredentialsSource.InheritsFromEntry;
                assetEntry.Credentials.SourceEntry = new AssetEntrySummary()
                {
                    ID = Credential.SourceCredentialID
                };
            }

            // Builds one property for every setting, so the asset always carries the full set of
            // keys, even those at default values. Each key here has to match the case label in the
            // AssetEntry constructor, or the value is lost when read back.
            var properties = new List<AssetProperty>();

            // Hostname, port, connection type and the two mode flags get dedicated property types.
            // Most other settings use the plain Boolean, Int64 or String types, though the Azure
            // role name is tagged PTHostname and the Azure instance ID PTInteger.
            properties.Add(new AssetProperty("!Hostname", AssetPropertyType.PTHostname, HostName));
            properties.Add(new AssetProperty("!Port", AssetPropertyType.PTPort, Port));
            properties.Add(new AssetProperty("!RdpType", AssetPropertyType.PTMsTsConnectionType, RDPType));
            // Null strings become "" so every string property carries a value. HostName gets no
            // such fallback because it starts as "", but it is written as null if a caller set it
            // to null.
            properties.Add(new AssetProperty("!AzureRoleName", AssetPropertyType.PTHostname, AzureRoleName ?? ""));
            properties.Add(new AssetProperty("!AzureInstID", AssetPropertyType.PTInteger, AzureInstanceID));
            properties.Add(new AssetProperty("!AdminMode", AssetPropertyType.PTMsTsOptionBool, AdminMode));
            // The "!NwLvlAuth" key is written once, from EnableNetworkLevelAuthentication, even
            // though two members carry that attribute.
            properties.Add(new AssetProperty("!NwLvlAuth", AssetPropertyType.PTMsTsOptionBool, EnableNetworkLevelAuthentication));
            properties.Add(new AssetProperty("!Animations", AssetPropertyType.Boolean, Animations));
            properties.Add(new AssetProperty("!CustomHeight", AssetPropertyType.Int64, CustomHeight));
            properties.Add(new AssetProperty("!CustomWidth", AssetPropertyType.Int64, CustomWidth));
            properties.Add(new AssetProperty("!DesktopBackgrou", AssetPropertyType.Boolean, DesktopBackgrou));
            properties.Add(new AssetProperty("!DesktopComposit", AssetPropertyType.Boolean, DesktopComposit));
            properties.Add(new AssetProperty("!EnableCredSSPSu", AssetPropertyType.Boolean, EnableCredSSPSu));
            properties.Add(new AssetProperty("!FontSmoothing", AssetPropertyType.Boolean, FontSmoothing));
            properties.Add(new AssetProperty("!GwAccessTo", AssetPropertyType.String, GwAccessTo ?? ""));
            properties.Add(new AssetProperty("!GwCredSource", AssetPropertyType.Int64, GwCredSource));
            properties.Add(new AssetProperty("!GwHostname", AssetPropertyType.String, GwHostname ?? ""));
            properties.Add(new AssetProperty("!KeybrdHook", AssetPropertyType.Int64, KeybrdHook));
            properties.Add(new AssetProperty("!PersBitmapCache", AssetPropertyType.Boolean, PersBitmapCache));
            properties.Add(new AssetProperty("!PromptCredOnce", AssetPropertyType.Boolean, PromptCredOnce));
            properties.Add(new AssetProperty("!ScreenColor", AssetPropertyType.Int64, ScreenColor));
            properties.Add(new AssetProperty("!ScrSize", AssetPropertyType.Int64, ScrSize));
            properties.Add(new AssetProperty("!ScrSizingMode", AssetPropertyType.Int64, ScrSizingMode));
            properties.Add(new AssetProperty("!ShowContentDrag", AssetPropertyType.Boolean, ShowContentDrag));
            properties.Add(new AssetProperty("!SoundHook", AssetPropertyType.Int64, SoundHook));
            properties.Add(new AssetProperty("!UsesClipboard", AssetPropertyType.Boolean, UsesClipboard));
            properties.Add(new AssetProperty("!UsesDevices", AssetPropertyType.Boolean, UsesDevices));
            properties.Add(new AssetProperty("!UsesHardDrives", AssetPropertyType.Boolean, UsesHardDrives));
            properties.Add(new AssetProperty("!UsesPrinters", AssetPropertyType.Boolean, UsesPrinters));
            properties.Add(new AssetProperty("!UsesSerialPorts", AssetPropertyType.Boolean, UsesSerialPorts));
            properties.Add(new AssetProperty("!UsesSmartDvcs", AssetPropertyType.Boolean, UsesSmartDvcs));
            properties.Add(new AssetProperty("!VisualStyles", AssetPropertyType.Boolean, VisualStyles));
            properties.Add(new AssetProperty("!AuthLevel", AssetPropertyType.Int64, AuthLevel));
            properties.Add(new AssetProperty("!AllowBGInpt", AssetPropertyType.Boolean, AllowBGInpt));
            properties.Add(new AssetProperty("!AutoRecon", AssetPropertyType.Boolean, AutoRecon));
            properties.Add(new AssetProperty("!BandWidthAutoDe", AssetPropertyType.Boolean, BandWidthAutoDe));
            properties.Add(new AssetProperty("!BarPinned", AssetPropertyType.Boolean, BarPinned));
            properties.Add(new AssetProperty("!Compression", AssetPropertyType.Boolean, Compression));
            properties.Add(new AssetProperty("!DisplayConnecti", AssetPropertyType.Boolean, DisplayConnecti));
            properties.Add(new AssetProperty("!EnableSuperPan", AssetPropertyType.Boolean, EnableSuperPan));
            properties.Add(new AssetProperty("!GwBypassLocal", AssetPropertyType.Boolean, GwBypassLocal));
            properties.Add(new AssetProperty("!KeepAliveIntern", AssetPropertyType.Int64, KeepAliveIntern));
            properties.Add(new AssetProperty("!LoadBalanceInfo", AssetPropertyType.String, LoadBalanceInfo ?? ""));
            properties.Add(new AssetProperty("!MinInputSendInt", AssetPropertyType.Int64, MinInputSendInt));
            properties.Add(new AssetProperty("!PublicMode", AssetPropertyType.Boolean, PublicMode));
            properties.Add(new AssetProperty("!RestrAdminMode", AssetPropertyType.Boolean, RestrAdminMode));
            properties.Add(new AssetProperty("!GwProfileUsage", AssetPropertyType.Int64, GwProfileUsage));
            properties.Add(new AssetProperty("!GwUsageMethod", AssetPropertyType.Int64, GwUsageMethod));

            // Overwrites whatever property array the base class put on the asset, so only the
            // properties listed above are kept.
            assetEntry.Properties = properties.ToArray();

            return assetEntry;
        }

        /// <summary>
        /// Stores the label in Description and also returns it. The port is appended only when it
        /// is neither 3389 nor 0. Example: HostName "srv" with Port 3389 gives "srv", Port 0 gives
        /// "srv", and Port 3390 gives "srv:3390".
        /// </summary>
        public override string UpdateDescription()
        {
            return Description = HostName + (this.Port != 3389 && this.Port != 0 ? $":{this.Port}" : "");
        }

        /// <summary>
        /// Hands the instance to the Credential object. No connection setting is encrypted here,
        /// only what Credential itself handles.
        /// </summary>
        public override void Encrypt(Instances.HubInstance instance)
        {
            Credential.Encrypt(instance);
        }

        /// <summary>
        /// Mirror of Encrypt: passes the same kind of instance to Credential.Decrypt. ToAsset
        /// copies whatever credential values this leaves.
        /// </summary>
        public override void Decrypt(Instances.HubInstance instance)
        {
            Credential.Decrypt(instance);
        }
    }
}
