/*
 * Edits the Wayk settings of one Connection on a Gtk notebook page built from a builder resource.
 * The constructor binds the widgets, adds a password reveal button and loads the stored values.
 * Save writes the host, port and credentials, then reads the three combo boxes. It returns false
 * as soon as one has no selection, and it derives the den usage and address from the chosen den
 * source. The port is kept in a field that the port dialog and the generator update, and changing
 * the authentication type enables or disables the username and password widgets.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;

namespace Client.Views.Connections.ConnectionSettings
{
	[EditorForTypeDescriptor(typeof(WaykConnectionTypeDescriptor))]
	public partial class WaykConnectionSettingsView : Notebook, ISettingPage
	{

		#region Widgets

		[Builder.Object] private readonly Entry txtHost;
		[Builder.Object] private readonly Button butPort;
		[Builder.Object] private readonly ComboBox cbWaykDenSource;
		[Builder.Object] private readonly ListStore waykDenSourceStore;
		[Builder.Object] private readonly ComboBox cbAuthType;
		[Builder.Object] private readonly ListStore authTypeStore;
		[Builder.Object] private readonly Entry txtUsername;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly Entry txtFriendlyName;
		[Builder.Object] private readonly ComboBox cbQualityMode;
		[Builder.Object] private readonly ListStore qualityModeStore;
		[Builder.Object] private readonly SizeGroup sgPassword;

		#endregion Widgets

		#region Constants

		/// <summary>
		/// A port of 0 counts as the default, and the port button then shows its translated name
		/// instead of "0".
		/// </summary>
		private const Int32 DEFAULT_PORT = 0;

		#endregion Constants

		private readonly Connection connection;

		private Int32 port;

		#region Properties

		/// <summary>
		/// Reads column 1 of the selected authentication row, or falls back to Password when no row
		/// is selected.
		/// </summary>
		private WaykAuthType CurrentPreferredAuthType
		{
			get
			{
				if (cbAuthType.GetActiveIter(out var iteratorAuthType))
				{
					return (WaykAuthType) this.authTypeStore.GetValue(iteratorAuthType, 1);
				}
				return WaykAuthType.Password;
			}
		}
		#endregion Properties

		#region Constructors

		public WaykConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WaykConnectionSettingsView"))
		{
		}

		private WaykConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			this.Translate();
			this.connection = connection;

			var revealButton = new PasswordVisibilityButton(builder.GetObject("butRevealPassword").Handle, txtPassword)
			{
				Connection = this.connection
			};

			LoadSettings(connection);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Host, port and credentials are written before any combo is checked, so a false return
		/// still leaves those four values changed on the connection.
		/// </summary>
		public bool Save()
		{
			connection.Wayk.Host = txtHost.Text;
			connection.Wayk.Port = port;
			connection.Wayk.Username = txtUsername.Text;
			connection.Wayk.Password = txtPassword.Text;
			if(!cbWaykDenSource.GetActiveIter(out var iteratorWayk))
			{
				return false;
			}
			connection.Wayk.WaykDenSource = (WaykDenSource)this.waykDenSourceStore.GetValue(iteratorWayk, 1);

			if (!cbAuthType.GetActiveIter(out var iteratorAuthType))
			{
				return false;
			}
			connection.Wayk.PreferredAuthType = (WaykAuthType)this.authTypeStore.GetValue(iteratorAuthType, 1);
			if (!cbQualityMode.GetActiveIter(out var itetatorQualityMode))
			{
				return false;
			}
			connection.Wayk.QualityMode = (WaykQualityMode)this.qualityModeStore.GetValue(itetatorQualityMode, 1);


			// The RemoteDesktopManager and public-den sources both use the fixed public den
			// address. SpecificWaykDen turns the den on but leaves DenAddress as it is, and any
			// other source leaves UseWaykDen unchanged.
			if (connection.Wayk.WaykDenSource == WaykDenSource.RemoteDesktopManager || connection.Wayk.WaykDenSource == WaykDenSource.WaykPublicDen)
			{
				this.connection.Wayk.UseWaykDen = true;
				this.connection.Wayk.DenAddress = "wss://den.wayk.net";
			}
			else if(connection.Wayk.WaykDenSource == WaykDenSource.SpecificWaykDen)
			{
				this.connection.Wayk.UseWaykDen = true;
			}

			return true;
		}

		private void OnSelectPort(object sender, EventArgs args)
		{
			var window = new PortSelectionWindow(DEFAULT_PORT, port);
			var buttonName = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);
			var response = window.Run();
			// Apply takes the port from the dialog, and Accept resets it to the dialog's default.
			// Any other response leaves the port and label unchanged, and the dialog is destroyed
			// in every case.
			switch (response)
			{
				case (Int32) ResponseType.Apply:
					port = window.Port;
					butPort.Label = port == DEFAULT_PORT ? buttonName : port.ToString();
					break;

				case (Int32) ResponseType.Accept:
					port = window.DefaultPort;
					butPort.Label = buttonName;
					break;
			}

			window.Destroy();
		}

		private void OnPortGenerator(object sender, EventArgs args)
		{
			// A result of -1 keeps the current port, and a resulting port of 0 shows the
			// translated button name.
			var generated = UIManager.GeneratePort(port);
			port = generated == -1 ? port : generated;
			butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
		}

		private void OnPreferredAuthTypeChange(object sender, EventArgs args)
		{
			// The username can be edited only for Guest. The widgets in the password size group
			// are disabled only for HashPassword.
			txtUsername.Sensitive = CurrentPreferredAuthType == WaykAuthType.Guest;

			sgPassword.Widgets.ForEach(widget => widget.Sensitive = !(CurrentPreferredAuthType == WaykAuthType.HashPassword));
		}

		private void OnPasswordGenerator(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator(true);
			// An empty or null result from the generator keeps the current password.
			this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
		}

		private void OnHostChanged(object sender, EventArgs args)
		{
			// Broadcasts the new host text under the name "Host" so that other pages implementing
			// IOptionChangeAware can react.
			Daldevel.RemoteDesktopManager.Managers.OptionChangeManager.SignalChanges(this, "Host", this.txtHost.Text);
		}


		#endregion Methods
	}
}
