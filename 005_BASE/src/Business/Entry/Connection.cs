/*
 * Holds the persisted fields of a vault entry and derives its display names, folder placement and
 * host address from them. The folder string may list several folders separated by ';', and
 * GroupMain picks the one this instance is shown under. NameFormatted caches a name that the
 * setters of Name, Group and GroupMain clear. Host values are routed by ConnectionType: folders
 * and host entries read them from their details objects, RDPConfigured entries read user name,
 * password and domain from RDP, and each setter writes both the private field and that object.
 * Settings objects are made on first read unless the static ConnectionConstructorType asks for
 * four of them in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An entry of a vault (session, folder, credential, data entry, document, ...). This part holds the identity,
    /// the folder placement, the host/credential links and the non-protocol settings objects. The protocol and
    /// tool settings objects (RDP, Ftp, Terminal, ...) live in another part of this class.
    /// </summary>
    public partial class Connection
    {
        public const string RootName = "[Root]";

        /// <summary>
        /// Never null, because the setters turn null into an empty string; GroupMain and the
        /// splitting code rely on this.
        /// </summary>
        private string name = string.Empty;
        private string group = string.Empty;
        /// <summary>
        /// The chosen folder of a multi-folder entry; null means the first folder of group.
        /// </summary>
        private string groupMain;
        /// <summary>
        /// Holds only the user's choice; the Undocked getter also takes the display mode into
        /// account.
        /// </summary>
        private bool undocked;
        /// <summary>
        /// Cache behind NameFormatted; null means the name is recomputed on the next read.
        /// </summary>
        private string nameFormatted;
        /// <summary>
        /// Starts as an empty array so that Children is never null.
        /// </summary>
        private Connection[] children = new Connection[0];

        /// <summary>
        /// One set per thread, made on first use on that thread. It holds the entries whose name is
        /// being expanded, so a name that refers to itself through variables stops instead of
        /// recursing.
        /// </summary>
        [ThreadStatic]
        private static HashSet<Connection> expanding;

        /// <summary>
        /// Backing fields of the settings properties; each is null until the constructor or the
        /// first get makes it.
        /// </summary>
        private CredentialsConnection credentials;
        private DataEntryConnection dataEntry;
        private ConnectionMetaInformation metaInformation;
        private ConnectionEvents events;
        private ConnectionSecurity security;
        private GroupConnection groupDetails;
        private ConnectionStats stats;
        private ConnectionTemplate template;
        private DataSourceSettings root;

        public Connection()
        {
            // Each new instance gets a fresh ID, so two entries built the same way never share an
            // ID until ID is set.
            ID = Guid.NewGuid();
            // Only the Default mode makes the credentials, meta information, events and security
            // objects here; any other mode leaves them to their getters. The remaining settings
            // objects are always made on first read.
            if (ConnectionConstructorType == ConnectionConstructorType.Default)
            {
                credentials = new CredentialsConnection();
                metaInformation = new ConnectionMetaInformation();
                events = new ConnectionEvents();
                security = new ConnectionSecurity();
            }
        }

        #region Static state

        /// <summary>How new instances create their settings objects (eagerly or on first use).</summary>
        [XmlIgnore, JsonIgnore]
        public static ConnectionConstructorType ConnectionConstructorType { get; set; }

        /// <summary>True while a data source loads its entries.</summary>
        [XmlIgnore, JsonIgnore]
        public static bool IsLoading { get; set; }

        /// <summary>When set, decrypting passwords also decrypts the sensitive values sealed with the same key.</summary>
        [XmlIgnore, JsonIgnore]
        public static bool ForceResolveSensitives { get; set; }

        #endregion

        #region Identity

        public Guid ID { get; set; }

        public string Name
        {
            get => name;
            set
            {
                // Null is stored as empty. The cached formatted name is cleared because it is
                // derived from Name.
                name = value ?? string.Empty;
                nameFormatted = null;
            }
        }

        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string RepositoryID { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string DescriptionRtf { get; set; } = string.Empty;

        public string DescriptionUrl { get; set; } = string.Empty;

        public DescriptionMode DescriptionMode { get; set; }

        public DateTime? CreationDateTime { get; set; }

        /// <summary>
        /// UpdateDateTimeString shows this value through ToLocalTime, which treats a value of Kind
        /// Unspecified as UTC.
        /// </summary>
        public DateTime? UpdateDateTime { get; set; }

        /// <summary>The last modification time as shown to the user (local time).</summary>
        [XmlIgnore, JsonIgnore]
        public string UpdateDateTimeString => UpdateDateTime.HasValue ? UpdateDateTime.Value.ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture) : string.Empty;

        public string CreatedBy { get; set; } = string.Empty;

        public string UpdatedBy { get; set; } = string.Empty;

        public string CreationSource { get; set; } = string.Empty;

        public string ImportSource { get; set; } = string.Empty;

        public string ContactReference { get; set; } = string.Empty;

        public string Status { get; set; } = string.Empty;

        public string StatusMessage { get; set; } = string.Empty;

        public string StatusLockedBy { get; set; } = string.Empty;

        public int SortPriority { get; set; }

        public string TemplateName { get; set; } = string.Empty;

        public string TemplateSourceID { get; set; } = string.Empty;

        public string TemplateSecurityGroup { get; set; } = string.Empty;

        public bool SharedTemplate { get; set; }

        public bool LocalTemplate { get; set; }

        public bool IncludeInFavorite { get; set; }

        public bool ExcludeFromNotifications { get; set; }

        public bool ExludeFromOpenedSession { get; set; }

        public bool GoOfflineOnConnect { get; set; }

        public bool Encrypt { get; set; }

        public OfflineAction OfflineAction { get; set; }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern that XmlSerializer and Json.NET look for, so
        /// OfflineAction is written only when it is not None.
        /// </summary>
        public bool ShouldSerializeOfflineAction()
        {
            return OfflineAction != OfflineAction.None;
        }

        public IntelligentCacheAction IntelligentCacheAction { get; set; }

        public SerializationMode SerializationMode { get; set; }

        public Guid SecurityGroup { get; set; }

        public bool SecurityGroupInherited { get; set; }

        /// <summary>Custom image of the entry (PNG bytes); empty when the type image is used.</summary>
        public byte[] Image { get; set; }

        public string ImageMD5 { get; set; } = string.Empty;

        public string ImageName { get; set; } = string.Empty;

        /// <summary>
        /// A null array and an empty array both mean there is no custom image.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool HasImage => Image != null && Image.Length > 0;

        /// <summary>Embedded data (e.g. the content of an imported .rdp file).</summary>
        public string Data { get; set; } = string.Empty;

        public byte[] EmbeddedData { get; set; }

        [XmlIgnore, JsonIgnore]
        public EmbeddedDataInfo EmbeddedDataInfo { get; set; }

        public string RDPFileName { get; set; } = string.Empty;

        #endregion

        #region Runtime state (not persisted)

        [XmlIgnore, JsonIgnore]
        public Guid DataSourceID { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsPrivate { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsDynamic { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool IsQuickConnect { get; set; }

        [XmlIgnore, JsonIgnore]
        public string QuickConnectValue { get; set; } = string.Empty;

        [XmlIgnore, JsonIgnore]
        public bool IsExternalRepository { get; set; }

        [XmlIgnore, JsonIgnore]
        public bool PermissionChanged { get; set; }

        [XmlIgnore, JsonIgnore]
        public string ClearTextPassword { get; set; } = string.Empty;

        /// <summary>The password before the current edit, kept for the password history.</summary>
        [XmlIgnore, JsonIgnore]
        public string OldPassword { get; set; }

        [XmlIgnore, JsonIgnore]
        public object Tag { get; set; }

        /// <summary>Opened in a window of its own: undocked by the user, or the entry's display mode is Window or Full screen.</summary>
        [XmlIgnore, JsonIgnore]
        public bool Undocked
        {
            // Setting false does not make this read false while DisplayMode is Window or
            // FullScreen. For example, FullScreen with the field false still reads true.
            get => undocked || DisplayMode == ConnectionDisplayMode.Window || DisplayMode == ConnectionDisplayMode.FullScreen;
            set => undocked = value;
        }

        [XmlIgnore, JsonIgnore]
        public Daldevel.Drawing.Image LargeImage { get; set; }

        [XmlIgnore, JsonIgnore]
        public Daldevel.Drawing.Image SmallImage { get; set; }

        #endregion

        #region Names

        /// <summary>The name with its variables ($...$) resolved.</summary>
        [XmlIgnore, JsonIgnore]
        public string NameExpanded
        {
            get
            {
                // A name without '$' has no variables, so it is returned without expansion and
                // without touching the guard set.
                if (string.IsNullOrEmpty(Name) || Name.IndexOf('$') < 0)
                {
                    return Name;
                }

                // A ThreadStatic field is not initialized on each thread, so each thread makes its
                // own set here.
                if (expanding == null)
                {
                    expanding = new HashSet<Connection>();
                }

                // Add returns false when this entry is already being expanded further up the same
                // call stack.
                if (!expanding.Add(this))
                {
                    // A variable of the name refers back to the name (e.g. a host made of $NAME$).
                    return Name;
                }

                try
                {
                    // A null result or any exception from the variable replacement falls back to
                    // the raw Name.
                    return Managers.VariableManager.ReplaceVariables(Name, this, 0, false) ?? Name;
                }
                catch (Exception)
                {
                    return Name;
                }
                finally
                {
                    // Removing the entry in finally lets the next read expand again, even after an
                    // exception.
                    expanding.Remove(this);
                }
            }
        }

        /// <summary>The name as shown in lists and trees (cached until <see cref="ResetNameFormatted"/>).</summary>
        [XmlIgnore, JsonIgnore]
        public string NameFormatted => nameFormatted ?? (nameFormatted = ConnectionType == ConnectionType.Group && string.IsNullOrEmpty(Name) ? LastGroupSegment(GroupMain) : NameExpanded);

        /// <summary>The full path of the entry: its folder followed by its name.</summary>
        [XmlIgnore, JsonIgnore]
        public string NameFull
        {
            get
            {
                string main = GroupMain;
                // For example, Web01 in Servers\Web gives Servers\Web\Web01. A folder entry whose
                // GroupMain is Servers\Web gives Servers\Web, and an entry with no folder gives
                // its Name.
                if (IsGroupConnectionType)
                {
                    return string.IsNullOrEmpty(main) ? Name : main;
                }

                return string.IsNullOrEmpty(main) ? Name : main + "\\" + Name;
            }
        }

        /// <summary>The label used in prompts: the formatted name with its folder.</summary>
        [XmlIgnore, JsonIgnore]
        public string NameLabel
        {
            get
            {
                string main = GroupMain;
                // For example, Web01 in Servers\Web gives "Web01 (Servers\Web)". Folder types and
                // entries at the top level show the formatted name alone.
                return string.IsNullOrEmpty(main) || IsGroupConnectionType ? NameFormatted : string.Format("{0} ({1})", NameFormatted, main);
            }
        }

        public string TabTitle { get; set; } = string.Empty;

        /// <summary>The name of the VPN this entry stands for (its VPN settings name, else its own name).</summary>
        [XmlIgnore, JsonIgnore]
        public string VPNName => string.IsNullOrEmpty(VPN?.VPNName) ? NameExpanded : VPN.VPNName;

        /// <summary>
        /// A non-empty subtype takes precedence over the enum name.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string ConnectionTypeName => string.IsNullOrEmpty(ConnectionSubType) ? ConnectionType.ToString() : ConnectionSubType;

        /// <summary>
        /// NameFormatted keeps its first result, variables expanded, until this is called or Name,
        /// Group or GroupMain changes. For an unnamed folder entry that result is the last segment
        /// of GroupMain, so Servers\Web gives Web.
        /// </summary>
        public void ResetNameFormatted()
        {
            nameFormatted = null;
        }

        #endregion

        #region Folders

        /// <summary>The folder(s) of the entry; several folders (shortcuts) are separated by ';'.</summary>
        public string Group
        {
            get => group;
            set
            {
                group = value ?? string.Empty;
                // If the chosen folder is no longer among the new folders, the choice is dropped
                // and GroupMain falls back to the first. For example, groupMain B with Group set
                // to "A;C" gives GroupMain A.
                if (groupMain != null && !SplitMultiGroups(group).Contains(groupMain))
                {
                    groupMain = null;
                }

                nameFormatted = null;
            }
        }

        /// <summary>The folder under which this instance is shown (the first folder unless set).</summary>
        [XmlIgnore, JsonIgnore]
        public string GroupMain
        {
            // Without a choice, a single folder is returned as stored, and a list gives its first
            // trimmed, non-empty entry: " B ;A" gives B.
            get => groupMain ?? (group.IndexOf(';') < 0 ? group : SplitMultiGroups(group)[0]);
            set
            {
                value = value ?? string.Empty;
                string[] groups = SplitMultiGroups(group);
                // With one folder or none, the value replaces the whole folder string.
                if (groups.Length <= 1)
                {
                    group = value;
                }
                else
                {
                    // Read before groupMain is overwritten below, so it still names the folder
                    // being replaced. When that folder is not in the list, the first one is
                    // replaced instead.
                    string current = GroupMain;
                    int index = Array.IndexOf(groups, current);
                    groups[index < 0 ? 0 : index] = value;
                    // Distinct merges a replacement that equals another folder. "A;B" with B
                    // chosen and set to C becomes "A;C", but set to A it becomes "A", and the
                    // entry stops being a shortcut.
                    group = string.Join(";", groups.Distinct());
                }

                // Kept even when it equals the first folder, so the choice survives later Group
                // changes that still contain it.
                groupMain = value;
                nameFormatted = null;
            }
        }

        /// <summary>
        /// Never empty: there is at least one element, possibly an empty string. "A;A" gives a
        /// single element, so IsShortcut is false for it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string[] Groups => SplitMultiGroups(group);

        [XmlIgnore, JsonIgnore]
        public string GroupNameFormatted => GroupMain ?? string.Empty;

        /// <summary>The folder that contains this entry's folder (for folder entries) or its folder's parent.</summary>
        [XmlIgnore, JsonIgnore]
        public string ParentGroupName
        {
            get
            {
                // Trailing backslashes are ignored, so Servers\Web\ and Servers\Web both give
                // Servers. A top-level folder gives an empty string.
                string main = (GroupMain ?? string.Empty).TrimEnd('\\');
                int index = main.LastIndexOf('\\');
                return index < 0 ? string.Empty : main.Substring(0, index);
            }
        }

        public string GroupTab { get; set; } = string.Empty;

        /// <summary>True when the entry is shown in more than one folder.</summary>
        [XmlIgnore, JsonIgnore]
        public bool IsShortcut => Groups.Length > 1;

        /// <summary>True for the instance of a multi-folder entry that stands for its first folder.</summary>
        [XmlIgnore, JsonIgnore]
        public bool IsShortcutRoot => IsShortcut && string.Equals(GroupMain, Groups[0], StringComparison.Ordinal);

        [XmlIgnore, JsonIgnore]
        public bool IsSecureGroup => ConnectionType == ConnectionType.SecureGroup;

        [XmlIgnore, JsonIgnore]
        public bool IsTemplate => SharedTemplate || LocalTemplate;

        /// <summary>
        /// The three folder-like types that the name and path rules above treat as folders.
        /// </summary>
        private bool IsGroupConnectionType => ConnectionType == ConnectionType.Group || ConnectionType == ConnectionType.VirtualFolder || ConnectionType == ConnectionType.SecureGroup;

        #endregion

        #region Hierarchy (sub connections)

        /// <summary>
        /// Runtime only and not persisted; the Children setter assigns it.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Connection Parent { get; set; }

        /// <summary>The sub connections; they are stored inside their parent.</summary>
        public Connection[] Children
        {
            get => children;
            set
            {
                // Null becomes an empty array, and each non-null child gets this entry as its
                // Parent. This happens only when the array is assigned, so an element stored into
                // the array afterwards does not get its Parent set.
                children = value ?? new Connection[0];
                foreach (Connection child in children)
                {
                    if (child != null)
                    {
                        child.Parent = this;
                    }
                }
            }
        }

        [XmlIgnore, JsonIgnore]
        public bool IsChild => Parent != null;

        #endregion

        #region Host and credentials

        /// <summary>
        /// Read only for entry types that do not keep the value in a settings object, though every
        /// setter updates them as well.
        /// </summary>
        private string host = string.Empty;
        private string hostUserName = string.Empty;
        private string hostPassword = string.Empty;
        private string hostDomain = string.Empty;

        /// <summary>The host of the entry (for folders and host entries, the one of their details).</summary>
        public string Host
        {
            // Folders read GroupDetails, host entries read HostDetails, and all others read the
            // field. RDPConfigured entries keep their host in the field, since Host has no RDP
            // route.
            get => ConnectionType == ConnectionType.Group ? GroupDetails.Host : ConnectionType == ConnectionType.Host ? HostDetails.Host : host;
            set => SetHostValue(ref host, value, (g, v) => g.Host = v, (h, v) => h.Host = v);
        }

        public string HostUserName
        {
            // RDPConfigured entries read from RDP here as well, with null shown as empty.
            get => ConnectionType == ConnectionType.Group ? GroupDetails.UserName : ConnectionType == ConnectionType.Host ? HostDetails.UserName : ConnectionType == ConnectionType.RDPConfigured ? RDP.UserName ?? string.Empty : hostUserName;
            set => SetHostValue(ref hostUserName, value, (g, v) => g.UserName = v, (h, v) => h.UserName = v, (r, v) => r.UserName = v, (t, v) => t.Username = v);
        }

        public string HostPassword
        {
            get => ConnectionType == ConnectionType.Group ? GroupDetails.Password : ConnectionType == ConnectionType.Host ? HostDetails.Password : ConnectionType == ConnectionType.RDPConfigured ? RDP.Password ?? string.Empty : hostPassword;
            // A set goes both to the field and to the settings object of the current type. After
            // ConnectionType changes, the getter may therefore read a different place than the one
            // last written.
            set => SetHostValue(ref hostPassword, value, (g, v) => g.Password = v, (h, v) => h.Password = v, (r, v) => r.Password = v, (t, v) => t.Password = v);
        }

        public string HostDomain
        {
            get => ConnectionType == ConnectionType.Group ? GroupDetails.Domain : ConnectionType == ConnectionType.Host ? HostDetails.Domain : ConnectionType == ConnectionType.RDPConfigured ? RDP.Domain ?? string.Empty : hostDomain;
            set => SetHostValue(ref hostDomain, value, (g, v) => g.Domain = v, (h, v) => h.Domain = v, (r, v) => r.Domain = v, (t, v) => t.Domain = v);
        }

        /// <summary>The port of the host; 0 or less means the default port of the entry type.</summary>
        public int HostPort { get; set; }

        /// <summary>"host:port" when a port is set, else the host.</summary>
        [XmlIgnore, JsonIgnore]
        public string HostWithPort => HostPort > 0 && !string.IsNullOrEmpty(Host) ? Host + ":" + HostPort.ToString(System.Globalization.CultureInfo.InvariantCulture) : Host;

        /// <summary>The address as typed: the URL of a web entry, else the host with its port.</summary>
        [XmlIgnore, JsonIgnore]
        public string HostFull
        {
            // For example, host srv with HostPort 3390 gives srv:3390, while a port of 0 or less
            // gives srv. The port is formatted with the invariant culture.
            get => ConnectionType == ConnectionType.WebBrowser ? WebBrowserUrl : HostWithPort;
            set
            {
                // Null is treated as empty.
                value = value ?? string.Empty;
                if (ConnectionType == ConnectionType.WebBrowser)
                {
                    WebBrowserUrl = value;
                    return;
                }

                int colon = value.LastIndexOf(':');
                // Splits only at a single colon that is not the first character and is followed by
                // digits alone that fit in an int; NumberStyles.None rejects signs and spaces. So
                // srv:22 gives srv and 22, while fe80::1, :22, srv:abc and an overlong number are
                // kept whole as the host.
                if (colon > 0 && value.IndexOf(':') == colon && int.TryParse(value.Substring(colon + 1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int port))
                {
                    Host = value.Substring(0, colon);
                    HostPort = port;
                }
                else
                {
                    // HostPort keeps its previous value when no port is given.
                    Host = value;
                }
            }
        }

        // Folders, hosts and RDP entries keep their host values in their settings object (RDP: the credentials).
        private void SetHostValue(ref string field, string value, Action<GroupConnection, string> setGroup, Action<HostConnection, string> setHost, Action<RDPConnection, string> setRdp = null, Action<TerminalConnection, string> setTerminal = null)
        {
            // The field is updated first whatever the type, and the settings object receives the
            // same value, with null already turned into empty.
            field = value ?? string.Empty;
            if (ConnectionType == ConnectionType.Group)
            {
                setGroup(GroupDetails, field);
            }
            else if (ConnectionType == ConnectionType.Host)
            {
                setHost(HostDetails, field);
            }
            else if (ConnectionType == ConnectionType.RDPConfigured)
            {
                // Host passes no RDP or terminal action, so for these types a Host set updates
                // only the field.
                setRdp?.Invoke(RDP, field);
            }
            else if (ConnectionType == ConnectionType.NativeSshShell)
            {
                // The getters read the field for NativeSshShell, so the copy written to Terminal
                // is not read in this class.
                setTerminal?.Invoke(Terminal, field);
            }
        }

        public string Url { get; set; } = string.Empty;

        public string WebBrowserUrl { get; set; } = string.Empty;

        public string HostIP { get; set; } = string.Empty;

        public string HostExtended { get; set; } = string.Empty;

        public string HostUrl { get; set; } = string.Empty;

        public string CustomDnsServer { get; set; } = string.Empty;

        public string CustomPort { get; set; } = string.Empty;

        public string AlternateHosts { get; set; } = string.Empty;

        public AlternateHostMode AlternateHostMode { get; set; }

        public bool AlternalteHostVPNBefore { get; set; }

        /// <summary>
        /// Splits on line breaks, ';' and ',', then trims and drops empty parts: "a; b,\nc" gives
        /// a, b and c.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public string[] AlternateHostList => string.IsNullOrEmpty(AlternateHosts)
            ? new string[0]
            : AlternateHosts.Split(new[] { "\r\n", "\n", "\r", ";", "," }, StringSplitOptions.RemoveEmptyEntries).Select(h => h.Trim()).Where(h => h.Length > 0).ToArray();

        public bool DomainHostOverride { get; set; }

        public DomainOverrideType DomainOverrideType { get; set; }

        public ConnectionUserNameFormat UserNameFormat { get; set; }

        public string CredentialConnectionID { get; set; } = string.Empty;

        public string CredentialConnectionGroup { get; set; } = string.Empty;

        public string CredentialConnectionSavedPath { get; set; } = string.Empty;

        public string CredentialDynamicValue { get; set; } = string.Empty;

        public string CredentialDynamicDescription { get; set; } = string.Empty;

        public string CredentialPrivateVaultSearchString { get; set; } = string.Empty;

        public CredentialInheritedMode CredentialInheritedMode { get; set; }

        public string PersonalConnectionID { get; set; } = string.Empty;

        public string PrivateKeyConnectionID { get; set; } = string.Empty;

        public string PamCredentialID { get; set; } = string.Empty;

        public string PamCredentialName { get; set; } = string.Empty;

        public bool AllowPasswordVariable { get; set; }

        public bool AllowClipboard { get; set; } = true;

        public bool PromptCredentials { get; set; }

        #endregion

        #region Display and session behaviour

        /// <summary>Opened in the program (tab, window or full screen) unless the entry's display mode is External.</summary>
        public bool OpenEmbedded
        {
            get => DisplayMode != ConnectionDisplayMode.External;
            // Setting true keeps a mode that is already not External, so Window and FullScreen
            // stay, and turns External into Embedded. Setting false always gives External.
            set => DisplayMode = value ? (OpenEmbedded ? DisplayMode : ConnectionDisplayMode.Embedded) : ConnectionDisplayMode.External;
        }

        public ConnectionDisplayMode DisplayMode { get; set; }

        public DisplayMonitor DisplayMonitor { get; set; }

        public DefaultBoolean PinEmbeddedMode { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }

        public int SubMode { get; set; }

        public ScreenSize ScreenSize { get; set; }

        public ScreenColor ScreenColor { get; set; }

        public SoundHook SoundHook { get; set; }

        public AuthentificationLevel AuthentificationLevel { get; set; }

        public ReconnectMode ReconnectMode { get; set; }

        public ApplicationIntegrationMode ApplicationIntegrationMode { get; set; }

        public bool Console { get; set; }

        public bool Span { get; set; }

        public bool DesktopComposition { get; set; }

        public bool FontSmoothing { get; set; }

        public bool DisplayConnectionBar { get; set; } = true;

        public bool AutoReconnection { get; set; } = true;

        public bool DisableWallpaper { get; set; }

        public bool DisableFullWindowDrag { get; set; }

        public bool DisableMenuAnims { get; set; }

        public bool DisableThemes { get; set; }

        public bool DisableBitmapCache { get; set; }

        public bool UsesClipboard { get; set; } = true;

        public bool UsesPrinters { get; set; }

        public bool UsesSerialPorts { get; set; }

        public bool UsesSmartDevices { get; set; }

        public bool UsesHardDrives { get; set; }

        public string AlternateShell { get; set; } = string.Empty;

        public string ShellWorkingDirectory { get; set; } = string.Empty;

        public string WakeOnLANBroadcastIPAddress { get; set; } = string.Empty;

        public int WakeOnLANPort { get; set; } = 9;

        #endregion

        #region Settings objects

        public CredentialsConnection Credentials
        {
            // The getter never returns null; assigning null only means a new empty object on the
            // next read. GetSensitivePropertyDefinitions reads these getters by reflection, which
            // makes any object that is still missing.
            get => credentials ?? (credentials = new CredentialsConnection());
            set => credentials = value;
        }

        public DataEntryConnection DataEntry
        {
            get => dataEntry ?? (dataEntry = new DataEntryConnection());
            set => dataEntry = value;
        }

        public ConnectionMetaInformation MetaInformation
        {
            get => metaInformation ?? (metaInformation = new ConnectionMetaInformation());
            set => metaInformation = value;
        }

        /// <summary>
        /// Reads the field, so this check does not create the object.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public bool HasMetaInformation => metaInformation != null && !metaInformation.IsEmpty;

        public ConnectionEvents Events
        {
            get => events ?? (events = new ConnectionEvents());
            set => events = value;
        }

        public ConnectionSecurity Security
        {
            get => security ?? (security = new ConnectionSecurity());
            set => security = value;
        }

        public GroupConnection GroupDetails
        {
            get => groupDetails ?? (groupDetails = new GroupConnection());
            set => groupDetails = value;
        }

        public ConnectionTemplate Template
        {
            get => template ?? (template = new ConnectionTemplate());
            set => template = value;
        }

        /// <summary>The data source settings, held by the root entry of a vault only (kept only there); made on first
        /// use like the other settings objects, since the settings views read it from any entry they show.</summary>
        public DataSourceSettings Root
        {
            get => root ?? (root = new DataSourceSettings());
            set => root = value;
        }

        public bool ShouldSerializeRoot()
        {
            // Written only when the object exists and the entry is a Root, so the lazily made
            // object of other entries stays out of the stored data.
            return root != null && ConnectionType == ConnectionType.Root;
        }

        /// <summary>
        /// Read-only and not persisted; the object is made on first read.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public ConnectionStats Stats => stats ?? (stats = new ConnectionStats());

        /// <summary>True when the session is opened through a jump host.</summary>
        [XmlIgnore, JsonIgnore]
        public bool IsJump => Jump != null && ((Jump.JumpType == JumpType.Device && !string.IsNullOrEmpty(Jump.ConnectionID)) || Jump.JumpType == JumpType.Inheritance);

        #endregion

        /// <summary>
        /// Returns the last folder name of a path, which NameFormatted uses for an unnamed folder
        /// entry. Servers\Web\ gives Web, and null gives an empty string.
        /// </summary>
        private static string LastGroupSegment(string path)
        {
            path = (path ?? string.Empty).TrimEnd('\\');
            int index = path.LastIndexOf('\\');
            return index < 0 ? path : path.Substring(index + 1);
        }

        internal static string[] SplitMultiGroups(string value)
        {
            // Never returns an empty array, so Groups[0] and the [0] in GroupMain need no length
            // check.
            if (string.IsNullOrEmpty(value))
            {
                return new[] { string.Empty };
            }

            // A single folder is returned untrimmed.
            if (value.IndexOf(';') < 0)
            {
                return new[] { value };
            }

            // Parts are trimmed, empty ones dropped and exact duplicates removed, comparing
            // case-sensitively. " A ; B;A" gives A and B, and ";;" gives one empty string.
            string[] parts = value.Split(';').Select(g => g.Trim()).Where(g => g.Length > 0).Distinct().ToArray();
            return parts.Length == 0 ? new[] { string.Empty } : parts;
        }
    }
}
