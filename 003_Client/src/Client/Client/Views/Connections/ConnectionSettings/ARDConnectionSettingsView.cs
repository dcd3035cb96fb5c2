/*
 * Edits the Apple Remote Desktop (VNC) settings of a `Connection` on a GTK notebook whose widgets
 * are filled from a builder definition. `LoadSettings` copies `connection.VNC` into the widgets
 * and preselects each combo box entry that equals the stored value. `Save` reads the widgets back
 * into `connection.VNC`. The port is kept in the `port` field rather than an entry: the two port
 * handlers change it and relabel the port button, and `Save` writes it. `OptionChanged` turns the
 * credential widgets on or off, and `Save` uses that state to decide whether username and password
 * are kept or cleared.
 */
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(AppleRemoteDesktopConnectionTypeDescriptor))]
    public partial class ARDConnectionSettingsView : Notebook, ISettingPage, IOptionChangeAware
    {
        /// <summary>
        /// Standard VNC port. When the chosen port equals it, the port button shows its localized
        /// label instead of the number.
        /// </summary>
        private const int DEFAULT_PORT = 5900;

        #pragma warning disable 649
        #pragma warning disable 169
        #pragma warning disable 414

        /// <summary>
        /// These fields are assigned from the builder definition rather than in C#. That is why the
        /// unassigned and unused field warnings are suppressed around them.
        /// </summary>
        [Builder.Object]
        private readonly Button  btnPort;
        [Builder.Object]
        private readonly Button  butPasswordGenerator;
        [Builder.Object]
        private readonly Button  butRevealPassword;
        [Builder.Object]
        private readonly Entry   txtHost;
        [Builder.Object]
        private readonly Entry   txtUsername;
        [Builder.Object]
        private readonly Entry   txtPassword;
        [Builder.Object]
        private readonly CheckButton  chkScaled;
        [Builder.Object]
        private readonly CheckButton  chkViewOnly;
        [Builder.Object]
        private readonly CheckButton  chkRequestSharedSession;
        [Builder.Object]
        private readonly CheckButton  chkDisableClipboard;
        [Builder.Object]
        private readonly CheckButton  chkEmulateThreeButton;
        [Builder.Object]
        private readonly CheckButton  chkSwapMouseButtons;
        [Builder.Object]
        private readonly ComboBox cbScreen;
        [Builder.Object]
        private readonly ComboBox cbAuthenticationType;
        [Builder.Object]
        private readonly ComboBox cbPreferredEncoding;
        [Builder.Object]
        private readonly ComboBox cbMouseCursor;
        [Builder.Object]
        private readonly ComboBox cbAlt;
        [Builder.Object]
        private readonly ComboBox cbControl;
        [Builder.Object]
        private readonly ComboBox cbShift;
        [Builder.Object]
        private readonly ComboBox cbWindows;
        [Builder.Object]
        private readonly ComboBox cbCommand;
        [Builder.Object]
        private readonly Image   imgBtnPasswordGen;
        [Builder.Object]
        private readonly Image   imgFindPort;
        [Builder.Object]
        private readonly SpinButton sbCustomCompressionLevel;
        [Builder.Object]
        private readonly SpinButton sbJPEGCompressionLevel;
        [Builder.Object]
        private readonly SpinButton sbDisplayNo;
        [Builder.Object]
        private readonly RadioButton rbAskOtherLoginToShareDisplay;
        [Builder.Object]
        private readonly RadioButton rbShareTheDisplay;
        [Builder.Object]
        private readonly RadioButton rbConnectToVirtualDisplay;
        [Builder.Object]
        private readonly Box  boxPort;
        [Builder.Object]
        private readonly Label  lblDisplayNo;

        #pragma warning restore 649
        #pragma warning restore 169
        #pragma warning restore 414

        /// <summary>
        /// Choices offered in each of the four key-mapping combo boxes. The same set is used for
        /// Alt, Control, Shift and Windows, and `VNCKeySymbol.NOTHING` is one of the choices.
        /// </summary>
        private readonly VNCKeySymbol[]             availableVNCKeys     = { VNCKeySymbol.XK_Alt_L, VNCKeySymbol.XK_Alt_R, VNCKeySymbol.XK_Control_L,VNCKeySymbol.XK_Control_R, VNCKeySymbol.XK_Shift_L, VNCKeySymbol.XK_Shift_R, VNCKeySymbol.XK_Win_L, VNCKeySymbol.XK_Win_R, VNCKeySymbol.XK_F1, VNCKeySymbol.XK_F2, VNCKeySymbol.XK_F3, VNCKeySymbol.XK_F4, VNCKeySymbol.XK_F5, VNCKeySymbol.XK_F6, VNCKeySymbol.XK_F7, VNCKeySymbol.XK_F8, VNCKeySymbol.XK_F9, VNCKeySymbol.XK_F10, VNCKeySymbol.XK_F11, VNCKeySymbol.XK_F12, VNCKeySymbol.XK_Pause, VNCKeySymbol.XK_Break, VNCKeySymbol.XK_Escape, VNCKeySymbol.XK_Delete, VNCKeySymbol.XK_Home, VNCKeySymbol.XK_Insert, VNCKeySymbol.XK_Page_Down, VNCKeySymbol.XK_Page_Up, VNCKeySymbol.XK_Return, VNCKeySymbol.XK_BackSpace, VNCKeySymbol.NOTHING };
        /// <summary>
        /// Passed as the last argument when filling `cbAuthenticationType`. The other enum combo
        /// boxes pass null in that position.
        /// </summary>
        private readonly VNCAuthentificationType[]  rejectListAuthTypes  = { VNCAuthentificationType.ARD, VNCAuthentificationType.MSLogon, VNCAuthentificationType.Tight };
        private readonly Connection connection;
        /// <summary>
        /// Current port choice. `LoadSettings` seeds it from the connection, `PortGenerator` and
        /// `SelectPort` change it, and `Save` writes it back, so the port button label is only a
        /// display of it.
        /// </summary>
        private int port;

        /// <summary>
        /// Chains to the overload taking a builder, created from this view's resource name.
        /// </summary>
        public ARDConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.ARDConnectionSettingsView")) { }

        /// <summary>
        /// Reacts only to the "CredentialConnectionID" option carrying a `CredentialSourceMode`;
        /// any other option name or value type is ignored.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            if (optionName != null && optionName == "CredentialConnectionID" && option is CredentialSourceMode)
            {
                var credentialMode = (CredentialSourceMode)option;
                // Only `Manual` enables the username, password, generator and reveal widgets;
                // every other mode disables all four.
                var isManual = credentialMode == CredentialSourceMode.Manual;
                txtUsername.Sensitive = isManual;
                txtPassword.Sensitive = isManual;
                butPasswordGenerator.Sensitive = isManual;
                butRevealPassword.Sensitive = isManual;
            }
        }

        public bool Save()
        {
            // Credentials are blanked when their entries are disabled, so a non-manual credential
            // mode never stores leftover manual text. For example, with a non-Manual mode,
            // `txtUsername.Sensitive` is false and `MsUser` is saved as an empty string.
            txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            txtPassword.Text = txtPassword.Sensitive ? txtPassword.Text : string.Empty;

            connection.VNC.Host = txtHost.Text;
            connection.VNC.Port = port;
            connection.VNC.MsUser = txtUsername.Text;
            connection.VNC.MsPassword = txtPassword.Text;
            connection.VNC.Scaled = chkScaled.Active;

            // Each enum combo box holds its enum value in model column 1. When no row is active,
            // the stored value is left unchanged.
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                connection.VNC.SelectDisplayMode = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1);
            }
            // The display index is saved even when the spin button is hidden because the screen
            // mode is not `Display`.
            connection.VNC.SelectDisplayIndex = sbDisplayNo.ValueAsInt;
            connection.VNC.ViewOnly = chkViewOnly.Active;
            connection.VNC.RequestSharedSession = chkRequestSharedSession.Active;
            connection.VNC.DisableClipboard = chkDisableClipboard.Active;

            if (cbAuthenticationType.GetActiveIter(out iter))
            {
                connection.VNC.AuthentificationType = (VNCAuthentificationType)cbAuthenticationType.Model.GetValue(iter, 1);
            }

            // Checked in order: ask gives `ASK`, share gives `ATTACH`, and anything else,
            // including the virtual display button, gives `CREATE`.
            connection.VNC.ARDSessionSelectRequestType = rbAskOtherLoginToShareDisplay.Active ? ARDSessionSelectRequestType.ASK :
                                                         rbShareTheDisplay.Active          ? ARDSessionSelectRequestType.ATTACH :
                                                                                             ARDSessionSelectRequestType.CREATE;

            if (cbMouseCursor.GetActiveIter(out iter))
            {
                connection.VNC.MouseCursorMode = (VNCCursorMode)cbMouseCursor.Model.GetValue(iter, 1);
            }

            connection.VNC.EmulateThreeButton = chkEmulateThreeButton.Active;
            connection.VNC.SwapMouseButtons = chkSwapMouseButtons.Active;

            if (cbPreferredEncoding.GetActiveIter(out iter))
            {
                connection.VNC.PreferredEncoding = (VNCEncoding)cbPreferredEncoding.Model.GetValue(iter, 1);
            }
            connection.VNC.CustomCompressionLevel = sbCustomCompressionLevel.ValueAsInt;
            connection.VNC.JPEGCompressionLevel = sbJPEGCompressionLevel.ValueAsInt;

            // Key mappings are read the same way, from column 1 of each active row. A combo box
            // with no selection keeps the previous symbol.
            if (cbAlt.GetActiveIter(out iter))
            {
                var value = cbAlt.Model.GetValue(iter, 1);
                connection.VNC.AltKeySymbol = (VNCKeySymbol)value;
            }
            if (cbControl.GetActiveIter(out iter))
            {
                connection.VNC.CtrlKeySymbol = (VNCKeySymbol)cbControl.Model.GetValue(iter, 1);
            }
            if (cbShift.GetActiveIter(out iter))
            {
                connection.VNC.ShiftKeySymbol = (VNCKeySymbol)cbShift.Model.GetValue(iter, 1);
            }
            if (cbWindows.GetActiveIter(out iter))
            {
                connection.VNC.WindowskeySymbol = (VNCKeySymbol)cbWindows.Model.GetValue(iter, 1);
            }
            // No field is validated; every path returns true.
            return true;
        }

        private void BrowseHosts(object sender, EventArgs args)
        {
            // A null or empty result leaves the host text as it was.
            string result = UIService.SelectHost(null);
            if (!string.IsNullOrEmpty(result))
            {
                txtHost.Text = result;
            }
        }

        private void LoadSettings(Connection connection)
        {
            // After filling the screen combo box, the display number label and spin button are
            // shown only when the preselected mode is `Display`. `OnScreenChoiceChange` applies
            // the same rule when the user changes the selection.
            EnumHelper.PopulateLocalized<VNCSelectDisplayMode>(cbScreen, value => value == connection.VNC.SelectDisplayMode, null);
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                var showLabel = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1) == VNCSelectDisplayMode.Display; //Specific display
                lblDisplayNo.Visible = showLabel;
                sbDisplayNo.Visible = showLabel;
            }
            // Set regardless of visibility, so the index survives switching the mode to `Display`
            // later.
            sbDisplayNo.Value = connection.VNC.SelectDisplayIndex;

            EnumHelper.PopulateLocalized<VNCCursorMode>(cbMouseCursor, value => value == connection.VNC.MouseCursorMode, null);
            EnumHelper.PopulateLocalized<VNCEncoding>(cbPreferredEncoding, value => value == connection.VNC.PreferredEncoding, null);
            // The authentication combo box is filled with `rejectListAuthTypes` as the last
            // argument, unlike the other enum combo boxes.
            EnumHelper.PopulateLocalized(cbAuthenticationType, value => value == connection.VNC.AuthentificationType, rejectListAuthTypes);
            // All four key combo boxes share `availableVNCKeys` and preselect the connection's
            // current symbol for that key.
            EnumHelper.PopulateLocalizedFromList(cbAlt, availableVNCKeys, value => value == connection.VNC.AltKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbControl, availableVNCKeys, value => value == connection.VNC.CtrlKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbShift, availableVNCKeys, value => value == connection.VNC.ShiftKeySymbol);
            EnumHelper.PopulateLocalizedFromList(cbWindows, availableVNCKeys, value => value == connection.VNC.WindowskeySymbol);

            txtHost.Text = connection.VNC.Host;
            // For the default port the button keeps its label from the builder definition;
            // otherwise it shows the number, e.g. "5901".
            if (connection.VNC.Port != DEFAULT_PORT)
            {
                btnPort.Label = connection.VNC.Port.ToString();
            }
            port = connection.VNC.Port;
            txtUsername.Text = connection.VNC.MsUser;
            txtPassword.Text = connection.VNC.MsPassword;
            chkScaled.Active = connection.VNC.Scaled;
            chkViewOnly.Active = connection.VNC.ViewOnly;
            chkDisableClipboard.Active = connection.VNC.DisableClipboard;
            chkRequestSharedSession.Active = connection.VNC.RequestSharedSession;
            chkEmulateThreeButton.Active = connection.VNC.EmulateThreeButton;
            chkSwapMouseButtons.Active = connection.VNC.SwapMouseButtons;
            sbCustomCompressionLevel.Value = connection.VNC.CustomCompressionLevel;
            sbJPEGCompressionLevel.Value = connection.VNC.JPEGCompressionLevel;

            // Each radio button is set from one comparison against the stored request type.
            rbShareTheDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.ATTACH;
            rbConnectToVirtualDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.CREATE;
            rbAskOtherLoginToShareDisplay.Active = connection.VNC.ARDSessionSelectRequestType == ARDSessionSelectRequestType.ASK;
        }

        private void PortGenerator(object sender, EventArgs args)
        {
            // The current port is passed in a one-element array. A result of -1 keeps the old
            // value: with port 5900 and a result of -1, port stays 5900 and the button shows the
            // localized default label.
            int res = UIService.GeneratePort(new[] { port }, null);
            port = res == -1 ? port : res;
            // The default label is looked up by the button's widget name. Any other port is shown
            // as its number.
            btnPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name,  LocalizationManager.UICulture)  : port.ToString();
        }

        private void OnScreenChoiceChange(object sender, EventArgs args)
        {
            if (cbScreen.GetActiveIter(out TreeIter iter))
            {
                var showLabel = (VNCSelectDisplayMode)cbScreen.Model.GetValue(iter, 1) == VNCSelectDisplayMode.Display; //Specific display
                lblDisplayNo.Visible = showLabel;
                sbDisplayNo.Visible = showLabel;
            }
        }

        private void SelectPort(object sender, EventArgs args)
        {
            // The dialog is given both the default and the current port. The default label is
            // fetched before it runs so both response branches can use it.
            PortSelectionWindow portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            string defaultPort = LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture);
            switch (portSelectionWindow.Run())
            {
                // Apply takes the port entered in the dialog. It is labelled as the default if it
                // happens to equal 5900.
                case (int)ResponseType.Apply:
                    port = portSelectionWindow.Port;
                    btnPort.Label = port == DEFAULT_PORT ? defaultPort : port.ToString();
                    break;
                // Accept resets to the dialog's default port and always shows the default label.
                case (int)ResponseType.Accept:
                    port = portSelectionWindow.DefaultPort;
                    btnPort.Label = defaultPort;
                    break;
                // Any other response, such as closing the dialog, leaves `port` and the label
                // unchanged.
                default:
                    break;
            }
            // Destroyed after every response, so each click builds a new dialog.
            portSelectionWindow.Destroy();
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            // A null or empty result from the generator keeps the existing password.
            string generatedPassword = UIManager.ShowPasswordGenerator(true, null);
            txtPassword.Text = !string.IsNullOrEmpty(generatedPassword) ? generatedPassword : txtPassword.Text;
        }

        private void OnHostChanged(object sender, EventArgs args)
        {
            // Publishes the new host text under the option name "Host" on every change to the host
            // entry.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }
    }
}
