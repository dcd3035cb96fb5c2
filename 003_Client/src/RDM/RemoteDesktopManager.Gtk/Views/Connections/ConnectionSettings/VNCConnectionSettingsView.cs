/*
 * Edits the VNC settings of one Connection on a Gtk notebook page. LoadSettings fills the combo
 * boxes and fields from connection.VNC. Save copies them back, clearing any credential entry that
 * is disabled first. The port is kept in a field separate from the widgets. The port dialog and
 * generator update that field and the button label, and Save writes the field. OptionChanged
 * reacts to the credential source chosen elsewhere by enabling or disabling the credential
 * widgets, and host edits are broadcast through OptionChangeManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
	[EditorForTypeDescriptor(typeof(VNCConnectionTypeDescriptor))]
	public partial class VNCConnectionSettingsView : Notebook, ISettingPage, IOptionChangeAware
	{
		#region Constants

		/// <summary>
		/// The standard VNC port; while the port equals it, the port button shows its translated
		/// name instead of a number.
		/// </summary>
		private const Int32 DEFAULT_PORT = 5900;

		#endregion Constants

		#region Widgets

		[Builder.Object] private readonly Button btnPort;
		[Builder.Object] private readonly Entry txtHost;
		[Builder.Object] private readonly Entry txtVNCPassword;
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtDomain;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Entry txtProxy;
		[Builder.Object] private readonly CheckButton chkScaled;
		[Builder.Object] private readonly CheckButton chkViewOnly;
		[Builder.Object] private readonly CheckButton chkDisableClipboard;
		[Builder.Object] private readonly CheckButton chkEmulateThreeButton;
		[Builder.Object] private readonly CheckButton chkSwapMouseButtons;
		[Builder.Object] private readonly CheckButton chkTrackMouseMovement;
		[Builder.Object] private readonly ComboBox cbPreferredEncoding;
		[Builder.Object] private readonly ComboBox cbColorDepth;
		[Builder.Object] private readonly ComboBox cbMouseCursor;
		[Builder.Object] private readonly ComboBox cbRenderingEngine;
		[Builder.Object] private readonly ComboBox cbAlt;
		[Builder.Object] private readonly ComboBox cbControl;
		[Builder.Object] private readonly ComboBox cbShift;
		[Builder.Object] private readonly ComboBox cbWindows;
		[Builder.Object] private readonly ComboBox cbCommand;
		[Builder.Object] private readonly Image imgShowPasswordVNC;
		[Builder.Object] private readonly Image imgShowPassword;
		[Builder.Object] private readonly Image imgBtnPasswordGenVNC;
		[Builder.Object] private readonly Image imgBtnPasswordGen;
		[Builder.Object] private readonly Image imgFindPort;
		[Builder.Object] private readonly SpinButton sbCustomCompressionLevel;
		[Builder.Object] private readonly SpinButton sbJPEGCompressionLevel;
		[Builder.Object] private readonly SizeGroup grpCredentialConnectionID;

		#endregion Widgets

		/// <summary>
		/// Holds the key symbols offered in the Alt, Control, Shift and Windows combo boxes.
		/// </summary>
		private readonly VNCKeySymbol[] availableVNCKeys;
		private readonly Connection conn;
		/// <summary>
		/// Holds the port being edited. The button label shows it only when it differs from
		/// DEFAULT_PORT, so the value is kept here rather than read back from the label.
		/// </summary>
		private Int32 port;

		#region Constructors

		public VNCConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.VNCConnectionSettingsView"))
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Only the "CredentialConnectionID" option carrying a CredentialSourceMode is handled; any
		/// other name or value type is ignored.
		/// </summary>
		public void OptionChanged(String optionName, Object option)
		{
			switch (optionName)
			{
				case "CredentialConnectionID" when option is CredentialSourceMode mode:
					foreach (var widget in grpCredentialConnectionID.Widgets)
					{
						// Widgets in the credential size group are enabled only for the
						// ConnectionID mode and disabled for every other mode.
						widget.Sensitive = mode == CredentialSourceMode.ConnectionID;
					}

					break;
			}
		}

		public bool Save()
		{
			// Disabled credential entries are emptied before being copied, so a credential source
			// that disables them stores empty strings instead of stale values.
			this.txtDomain.Text = txtDomain.Sensitive ? txtDomain.Text : String.Empty;
			this.txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : String.Empty;
			this.txtPassword.Text = txtPassword.Sensitive ? txtPassword.Text : String.Empty;
			this.txtVNCPassword.Text = txtVNCPassword.Sensitive ? txtVNCPassword.Text : String.Empty;

			this.conn.VNC.Host = this.txtHost.Text;
			// Uses the port field, not the button label, which shows a name instead of a number
			// for the default port.
			this.conn.VNC.Port = this.port;
			this.conn.VNC.Password = this.txtVNCPassword.Text;
			this.conn.VNC.MsUser = this.txtUsername.Text;
			this.conn.VNC.MsDomain = this.txtDomain.Text;
			this.conn.VNC.MsPassword = this.txtPassword.Text;

			this.conn.VNC.Scaled = this.chkScaled.Active;
			this.conn.VNC.ViewOnly = this.chkViewOnly.Active;
			this.conn.VNC.DisableClipboard = this.chkDisableClipboard.Active;
			this.conn.VNC.EmulateThreeButton = this.chkEmulateThreeButton.Active;
			this.conn.VNC.SwapMouseButtons = this.chkSwapMouseButtons.Active;
			this.conn.VNC.TrackMouseMovement = this.chkTrackMouseMovement.Active;
			this.conn.VNC.CustomCompressionLevel = this.sbCustomCompressionLevel.ValueAsInt;
			this.conn.VNC.JPEGCompressionLevel = this.sbJPEGCompressionLevel.ValueAsInt;
			this.conn.VNC.ProxyHost = this.txtProxy.Text;


			// Each combo box is read only when it has a selected row, and column 1 holds the enum
			// value; with no selection the stored property is left unchanged.
			if (this.cbColorDepth.GetActiveIter(out var iter))
			{
				this.conn.VNC.ScreenColorDepth = (VNCColorDepth) this.cbColorDepth.Model.GetValue(iter, 1);
			}

			if (this.cbMouseCursor.GetActiveIter(out iter))
			{
				this.conn.VNC.MouseCursorMode = (VNCCursorMode) this.cbMouseCursor.Model.GetValue(iter, 1);
			}

			if (this.cbPreferredEncoding.GetActiveIter(out iter))
			{
				this.conn.VNC.PreferredEncoding = (VNCEncoding) this.cbPreferredEncoding.Model.GetValue(iter, 1);
			}

			if (this.cbAlt.GetActiveIter(out iter))
			{
				var value = (VNCKeySymbol?) this.cbAlt.Model.GetValue(iter, 1);
				this.conn.VNC.AltKeySymbol = (VNCKeySymbol) value;
			}

			if (this.cbControl.GetActiveIter(out iter))
			{
				this.conn.VNC.CtrlKeySymbol = (VNCKeySymbol) this.cbControl.Model.GetValue(iter, 1);
			}

			if (this.cbShift.GetActiveIter(out iter))
			{
				this.conn.VNC.ShiftKeySymbol = (VNCKeySymbol) this.cbShift.Model.GetValue(iter, 1);
			}

			if (this.cbWindows.GetActiveIter(out iter))
			{
				this.conn.VNC.WindowskeySymbol = (VNCKeySymbol) this.cbWindows.Model.GetValue(iter, 1);
			}

			return true;
		}

		private void BrowseHosts(object sender, EventArgs args)
		{
			var selectedHost = UIService.SelectHost();
			// An empty or null selection keeps the current host.
			if (!string.IsNullOrEmpty(selectedHost))
			{
				this.txtHost.Text = selectedHost;
			}
		}

		private void LoadSettings(Connection connection)
		{
			this.cbColorDepth.PopulateLocalized<VNCColorDepth>(value => value == connection.VNC.ScreenColorDepth);
			this.cbMouseCursor.PopulateLocalized<VNCCursorMode>(value => value == connection.VNC.MouseCursorMode);
			this.cbPreferredEncoding.PopulateLocalized<VNCEncoding>(value => value == connection.VNC.PreferredEncoding);

			// The four modifier combos share one list of key symbols, and each predicate selects
			// the entry that matches its stored symbol.
			this.cbAlt.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.AltKeySymbol);
			this.cbControl.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.CtrlKeySymbol);
			this.cbShift.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.ShiftKeySymbol);
			this.cbWindows.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.WindowskeySymbol);

			txtHost.Text = connection.VNC.Host;
			// For the default port the label is not changed, so it keeps its translated name; for
			// example, 5901 shows "5901".
			if (connection.VNC.Port != DEFAULT_PORT)
			{
				btnPort.Label = connection.VNC.Port.ToString();
			}

			port = connection.VNC.Port;
			txtVNCPassword.Text = connection.VNC.Password;
			txtUsername.Text = connection.VNC.MsUser;
			txtDomain.Text = connection.VNC.MsDomain;
			txtPassword.Text = connection.VNC.MsPassword;
			chkScaled.Active = connection.VNC.Scaled;
			chkViewOnly.Active = connection.VNC.ViewOnly;
			chkDisableClipboard.Active = connection.VNC.DisableClipboard;
			chkEmulateThreeButton.Active = connection.VNC.EmulateThreeButton;
			chkSwapMouseButtons.Active = connection.VNC.SwapMouseButtons;
			chkTrackMouseMovement.Active = connection.VNC.TrackMouseMovement;
			sbCustomCompressionLevel.Value = connection.VNC.CustomCompressionLevel;
			sbJPEGCompressionLevel.Value = connection.VNC.JPEGCompressionLevel;
			txtProxy.Text = connection.VNC.ProxyHost;
		}

		private void PortGenerator(object sender, EventArgs args)
		{
			// The current port is passed in an array. A result of -1 means no port was produced,
			// so the current port is kept.
			var generated = UIService.GeneratePort(new[] { port }, null);
			port = generated == -1 ? port : generated;
			// For example, a generated 5900 shows the translated button name, while 5905 shows
			// "5905".
			btnPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) : port.ToString();
		}

		private void SelectPort(object sender, EventArgs args)
		{
			var window = new PortSelectionWindow(DEFAULT_PORT, port);
			var buttonName = LocalizationManager.Source.GetTranslationWithNull(this.btnPort.Name, LocalizationManager.UICulture);
			var response = window.Run();
			// Apply takes the port chosen in the dialog, and Accept resets to the dialog's default
			// port. Any other response leaves the port and label as they were.
			switch (response)
			{
				case (Int32) ResponseType.Apply:
					port = window.Port;
					btnPort.Label = port == DEFAULT_PORT ? buttonName : port.ToString();
					break;

				case (Int32) ResponseType.Accept:
					port = window.DefaultPort;
					btnPort.Label = buttonName;
					break;
			}

			// The dialog is destroyed whatever the response was.
			window.Destroy();
		}

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator(true);
			this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
		}

		private void ShowPasswordGeneratorVNC(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator(true);
			this.txtVNCPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtVNCPassword.Text;
		}

		private void OnHostChanged(object sender, EventArgs args)
		{
			// Broadcasts the new host text under the name "Host" so that other pages implementing
			// IOptionChangeAware can react.
			OptionChangeManager.SignalChanges(this, "Host", this.txtHost.Text);
		}
		private void TogglePasswordVisibility(object sender, EventArgs args)
		{
			// Hides the text if it is visible and shows it if it is hidden. The icon shows the
			// view image while the text is hidden and the lock image while it is visible.
			if (this.txtPassword.Visibility)
			{
				this.imgShowPassword.Pixbuf = ImageResources.RibbonViewSmall;
				this.txtPassword.Visibility = false;
			}
			else
			{
				this.imgShowPassword.Pixbuf = ImageResources.RibbonLockSmall;
				this.txtPassword.Visibility = true;
			}
		}

		private void ToggleVNCPasswordVisibility(object sender, EventArgs args)
		{
			// Works like TogglePasswordVisibility, but for the VNC password entry and its own
			// icon.
			if (this.txtVNCPassword.Visibility)
			{
				this.imgShowPasswordVNC.Pixbuf = ImageResources.RibbonViewSmall;
				this.txtVNCPassword.Visibility = false;
			}
			else
			{
				this.imgShowPasswordVNC.Pixbuf = ImageResources.RibbonLockSmall;
				this.txtVNCPassword.Visibility = true;
			}
		}

		#endregion  Methods
	}
}
