/*
 * Edits the remote desktop gateway credentials of a connection on a clone, so the caller's
 * connection stays unchanged until it reads the Connection property after an Apply response. The
 * password can come from a linked credential entry, be kept in the connection itself, or be left
 * to the local computer. LoadSettings picks the matching radio button from the stored values, and
 * Save writes the chosen mode back. The storePassword field tracks the current mode through the
 * three StorePassword properties.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Client.Windows
{
	public class GatewayCredentialsWindow : BaseModalDialog
	{
		/// <summary>
		/// Source of the gateway password: stored in the connection, left to the local machine, or
		/// taken from a linked credential entry.
		/// </summary>
		private enum StorePassword
		{
			Database,
			LocalMachine,
			Credential
		}

		#region Gtk
		#pragma warning disable 649

		[Builder.Object] private Button btnClear;
		[Builder.Object] private Button btnSave;
		[Builder.Object] private ComboBox cbRepository;
		[Builder.Object] private Entry txtUserName;
		[Builder.Object] private Entry txtDomain;
		[Builder.Object] private Entry txtDatabase;
		[Builder.Object] private Entry txtLocalComputer;
		[Builder.Object] private RadioButton rbRepository;
		[Builder.Object] private RadioButton rbDatabase;
		[Builder.Object] private RadioButton rbLocalComputer;

		#pragma warning restore 649
		#endregion

		/// <summary>
		/// Gateway host name captured at load; SavePassword does nothing while it is empty.
		/// </summary>
		private readonly string credentialTarget;
		private bool canClearPassword;
		private bool canSavePassword;
		private StorePassword storePassword;

		public GatewayCredentialsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.GatewayCredentialsWindow"))
		{
		}
        /// <summary>
        /// Choices for the credential combo: a prompt entry with an empty Guid comes first,
        /// followed by every credential and credential data entry.
        /// </summary>
        private readonly List<Connection> availableCredentials = new List<Connection>();
		GatewayCredentialsWindow(Connection connection, Builder builder) : base(builder.GetObject("GatewayCredentialsWindow").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			Connection = connection.Clone(true, true);
			credentialTarget = Connection.RDP.GatewayHostname;
			canClearPassword = false;
			canSavePassword = false;

			LoadSettings();
		}

		public Connection Connection { get; }

		/// <summary>
		/// Switching into Credential mode with true clears the stored password. Setting it again
		/// while already in that mode changes nothing, and false switches the mode without
		/// clearing.
		/// </summary>
		private bool StorePasswordCredential
		{
			get => storePassword == StorePassword.Credential;
			set
			{
				if (storePassword == StorePassword.Credential)
					return;

				storePassword = StorePassword.Credential;

				if (value)
					Connection.RDP.GatewayPassword = string.Empty;
			}
		}

		/// <summary>
		/// Switching into LocalMachine mode with true clears both the stored password and the
		/// linked credential ID.
		/// </summary>
		private bool StorePasswordLocalMachine
		{
			get => storePassword == StorePassword.LocalMachine;
			set
			{
				if (storePassword != StorePassword.LocalMachine)
				{
					storePassword = StorePassword.LocalMachine;

					if (value)
					{
						Connection.RDP.GatewayPassword = string.Empty;
						Connection.RDP.GatewayCredentialConnectionID = string.Empty;
					}
				}
			}
		}

		private bool StorePasswordDatabase
		{
			get => storePassword == StorePassword.Database;
			set
			{
				if (storePassword != StorePassword.Database)
					storePassword = StorePassword.Database;
			}
		}

		/// <summary>
		/// Fills the combo, then chooses the mode from the stored values: a linked credential ID
		/// comes first, then an empty password means local computer, and otherwise the password
		/// stays in the connection. A linked ID missing from the list shows a message and falls
		/// back to local computer.
		/// </summary>
		private void LoadSettings()
		{
			var prompt = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
			prompt.ID = Guid.Empty;
			prompt.Name = "--- " + LocalizationManager.Source.GetTranslationWithNull("lblPromptOnConnection", LocalizationManager.UICulture) + " ---";
			availableCredentials.Add(prompt);

			foreach (var credential in ConnectionManager.CredentialsAndCredentialDataEntries)
			{
				availableCredentials.Add(credential);
			}

			Populate(cbRepository, availableCredentials.ToArray(), value => string.Equals(value.ID.ToString(), Connection.RDP.GatewayCredentialConnectionID, StringComparison.OrdinalIgnoreCase), value => value == prompt);

			if (!string.IsNullOrEmpty(Connection.RDP.GatewayCredentialConnectionID))
			{
				// A probe instance carrying the stored ID is looked up with Contains, so the match
				// relies on how Connection defines equality; new Guid throws when the stored ID is
				// not a valid Guid.
				var id = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
				id.ID = new Guid(Connection.RDP.GatewayCredentialConnectionID);

				if (availableCredentials.Contains(id))
				{
					rbRepository.Active = true;
					StorePasswordCredential = true;
				}
				else
				{
					UIService.ShowValidationMessage(MsgResources.UnableToFindTheCredentialsSessionForTheGatewayThisSettingWillBeLost);
					rbLocalComputer.Active = true;
					StorePasswordLocalMachine = true;
				}
			}
			else if (string.IsNullOrEmpty(Connection.RDP.GatewayPassword))
			{
				rbLocalComputer.Active = true;
				StorePasswordLocalMachine = true;
			}
			else
			{
				rbDatabase.Active = true;
				StorePasswordDatabase = true;
			}

			txtDatabase.Sensitive = rbDatabase.Active;
			txtUserName.Text = Connection.RDP.GatewayUserName;
			txtDomain.Text = Connection.RDP.GatewayDomain;
			txtDatabase.Text = Connection.RDP.GatewayPassword;
		}

		/// <summary>
		/// Both predicates activate their row. When rows are appended in list order, a matching
		/// stored credential after the prompt replaces the prompt as the active entry; with no
		/// match the prompt stays active.
		/// </summary>
		private void Populate<T>(ComboBox comboBox, T[] list, Predicate<T> isDefault, Predicate<T> isPrompt)
		{
			var store = comboBox.Model as ListStore;

			EnumHelper.EachLocalizedValuesFromList(list, (T value, string text) =>
			{
				var iter = store?.AppendValues(text, value) ?? TreeIter.Zero;

				if (isPrompt.Invoke(value))
				{
					comboBox.SetActiveIter(iter);
				}

				if (isDefault.Invoke(value))
				{
					comboBox.SetActiveIter(iter);
				}
			});
		}

		#region Events

		public void Cancel(object sender, EventArgs args)
		{
			Respond(ResponseType.Cancel);
			Hide();
		}

		private void ClearPassword(object sender, EventArgs args)
		{

		}

		public void Save(object sender, EventArgs args)
		{
			Connection.RDP.GatewayDomain = txtDomain.Text;
			Connection.RDP.GatewayUserName = txtUserName.Text;
			// The password is kept only in Database mode and is emptied for the other two modes.
			Connection.RDP.GatewayPassword = rbDatabase.Active ? txtDatabase.Text : string.Empty;

			// Choosing the prompt entry, whose ID is Guid.Empty, stores an empty linked ID. The
			// dialog then answers with Apply rather than Ok.
			if (rbRepository.Active && cbRepository.GetActiveIter(out TreeIter iter) && cbRepository.Model.GetValue(iter, 1) is Connection credential)
				Connection.RDP.GatewayCredentialConnectionID = credential.ID == Guid.Empty ? string.Empty : credential.ID.ToString();

			Respond(ResponseType.Apply);
			Hide();
		}

		private void RadioGroupChanged(object sender, EventArgs args)
		{
			// The password entry is editable only in Database mode, and the clear and save buttons
			// are enabled only in local computer mode.
			txtDatabase.Sensitive = rbDatabase.Active;

			btnClear.Sensitive = rbLocalComputer.Active;
			btnSave.Sensitive = rbLocalComputer.Active;
		}

		private void SavePassword(object sender, EventArgs args)
		{
			// Nothing is stored when there is no gateway host or when the data source settings
			// disable local passwords.
			if (string.IsNullOrEmpty(credentialTarget))
				return;

			if (ConnectionManager.DataSourceSettings.DisableLocalPassword)
				return;

			SetPassword(Connection.RDP.GatewayUserName, credentialTarget);
		}
		#endregion

		private void SetPassword(string userName, string targetName)
		{

		}
	}
}
