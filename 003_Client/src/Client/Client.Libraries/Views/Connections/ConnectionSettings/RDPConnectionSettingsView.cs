/*
 * Edits the RDP settings of a Connection in a Gtk notebook built from a builder definition. The
 * constructor binds the widgets, and LoadSettings then copies the Connection's values into them
 * and fills the enum combo boxes, whose model column 1 holds the enum value. While the page is
 * open, signal handlers enable, disable, show or hide dependent widgets. Dialogs update private
 * state: the port, the keyboard layout, the redirected folders and the gateway credentials. Save
 * checks the host and writes the widgets and that private state back into the same Connection
 * object. OptionChanged lets another page lock the credential entries.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// Notebook page registered as the editor for RDPConnectionTypeDescriptor. It implements
    /// ISettingPage through Save and IOptionChangeAware through OptionChanged.
    /// </summary>
    [EditorForTypeDescriptorAttribute(typeof(RDPConnectionTypeDescriptor))]
    public class RDPConnectionSettingsView : Notebook, ISettingPage, IOptionChangeAware
    {
        /// <summary>
        /// Standard RDP port. A connection whose HostPort is zero or negative is shown and saved
        /// with this value, and the port button shows its translated default caption instead of the
        /// number while this value is selected.
        /// </summary>
        private const int DEFAULT_PORT = 3389;

        /// <summary>
        /// Every field marked with Builder.ObjectAttribute is bound by builder.Autoconnect in the
        /// constructor to the builder object of the same name. The null initializers only hold
        /// until that call, so these fields must not be used before Autoconnect runs.
        /// </summary>
        [Builder.ObjectAttribute] private Image imgFindPort = null;
        [Builder.ObjectAttribute] private Image imgPasswordGenerator = null;
        [Builder.ObjectAttribute] private Entry txtHost = null;
        [Builder.ObjectAttribute] private Entry txtUsername = null;
        [Builder.ObjectAttribute] private Entry txtDomain = null;
        [Builder.ObjectAttribute] private Entry txtPassword = null;
        [Builder.ObjectAttribute] private Entry txtProgramPath = null;
        [Builder.ObjectAttribute] private Entry txtWorkingDirectory = null;
        [Builder.ObjectAttribute] private Entry txtRemoteProgram = null;
        [Builder.ObjectAttribute] private Entry txtRemoteParameters = null;
        [Builder.ObjectAttribute] private Entry txtExecuteAfterLogin = null;
        [Builder.ObjectAttribute] private Entry txtServerName = null;
        [Builder.ObjectAttribute] private Entry txtGatewayAccessToken = null;
        [Builder.ObjectAttribute] private Entry txtLoadBalancing = null;
        [Builder.ObjectAttribute] private Entry txtAzureRoleName = null;
        [Builder.ObjectAttribute] private Entry txtHyperVInstance = null;
        [Builder.ObjectAttribute] private Button btnPort = null;
        [Builder.ObjectAttribute] private Button btnBrowseFolders = null;
        [Builder.ObjectAttribute] private Button btnChangeKeyboard = null;
        [Builder.ObjectAttribute] private Box boxAlternateShell = null;
        [Builder.ObjectAttribute] private Box boxRemoteApp = null;
        [Builder.ObjectAttribute] private Box boxAfterLogin = null;
        [Builder.ObjectAttribute] private Box boxReconnectionAttempts = null;
        [Builder.ObjectAttribute] private CheckButton chkAskForCredential = null;
        [Builder.ObjectAttribute] private CheckButton chkConsole = null;
        [Builder.ObjectAttribute] private CheckButton chkSpanMultipleDisplays = null;
        [Builder.ObjectAttribute] private CheckButton chkUseAllMonitors = null;
        [Builder.ObjectAttribute] private CheckButton chkCenterOnScreen = null;
        [Builder.ObjectAttribute] private CheckButton chkDisplayConnectionBar = null;
        [Builder.ObjectAttribute] private CheckButton chkConnectionBarPinned = null;
        [Builder.ObjectAttribute] private CheckButton chkPrinters = null;
        [Builder.ObjectAttribute] private CheckButton chkSerialPorts = null;
        [Builder.ObjectAttribute] private CheckButton chkHardDrives = null;
        [Builder.ObjectAttribute] private CheckButton chkClipboard = null;
        [Builder.ObjectAttribute] private CheckButton chkSmartCards = null;
        [Builder.ObjectAttribute] private CheckButton chkRedirectAll = null;
        [Builder.ObjectAttribute] private CheckButton chkRedirectHome = null;
        [Builder.ObjectAttribute] private CheckButton chkRedirectSpecificFolders = null;
        [Builder.ObjectAttribute] private CheckButton chkStartProgramOnConnection = null;
        [Builder.ObjectAttribute] private CheckButton chkRemoteApp = null;
        [Builder.ObjectAttribute] private CheckButton chkExecuteAfterLogin = null;
        [Builder.ObjectAttribute] private CheckButton chkDataCompression = null;
        [Builder.ObjectAttribute] private CheckButton chkReconnect = null;
        [Builder.ObjectAttribute] private CheckButton chkDesktopBackground = null;
        [Builder.ObjectAttribute] private CheckButton chkFontSmoothing = null;
        [Builder.ObjectAttribute] private CheckButton chkDesktopComposition = null;
        [Builder.ObjectAttribute] private CheckButton chkShowContentWhileDragging = null;
        [Builder.ObjectAttribute] private CheckButton chkMenuAndWindowAnimation = null;
        [Builder.ObjectAttribute] private CheckButton chkBitmapCaching = null;
        [Builder.ObjectAttribute] private CheckButton chkThemes = null;
        [Builder.ObjectAttribute] private CheckButton chkNetworkLevelAuthentication = null;
        [Builder.ObjectAttribute] private CheckButton chkEnableTransportLayerSecurity = null;
        [Builder.ObjectAttribute] private CheckButton chkPingForGateway = null;
        [Builder.ObjectAttribute] private CheckButton chkGatewayBybassLocal = null;
        [Builder.ObjectAttribute] private CheckButton chkGatewayUseCredentialsForRemote = null;
        [Builder.ObjectAttribute] private CheckButton chkPromptCredsOnClient = null;
        [Builder.ObjectAttribute] private CheckButton chkBackgroundInput = null;
        [Builder.ObjectAttribute] private CheckButton chkPublicMode = null;
        [Builder.ObjectAttribute] private CheckButton chkEnableSuperPan = null;
        [Builder.ObjectAttribute] private CheckButton chkRestrictAdminMode = null;
        [Builder.ObjectAttribute] private CheckButton chkEnhancedSession = null;
        [Builder.ObjectAttribute] private ComboBox cbRDPType = null;
        [Builder.ObjectAttribute] private ComboBox cbRemoteDesktopSize = null;
        [Builder.ObjectAttribute] private ComboBox cbScreenSizingMode = null;
        [Builder.ObjectAttribute] private ComboBox cbColor = null;
        [Builder.ObjectAttribute] private ComboBox cbRemoteAudio = null;
        [Builder.ObjectAttribute] private ComboBox cbRemoteAudioRecording = null;
        [Builder.ObjectAttribute] private ComboBox cbSendInputAsUnicode = null;
        [Builder.ObjectAttribute] private ComboBox cbDataCompression = null;
        [Builder.ObjectAttribute] private ComboBox cbConnectionSpeed = null;
        [Builder.ObjectAttribute] private ComboBox cbAuthentificationLevels = null;
        [Builder.ObjectAttribute] private ComboBox cbLogonMethod = null;
        [Builder.ObjectAttribute] private ComboBox cbTransport = null;
        [Builder.ObjectAttribute] private ComboBox cbEnableCredSSP = null;
        [Builder.ObjectAttribute] private ComboBox cbLogoffMode = null;
        [Builder.ObjectAttribute] private ComboBox cbAutoLogoff = null;
        [Builder.ObjectAttribute] private ComboBox cbReconnectMode = null;
        [Builder.ObjectAttribute] private ComboBox cbSandboxing = null;
        [Builder.ObjectAttribute] private ComboBox cbCodecLevel = null;
        [Builder.ObjectAttribute] private Label lblCustomWidth = null;
        [Builder.ObjectAttribute] private Label lblCustomHeight = null;
        [Builder.ObjectAttribute] private SpinButton sbCustomWidth = null;
        [Builder.ObjectAttribute] private SpinButton sbCustomHeight = null;       
        [Builder.ObjectAttribute] private SpinButton sbAfterLoginDelay = null;
        [Builder.ObjectAttribute] private SpinButton sbReconnectAttempts = null;
        [Builder.ObjectAttribute] private SpinButton sbMinInputSendInterval = null;
        [Builder.ObjectAttribute] private SpinButton sbAzureID = null;
        [Builder.ObjectAttribute] private SizeGroup grpHardDrives = null;
        [Builder.ObjectAttribute] private SizeGroup sizeGroupAzure = null;
        [Builder.ObjectAttribute] private SizeGroup sizeGroupHyperV = null;
        [Builder.ObjectAttribute] private Grid gridHardDrives = null;
        [Builder.ObjectAttribute] private Grid gridRDGatewaySettings = null;
        [Builder.ObjectAttribute] private RadioButton rbGatewayAutoDetect = null;
        [Builder.ObjectAttribute] private RadioButton rbGatewayDontUse = null;
        [Builder.ObjectAttribute] private RadioButton rbGatewayUseTheseSettings = null;

        /// <summary>
        /// Folders to redirect. It is seeded from the connection in LoadSettings and replaced only
        /// when the folder dialog is applied. Save copies it into RedirectedDrives as an array.
        /// </summary>
        private List<string> redirectedDrives = new List<string>();
        /// <summary>
        /// Backing value for GatewayBypassLocalTemp. A null value makes the getter derive the flag
        /// from the connection's gateway settings.
        /// </summary>
        private bool? gatewayBypassLocalTempValue = false;
        /// <summary>
        /// Port chosen on this page. It is kept apart from the connection until Save, and it is
        /// changed by SelectPort and OnShowPortGenerator.
        /// </summary>
        private int port;
        private Connection connection;
        /// <summary>
        /// Holds the gateway user name, domain, password and credential ID that Save copies. It
        /// starts as the edited connection itself and is replaced by the Connection returned from
        /// GatewayCredentialsWindow when that dialog is applied.
        /// </summary>
        private Connection gatewayCredentials;
        /// <summary>
        /// Keyboard layout identifier and display name. Both are saved as KeyboardLayoutStr and
        /// KeyboardLayoutText, and both are empty strings when the layout has been cleared in
        /// SelectKeyboardLayout.
        /// </summary>
        private string keyboardLayoutID;
        private string keyboardLayoutName;

        /// <summary>
        /// Holds the state of the local-address gateway bypass option between LoadSettings and
        /// Save. When no value is stored, it is true only when the connection uses explicit gateway
        /// settings together with TunnelWithNTLMAuthentication.
        /// </summary>
        private bool GatewayBypassLocalTemp
        {
            get
            {
                if (!gatewayBypassLocalTempValue.HasValue)
                {
                    gatewayBypassLocalTempValue = connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings &&
                                                    connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.TunnelWithNTLMAuthentication;
                }
                return gatewayBypassLocalTempValue.Value;
            }
            set
            {
                gatewayBypassLocalTempValue = value;
            }
        }

        /// <summary>
        /// Public entry point. It creates the builder from the named resource and passes it to the
        /// private constructor, so the builder object stays available while the widgets are bound.
        /// </summary>
        public RDPConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.RDPConnectionSettingsView"))
        {
        }

        /// <summary>
        /// Wraps the native "MainWidget" notebook from the builder as this instance, so this object
        /// is the notebook defined in the builder file rather than a new one.
        /// </summary>
        private RDPConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect has to run before anything else here because LoadSettings and the
            // password button use the bound widget fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The connection is assigned before the password visibility button is created, because
            // that button receives this.connection.
            this.connection = connection;
            
            new PasswordVisibilityButton(builder.GetObject("butRevealPassword").Handle, new[] {txtPassword})
            {
                Connection = this.connection,
            };
            
            // Gateway credentials start as the edited connection itself. If the credentials dialog
            // is never applied, Save copies the gateway fields from the connection onto themselves
            // and leaves them unchanged.
            gatewayCredentials = connection;

            LoadSettings(this.connection);
        }

        /// <summary>
        /// Lets the user pick a host from a selection dialog. A null or empty result keeps the
        /// current host text.
        /// </summary>
        public void BrowseHosts(object sender, EventArgs args)
        {
            var host = UIService.SelectHost();
            if (!string.IsNullOrEmpty(host))
            {
                txtHost.Text = host;
            }
        }

        /// <summary>
        /// Validates the page and writes every setting back into the connection. It returns false,
        /// and writes nothing into the connection, when the host is empty. For each combo box, the
        /// value in model column 1 of the active row is cast to its enum. When no row is active,
        /// that connection property keeps its previous value.
        /// </summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(txtHost.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // Credential widgets disabled by OptionChanged are cleared in place before saving. A
            // credential source other than None therefore stores empty user name, domain and
            // password and turns off the credential prompt.
            txtDomain.Text = txtDomain.Sensitive ? txtDomain.Text : string.Empty; 
            txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            txtPassword.Text = txtPassword.Sensitive ? txtPassword.Text : string.Empty;
            // Evaluates to Sensitive && Active, so a disabled prompt checkbox always saves as
            // false.
            chkAskForCredential.Active = chkAskForCredential.Sensitive && chkAskForCredential.Active ? true : false;

            connection.Host = txtHost.Text;
            connection.HostPort = port;
            connection.RDP.UserName = txtUsername.Text;
            connection.RDP.Domain = txtDomain.Text;
            connection.RDP.Password = txtPassword.Text;
            connection.PromptCredentials = chkAskForCredential.Active;
            connection.Console = chkConsole.Active;

            TreeIter iter;

            if (cbRDPType.GetActiveIter(out iter))
            {
                // The RDP type is read before the Azure and Hyper-V blocks below, because those
                // blocks test the newly saved type.
                connection.RDP.RDPType = (RDPType)cbRDPType.Model.GetValue(iter, 1);
            }

            // Azure fields are written only for the Azure type, and Hyper-V fields only for the
            // Hyper-V type. Values for the other types stay as they were in the connection.
            if (connection.RDP.RDPType == RDPType.Azure)
            {
                connection.RDP.AzureRoleName = txtAzureRoleName.Text;
                connection.RDP.AzureInstanceID = sbAzureID.ValueAsInt;
            }

            if (connection.RDP.RDPType == RDPType.HyperV)
            {
                connection.RDP.HyperVInstanceID = txtHyperVInstance.Text;
                connection.RDP.UseEnhancedSessionMode = chkEnhancedSession.Active;
            }

            if (cbRemoteDesktopSize.GetActiveIter(out iter))
            {
                connection.ScreenSize = (ScreenSize)cbRemoteDesktopSize.Model.GetValue(iter, 1);
            }

            // Custom width and height are saved whatever the screen size is, even when the spin
            // buttons are hidden because the size is not CUSTOM.
            connection.RDP.CustomWidth = sbCustomWidth.ValueAsInt;
            connection.RDP.CustomHeight = sbCustomHeight.ValueAsInt;

            if (cbScreenSizingMode.GetActiveIter(out iter))
            {
                connection.RDP.ScreenSizingMode = (RDPScreenSizingMode)cbScreenSizingMode.Model.GetValue(iter, 1);
            }

            connection.RDP.Centered = chkCenterOnScreen.Active;
            connection.Span = chkSpanMultipleDisplays.Active;
            connection.RDP.MultiMonitors = chkUseAllMonitors.Active;
            connection.RDP.BarPinned = chkConnectionBarPinned.Active;
            connection.DisplayConnectionBar = chkDisplayConnectionBar.Active;

            if (cbColor.GetActiveIter(out iter))
            {
                connection.ScreenColor = (ScreenColor)cbColor.Model.GetValue(iter, 1);
            }

            if (cbRemoteAudio.GetActiveIter(out iter))
            {
                connection.SoundHook = (SoundHook)cbRemoteAudio.Model.GetValue(iter, 1);
            }

            if (cbRemoteAudioRecording.GetActiveIter(out iter))
            {
                // The stored setting is a bool, so the selected enum is reduced to whether it
                // equals EnableAudioCapture. LoadSettings does the reverse mapping with the values
                // 1 and 0.
                connection.RDP.AudioCaptureRedirectionMode = (RDPAudioCaptureRedirectionMode)cbRemoteAudioRecording.Model.GetValue(iter, 1) 
                                                             == RDPAudioCaptureRedirectionMode.EnableAudioCapture;
            }

            if (cbSendInputAsUnicode.GetActiveIter(out iter))
            {
                connection.RDP.SendInputAsUnicode = (DefaultBoolean)cbSendInputAsUnicode.Model.GetValue(iter, 1);
            }

            connection.RDP.KeyboardLayoutText = keyboardLayoutName;
            connection.RDP.KeyboardLayoutStr = keyboardLayoutID;
            connection.UsesPrinters = chkPrinters.Active;
            connection.UsesSerialPorts = chkSerialPorts.Active;
            connection.UsesClipboard = chkClipboard.Active;
            connection.UsesSmartDevices = chkSmartCards.Active;
            connection.UsesHardDrives = chkHardDrives.Active;
            connection.RDP.RedirectHomeMac = chkRedirectHome.Active;
            connection.RDP.RedirectRootMac = chkRedirectAll.Active;
            connection.RDP.RedirectDrivesMac = chkRedirectSpecificFolders.Active;
            // Copies the list into a new array, so later edits to redirectedDrives on this page do
            // not change the saved value.
            connection.RDP.RedirectedDrives = redirectedDrives.ToArray();
            // The alternate shell and its working directory are saved as empty strings when "start
            // program on connection" is unchecked. The same applies to the after-login program
            // below.
            connection.AlternateShell = chkStartProgramOnConnection.Active ? txtProgramPath.Text : string.Empty;
            connection.ShellWorkingDirectory = chkStartProgramOnConnection.Active ? txtWorkingDirectory.Text : string.Empty;
            connection.RDP.RemoteApp = chkRemoteApp.Active;
            connection.RDP.RemoteApplicationProgram = txtRemoteProgram.Text;
            connection.RDP.RemoteApplicationCmdLine = txtRemoteParameters.Text;
            connection.RDP.AfterLoginDelay = sbAfterLoginDelay.ValueAsInt;
            connection.RDP.AfterLoginProgram = chkExecuteAfterLogin.Active ? txtExecuteAfterLogin.Text : string.Empty;
            connection.RDP.Compression = chkDataCompression.Active;

            if (cbDataCompression.GetActiveIter(out iter))
            {
                connection.RDP.CompressionLevel = (CompressionLevel)cbDataCompression.Model.GetValue(iter, 1);
            }

            connection.AutoReconnection = chkReconnect.Active;
            connection.RDP.AutoReconnectionAttempts = sbReconnectAttempts.ValueAsInt;

            if (cbConnectionSpeed.GetActiveIter(out iter))
            {
                connection.RDP.ConnectionType = (RDPNetworkConnectionType)cbConnectionSpeed.Model.GetValue(iter, 1);
            }

            // These checkboxes are phrased positively while the connection stores Disable flags,
            // so each is saved negated. For example, a checked desktop background saves
            // DisableWallpaper = false. LoadSettings negates them back.
            connection.DisableWallpaper = !chkDesktopBackground.Active;
            connection.FontSmoothing = chkFontSmoothing.Active;
            connection.DesktopComposition = chkDesktopComposition.Active;
            connection.DisableFullWindowDrag = !chkShowContentWhileDragging.Active;
            connection.DisableMenuAnims = !chkMenuAndWindowAnimation.Active;
            connection.DisableBitmapCache = !chkBitmapCaching.Active;
            connection.DisableThemes = !chkThemes.Active;

            if (cbAuthentificationLevels.GetActiveIter(out iter))
            {
                connection.AuthentificationLevel = (AuthentificationLevel)cbAuthentificationLevels.Model.GetValue(iter, 1);
            }

            connection.RDP.NetworkLevelAuthentication = chkNetworkLevelAuthentication.Active;
            connection.RDP.TlsSecurity = chkEnableTransportLayerSecurity.Active;

            // The three radio buttons map to a pair of profile and usage methods. Auto-detect maps
            // to AutomaticallyDetect plus TunnelWithNTLMAuthentication. "Don't use" maps to
            // UseExplicitSettings plus DoNotUseAnRDPGateway. "Use these settings" maps to
            // UseExplicitSettings plus an NTLM or always-use method.
            if (rbGatewayAutoDetect.Active)
            {
                connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.AutomaticallyDetectGatewaySettings;
                connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.TunnelWithNTLMAuthentication;
            }
            if (rbGatewayDontUse.Active)
            {
                connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseExplicitSettings;
                connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.DoNotUseAnRDPGateway;
            }
            if (rbGatewayUseTheseSettings.Active)
            {
                connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseExplicitSettings;
                // Uses the bypass value held on entry to Save. The block after the checkbox is
                // read below recomputes this usage method from the current checkbox.
                connection.RDP.GatewayUsageMethod = GatewayBypassLocalTemp ? RDPGatewayUsageMethod.TunnelWithNTLMAuthentication : RDPGatewayUsageMethod.AlwaysUseAnRDPGateway;
            }

            connection.RDP.GatewayHostname = txtServerName.Text;

            if (cbLogonMethod.GetActiveIter(out iter))
            {
                connection.RDP.GatewayCredentialsSource = (RDPGatewayCredentialsSource)cbLogonMethod.Model.GetValue(iter, 1);
            }

            // The access token is kept only when the logon method is GatewayAccessToken. Any other
            // method clears it, even if the entry still holds text.
            connection.RDP.GatewayAccessToken = connection.RDP.GatewayCredentialsSource == RDPGatewayCredentialsSource.GatewayAccessToken ? txtGatewayAccessToken.Text : string.Empty;

            if (cbTransport.GetActiveIter(out iter))
            {
                connection.RDP.FreeRDPGatewayTransport = (FreeRDPGatewayTransport)cbTransport.Model.GetValue(iter, 1);
            }

            connection.RDP.PingForGateway = chkPingForGateway.Active;

            // Stores the checkbox state and then reapplies it. With "use these settings" chosen, a
            // checked box saves TunnelWithNTLMAuthentication and an unchecked box saves
            // AlwaysUseAnRDPGateway. The other two radio choices keep the method set above.
            GatewayBypassLocalTemp = chkGatewayBybassLocal.Active;
            if (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings && rbGatewayUseTheseSettings.Active)
            {
                connection.RDP.GatewayUsageMethod = chkGatewayBybassLocal.Active ? RDPGatewayUsageMethod.TunnelWithNTLMAuthentication : RDPGatewayUsageMethod.AlwaysUseAnRDPGateway;
            }

            connection.RDP.PromptCredentialOnce = chkGatewayUseCredentialsForRemote.Active;
            // Gateway user name, domain, password and credential ID come from gatewayCredentials,
            // not from widgets on this page. They are therefore set only through the credentials
            // dialog.
            connection.RDP.GatewayUserName = gatewayCredentials.RDP.GatewayUserName;
            connection.RDP.GatewayDomain = gatewayCredentials.RDP.GatewayDomain;
            connection.RDP.GatewayPassword = gatewayCredentials.RDP.GatewayPassword;
            connection.RDP.GatewayCredentialConnectionID = gatewayCredentials.RDP.GatewayCredentialConnectionID;

            if (cbLogoffMode.GetActiveIter(out iter))
            {
                connection.RDP.RDPLogOffMethod = (RDPLogOffMethod)cbLogoffMode.Model.GetValue(iter, 1);
            }

            if (cbAutoLogoff.GetActiveIter(out iter))
            {
                connection.RDP.RDPLogOffWhenDisconnecting = (DefaultBoolean)cbAutoLogoff.Model.GetValue(iter, 1);
            }

            if (cbReconnectMode.GetActiveIter(out iter))
            {
                connection.ReconnectMode = (ReconnectMode)cbReconnectMode.Model.GetValue(iter, 1);
            }

            connection.RDP.MinInputSendInterval = sbMinInputSendInterval.ValueAsInt;
            connection.RDP.RestrictedAdminMode = chkRestrictAdminMode.Active;
            connection.RDP.PromptForCredsOnClient = chkPromptCredsOnClient.Active;
            connection.RDP.AllowBackgroundInput = chkBackgroundInput.Active;
            connection.RDP.PublicMode = chkPublicMode.Active;
            connection.RDP.EnableSuperPan = chkEnableSuperPan.Active;
            connection.RDP.LoadBalanceInfo = txtLoadBalancing.Text;

            
            // The sandboxing combo stores DefaultBoolean values in column 1. The selected value is
            // translated to ApplicationIntegrationMode by the overload of GetSandboxingValue that
            // takes a DefaultBoolean.
            TreeIter sandboxingIter;

            if (cbSandboxing.GetActiveIter(out sandboxingIter))
            {
                DefaultBoolean value = (DefaultBoolean) cbSandboxing.Model.GetValue(sandboxingIter, 1);
                connection.ApplicationIntegrationMode = this.GetSandboxingValue(value);
            }
            
            if (cbCodecLevel.GetActiveIter(out iter))
            {
                connection.RDP.FreeRDPCodecLevel = (FreeRDPCodecLevel)cbCodecLevel.Model.GetValue(iter, 1);
            }

            return true;
        }

        /// <summary>
        /// Handles changes signalled by other pages. Only a "CredentialConnectionID" change
        /// carrying a CredentialSourceMode is handled, and every other name or payload type is
        /// ignored. The credential entries are editable only for source None, and Save clears
        /// entries that are disabled.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case "CredentialConnectionID" when option is CredentialSourceMode:
                {
                    var credentialSource = (CredentialSourceMode) option;
                    var isEditable = credentialSource == CredentialSourceMode.None;
                    txtDomain.Sensitive = isEditable;
                    txtUsername.Sensitive = isEditable;
                    txtPassword.Sensitive = isEditable;
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the folder selection dialog on the current list. Only an Apply response replaces
        /// redirectedDrives with the dialog's FolderList, and the dialog is destroyed on both
        /// paths.
        /// </summary>
        private void BrowseFolders(object sender, EventArgs args)
        {
            var selectionWindow = new FolderSelectionWindow(redirectedDrives);

            if (selectionWindow.Run() != (int)ResponseType.Apply)
            {
                selectionWindow.Destroy();
                return;
            }

            redirectedDrives = selectionWindow.FolderList;
            selectionWindow.Destroy();
        }

        /// <summary>
        /// Converts the stored integration mode to the three-state value used by the sandboxing
        /// combo. Sandboxed maps to False, Integrated maps to True, and any other mode maps to
        /// Default.
        /// </summary>
        private DefaultBoolean GetSandboxingValue(ApplicationIntegrationMode value)
        {
            switch (value)
            {
                case ApplicationIntegrationMode.Sandboxed:
                    return DefaultBoolean.False;

                case ApplicationIntegrationMode.Integrated:
                    return DefaultBoolean.True;

                default:
                    return DefaultBoolean.Default;
            }
        }

        /// <summary>
        /// Reverse of the overload above, used by Save. True maps to Integrated, False maps to
        /// Sandboxed, and Default or any other value maps to ApplicationIntegrationMode.Default.
        /// </summary>
        private ApplicationIntegrationMode GetSandboxingValue(DefaultBoolean value)
        {
            switch (value)
            {
                case DefaultBoolean.True:
                    return ApplicationIntegrationMode.Integrated;

                case DefaultBoolean.False:
                    return ApplicationIntegrationMode.Sandboxed;
                    
                default:
                    return ApplicationIntegrationMode.Default;
            }
        }

        /// <summary>
        /// The hard-drive redirection options are editable only while hard-drive redirection is
        /// checked.
        /// </summary>
        private void HardDrivesToggled(object sender, EventArgs args)
        {
            gridHardDrives.Sensitive = chkHardDrives.Active;
        }

        /// <summary>
        /// Copies the connection's values into the widgets and fills each enum combo box. The
        /// predicate passed to PopulateLocalized compares a value with the stored setting. Setting
        /// widget values here can fire the same signal handlers that user edits fire.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            EnumHelper.PopulateLocalized<RDPType>(cbRDPType, (value) => (value == connection.RDP.RDPType));

            txtHost.Text = connection.Host;
            // A HostPort of zero or less falls back to 3389. For example, HostPort 0 shows the
            // translated default caption, while HostPort 3390 shows "3390".
            port = connection.HostPort > 0 ? connection.HostPort : DEFAULT_PORT;
            btnPort.Label = port == DEFAULT_PORT
                ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture)
                : port.ToString();

            txtUsername.Text = connection.RDP.UserName;
            txtDomain.Text = connection.RDP.Domain;
            txtPassword.Text = connection.RDP.Password;
            chkAskForCredential.Active = connection.PromptCredentials;
            chkConsole.Active = connection.Console;
            imgPasswordGenerator.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            imgFindPort.Pixbuf = ImageResources.RibbonMagnifierZoomSmall;
            txtAzureRoleName.Text = connection.RDP.AzureRoleName;
            sbAzureID.Value = connection.RDP.AzureInstanceID;
            txtHyperVInstance.Text = connection.RDP.HyperVInstanceID;
            chkEnhancedSession.Active = connection.RDP.UseEnhancedSessionMode;

            // Screen sizing mode is filled with an explicit array of two values, SmartSizing and
            // AutoFit, rather than with the whole enum.
            EnumHelper.PopulateLocalized(cbScreenSizingMode, (value) => (value == connection.RDP.ScreenSizingMode), new[] {RDPScreenSizingMode.SmartSizing, RDPScreenSizingMode.AutoFit});
            EnumHelper.PopulateLocalized<ScreenSize>(cbRemoteDesktopSize, (value) => (value == connection.ScreenSize));
            EnumHelper.PopulateLocalized<ScreenColor>(cbColor, (value) => (value == connection.ScreenColor));
            chkCenterOnScreen.Active = connection.RDP.Centered;
            chkSpanMultipleDisplays.Active = connection.Span;
            chkUseAllMonitors.Active = connection.RDP.MultiMonitors;
            sbCustomWidth.Value = connection.RDP.CustomWidth;
            sbCustomHeight.Value = connection.RDP.CustomHeight;
            chkDisplayConnectionBar.Active = connection.DisplayConnectionBar;
            chkConnectionBarPinned.Active = connection.RDP.BarPinned;

            EnumHelper.PopulateLocalized<SoundHook>(cbRemoteAudio, (value) => (value == connection.SoundHook));
            // The stored bool is turned back into the enum by its integer value. True selects the
            // member whose value is 1, and false selects the member whose value is 0.
            EnumHelper.PopulateLocalized<RDPAudioCaptureRedirectionMode>(cbRemoteAudioRecording, (value) => ((int)value == (connection.RDP.AudioCaptureRedirectionMode ? 1 : 0)));
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbSendInputAsUnicode, (value) => (value == connection.RDP.SendInputAsUnicode));

            keyboardLayoutName = connection.RDP.KeyboardLayoutText;
            keyboardLayoutID = connection.RDP.KeyboardLayoutStr;
            // An empty layout name shows the button's translated default caption; otherwise the
            // button shows the layout name.
            btnChangeKeyboard.Label = keyboardLayoutName == string.Empty ? LocalizationManager.Source.GetTranslationWithNull(btnChangeKeyboard.Name, LocalizationManager.UICulture) : keyboardLayoutName;            
            chkPrinters.Active = connection.UsesPrinters;
            chkSerialPorts.Active = connection.UsesSerialPorts;
            chkClipboard.Active = connection.UsesClipboard;
            chkSmartCards.Active = connection.UsesSmartDevices;
            chkHardDrives.Active = connection.UsesHardDrives;
            chkRedirectAll.Active = connection.RDP.RedirectRootMac;
            chkRedirectHome.Active = connection.RDP.RedirectHomeMac;
            chkRedirectSpecificFolders.Active = connection.RDP.RedirectDrivesMac;
            // A null drive list from the connection is treated as empty. AddRange appends to the
            // list created with the field, so it is seeded only once, at construction.
            redirectedDrives.AddRange(connection.RDP.RedirectedDrives ?? new string[0]);            
            btnBrowseFolders.Sensitive = chkRedirectSpecificFolders.Active;
            txtProgramPath.Text = connection.AlternateShell;
            txtWorkingDirectory.Text = connection.ShellWorkingDirectory;
            // The program checkbox is checked only when a program path is stored that is not
            // blank. For example, a path of "   " leaves it unchecked, and Save then stores an
            // empty shell.
            chkStartProgramOnConnection.Active = (!string.IsNullOrEmpty(txtProgramPath.Text) && !string.IsNullOrWhiteSpace(txtProgramPath.Text));
            chkRemoteApp.Active = connection.RDP.RemoteApp;
            txtRemoteProgram.Text = connection.RDP.RemoteApplicationProgram;
            txtRemoteParameters.Text = connection.RDP.RemoteApplicationCmdLine;
            sbAfterLoginDelay.Value = connection.RDP.AfterLoginDelay;
            txtExecuteAfterLogin.Text = connection.RDP.AfterLoginProgram;
            chkExecuteAfterLogin.Active = (!string.IsNullOrEmpty(txtExecuteAfterLogin.Text) && !string.IsNullOrWhiteSpace(txtExecuteAfterLogin.Text));
            chkDataCompression.Active = connection.RDP.Compression;
            EnumHelper.PopulateLocalized<CompressionLevel>(cbDataCompression, (value) => (value == connection.RDP.CompressionLevel));
            chkReconnect.Active = connection.AutoReconnection;
            sbReconnectAttempts.Value = connection.RDP.AutoReconnectionAttempts;
            // The connection-speed combo is filled before the experience checkboxes are set. If
            // OnConnectionSpeedChanged fires while the combo is filled, the assignments that
            // follow still restore the stored values.
            EnumHelper.PopulateLocalized<RDPNetworkConnectionType>(cbConnectionSpeed, (value) => (value == connection.RDP.ConnectionType));
            chkDesktopBackground.Active = !connection.DisableWallpaper;
            chkFontSmoothing.Active = connection.FontSmoothing;
            chkDesktopComposition.Active = connection.DesktopComposition;
            chkShowContentWhileDragging.Active = !connection.DisableFullWindowDrag;
            chkMenuAndWindowAnimation.Active = !connection.DisableMenuAnims;
            chkBitmapCaching.Active = !connection.DisableBitmapCache;
            chkThemes.Active = !connection.DisableThemes;
            EnumHelper.PopulateLocalized<AuthentificationLevel>(cbAuthentificationLevels, (value) => (value == connection.AuthentificationLevel));
            chkNetworkLevelAuthentication.Active = connection.RDP.NetworkLevelAuthentication;
            chkEnableTransportLayerSecurity.Active = connection.RDP.TlsSecurity;

            // At most one radio button is meant to be active at a time. Explicit settings with
            // "don't use" select the second button, explicit settings with any other usage method
            // select the first, and automatic detection selects the third.
            rbGatewayUseTheseSettings.Active = (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings &&
                                                !(connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.DoNotUseAnRDPGateway));
            rbGatewayDontUse.Active = (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings &&
                                                 connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.DoNotUseAnRDPGateway);
            rbGatewayAutoDetect.Active = (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.AutomaticallyDetectGatewaySettings);
            // Preliminary value that the branch after the combo boxes always overwrites.
            chkGatewayBybassLocal.Active = (connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings &&
                                                 !(connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.DoNotUseAnRDPGateway));
            txtServerName.Text = connection.RDP.GatewayHostname;
            
            EnumHelper.PopulateLocalized<RDPGatewayCredentialsSource>(cbLogonMethod, (value) => (value == connection.RDP.GatewayCredentialsSource));
            EnumHelper.PopulateLocalized<FreeRDPGatewayTransport>(cbTransport, (value) => (value == connection.RDP.FreeRDPGatewayTransport));
            
            // With explicit settings, the bypass box reflects whether the usage method is
            // TunnelWithNTLMAuthentication. Otherwise it takes the held GatewayBypassLocalTemp
            // value, so the box is not derived from an auto-detect profile.
            if(connection.RDP.GatewayProfileUsageMethod == RDPGatewayProfileUsageMethod.UseExplicitSettings)
            {
                chkGatewayBybassLocal.Active = connection.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.TunnelWithNTLMAuthentication;
            }
            else
            {
                chkGatewayBybassLocal.Active = GatewayBypassLocalTemp;
            }

            chkPingForGateway.Active = connection.RDP.PingForGateway;
            chkGatewayUseCredentialsForRemote.Active = connection.RDP.PromptCredentialOnce;
            txtGatewayAccessToken.Text = connection.RDP.GatewayAccessToken;
            EnumHelper.PopulateLocalized<RDPLogOffMethod>(cbLogoffMode, (value) => (value == connection.RDP.RDPLogOffMethod));
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbAutoLogoff, (value) => (value == connection.RDP.RDPLogOffWhenDisconnecting));
            EnumHelper.PopulateLocalized<ReconnectMode>(cbReconnectMode, (value) => (value == connection.ReconnectMode));
            sbMinInputSendInterval.Value = connection.RDP.MinInputSendInterval;
            chkRestrictAdminMode.Active = connection.RDP.RestrictedAdminMode;
            chkPromptCredsOnClient.Active = connection.RDP.PromptForCredsOnClient;
            chkBackgroundInput.Active = connection.RDP.AllowBackgroundInput;
            chkPublicMode.Active = connection.RDP.PublicMode;
            chkEnableSuperPan.Active = connection.RDP.EnableSuperPan;
            txtLoadBalancing.Text = connection.RDP.LoadBalanceInfo;

            // The sandboxing combo is filled by hand with rows of localized text and value. The
            // value sits in column 1, where Save reads it. If the model is not a ListStore, no
            // rows are added and TreeIter.Zero is used instead.
            var sandboxingStore = cbSandboxing.Model as ListStore;

            EnumHelper.EachLocalizedValue<DefaultBoolean>((sandboxing, value) =>
            {
                var iter = sandboxingStore?.AppendValues(value, sandboxing) ?? TreeIter.Zero;

                // The row is made active when its value matches the connection's integration mode
                // after that mode is converted to DefaultBoolean.
                if (sandboxing == this.GetSandboxingValue(this.connection.ApplicationIntegrationMode))
                {
                    this.cbSandboxing.SetActiveIter(iter);
                }
            });
            
            EnumHelper.PopulateLocalized<FreeRDPCodecLevel>(cbCodecLevel, (value) => (value == connection.RDP.FreeRDPCodecLevel));
        }

        /// <summary>
        /// The access-token entry is editable only while the logon method is GatewayAccessToken.
        /// Save also discards the token for any other method.
        /// </summary>
        private void LogonMethodChanged(object sender, EventArgs args)
        {
            TreeIter iter;

            if (cbLogonMethod.GetActiveIter(out iter))
            {
                txtGatewayAccessToken.Sensitive = (RDPGatewayCredentialsSource)cbLogonMethod.Model.GetValue(iter, 1) == RDPGatewayCredentialsSource.GatewayAccessToken;
            }
        }

        /// <summary>
        /// Applies a preset of experience checkboxes for the chosen connection speed, overwriting
        /// any earlier manual choices. Bitmap caching is on for every listed speed except
        /// NotSpecified, which turns all seven boxes off. Wan and Lan turn all seven on.
        /// </summary>
        private void OnConnectionSpeedChanged(object sender, EventArgs args)
        {
            TreeIter iter;

            if (cbConnectionSpeed.GetActiveIter(out iter))
            {
                switch((RDPNetworkConnectionType)cbConnectionSpeed.Model.GetValue(iter, 1))
                {
                    case RDPNetworkConnectionType.Modem:
                        chkDesktopBackground.Active = false;
                        chkFontSmoothing.Active = false;
                        chkDesktopComposition.Active = false;
                        chkShowContentWhileDragging.Active = false;
                        chkMenuAndWindowAnimation.Active = false;
                        chkThemes.Active = false;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.BroadbandLow:
                        chkDesktopBackground.Active = false;
                        chkFontSmoothing.Active = false;
                        chkDesktopComposition.Active = false;
                        chkShowContentWhileDragging.Active = false;
                        chkMenuAndWindowAnimation.Active = false;
                        chkThemes.Active = true;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.SattelliteBroadbandHigh:
                        chkDesktopBackground.Active = false;
                        chkFontSmoothing.Active = false;
                        chkDesktopComposition.Active = true;
                        chkShowContentWhileDragging.Active = false;
                        chkMenuAndWindowAnimation.Active = false;
                        chkThemes.Active = true;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.BroadbandHigh:
                        chkDesktopBackground.Active = false;
                        chkFontSmoothing.Active = false;
                        chkDesktopComposition.Active = true;
                        chkShowContentWhileDragging.Active = false;
                        chkMenuAndWindowAnimation.Active = false;
                        chkThemes.Active = true;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.Wan:
                        chkDesktopBackground.Active = true;
                        chkFontSmoothing.Active = true;
                        chkDesktopComposition.Active = true;
                        chkShowContentWhileDragging.Active = true;
                        chkMenuAndWindowAnimation.Active = true;
                        chkThemes.Active = true;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.Lan:
                        chkDesktopBackground.Active = true;
                        chkFontSmoothing.Active = true;
                        chkDesktopComposition.Active = true;
                        chkShowContentWhileDragging.Active = true;
                        chkMenuAndWindowAnimation.Active = true;
                        chkThemes.Active = true;
                        chkBitmapCaching.Active = true;
                        break;

                    case RDPNetworkConnectionType.NotSpecified:
                    default:
                        chkDesktopBackground.Active = false;
                        chkFontSmoothing.Active = false;
                        chkDesktopComposition.Active = false;
                        chkShowContentWhileDragging.Active = false;
                        chkMenuAndWindowAnimation.Active = false;
                        chkThemes.Active = false;
                        chkBitmapCaching.Active = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the Azure-only widgets for the Azure type and the Hyper-V-only widgets for the
        /// Hyper-V type. The widgets are found through their size groups. MicrosoftRDP, and any
        /// type not listed in the switch, hides both groups.
        /// </summary>
        private void OnRDPTypeChange(object sender, EventArgs args)
        {
            TreeIter iter;

            if (cbRDPType.GetActiveIter(out iter))
            {
                bool azureIsVisible = false;
                bool hypervIsVisible = false;
                var rdpType = (RDPType)cbRDPType.Model.GetValue(iter, 1);
                switch (rdpType)
                {
                    case RDPType.MicrosoftRDP:
                        azureIsVisible = false;
                        hypervIsVisible = false;
                        break;
                    case RDPType.Azure:
                        azureIsVisible = true;
                        hypervIsVisible = false;
                        break;
                    case RDPType.HyperV:
                        azureIsVisible = false;
                        hypervIsVisible = true;
                        break;
                }

                foreach (var w in sizeGroupAzure.Widgets)
                {
                    w.Visible = azureIsVisible;
                }

                foreach (var w in sizeGroupHyperV.Widgets)
                {
                    w.Visible = hypervIsVisible;
                }
            }
        }

        /// <summary>
        /// The custom width and height widgets are visible only while the CUSTOM screen size is
        /// selected.
        /// </summary>
        private void OnRemoteDesktopSizeChange(object sender, EventArgs args)
        {
            TreeIter iter;

            if (cbRemoteDesktopSize.GetActiveIter(out iter))
            {
                bool isCustom = (ScreenSize)cbRemoteDesktopSize.Model.GetValue(iter, 1) == ScreenSize.CUSTOM;

                lblCustomHeight.Visible = isCustom;
                lblCustomWidth.Visible = isCustom;
                sbCustomHeight.Visible = isCustom;
                sbCustomWidth.Visible = isCustom;
            }
        }

        /// <summary>
        /// Requires a gateway server name before the credentials dialog opens, and shows an error
        /// otherwise. The dialog edits gatewayCredentials, and an Apply response replaces it with
        /// the dialog's Connection, which Save copies later.
        /// </summary>
        private void OpenCredentialsWindow(object sender, EventArgs args)
        {
            if (string.IsNullOrEmpty(txtServerName.Text))
            {
                UIService.ShowErrorMessage("Error! Gateway server name is required.", false);
                return;
            }

            var window = new GatewayCredentialsWindow(gatewayCredentials);

            if (window.Run() == (int)ResponseType.Apply)
            {
                gatewayCredentials = window.Connection;
            }

            window.Destroy();
        }

        /// <summary>
        /// The explicit gateway settings grid is editable only while "use these settings" is
        /// selected.
        /// </summary>
        private void RDGatewaySettingChanged(object sender, EventArgs args)
        {
            gridRDGatewaySettings.Sensitive = rbGatewayUseTheseSettings.Active;
        }

        /// <summary>
        /// Opens the keyboard layout picker, whose selected row holds the identifier at index 0 and
        /// the display name at index 1. An Ok response stores the selected layout. A None response
        /// clears both values and restores the default caption. Any other response leaves the
        /// layout unchanged.
        /// </summary>
        private void SelectKeyboardLayout(object sender, EventArgs args)
        {
            var window = new KeyboardSelectionWindow(RDPService.GetKeyboardLayoutDataTable());
            int windoResponse = window.Run();
            string buttonLabelTranslatedUICulture = LocalizationManager.Source.GetTranslationWithNull(btnChangeKeyboard.Name, LocalizationManager.UICulture);

            if (windoResponse == (int)ResponseType.Ok)
            {
                this.btnChangeKeyboard.Label = (string)window.Keyboard[1];
                this.keyboardLayoutName = (string)window.Keyboard[1];
                this.keyboardLayoutID = (string)window.Keyboard[0];
            }
            else if (windoResponse == (int)ResponseType.None)
            {
                this.btnChangeKeyboard.Label = buttonLabelTranslatedUICulture;
                this.keyboardLayoutName = string.Empty;
                this.keyboardLayoutID = string.Empty;
            }

            window.Destroy();
        }
        
        /// <summary>
        /// Opens the port dialog with the default and current port. Apply takes the entered port,
        /// showing the caption if it equals 3389 and the number otherwise. Accept resets to the
        /// dialog's default port, and other responses change nothing.
        /// </summary>
        private void SelectPort(object sender, EventArgs args)
        {
            var window = new PortSelectionWindow(DEFAULT_PORT, this.port);

            string buttonLabelTranslatedUICulture = LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture);

            int windowResponse = window.Run();

            if (windowResponse == (int)ResponseType.Apply)
            {
                this.port = window.Port;
                this.btnPort.Label = this.port == DEFAULT_PORT ? buttonLabelTranslatedUICulture : this.port.ToString();
            }
            else if (windowResponse == (int)ResponseType.Accept)
            {
                this.port = window.DefaultPort;
                this.btnPort.Label = buttonLabelTranslatedUICulture;
            }
        }

        /// <summary>
        /// A null or empty result from the password generator keeps the current password.
        /// </summary>
        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator();
            txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
        }
        
        /// <summary>
        /// Asks for a generated port, passing the current port in the array. A result of -1 keeps
        /// the current port. For example, a result of 3389 shows the default caption, and a result
        /// of 5000 shows "5000".
        /// </summary>
        private void OnShowPortGenerator(object sender, EventArgs args)
        {
            int generatedPort = UIService.GeneratePort(new[] { port });
            this.port = generatedPort == -1 ? this.port : generatedPort;
            this.btnPort.Label = this.port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        /// <summary>
        /// Tells other pages about host edits through OptionChangeManager, under the option name
        /// "Host".
        /// </summary>
        private void OnHostChanged(object sender, EventArgs args)
        {
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }

        private void ToggleReconnectionIfDropped(object sender, EventArgs args)
        {
            boxReconnectionAttempts.Sensitive = chkReconnect.Active;
        }

        private void ToggleDataCompression(object sender, EventArgs args)
        {
            cbDataCompression.Sensitive = chkDataCompression.Active;
        }

        private void ToggleBrowseFolderButton(object sender, EventArgs args)
        {
            btnBrowseFolders.Sensitive = chkRedirectSpecificFolders.Active;
        }

        private void ToggleAlternateShell(object sender, EventArgs args)
        {
            boxAlternateShell.Sensitive = chkStartProgramOnConnection.Active;
        }

        /// <summary>
        /// Remote app and alternate shell are mutually exclusive in the UI. Checking remote app
        /// disables the program checkbox and the shell box and enables the remote app box.
        /// </summary>
        private void ToggleRemoteApp(object sender, EventArgs args)
        {
            chkStartProgramOnConnection.Sensitive = !chkRemoteApp.Active;
            boxAlternateShell.Sensitive = !chkRemoteApp.Active;
            boxRemoteApp.Sensitive = chkRemoteApp.Active;
        }

        private void ToggleLoginDelay(object sender, EventArgs args)
        {
            boxAfterLogin.Sensitive = chkExecuteAfterLogin.Active;
        }
    }
}
