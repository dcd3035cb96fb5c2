/*
 * Builds the General settings page of a connection editor from a Gtk builder layout and copies the
 * edits back into the Connection. The constructor reads name, image, folder, jump host, display
 * options and credential source from the Connection into the widgets. Event handlers then keep
 * dependent controls in step. Credential modes are kept as fixed ID strings in
 * Connection.CredentialConnectionID, except for repository entries, which are kept as the entry's
 * own ID. GetCredentialSource turns a stored ID back into a mode when the page loads, and Save
 * turns the chosen mode back into IDs. Save clears every credential field first, so only the
 * fields of the chosen mode survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using PrivateConnectionService = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
	public partial class ConnectionGeneralSettingsView : Grid, ISettingPage, IOptionChangeAware
	{
		private const int COLUMN_CREDENTIAL_VALUE = 1;
		private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;
		private const int COLUMN_DISPALY_MODE_VALUE = 1;
		private const int COLUMN_DISPLAY_MONITOR_VALUE = 1;

		#region Gtk builder

#pragma warning disable CS0649
		/// <summary>
		/// These fields are filled by builder.Autoconnect in the private constructor, so they stay
		/// null until that call has run.
		/// </summary>
		[Builder.Object] private readonly Button butClearCredentialDynamicValue;
		[Builder.Object] private readonly Label butCredentialDynamicValue;
		[Builder.Object] private readonly Button butCredentialSettings;
		[Builder.Object] private readonly Button btnJump;
		[Builder.Object] private readonly ComboBox cbFolderList;
		[Builder.Object] private readonly ComboBox cbCredentials;
		[Builder.Object] private readonly ComboBox cbCredentialSource;
		[Builder.Object] private readonly ComboBox cbDisplayMode;
		[Builder.Object] private readonly ComboBox cbDisplayMonitor;
		[Builder.Object] private readonly Image imgConnectionImage;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Entry txtUserVaultSearch;
#pragma warning restore CS0649

		#endregion

		/// <summary>
		/// Set only by OptionChanged when another page supplies a new image; Save reads it to
		/// decide whether to replace the stored image bytes.
		/// </summary>
		private bool imgChanged;
		
		/// <summary>
		/// Loads the layout named by the resource path and hands it to the private constructor,
		/// which wires the widgets.
		/// </summary>
		public ConnectionGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.ConnectionGeneralSettingsView"), selectedGroup)
		{ }

		private Connection Connection { get; }
		
		/// <summary>
		/// Gives the ID that Save would store for the current mode: empty for Inherit, a fixed ID
		/// for the built-in modes, and the selected entry's ID for the remaining modes. Vault and
		/// RDGateway share one ID.
		/// </summary>
		private string CredentialConnectionID
		{
			get
			{
				switch (GetCurrentCredentialSourceMode())
				{
					case CredentialSourceMode.Inherit:
						return string.Empty;
					case CredentialSourceMode.EmbeddedCredentials:
						return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
					case CredentialSourceMode.UserCredentialPassword:
						return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
					case CredentialSourceMode.Vault:
					case CredentialSourceMode.RDGateway:
						return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
					case CredentialSourceMode.PersonalCredentialRepository:
						return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
					case CredentialSourceMode.SessionCredential:
						return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
					case CredentialSourceMode.EmbeddedUserCredential:
						return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
					case CredentialSourceMode.Pam:
						return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
					// Covers CredentialRepository and PersonalCredentialRepository, but also modes
					// such as Default or None. These read the credentials combo, whose second
					// column holds the Connection, and give null when nothing is selected.
					default:
						TreeIter credentialIter;
						if (!cbCredentials.GetActiveIter(out credentialIter))
							return null;
						var selectedCred = cbCredentials.Model.GetValue(credentialIter, 1) as Connection;
						return (selectedCred == null) ? null : selectedCred.ID.ToString();
				}
			}
		}
		
		/// <summary>
		/// Working copies of the dynamic credential value. They are loaded from the Connection and
		/// changed by the dynamic-parameter and clear handlers. Save writes them back only in the
		/// two repository modes.
		/// </summary>
		private string CredentialDynamicDescription { get; set; }
		
		private string CredentialDynamicValue { get; set; }

		/// <summary>
		/// The personal entry selected in the credentials combo, or an empty string when nothing is
		/// selected. OnCredentialDynamicParameter uses it to look the entry up in
		/// PrivateConnectionManager.
		/// </summary>
		private string PersonalCredentialConnectionID
		{
			get
			{
				TreeIter credentialIter;
				if (!cbCredentials.GetActiveIter(out credentialIter))
					return string.Empty;
				var personalCred = cbCredentials.Model.GetValue(credentialIter, 1) as Connection;
				return personalCred?.ID.ToString() ?? string.Empty;
			}
		}

		/// <summary>
		/// Autoconnect must run first, because every widget field is null until then.
		/// SetControlStates runs last, because it reads the combos that the Fill and Load calls
		/// have populated.
		/// </summary>
		private ConnectionGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			Connection = connection;
			imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
			txtName.Text = connection.Name;
			
			// Copied out so the handlers can edit them without touching the Connection until Save
			// runs.
			CredentialDynamicValue = Connection.CredentialDynamicValue;
			CredentialDynamicDescription = Connection.CredentialDynamicDescription;
			
			LoadGroups(connection, selectedGroup);
			switch (connection.Jump.JumpType)
			{
				case JumpType.Off:
					btnJump.Label = UIResources.lblOff;
					break;
				case JumpType.Inherited:
					btnJump.Label = UIResources.lblInherited;
					break;
				// Any other jump type names a specific connection. If that connection can't be
				// found, the label falls back to the generic session text.
				default:
					Connection jump = ConnectionManager.FindConnection(connection.Jump.ConnectionID);
					btnJump.Label = jump?.NameExpanded ?? UIResources.lblSession;
					break;
			}

			// Long credential paths are cut at the start, so the entry name at the end stays
			// readable within 60 characters.
			if (cbCredentials.Cells[0] is CellRendererText textCell)
			{
				textCell.MaxWidthChars = 60;
				textCell.Ellipsize = Pango.EllipsizeMode.Start;
			}
			
			FillDisplayMode();
			FillDisplayMonitor();
			FillCredentialSource();
			txtUserVaultSearch.Text = Connection.CredentialPrivateVaultSearchString ?? string.Empty;
			
			// Matches OnDisplayModeChanged: in Window mode the monitor choice is disabled.
			if (connection.DisplayMode == ConnectionDisplayMode.Window)
				cbDisplayMonitor.Sensitive = false;

			SetControlStates();
		}

		/// <summary>
		/// Reacts only to the "ConnectionImage" option carrying an IImage; any other option name or
		/// payload type is ignored.
		/// </summary>
		public void OptionChanged(string optionName, object option)
		{
			if (optionName == "ConnectionImage")
			{
				if (option is Core.Graphics.IImage img)
				{
					imgConnectionImage.Pixbuf = img.ToPixbuf();
					imgChanged = true;
				}
			}
		}

		/// <summary>
		/// Returns false and shows an error when the name is empty. It also returns false, without
		/// a message, when either display combo has no active row. In that case Name, Image and
		/// Group have already been written to Connection.
		/// </summary>
		public bool Save()
		{
			if (string.IsNullOrEmpty(txtName.Text))
			{
				UIService.ShowErrorMessage(MsgResources.SessionNameIsRequired);
				return false;
			}

			Connection.Name = txtName.Text;
			if (imgChanged)
			{
				// Clearing ImageName makes the stored PNG bytes take effect instead of a named
				// image.
				Connection.ImageName = string.Empty;
				Connection.Image = imgConnectionImage.Pixbuf.SaveToBuffer("png");
			}

			TreeIter iter;
			if (cbFolderList.GetActiveIter(out iter))
			{
				var group = cbFolderList.Model.GetValue(iter, 0) as string;
				Connection.Group = (group == string.Empty) ? string.Empty : group;
			}
			if (!cbDisplayMode.GetActiveIter(out iter))
				return false;
			Connection.DisplayMode = (ConnectionDisplayMode)cbDisplayMode.Model.GetValue(iter, 1);
			if (!cbDisplayMonitor.GetActiveIter(out iter))
				return false;
			Connection.DisplayMonitor = (DisplayMonitor)cbDisplayMonitor.Model.GetValue(iter, 1);

			// Every credential field is reset before the mode switch. Modes without a case
			// (Inherit, SessionDialog, Default, None, Azure) therefore leave
			// CredentialConnectionID empty, and GetCredentialSource reloads an empty ID as
			// Inherit.
			Connection.CredentialConnectionID = string.Empty;
			Connection.CredentialConnectionSavedPath = string.Empty;
			Connection.CredentialConnectionGroup = string.Empty;
			Connection.PersonalConnectionID = string.Empty;
			Connection.CredentialDynamicValue = string.Empty;
			Connection.CredentialDynamicDescription = string.Empty;
			Connection.CredentialPrivateVaultSearchString = string.Empty;
			Connection.CredentialInheritedMode = CredentialInheritedMode.Inherit;
			Connection.PamCredentialID = string.Empty;
			Connection.PamCredentialName = string.Empty;
			switch (GetCurrentCredentialSourceMode())
			{
				case CredentialSourceMode.EmbeddedCredentials:
					Connection.CredentialConnectionID = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
					break;
				case CredentialSourceMode.UserCredentialPassword:
					Connection.CredentialConnectionID = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
					break;
				case CredentialSourceMode.SessionCredential:
					Connection.CredentialConnectionID = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
					break;
				case CredentialSourceMode.Vault:
				case CredentialSourceMode.RDGateway:
					Connection.CredentialConnectionID = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
					break;
				case CredentialSourceMode.PersonalCredentialRepository:
					// For the personal repository the fixed ID marks the mode, while the chosen
					// entry's ID goes into PersonalConnectionID. LoadCredentials matches on that
					// ID when the page reopens.
					Connection.CredentialConnectionID = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";	
					if (cbCredentials.GetActiveIter(out iter))
					{
						var personalCred = cbCredentials.Model.GetValue(iter, 1) as Connection;
						Connection.PersonalConnectionID = personalCred?.ID.ToString() ?? string.Empty;
					}
					Connection.CredentialDynamicValue = CredentialDynamicValue;
					Connection.CredentialDynamicDescription = CredentialDynamicDescription;					
					break;
				case CredentialSourceMode.EmbeddedUserCredential:
					Connection.CredentialConnectionID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
					Connection.CredentialPrivateVaultSearchString = txtUserVaultSearch.Text;
					break;
				// Here the ID is the entry's own ID, and its full name is kept as a saved path.
				// LoadCredentials later matches entries by that path, not by ID.
				case CredentialSourceMode.CredentialRepository:
					if (cbCredentials.GetActiveIter(out iter))
					{
						var selectedCred = cbCredentials.Model.GetValue(iter, 1) as Connection;
						Connection.CredentialConnectionID = selectedCred?.ID.ToString() ?? string.Empty;
						Connection.CredentialConnectionSavedPath = selectedCred?.NameFull ?? string.Empty;
					}
					Connection.CredentialDynamicValue = CredentialDynamicValue;
					Connection.CredentialDynamicDescription = CredentialDynamicDescription;
					break;
				case CredentialSourceMode.Pam:
					Connection.CredentialConnectionID = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
					break;
			}

			return true;
		}

		/// <summary>
		/// Opens a picker over the shared or the private credential entries, depending on the mode.
		/// It then selects the picked entry in the combo by a linear scan that compares IDs.
		/// Nothing changes if the pick is cancelled, is already selected, or isn't in the loaded
		/// list.
		/// </summary>
		private void BrowseCredentials()
		{
			Connection selectedCred = ActionManager.BrowseCredentials(GetCurrentCredentialSourceMode() == CredentialSourceMode.CredentialRepository ? ConnectionService.CredentialsAndCredentialDataEntries : PrivateConnectionService.CredentialsAndCredentialDataEntries);
			if (selectedCred != null)
			{
				var credentialStore = cbCredentials.Model as ListStore;
				if (credentialStore == null)
					return;

				TreeIter cred;
				if (cbCredentials.GetActiveIter(out cred))
				{
					var currentCred = (Connection)credentialStore.GetValue(cred, 1);
					if (selectedCred.ID == currentCred.ID)
						return;
				}

				for (int i = 0; ; i++)
				{
					TreeIter child;
					if (!credentialStore.IterNthChild(out child, i))
						break;
					var currentSelectedCred = (Connection)credentialStore.GetValue(child, 1);
					if (selectedCred.ID == currentSelectedCred.ID)
					{
						cbCredentials.SetActiveIter(child);
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Edits a clone, so the Connection keeps its credentials unless the editor is accepted.
		/// When no embedded credentials exist yet, a type-picker dialog runs first and cancelling
		/// it aborts the edit. Both dialogs are destroyed in finally blocks, even on early return.
		/// </summary>
		private void EditEmbeddedCredentialEntry()
		{			
			var connectionEdit = Connection.Clone(true, false);
			connectionEdit.ConnectionType = ConnectionType.EmbeddedCredentialEntry;
			if (Connection.Credentials.IsEmptyEmbeddedCredentials)
			{
				var addWindow = new AddConnectionWindow();
				addWindow.AddConnectionType = AddConnectionType.Connection;
				try
				{
					// Messagebox Cancel, user abort
					if ((ResponseType) addWindow.Run() != ResponseType.Accept)
						return;

					connectionEdit.Credentials.CredentialType = addWindow.SelectedConnection.Credentials.CredentialType;
					connectionEdit.Credentials.ConnectionSubType = addWindow.SelectedConnection.Credentials.ConnectionSubType;
				}
				finally
				{
					addWindow.Destroy();
				}
			}

			var connectionEditor = ConnectionEditorManager.GetEditor(connectionEdit, false, false, true);
			try
			{
				// Messagebox Cancel, user abort
				if ((ResponseType) connectionEditor.Run() != ResponseType.Accept)
					return;
				Connection.Credentials = connectionEdit.Credentials;
			}
			finally
			{
				connectionEditor.Destroy();
			}
		}

		/// <summary>
		/// Builds the list of credential modes this connection may offer. The choices depend on
		/// whether it has a parent, its connection type, the private vault state and the data
		/// source. The combo is then filled with localized names, and the mode decoded from the
		/// stored ID is preselected.
		/// </summary>
		private void FillCredentialSource()
		{
			var credSourceChoices = new List<CredentialSourceMode>();
			if (Connection.Parent == null)
				credSourceChoices.Add(CredentialSourceMode.Vault);
			if (Connection.ConnectionType == ConnectionType.RDPConfigured)
				credSourceChoices.Add(CredentialSourceMode.RDGateway);
			if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
				credSourceChoices.Add(CredentialSourceMode.EmbeddedUserCredential);
			if (PrivateConnectionService.IsCurrent && !ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
				credSourceChoices.Add(CredentialSourceMode.CredentialRepository);
			if (!PrivateConnectionService.IsCurrent)
				credSourceChoices.Add(CredentialSourceMode.PersonalCredentialRepository);

			var connDataSource = DataSourceManager.DataSource as RDMSConnectionDataSource;
			if (connDataSource != null &&
			    connDataSource.ServerInfo.PamEnabled &&
			    connDataSource.SupportPAM &&
			    !Connection.IsPrivate)
			{
			}
			else
			{
				credSourceChoices.Add(CredentialSourceMode.Pam);
			}
			// These four modes are offered in every case.
			credSourceChoices.Add(CredentialSourceMode.SessionDialog);
			credSourceChoices.Add(CredentialSourceMode.Default);
			credSourceChoices.Add(CredentialSourceMode.None);
			credSourceChoices.Add(CredentialSourceMode.Azure);

			var credMode = GetCredentialSource(Connection.CredentialConnectionID);
			EnumHelper.PopulateLocalized(cbCredentialSource, (value) => value == credMode, credSourceChoices.ToArray());
		}

		private void FillDisplayMonitor()
		{
			EnumHelper.PopulateLocalized<DisplayMonitor>(cbDisplayMonitor, (value) => value == Connection.DisplayMonitor, null);
		}
		
		/// <summary>
		/// Reverses the ID mapping used by Save. An empty or null ID means Inherit. Any ID that
		/// isn't one of the fixed values is taken to be a repository entry's own ID, so it maps to
		/// CredentialRepository. Two IDs map to RDGateway, and because Vault saves the same ID as
		/// RDGateway, a saved Vault reloads as RDGateway.
		/// </summary>
		private CredentialSourceMode GetCredentialSource(string id)
		{
			if (string.IsNullOrEmpty(id))
				return CredentialSourceMode.Inherit;
			switch (id)
			{
				case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
					return CredentialSourceMode.EmbeddedCredentials;
				case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
				case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
					return CredentialSourceMode.RDGateway;
				case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
					return CredentialSourceMode.UserCredentialPassword;
				case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
					return CredentialSourceMode.PersonalCredentialRepository;
				case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
					return CredentialSourceMode.SessionCredential;
				case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
					return CredentialSourceMode.EmbeddedUserCredential;
				case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
					return CredentialSourceMode.Pam;
				default:
					return CredentialSourceMode.CredentialRepository;
			}
		}
		
		/// <summary>
		/// When no source row is active, this reports SessionCredential rather than failing.
		/// Callers such as Save then act on that mode.
		/// </summary>
		private CredentialSourceMode GetCurrentCredentialSourceMode()
		{
			TreeIter sourceIter;
			if (!cbCredentialSource.GetActiveIter(out sourceIter))
				return CredentialSourceMode.SessionCredential;
			return (CredentialSourceMode)cbCredentialSource.Model.GetValue(sourceIter, 1);
		}

		/// <summary>
		/// Refills the credentials combo for the current repository mode. Shared entries are used
		/// for CredentialRepository and personal entries for every other mode. The first entry is
		/// selected, then each later match replaces it. For example, with entries A, B, C and a
		/// saved path matching B, the combo ends on B; with no match it stays on A.
		/// </summary>
		private void LoadCredentials()
		{
			CredentialSourceMode credSourceMode = GetCurrentCredentialSourceMode();
			var credentialStore = cbCredentials.Model as ListStore;
			credentialStore?.Clear();

			List<Connection> creds = (credSourceMode == CredentialSourceMode.CredentialRepository) ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
			var personalRepoMode = (credSourceMode == CredentialSourceMode.PersonalCredentialRepository);
			Predicate<Connection> comparison = (personalRepoMode) ? (Predicate<Connection>)((cred) => cred.ID.ToString() == Connection.PersonalConnectionID) : (cred) => cred.NameFull == Connection.CredentialConnectionSavedPath;
			var first = true;
			foreach (var credentialEntry in creds)
			{
				// Without a ListStore model nothing is appended, and TreeIter.Zero is passed to
				// SetActiveIter instead.
				var credIter = credentialStore?.AppendValues(credentialEntry.NameFull, credentialEntry) ?? TreeIter.Zero;
				if (first || comparison(credentialEntry))
				{
					cbCredentials.SetActiveIter(credIter);
				}
				first = false;
			}
		}

		/// <summary>
		/// A new entry (empty name) opened with a given folder gets only that folder, and the combo
		/// is locked. Otherwise every distinct group from entries that allow adding is listed, and
		/// selectedGroup is preselected when present.
		/// </summary>
		private void LoadGroups(Connection connection, string selectedGroup)
		{
			var groupStore = cbFolderList.Model as ListStore;
			if (selectedGroup != null && connection.Name == string.Empty)
			{
				cbFolderList.SetActiveIter(groupStore?.AppendValues(selectedGroup) ?? TreeIter.Zero);
				cbFolderList.Sensitive = false;
				return;
			}

			var groups = (PrivateConnectionManager.IsCurrent) ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;
			var allowAddEntriesGroups = new List<Connection>();
			foreach (Connection group in groups)
			{
				if (group.GroupDetails.AllowAddEntryInGroup)
					allowAddEntriesGroups.Add(group);
			}
			// An entry is never offered as its own folder. A group equal to the entry's name, or
			// ending in "\" plus that name, is skipped.
			foreach (string strGroup in allowAddEntriesGroups.Select((conn) => conn.Group).Distinct().ToArray())
			{
				if (!string.IsNullOrEmpty(connection.Name) && (strGroup == connection.Name || strGroup.EndsWith("\\" + connection.Name))) // Exclude itself as group
					continue;
				
				var groupIter = groupStore?.AppendValues(strGroup) ?? TreeIter.Zero;
				if (strGroup == selectedGroup)
				{
					cbFolderList.SetActiveIter(groupIter);
				}
			}

			// Very top, hope to default group
			var topIter = groupStore?.AppendValues(string.Empty) ?? TreeIter.Zero;
			// The empty top-level choice is appended last. It is selected only when the connection
			// has no group, so a non-empty Connection.Group is shown selected only if it equals
			// selectedGroup.
			if (connection.Group == string.Empty)
				cbFolderList.SetActiveIter(topIter);
		}

		#region Event handlers

		private void OnBrowseFolder(object sender, EventArgs args)
		{
		}
		
		/// <summary>
		/// Clears only the page's working copies; the Connection changes when Save runs.
		/// </summary>
		private void OnClearCredentialDynamicValue(object sender, EventArgs args)
		{
			CredentialDynamicValue = string.Empty;
			CredentialDynamicDescription= string.Empty;
			SetControlStates();
		}

		private void OnConfigureJump(object sender, EventArgs args)
		{
		}
		
		private void OnCredentialChanged(object sender, EventArgs args)
		{
			SetControlStates();
		}
		
		/// <summary>
		/// ConnectBefore lets this handler run before the label's default link activation for the
		/// "dummy" link target.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnCredentialDynamicParameter(object sender, ActivateLinkArgs args)
		{
			CredentialDynamicParameterBrowseResult param;
			// The fixed personal-repository ID means the entry lives in the private store. It is
			// looked up there by the combo's selection, and otherwise in the shared store by the
			// current ID.
			if (CredentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81")
				param = CredentialTypeManager.BrowseDynamicValue(
					            Connection,
					            PrivateConnectionManager.FindConnection(PersonalCredentialConnectionID),
					            this.CredentialDynamicValue,
					            this.CredentialDynamicDescription);
			else
				param = CredentialTypeManager.BrowseDynamicValue(
					Connection,
					ConnectionManager.FindConnection(CredentialConnectionID),
				    this.CredentialDynamicValue,
					this.CredentialDynamicDescription);

			// A null or cancelled browse keeps the previous dynamic value.
			if (param == null || !param.Result) 
				return;
			CredentialDynamicValue = param.Value;
			CredentialDynamicDescription = param.Description;
			SetControlStates();
		}
		
		/// <summary>
		/// Shows only the controls the new mode uses, and reloads the entry list for the two
		/// repository modes. It then tells other pages about the mode change under the
		/// CredentialConnectionID name. The dynamic-value link is hidden first, and
		/// SetControlStates shows it again only when the selected entry supports it.
		/// </summary>
		private void OnCredentialModeChanged(object sender, EventArgs args)
		{
			CredentialSourceMode credSourceMode = GetCurrentCredentialSourceMode();
			cbCredentials.Visible = credSourceMode == CredentialSourceMode.CredentialRepository || credSourceMode == CredentialSourceMode.PersonalCredentialRepository;
			txtUserVaultSearch.Visible = credSourceMode == CredentialSourceMode.EmbeddedUserCredential;
			butCredentialSettings.Visible = credSourceMode == CredentialSourceMode.UserCredentialPassword || credSourceMode == CredentialSourceMode.EmbeddedCredentials || credSourceMode == CredentialSourceMode.CredentialRepository || credSourceMode == CredentialSourceMode.PersonalCredentialRepository;
			butCredentialDynamicValue.Visible = false;
			if (credSourceMode == CredentialSourceMode.CredentialRepository || credSourceMode == CredentialSourceMode.PersonalCredentialRepository)
			{
				LoadCredentials();
			}
			
			OptionChangeManager.SignalChanges(this, nameof(CredentialConnectionID), credSourceMode);
			SetControlStates();
		}
		
		/// <summary>
		/// Modes other than the four listed have no settings action, and the button is hidden for
		/// them by OnCredentialModeChanged.
		/// </summary>
		private void OnCredentialSettings(object sender, EventArgs args)
		{
			CredentialSourceMode credSourceMode = GetCurrentCredentialSourceMode();
			switch (credSourceMode)
			{
				case CredentialSourceMode.CredentialRepository:
				case CredentialSourceMode.PersonalCredentialRepository:
					BrowseCredentials();
					break;
				case CredentialSourceMode.EmbeddedCredentials:
					EditEmbeddedCredentialEntry();
					break;
				case CredentialSourceMode.UserCredentialPassword:
					ActionManager.EditMyPersonalCredentials();
					break;
			}
		}
		
		/// <summary>
		/// Disables the monitor choice in Window mode. The mode is parsed from the text in the
		/// first column, so a row whose text isn't an enum name leaves the sensitivity unchanged.
		/// Any exception while reading is logged, not rethrown.
		/// </summary>
		private void OnDisplayModeChanged(object sender, EventArgs args)
		{
			var store = cbDisplayMode.Model as ListStore;
			TreeIter treeIter;
			if (!cbDisplayMode.GetActiveIter(out treeIter)) 
				return;
			try
			{
				if (Enum.TryParse((string) store?.GetValue(treeIter, 0), out ConnectionDisplayMode mode))
					cbDisplayMonitor.Sensitive = !(mode == ConnectionDisplayMode.Window);
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}
		}
		
		#endregion

		/// <summary>
		/// The clear button is hidden first, so it stays hidden whenever the method returns early
		/// for lack of a selected credential entry. The link shows the stored description instead
		/// of the default text only when a description exists and the mode supports dynamic values.
		/// </summary>
		private void SetControlStates()
		{
			butClearCredentialDynamicValue.Visible = false;

			TreeIter credIter;
			if (!cbCredentials.GetActiveIter(out credIter))
				return;

			var selectedCred = cbCredentials.Model.GetValue(credIter, 1) as Connection;
			if (selectedCred == null)
				return;
			var credSource = GetCurrentCredentialSourceMode();
			var supportDynamicValue = 
				(credSource == CredentialSourceMode.CredentialRepository && CredentialTypeManager.SupportCredentialDynamicValue(CredentialConnectionID)) ||
				(credSource == CredentialSourceMode.PersonalCredentialRepository && CredentialTypeManager.SupportCredentialDynamicValue(selectedCred.ID.ToString(), true));
			butCredentialDynamicValue.Visible = supportDynamicValue;
			var label = UIResources.butCredentialDynamicValue;
			if (!string.IsNullOrEmpty(this.CredentialDynamicDescription) && supportDynamicValue)
			{
				label = this.CredentialDynamicDescription;
				butClearCredentialDynamicValue.Visible = true;
			}
			// The label is wrapped in link markup, so clicking it raises the label's link
			// activation and not a button click.
			this.butCredentialDynamicValue.Markup = "<a href=\"dummy\">" + label + "</a>";
		}
	}
}
