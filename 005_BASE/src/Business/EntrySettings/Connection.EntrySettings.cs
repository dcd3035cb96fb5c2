/*
 * Holds one settings object per protocol or tool for an entry, and decides which of them are
 * written, opened in a browser and copied. Each property wraps a field that starts as a new
 * object, and its setter turns null into a new object. The XML and JSON serializers call the
 * matching ShouldSerialize method and skip any settings object whose IsDefault returns true; on
 * load, a skipped one stays the new object made with the entry. AsWebConnection picks the browser
 * settings by ConnectionType, and CopyEntrySettingsFrom gives an entry deep copies of another
 * entry's settings.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Per-protocol and per-tool settings of an entry. Each is always set (a null value is replaced by new settings);
    /// settings left as new are not serialized.
    /// </summary>
    public partial class Connection
    {
        /// <summary>
        /// Created with the entry, like every settings field below, so ShouldSerializeRDP and
        /// CopyEntrySettingsFrom can read it without a null check.
        /// </summary>
        private RDPConnection rdpSettings = new RDPConnection();

        private VNCConnection vncSettings = new VNCConnection();

        private TerminalConnection terminalSettings = new TerminalConnection();

        /// <summary>
        /// A second, separate TerminalConnection: editing Terminal does not change it, and each is
        /// written or skipped on its own.
        /// </summary>
        private TerminalConnection terminalMacSettings = new TerminalConnection();

        private PuttyConnection puttySettings = new PuttyConnection();

        private FtpConnection ftpSettings = new FtpConnection();

        private ScpConnection scpSettings = new ScpConnection();

        private WebDavConnection webDavSettings = new WebDavConnection();

        private WebConnection webSettings = new WebConnection();

        private ILOConnection iloSettings = new ILOConnection();

        private IDracConnection iDracSettings = new IDracConnection();

        private LogMeInConnection logMeInSettings = new LogMeInConnection();

        private BeyondTrustPasswordSafeConsoleConnection beyondTrustPasswordSafeConsoleSettings = new BeyondTrustPasswordSafeConsoleConnection();

        private VPNConnection vpnSettings = new VPNConnection();

        private ProxyTunnelConnection proxyTunnelSettings = new ProxyTunnelConnection();

        private DocumentConnection documentSettings = new DocumentConnection();

        /// <summary>
        /// Field names do not always match property names (toolsSettings for Tools,
        /// recordingSettings for Recording, hostDetailsSettings for HostDetails); the
        /// ShouldSerialize methods follow the property names.
        /// </summary>
        private ToolConnection toolsSettings = new ToolConnection();

        private RemoteCommandConnection remoteCommandSettings = new RemoteCommandConnection();

        private SessionRecordingConnection recordingSettings = new SessionRecordingConnection();

        private WaykConnection waykSettings = new WaykConnection();

        private TeamViewerConnection teamViewerSettings = new TeamViewerConnection();

        private IntelAMTConnection intelSettings = new IntelAMTConnection();

        private PowerShellConnection powerShellSettings = new PowerShellConnection();

        private HyperVConnection hyperVSettings = new HyperVConnection();

        private HostConnection hostDetailsSettings = new HostConnection();

        private InventoryReportConnection inventoryReportSettings = new InventoryReportConnection();

        private ActiveDirectoryConsoleConnection activeDirectoryConsoleSettings = new ActiveDirectoryConsoleConnection();

        private PCAnywhereConnection pcAnywhereSettings = new PCAnywhereConnection();

        private HpRGSConnection hpRGSSettings = new HpRGSConnection();

        private ITermConnection iTermSettings = new ITermConnection();

        private GoToAssistConnection gotoAssistSettings = new GoToAssistConnection();

        private BoxNetConnection boxNetSettings = new BoxNetConnection();

        private GoogleCloudConnection googleCloudSettings = new GoogleCloudConnection();

        private GoogleDriveConnection googleDriveSettings = new GoogleDriveConnection();

        private SkyDriveConnection skyDriveSettings = new SkyDriveConnection();

        /// <summary>
        /// Add-on entries keep their settings in this object's Properties string, and like the
        /// others it is left out on save while IsDefault returns true.
        /// </summary>
        private AddOnConnection addOnSettings = new AddOnConnection();

        private SyncConnection syncSettings = new SyncConnection();

        /// <summary>
        /// Stored jump host settings, written only when not default; the state of a running jump
        /// session lives in jumpCommandInfo instead.
        /// </summary>
        private JumpConnection jumpSettings = new JumpConnection();

        /// <summary>
        /// Runtime state only: JumpCommand is excluded from XML and JSON, and CopyEntrySettingsFrom
        /// does not copy it.
        /// </summary>
        private JumpCommandInfo jumpCommandInfo = new JumpCommandInfo();

        /// <summary>Remote Desktop (RDP) settings.</summary>
        public RDPConnection RDP
        {
            // Returns the stored object itself, so changes made through it go straight into this
            // entry.
            get => rdpSettings;
            // The setter keeps the given object, not a copy, and maps null (an explicit null in
            // JSON, for example) to a new RDPConnection; two entries given the same object share
            // it, so copies go through DeepClone.
            set => rdpSettings = value ?? new RDPConnection();
        }

        /// <summary>VNC and Apple Remote Desktop settings.</summary>
        public VNCConnection VNC
        {
            get => vncSettings;
            set => vncSettings = value ?? new VNCConnection();
        }

        /// <summary>SSH / Telnet terminal settings.</summary>
        public TerminalConnection Terminal
        {
            get => terminalSettings;
            set => terminalSettings = value ?? new TerminalConnection();
        }

        /// <summary>Terminal settings of an SSH VPN when the VPN is not unified (see VPNConnection.UseUnifiedVPN).</summary>
        public TerminalConnection TerminalMac
        {
            get => terminalMacSettings;
            // Same null rule as Terminal, but it holds a distinct object.
            set => terminalMacSettings = value ?? new TerminalConnection();
        }

        /// <summary>PuTTY settings.</summary>
        public PuttyConnection Putty
        {
            get => puttySettings;
            set => puttySettings = value ?? new PuttyConnection();
        }

        /// <summary>FTP / SFTP / TFTP settings.</summary>
        public FtpConnection Ftp
        {
            get => ftpSettings;
            set => ftpSettings = value ?? new FtpConnection();
        }

        /// <summary>SCP settings.</summary>
        public ScpConnection Scp
        {
            get => scpSettings;
            set => scpSettings = value ?? new ScpConnection();
        }

        /// <summary>WebDAV settings.</summary>
        public WebDavConnection WebDav
        {
            get => webDavSettings;
            set => webDavSettings = value ?? new WebDavConnection();
        }

        /// <summary>Web browser settings (the address is WebBrowserUrl).</summary>
        public WebConnection Web
        {
            get => webSettings;
            // AsWebConnection falls back to these settings for any entry kind it does not list.
            set => webSettings = value ?? new WebConnection();
        }

        /// <summary>HP iLO web console settings.</summary>
        public ILOConnection ILO
        {
            get => iloSettings;
            set => iloSettings = value ?? new ILOConnection();
        }

        /// <summary>Dell iDRAC web console settings.</summary>
        public IDracConnection IDrac
        {
            get => iDracSettings;
            set => iDracSettings = value ?? new IDracConnection();
        }

        /// <summary>LogMeIn settings.</summary>
        public LogMeInConnection LogMeIn
        {
            get => logMeInSettings;
            set => logMeInSettings = value ?? new LogMeInConnection();
        }

        /// <summary>BeyondTrust Password Safe console settings.</summary>
        public BeyondTrustPasswordSafeConsoleConnection BeyondTrustPasswordSafeConsole
        {
            get => beyondTrustPasswordSafeConsoleSettings;
            // AsWebConnection reads Host from this object for the console address, so setting null
            // here also resets that address.
            set => beyondTrustPasswordSafeConsoleSettings = value ?? new BeyondTrustPasswordSafeConsoleConnection();
        }

        /// <summary>VPN opened before the entry.</summary>
        public VPNConnection VPN
        {
            get => vpnSettings;
            // Null replaces the VPN with a new VPNConnection, which drops any VPN settings the
            // entry had.
            set => vpnSettings = value ?? new VPNConnection();
        }

        /// <summary>Proxy tunnel settings.</summary>
        public ProxyTunnelConnection ProxyTunnel
        {
            get => proxyTunnelSettings;
            set => proxyTunnelSettings = value ?? new ProxyTunnelConnection();
        }

        /// <summary>Document settings.</summary>
        public DocumentConnection Document
        {
            get => documentSettings;
            set => documentSettings = value ?? new DocumentConnection();
        }

        /// <summary>Session tool settings and credentials of the remote tools.</summary>
        public ToolConnection Tools
        {
            get => toolsSettings;
            set => toolsSettings = value ?? new ToolConnection();
        }

        /// <summary>Where remote commands (remote tools) run.</summary>
        public RemoteCommandConnection RemoteCommand
        {
            get => remoteCommandSettings;
            set => remoteCommandSettings = value ?? new RemoteCommandConnection();
        }

        /// <summary>Session recording settings.</summary>
        public SessionRecordingConnection Recording
        {
            get => recordingSettings;
            set => recordingSettings = value ?? new SessionRecordingConnection();
        }

        /// <summary>Wayk Now settings.</summary>
        public WaykConnection Wayk
        {
            get => waykSettings;
            set => waykSettings = value ?? new WaykConnection();
        }

        /// <summary>TeamViewer settings.</summary>
        public TeamViewerConnection TeamViewer
        {
            get => teamViewerSettings;
            set => teamViewerSettings = value ?? new TeamViewerConnection();
        }

        /// <summary>Intel AMT settings.</summary>
        public IntelAMTConnection Intel
        {
            get => intelSettings;
            set => intelSettings = value ?? new IntelAMTConnection();
        }

        /// <summary>PowerShell remoting settings.</summary>
        public PowerShellConnection PowerShell
        {
            get => powerShellSettings;
            set => powerShellSettings = value ?? new PowerShellConnection();
        }

        /// <summary>Hyper-V console settings.</summary>
        public HyperVConnection HyperV
        {
            get => hyperVSettings;
            set => hyperVSettings = value ?? new HyperVConnection();
        }

        /// <summary>Host entry settings.</summary>
        public HostConnection HostDetails
        {
            get => hostDetailsSettings;
            set => hostDetailsSettings = value ?? new HostConnection();
        }

        /// <summary>Inventory report settings.</summary>
        public InventoryReportConnection InventoryReport
        {
            get => inventoryReportSettings;
            set => inventoryReportSettings = value ?? new InventoryReportConnection();
        }

        /// <summary>Active Directory console settings.</summary>
        public ActiveDirectoryConsoleConnection ActiveDirectoryConsole
        {
            get => activeDirectoryConsoleSettings;
            set => activeDirectoryConsoleSettings = value ?? new ActiveDirectoryConsoleConnection();
        }

        /// <summary>pcAnywhere settings.</summary>
        public PCAnywhereConnection PCAnywhere
        {
            get => pcAnywhereSettings;
            set => pcAnywhereSettings = value ?? new PCAnywhereConnection();
        }

        /// <summary>HP Remote Graphics settings.</summary>
        public HpRGSConnection HpRGS
        {
            get => hpRGSSettings;
            set => hpRGSSettings = value ?? new HpRGSConnection();
        }

        /// <summary>iTerm settings.</summary>
        public ITermConnection ITerm
        {
            get => iTermSettings;
            set => iTermSettings = value ?? new ITermConnection();
        }

        /// <summary>GoToAssist settings.</summary>
        public GoToAssistConnection GotoAssist
        {
            get => gotoAssistSettings;
            // The property is spelled GotoAssist while the type is GoToAssistConnection; the
            // serializers and ShouldSerializeGotoAssist use the property spelling.
            set => gotoAssistSettings = value ?? new GoToAssistConnection();
        }

        /// <summary>Box settings.</summary>
        public BoxNetConnection BoxNet
        {
            get => boxNetSettings;
            set => boxNetSettings = value ?? new BoxNetConnection();
        }

        /// <summary>Google Cloud settings.</summary>
        public GoogleCloudConnection GoogleCloud
        {
            get => googleCloudSettings;
            set => googleCloudSettings = value ?? new GoogleCloudConnection();
        }

        /// <summary>Google Drive settings.</summary>
        public GoogleDriveConnection GoogleDrive
        {
            get => googleDriveSettings;
            set => googleDriveSettings = value ?? new GoogleDriveConnection();
        }

        /// <summary>OneDrive (SkyDrive) settings.</summary>
        public SkyDriveConnection SkyDrive
        {
            get => skyDriveSettings;
            set => skyDriveSettings = value ?? new SkyDriveConnection();
        }

        /// <summary>Settings kept by the add-on of an add-on entry.</summary>
        public AddOnConnection AddOn
        {
            get => addOnSettings;
            set => addOnSettings = value ?? new AddOnConnection();
        }

        /// <summary>Synchronizer settings.</summary>
        public SyncConnection Sync
        {
            get => syncSettings;
            set => syncSettings = value ?? new SyncConnection();
        }

        /// <summary>Jump host used to open the entry.</summary>
        public JumpConnection Jump
        {
            get => jumpSettings;
            // This is the last settings property; a new one needs a field, a ShouldSerialize
            // method and a line in CopyEntrySettingsFrom to behave like the rest.
            set => jumpSettings = value ?? new JumpConnection();
        }

        /// <summary>
        /// EditorBrowsable hides the method from code completion only; it stays public because
        /// XmlSerializer and Json.NET find ShouldSerialize plus the property name by reflection and
        /// call it before writing that property.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeRDP()
        {
            // False drops the RDP element from the output, and on load the field keeps the new
            // object made with the entry, so skipping loses nothing only while IsDefault is true
            // just for objects equal to a new one.
            return !rdpSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeVNC()
        {
            // The result depends only on vncSettings.IsDefault(), not on ConnectionType, so an
            // entry of another kind still writes VNC settings that were edited.
            return !vncSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTerminal()
        {
            // The method name must match the property name exactly; if Terminal were renamed and
            // this method were not, the serializers would write it even when it is default.
            return !terminalSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTerminalMac()
        {
            // Checked apart from Terminal, so either terminal object can be written while the
            // other is left out.
            return !terminalMacSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializePutty()
        {
            return !puttySettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeFtp()
        {
            return !ftpSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeScp()
        {
            return !scpSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeWebDav()
        {
            return !webDavSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeWeb()
        {
            return !webSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeILO()
        {
            return !iloSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIDrac()
        {
            return !iDracSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeLogMeIn()
        {
            return !logMeInSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeBeyondTrustPasswordSafeConsole()
        {
            return !beyondTrustPasswordSafeConsoleSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeVPN()
        {
            // When VPN is skipped, a loaded entry gets a new VPNConnection, the same value the
            // setter gives for null.
            return !vpnSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeProxyTunnel()
        {
            return !proxyTunnelSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeDocument()
        {
            return !documentSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTools()
        {
            return !toolsSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeRemoteCommand()
        {
            return !remoteCommandSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeRecording()
        {
            return !recordingSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeWayk()
        {
            return !waykSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTeamViewer()
        {
            return !teamViewerSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIntel()
        {
            return !intelSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializePowerShell()
        {
            return !powerShellSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHyperV()
        {
            return !hyperVSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHostDetails()
        {
            return !hostDetailsSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInventoryReport()
        {
            return !inventoryReportSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeActiveDirectoryConsole()
        {
            return !activeDirectoryConsoleSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializePCAnywhere()
        {
            return !pcAnywhereSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHpRGS()
        {
            return !hpRGSSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeITerm()
        {
            return !iTermSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGotoAssist()
        {
            return !gotoAssistSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeBoxNet()
        {
            return !boxNetSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGoogleCloud()
        {
            return !googleCloudSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGoogleDrive()
        {
            return !googleDriveSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeSkyDrive()
        {
            return !skyDriveSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeAddOn()
        {
            return !addOnSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeSync()
        {
            return !syncSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeJump()
        {
            // Last of the checks; JumpCommand needs none because both serializers ignore it.
            return !jumpSettings.IsDefault();
        }

        /// <summary>State of the entry while it is opened through a jump host; not stored.</summary>
        [XmlIgnore]
        [JsonIgnore]
        public JumpCommandInfo JumpCommand
        {
            get => jumpCommandInfo;
            set => jumpCommandInfo = value ?? new JumpCommandInfo();
        }

        /// <summary>
        /// The web settings of this entry as opened in a web browser (web browser, iLO, iDRAC, LogMeIn, BeyondTrust
        /// console, web data entries).
        /// </summary>
        public IWebConnection AsWebConnection()
        {
            // Kinds not listed here, and data entries that are not web connections, fall through
            // to the general web settings at the end.
            switch (ConnectionType)
            {
                case ConnectionType.WebILO:
                    // These three settings objects are returned themselves, so changes through the
                    // result go into this entry.
                    return ILO;
                case ConnectionType.WebDRAC:
                    return IDrac;
                case ConnectionType.LogMeIn:
                    return LogMeIn;
                case ConnectionType.BeyondTrustPasswordSafe:
                    // This kind gets a new wrapper on each call, which pairs the console settings
                    // with their Host as the address.
                    return new WebConnectionWithUrl(BeyondTrustPasswordSafeConsole, BeyondTrustPasswordSafeConsole.Host);
                case ConnectionType.Credential:
                case ConnectionType.DataEntry:
                    // Casting to object turns this into a plain runtime type test on DataEntry; a
                    // null DataEntry fails the test and goes to the break.
                    if ((object)DataEntry is IWebConnection dataEntryWeb)
                    {
                        // The data entry object itself is returned, so edits through it change
                        // DataEntry.
                        return dataEntryWeb;
                    }

                    // Reached only for credential or data entries whose DataEntry is not a web
                    // connection.
                    break;
            }

            // Web settings paired with WebBrowserUrl in a new wrapper on each call, so two calls
            // never return the same object.
            return new WebConnectionWithUrl(Web, WebBrowserUrl);
        }

        /// <summary>
        /// Replaces the per-protocol and per-tool settings of this entry by deep copies of those of <paramref name="source"/>.
        /// Used when an entry is cloned or copied.
        /// </summary>
        public void CopyEntrySettingsFrom(Connection source)
        {
            // A null source leaves this entry as it is; copying from itself is skipped because it
            // would only swap each object for a clone.
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            // DeepClone gives this entry its own objects, so later edits to either entry stay in
            // that entry; the cast throws InvalidCastException if DeepClone returns another type,
            // and a null result becomes a new object through the setter.
            RDP = (RDPConnection)source.RDP.DeepClone();
            VNC = (VNCConnection)source.VNC.DeepClone();
            Terminal = (TerminalConnection)source.Terminal.DeepClone();
            // TerminalMac gets its own clone, kept apart from the Terminal clone just as it is on
            // the source.
            TerminalMac = (TerminalConnection)source.TerminalMac.DeepClone();
            Putty = (PuttyConnection)source.Putty.DeepClone();
            Ftp = (FtpConnection)source.Ftp.DeepClone();
            Scp = (ScpConnection)source.Scp.DeepClone();
            WebDav = (WebDavConnection)source.WebDav.DeepClone();
            Web = (WebConnection)source.Web.DeepClone();
            ILO = (ILOConnection)source.ILO.DeepClone();
            IDrac = (IDracConnection)source.IDrac.DeepClone();
            LogMeIn = (LogMeInConnection)source.LogMeIn.DeepClone();
            BeyondTrustPasswordSafeConsole = (BeyondTrustPasswordSafeConsoleConnection)source.BeyondTrustPasswordSafeConsole.DeepClone();
            VPN = (VPNConnection)source.VPN.DeepClone();
            ProxyTunnel = (ProxyTunnelConnection)source.ProxyTunnel.DeepClone();
            Document = (DocumentConnection)source.Document.DeepClone();
            Tools = (ToolConnection)source.Tools.DeepClone();
            RemoteCommand = (RemoteCommandConnection)source.RemoteCommand.DeepClone();
            // If any clone throws, the settings assigned before it are already replaced and the
            // rest keep this entry's old objects.
            Recording = (SessionRecordingConnection)source.Recording.DeepClone();
            Wayk = (WaykConnection)source.Wayk.DeepClone();
            TeamViewer = (TeamViewerConnection)source.TeamViewer.DeepClone();
            Intel = (IntelAMTConnection)source.Intel.DeepClone();
            PowerShell = (PowerShellConnection)source.PowerShell.DeepClone();
            HyperV = (HyperVConnection)source.HyperV.DeepClone();
            HostDetails = (HostConnection)source.HostDetails.DeepClone();
            InventoryReport = (InventoryReportConnection)source.InventoryReport.DeepClone();
            ActiveDirectoryConsole = (ActiveDirectoryConsoleConnection)source.ActiveDirectoryConsole.DeepClone();
            PCAnywhere = (PCAnywhereConnection)source.PCAnywhere.DeepClone();
            HpRGS = (HpRGSConnection)source.HpRGS.DeepClone();
            ITerm = (ITermConnection)source.ITerm.DeepClone();
            GotoAssist = (GoToAssistConnection)source.GotoAssist.DeepClone();
            BoxNet = (BoxNetConnection)source.BoxNet.DeepClone();
            GoogleCloud = (GoogleCloudConnection)source.GoogleCloud.DeepClone();
            GoogleDrive = (GoogleDriveConnection)source.GoogleDrive.DeepClone();
            SkyDrive = (SkyDriveConnection)source.SkyDrive.DeepClone();
            AddOn = (AddOnConnection)source.AddOn.DeepClone();
            Sync = (SyncConnection)source.Sync.DeepClone();
            // JumpCommand is left out, so this entry keeps its own jump state; every settings
            // property declared in this file has a line above.
            Jump = (JumpConnection)source.Jump.DeepClone();
        }
    }
}
