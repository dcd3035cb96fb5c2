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
        private RDPConnection rdpSettings = new RDPConnection();

        private VNCConnection vncSettings = new VNCConnection();

        private TerminalConnection terminalSettings = new TerminalConnection();

        private TerminalConnection terminalmacSettings = new TerminalConnection();

        private PuttyConnection puttySettings = new PuttyConnection();

        private FtpConnection ftpSettings = new FtpConnection();

        private ScpConnection scpSettings = new ScpConnection();

        private WebDavConnection webdavSettings = new WebDavConnection();

        private WebConnection webSettings = new WebConnection();

        private ILOConnection iloSettings = new ILOConnection();

        private IDracConnection idracSettings = new IDracConnection();

        private LogMeInConnection logmeinSettings = new LogMeInConnection();

        private BeyondTrustPasswordSafeConsoleConnection beyondtrustpasswordsafeconsoleSettings = new BeyondTrustPasswordSafeConsoleConnection();

        private VPNConnection vpnSettings = new VPNConnection();

        private ProxyTunnelConnection proxytunnelSettings = new ProxyTunnelConnection();

        private DocumentConnection documentSettings = new DocumentConnection();

        private ToolConnection toolsSettings = new ToolConnection();

        private RemoteCommandConnection remotecommandSettings = new RemoteCommandConnection();

        private SessionRecordingConnection recordingSettings = new SessionRecordingConnection();

        private WaykConnection waykSettings = new WaykConnection();

        private TeamViewerConnection teamviewerSettings = new TeamViewerConnection();

        private IntelAMTConnection intelSettings = new IntelAMTConnection();

        private PowerShellConnection powershellSettings = new PowerShellConnection();

        private HyperVConnection hypervSettings = new HyperVConnection();

        private HostConnection hostdetailsSettings = new HostConnection();

        private InventoryReportConnection inventoryreportSettings = new InventoryReportConnection();

        private ActiveDirectoryConsoleConnection activedirectoryconsoleSettings = new ActiveDirectoryConsoleConnection();

        private PCAnywhereConnection pcanywhereSettings = new PCAnywhereConnection();

        private HpRGSConnection hprgsSettings = new HpRGSConnection();

        private ITermConnection itermSettings = new ITermConnection();

        private GoToAssistConnection gotoassistSettings = new GoToAssistConnection();

        private BoxNetConnection boxnetSettings = new BoxNetConnection();

        private GoogleCloudConnection googlecloudSettings = new GoogleCloudConnection();

        private GoogleDriveConnection googledriveSettings = new GoogleDriveConnection();

        private SkyDriveConnection skydriveSettings = new SkyDriveConnection();

        private AddOnConnection addonSettings = new AddOnConnection();

        private SyncConnection syncSettings = new SyncConnection();

        private JumpConnection jumpSettings = new JumpConnection();

        private JumpCommandInfo jumpCommandInfo = new JumpCommandInfo();

        /// <summary>Remote Desktop (RDP) settings.</summary>
        public RDPConnection RDP
        {
            get => rdpSettings;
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
            get => terminalmacSettings;
            set => terminalmacSettings = value ?? new TerminalConnection();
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
            get => webdavSettings;
            set => webdavSettings = value ?? new WebDavConnection();
        }

        /// <summary>Web browser settings (the address is WebBrowserUrl).</summary>
        public WebConnection Web
        {
            get => webSettings;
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
            get => idracSettings;
            set => idracSettings = value ?? new IDracConnection();
        }

        /// <summary>LogMeIn settings.</summary>
        public LogMeInConnection LogMeIn
        {
            get => logmeinSettings;
            set => logmeinSettings = value ?? new LogMeInConnection();
        }

        /// <summary>BeyondTrust Password Safe console settings.</summary>
        public BeyondTrustPasswordSafeConsoleConnection BeyondTrustPasswordSafeConsole
        {
            get => beyondtrustpasswordsafeconsoleSettings;
            set => beyondtrustpasswordsafeconsoleSettings = value ?? new BeyondTrustPasswordSafeConsoleConnection();
        }

        /// <summary>VPN opened before the entry.</summary>
        public VPNConnection VPN
        {
            get => vpnSettings;
            set => vpnSettings = value ?? new VPNConnection();
        }

        /// <summary>Proxy tunnel settings.</summary>
        public ProxyTunnelConnection ProxyTunnel
        {
            get => proxytunnelSettings;
            set => proxytunnelSettings = value ?? new ProxyTunnelConnection();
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
            get => remotecommandSettings;
            set => remotecommandSettings = value ?? new RemoteCommandConnection();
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
            get => teamviewerSettings;
            set => teamviewerSettings = value ?? new TeamViewerConnection();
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
            get => powershellSettings;
            set => powershellSettings = value ?? new PowerShellConnection();
        }

        /// <summary>Hyper-V console settings.</summary>
        public HyperVConnection HyperV
        {
            get => hypervSettings;
            set => hypervSettings = value ?? new HyperVConnection();
        }

        /// <summary>Host entry settings.</summary>
        public HostConnection HostDetails
        {
            get => hostdetailsSettings;
            set => hostdetailsSettings = value ?? new HostConnection();
        }

        /// <summary>Inventory report settings.</summary>
        public InventoryReportConnection InventoryReport
        {
            get => inventoryreportSettings;
            set => inventoryreportSettings = value ?? new InventoryReportConnection();
        }

        /// <summary>Active Directory console settings.</summary>
        public ActiveDirectoryConsoleConnection ActiveDirectoryConsole
        {
            get => activedirectoryconsoleSettings;
            set => activedirectoryconsoleSettings = value ?? new ActiveDirectoryConsoleConnection();
        }

        /// <summary>pcAnywhere settings.</summary>
        public PCAnywhereConnection PCAnywhere
        {
            get => pcanywhereSettings;
            set => pcanywhereSettings = value ?? new PCAnywhereConnection();
        }

        /// <summary>HP Remote Graphics settings.</summary>
        public HpRGSConnection HpRGS
        {
            get => hprgsSettings;
            set => hprgsSettings = value ?? new HpRGSConnection();
        }

        /// <summary>iTerm settings.</summary>
        public ITermConnection ITerm
        {
            get => itermSettings;
            set => itermSettings = value ?? new ITermConnection();
        }

        /// <summary>GoToAssist settings.</summary>
        public GoToAssistConnection GotoAssist
        {
            get => gotoassistSettings;
            set => gotoassistSettings = value ?? new GoToAssistConnection();
        }

        /// <summary>Box settings.</summary>
        public BoxNetConnection BoxNet
        {
            get => boxnetSettings;
            set => boxnetSettings = value ?? new BoxNetConnection();
        }

        /// <summary>Google Cloud settings.</summary>
        public GoogleCloudConnection GoogleCloud
        {
            get => googlecloudSettings;
            set => googlecloudSettings = value ?? new GoogleCloudConnection();
        }

        /// <summary>Google Drive settings.</summary>
        public GoogleDriveConnection GoogleDrive
        {
            get => googledriveSettings;
            set => googledriveSettings = value ?? new GoogleDriveConnection();
        }

        /// <summary>OneDrive (SkyDrive) settings.</summary>
        public SkyDriveConnection SkyDrive
        {
            get => skydriveSettings;
            set => skydriveSettings = value ?? new SkyDriveConnection();
        }

        /// <summary>Settings kept by the add-on of an add-on entry.</summary>
        public AddOnConnection AddOn
        {
            get => addonSettings;
            set => addonSettings = value ?? new AddOnConnection();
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
            set => jumpSettings = value ?? new JumpConnection();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeRDP()
        {
            return !rdpSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeVNC()
        {
            return !vncSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTerminal()
        {
            return !terminalSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeTerminalMac()
        {
            return !terminalmacSettings.IsDefault();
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
            return !webdavSettings.IsDefault();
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
            return !idracSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeLogMeIn()
        {
            return !logmeinSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeBeyondTrustPasswordSafeConsole()
        {
            return !beyondtrustpasswordsafeconsoleSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeVPN()
        {
            return !vpnSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeProxyTunnel()
        {
            return !proxytunnelSettings.IsDefault();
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
            return !remotecommandSettings.IsDefault();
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
            return !teamviewerSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIntel()
        {
            return !intelSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializePowerShell()
        {
            return !powershellSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHyperV()
        {
            return !hypervSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHostDetails()
        {
            return !hostdetailsSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeInventoryReport()
        {
            return !inventoryreportSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeActiveDirectoryConsole()
        {
            return !activedirectoryconsoleSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializePCAnywhere()
        {
            return !pcanywhereSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeHpRGS()
        {
            return !hprgsSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeITerm()
        {
            return !itermSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGotoAssist()
        {
            return !gotoassistSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeBoxNet()
        {
            return !boxnetSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGoogleCloud()
        {
            return !googlecloudSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeGoogleDrive()
        {
            return !googledriveSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeSkyDrive()
        {
            return !skydriveSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeAddOn()
        {
            return !addonSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeSync()
        {
            return !syncSettings.IsDefault();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeJump()
        {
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
            switch (ConnectionType)
            {
                case ConnectionType.WebILO:
                    return ILO;
                case ConnectionType.WebDRAC:
                    return IDrac;
                case ConnectionType.LogMeIn:
                    return LogMeIn;
                case ConnectionType.BeyondTrustPasswordSafe:
                    return new WebConnectionWithUrl(BeyondTrustPasswordSafeConsole, BeyondTrustPasswordSafeConsole.Host);
                case ConnectionType.Credential:
                case ConnectionType.DataEntry:
                    if ((object)DataEntry is IWebConnection dataEntryWeb)
                    {
                        return dataEntryWeb;
                    }

                    break;
            }

            return new WebConnectionWithUrl(Web, WebBrowserUrl);
        }

        /// <summary>
        /// Replaces the per-protocol and per-tool settings of this entry by deep copies of those of <paramref name="source"/>.
        /// Used when an entry is cloned or copied.
        /// </summary>
        public void CopyEntrySettingsFrom(Connection source)
        {
            if (source == null || ReferenceEquals(source, this))
            {
                return;
            }

            RDP = (RDPConnection)source.RDP.DeepClone();
            VNC = (VNCConnection)source.VNC.DeepClone();
            Terminal = (TerminalConnection)source.Terminal.DeepClone();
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
            Jump = (JumpConnection)source.Jump.DeepClone();
        }
    }
}
