/*
 * Edits the safe-deposit details of a data-entry connection. The constructor copies five DataEntry
 * values into the layout's widgets, and Save copies them back unchanged and always returns true.
 * The address uses a multi-line TextView, so it is read and written through its buffer.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntrySafeDepositConnectionTypeDescriptor))]
	public class SafetyDepositDataEntrySettingsView : Grid, ISettingPage
	{
		private readonly Connection connection;

		#region Glade Widgets

		[Builder.Object] private readonly Entry txtInstitution;
		[Builder.Object] private readonly TextView txtVwAddress;
		[Builder.Object] private readonly Entry txtCustomerServiceNumber;
		[Builder.Object] private readonly Entry txtBoxNumber;
		[Builder.Object] private readonly Entry txtPasscode;

		#endregion

		#region Constructors

		public SafetyDepositDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.SafetyDepositDataEntrySettingsView"))
		{
		}

		/// <summary>
		/// Autoconnect fills the widget fields, so it must run before they are read below.
		/// </summary>
		private SafetyDepositDataEntrySettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.connection = connection;

			txtInstitution.Text = connection.DataEntry.SafeDepositInstitution;
			txtVwAddress.Buffer.Text = connection.DataEntry.SafeDepositAddress;
			txtCustomerServiceNumber.Text = connection.DataEntry.SafeDepositCustomerServiceNumber;
			txtBoxNumber.Text = connection.DataEntry.SafeDepositBoxNumber;
			txtPasscode.Text = connection.DataEntry.SafeDepositPasscode;

			// A single visibility button governs both the box number and the passcode entries. The
			// connection is assigned after the button is created.
			PasswordVisibilityButton pwdBtn = new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle, txtBoxNumber, txtPasscode);
			pwdBtn.Connection = this.connection;
		}

		#endregion

		public bool Save()
		{
			connection.DataEntry.SafeDepositInstitution = txtInstitution.Text;
			connection.DataEntry.SafeDepositAddress = txtVwAddress.Buffer.Text;
			connection.DataEntry.SafeDepositCustomerServiceNumber = txtCustomerServiceNumber.Text;
			connection.DataEntry.SafeDepositBoxNumber = txtBoxNumber.Text;
			connection.DataEntry.SafeDepositPasscode = txtPasscode.Text;

			return true;
		}
	}
}
