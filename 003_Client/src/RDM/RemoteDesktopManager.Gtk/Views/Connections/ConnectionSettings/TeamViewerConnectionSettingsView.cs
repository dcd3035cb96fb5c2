/*
 * Edits the TeamViewer settings of one Connection on a Gtk notebook page whose widgets come from a
 * builder resource. The constructor binds the widgets, translates the page, wires the
 * password-strength and reveal helpers, then copies the stored values into the widgets. Save
 * copies the widget values back onto connection.TeamViewer and always reports success. The signal
 * handlers only change the password entry's text or its enabled state, so the connection changes
 * only when Save is called.
 */
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using System;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
	[EditorForTypeDescriptor(typeof(TeamViewerConnectionTypeDescriptor))]
	public class TeamViewerConnectionSettingsView : Notebook, ISettingPage
	{

		#region Widgets

		/// <summary>
		/// Filled in by builder.Autoconnect, so it stays null until the private constructor has run
		/// that call.
		/// </summary>
		[Builder.Object] private readonly Entry txtId;
		[Builder.Object] private readonly Entry txtPassword;
		[Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
		[Builder.Object] private readonly ComboBox cbConnectionType;
		[Builder.Object] private readonly SpinButton sbWaitTime;
		[Builder.Object] private readonly Button butShowPassword;
		[Builder.Object] private readonly Button butPasswordGen;

		#endregion Widgets

		private readonly Connection connection;

		#region Constructors

		public TeamViewerConnectionSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.TeamViewerConnectionSettingsView"))
		{
		}

		/// <summary>
		/// Builds the page on the builder's "MainWidget" object, so a resource without that object
		/// cannot produce this view.
		/// </summary>
		private TeamViewerConnectionSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			// Must run before any widget field is read, because LoadSettings and the helpers below
			// use the fields it assigns.
			builder.Autoconnect(this);
			this.Translate();

			this.connection = connection;

			// The strength indicator is linked to txtPassword and is not kept in a field.
			new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, txtPassword);

			var revealButton = new PasswordVisibilityButton(builder.GetObject("butShowPassword").Handle, txtPassword)
			{
				Connection = this.connection
			};

			// Runs last, after the widgets and helpers exist, so the stored values land in widgets
			// that are already wired.
			LoadSettings(connection);
		}

		#endregion Constructors

		#region Methods

		public bool Save()
		{
			connection.TeamViewer.ID = txtId.Text;
			connection.TeamViewer.PromptForPassword = chkAlwaysAskPassword.Active;
			// When the password is always asked for, an empty password is stored, so no password
			// typed earlier is kept with the connection.
			if (chkAlwaysAskPassword.Active)
			{
				connection.TeamViewer.Password = String.Empty;
			}
			else
			{
				connection.TeamViewer.Password = txtPassword.Text;
			}

			// With no selected row, ConnectionType keeps its previous value; column 1 of the model
			// holds the enum value.
			if (cbConnectionType.GetActiveIter(out var iter))
			{
				connection.TeamViewer.ConnectionType = (TeamViewerConnectionType)cbConnectionType.Model.GetValue(iter, 1);
			}

			connection.TeamViewer.WaitTime = sbWaitTime.ValueAsInt;
			return true;
		}

		private void LoadSettings(Connection connection)
		{
			// The predicate compares each enum value with the stored ConnectionType to decide
			// which entry is selected.
			cbConnectionType.PopulateLocalized<TeamViewerConnectionType>(value => value == connection.TeamViewer.ConnectionType);
			sbWaitTime.Value = connection.TeamViewer.WaitTime;
			txtId.Text = this.connection.TeamViewer.ID;
			txtPassword.Text = this.connection.TeamViewer.Password;
			chkAlwaysAskPassword.Active = connection.TeamViewer.PromptForPassword;
		}

		private void ShowPasswordGenerator(object sender, EventArgs args)
		{
			var password = UIManager.ShowPasswordGenerator(true);
			// An empty or null result from the generator leaves the current password text
			// unchanged.
			this.txtPassword.Text = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Text;
		}

		private void OnAlwaysAskPassword(object sender, EventArgs args)
		{
			// When the check box is active, the password entry and its reveal and generator
			// buttons are disabled together; when it is cleared, all three are enabled again.
			this.txtPassword.Sensitive = this.butShowPassword.Sensitive = this.butPasswordGen.Sensitive =  !chkAlwaysAskPassword.Active;
		}

		#endregion Methods
	}
}
