/*
 * Edits the general settings of a group connection in a GTK page: its name, parent folder, two
 * permission flags and where its credentials come from. The constructor binds builder widgets,
 * copies values from the Connection into them, fills the folder and credential-source combos and
 * then sets control states. Changing the credential-source combo shows or hides the credential
 * list, vault search entry and settings button, and reloads the credential list for the two modes
 * that use it. The page keeps the dynamic credential value and description in its own properties.
 * Save validates the name, clears every credential field on the Connection, then writes back only
 * the fields that belong to the selected mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Client.Windows;
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Host.Kernel.Datatypes;
using Daldevel.RemoteDesktopManager.Kernel;
using FileService = Daldevel.RemoteDesktopManager.Kernel.FileService;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using Client.Interfaces;
using Pango;
using ConnectionService = Daldevel.RemoteDesktopManager.Kernel.ConnectionService;
using PrivateConnectionService = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService;
using Action = Gtk.Action;
using Array = System.Array;
using Image = Gtk.Image;


namespace Client.Views.Connections.GroupSettings
{
    /// <summary>
    /// A Grid that wraps the root widget of a builder definition; Save is the settings-page entry
    /// point that commits the edits to the Connection.
    /// </summary>
    public class GroupGeneralSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// Model column that holds the Connection object for each credential row; LoadCredentials
        /// puts the full name in column 0 and the object in this column.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        /// <summary>
        /// Model column that GetCurrentCredentialSourceMode reads and casts to
        /// CredentialSourceMode.
        /// </summary>
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        /// <summary>
        /// Fixed ID strings stored in Connection.CredentialConnectionID to mark a credential source
        /// mode instead of a real credential entry; GetCredentialSource maps them back, and it
        /// treats any other non-empty ID as a specific data-source credential.
        /// </summary>
        private const string CREDENTIAL_CONNECTION_ID_EMBEDDED = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
        /// <summary>
        /// GetCredentialSource reads this ID back as Inherited, the same as the inherited ID below.
        /// </summary>
        private const string CREDENTIAL_CONNECTION_ID_DEFAULT = "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
        private const string CREDENTIAL_CONNECTION_ID_INHERITED = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
        private const string CREDENTIAL_CONNECTION_ID_MY_PERSONAL_CREDENTIALS = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
        private const string CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
        private const string CREDENTIAL_CONNECTION_ID_MY_LOCAL_DEVICE = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
        private const string CURRENT_OTHER_PRIVATE_CONNECTION_ID = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
        private const string NO_CREDENTIAL_CONNECTION = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
        
        /// <summary>
        /// Builder.Object fields are bound by name when the constructor calls builder.Autoconnect,
        /// so each field name must match a widget ID in the builder definition.
        /// </summary>
        [Builder.Object]
        private readonly Button butClearCredentialDynamicValue;

        /// <summary>
        /// A Label, not a button: SetControlStates writes a link into its markup, and
        /// OnCredentialDynamicParameter handles its link activation.
        /// </summary>
        [Builder.Object]
        private readonly Label butCredentialDynamicValue;
        
        [Builder.Object]
        private readonly Button butCredentialSettings;
        
        [Builder.Object]
        private readonly Button btnJump;
        
        [Builder.Object]
        private readonly ComboBox cbFolderList;
        
        [Builder.Object]
        private readonly ComboBox cbCredentials;
        
        [Builder.Object]
        private readonly ComboBox cbCredentialSource;
        
        [Builder.Object]
        private readonly CheckButton chkAllowCredsReveal;

        [Builder.Object]
        private readonly CheckButton chkAllowAddEntryInGroup;

        [Builder.Object]
        private readonly Image imgConnectionImage;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtUserVaultSearch;

        /// <summary>
        /// Loads the builder definition by resource name and passes it to the private constructor,
        /// which needs the builder before the base Grid can be created.
        /// </summary>
        public GroupGeneralSettingsView(Connection connection, bool isNew) : this(connection, isNew, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.GroupGeneralSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect must come first, because every later step reads or writes the bound widget
        /// fields.
        /// </summary>
        private GroupGeneralSettingsView(Connection connection, bool isNew, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            IsNew = isNew;
            Connection = connection;
            // The dynamic value and description are kept in page properties so the link and clear
            // button can change them; Save copies them back only for the two modes that use them.
            CredentialDynamicValue = Connection.CredentialDynamicValue;
            CredentialDynamicDescription = Connection.CredentialDynamicDescription;

            // A new connection's Group is already the folder it will go into, while an existing
            // group's Group ends with its own name, so the directory part is taken; for example
            // "Servers\\Web" gives "Servers".
            Group = isNew ? connection.Group : FileService.GetDirectoryName(connection.Group);

            imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            txtName.Text = connection.Name;
            cbFolderList.Sensitive = isNew; // Only allow changing Group location (folder icon) for new connections or duplicates

            chkAllowAddEntryInGroup.Active = connection.GroupDetails.AllowAddEntryInGroup;
            chkAllowCredsReveal.Active = connection.AllowClipboard;

            LoadGroups();

            // Sets the jump button caption from the jump type; for any other type it looks up the
            // jump connection and falls back to the session caption when that connection is not
            // found.
            switch (connection.Jump.JumpType)
            {
                case JumpType.Off:
                    btnJump.Label = UIResources.lblOff;
                    break;
                case JumpType.Inherited:
                    btnJump.Label = UIResources.lblInherited;
                    break;
                default:
                    var jumpConn = ConnectionManager.FindConnection(connection.Jump.ConnectionID);
                    btnJump.Label = jumpConn?.NameExpanded ?? UIResources.lblSession;
                    break;
            }


            // Caps the first cell renderer at 60 characters and ellipsizes at the start, so the
            // end of a long credential path stays visible.
            if (cbCredentials.Cells[0] is CellRendererText cbCredRender)
            {
                cbCredRender.MaxWidthChars = 60;
                cbCredRender.Ellipsize = EllipsizeMode.Start;
            }

            // FillCredentialSource selects the saved mode before the search text and control
            // states are set.
            FillCredentialSource();

            txtUserVaultSearch.Text = Connection.CredentialPrivateVaultSearchString;

            SetControlStates();
        }

        private Connection Connection { get; }

        /// <summary>
        /// Converts the selected source mode into the ID that Save would store; both Default and
        /// Inherited give the inherited ID here. For modes without a fixed ID it returns the ID of
        /// the selected credential row, or null when no row is active.
        /// </summary>
        private string CredentialConnectionID
        {
            get
            {
                switch (GetCurrentCredentialSourceMode())
                {
                    case CredentialSourceMode.Empty:
                        return string.Empty;
                    case CredentialSourceMode.Embedded:
                        return CREDENTIAL_CONNECTION_ID_EMBEDDED;
                    case CredentialSourceMode.MyPersonalCredentials:
                        return CREDENTIAL_CONNECTION_ID_MY_PERSONAL_CREDENTIALS;
                    case CredentialSourceMode.Default:
                    case CredentialSourceMode.Inherited:
                        return CREDENTIAL_CONNECTION_ID_INHERITED;
                    case CredentialSourceMode.MyCurrentPersonalConnection:
                        return CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION;
                    case CredentialSourceMode.MyLocalDevice:
                        return CREDENTIAL_CONNECTION_ID_MY_LOCAL_DEVICE;
                    case CredentialSourceMode.OtherPrivateVault:
                        return CURRENT_OTHER_PRIVATE_CONNECTION_ID;
                    case CredentialSourceMode.NoCredentialSource:
                        return NO_CREDENTIAL_CONNECTION;
                    default:
                        if (!cbCredentials.GetActiveIter(out var myIter))
                        {
                            return null;
                        }

                        var cnx = cbCredentials.Model.GetValue(myIter, COLUMN_CREDENTIAL_VALUE) as Connection;
                        return cnx?.ID.ToString();
                }
            }
        }
        
        private string CredentialDynamicDescription { get; set; }

        private string CredentialDynamicValue { get; set; }

        private string Group { get; set; }

        /// <summary>
        /// Builds the full group path from the folder entry and the trimmed name; folder "Servers"
        /// and name "\\Web" give "Servers\\Web", and an empty folder gives just "Web".
        /// </summary>
        private string GroupName
        {
            get
            {
                var name = TrimName(txtName.Text);
                var group = cbFolderList.Entry.Text;
                if (!string.IsNullOrEmpty(group))
                    group += "\\";
                return group + name;
            }
        }

        private bool IsNew { get; set; }

        /// <summary>
        /// Returns the ID of the selected credential row, or an empty string when there is no row
        /// or no Connection in it.
        /// </summary>
        private string PersonalCredentialConnectionID
        {
            get
            {
                if (!cbCredentials.GetActiveIter(out var myIter))
                {
                    return string.Empty;
                }
                
                var cnx = cbCredentials.Model.GetValue(myIter, COLUMN_CREDENTIAL_VALUE) as Connection;
                return cnx?.ID.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// Runs the checks in order and returns false after the first failed one, showing a message
        /// for the character and empty-name checks; true means the Connection has been updated.
        /// </summary>
        public bool Save()
        {
            // The name cannot contain a backslash because backslash separates levels in the group
            // path that GroupName builds.
            if (txtName.Text.Contains(";"))
            {
                UIManager.ShowValidationMessage(string.Format(MsgResources.TheGroupNameContainsTheFollowingInvalidCharacters, "';'"));
                return false;
            }

            if (txtName.Text.Contains("\\"))
            {
                UIManager.ShowValidationMessage(string.Format(MsgResources.TheGroupNameContainsTheFollowingInvalidCharacters, "'\\'"));
                return false;
            }

            // Connection.Group is set before the duplicate check so the check sees the proposed
            // path, and it stays set if this or a later check returns false.
            Connection.Group = GroupName;

            if (GroupConnectionTypeManager.IsDuplicate(Connection, false, false))
                return false;

            // The name is checked after trimming, so a name made only of backslashes, such as
            // "\\\\", counts as empty.
            if (string.IsNullOrEmpty(TrimName(txtName.Text)))
            {
                UIManager.ShowValidationMessage(MsgResources.GroupNameIsRequired);
                return false;
            }

            Connection.Name = TrimName(txtName.Text);
            Connection.GroupDetails.AllowAddEntryInGroup = chkAllowAddEntryInGroup.Active;
            Connection.AllowClipboard = chkAllowCredsReveal.Active;

            // Resets every credential-related field to its neutral value so that only the fields
            // written by the matching case below remain; modes with no case keep an empty
            // CredentialConnectionID.
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;
            Connection.CredentialConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;
            Connection.CredentialConnectionGroup = string.Empty;
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialDynamicValue = string.Empty;
            Connection.CredentialDynamicDescription = string.Empty;
            Connection.CredentialPrivateVaultSearchString = string.Empty;
            Connection.CredentialInheritedMode = CredentialInheritedMode.ParentIncludeCredential;
            Connection.PamCredentialID = string.Empty;
            Connection.PamCredentialName = string.Empty;

            switch (GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.Embedded:
                    Connection.CredentialConnectionID = CREDENTIAL_CONNECTION_ID_EMBEDDED;
                    break;
                case CredentialSourceMode.MyPersonalCredentials:
                    Connection.CredentialConnectionID = CREDENTIAL_CONNECTION_ID_MY_PERSONAL_CREDENTIALS;
                    break;
                case CredentialSourceMode.MyLocalDevice:
                    Connection.CredentialConnectionID = CREDENTIAL_CONNECTION_ID_MY_LOCAL_DEVICE;
                    break;

                case CredentialSourceMode.Default:
                case CredentialSourceMode.Inherited:
                    Connection.CredentialConnectionID = CREDENTIAL_CONNECTION_ID_INHERITED;
                    break;

                // Stores the fixed ID for this mode and puts the chosen personal credential's ID
                // in PersonalConnectionID, which LoadCredentials later matches by ID.
                case CredentialSourceMode.MyCurrentPersonalConnection:
                    Connection.CredentialConnectionID = CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION;
                    if (cbCredentials.GetActiveIter(out var myIter))
                    {
                        var cnx = cbCredentials.Model.GetValue(myIter, COLUMN_CREDENTIAL_VALUE) as Connection;
                        Connection.PersonalConnectionID = cnx?.ID.ToString() ?? string.Empty;
                    }
                    Connection.CredentialDynamicValue = CredentialDynamicValue;
                    Connection.CredentialDynamicDescription = CredentialDynamicDescription;
                    break;

                // Only this mode keeps the vault search text; every other mode saves it as empty.
                case CredentialSourceMode.OtherPrivateVault:
                    Connection.CredentialConnectionID = CURRENT_OTHER_PRIVATE_CONNECTION_ID;
                    Connection.CredentialPrivateVaultSearchString = txtUserVaultSearch.Text;
                    break;
                // Stores the real ID of the chosen credential and its full name as the saved path,
                // which LoadCredentials later matches against; when no row is active the ID stays
                // empty.
                case CredentialSourceMode.DataSourceCredentials:
                    if (cbCredentials.GetActiveIter(out var myIter2))
                    {
                        var cnx = cbCredentials.Model.GetValue(myIter2, COLUMN_CREDENTIAL_VALUE) as Connection;
                        Connection.CredentialConnectionID = cnx?.ID.ToString() ?? string.Empty;
                        Connection.CredentialConnectionSavedPath = cnx?.NameFull ?? string.Empty;
                    }

                    Connection.CredentialDynamicValue = CredentialDynamicValue;
                    Connection.CredentialDynamicDescription = CredentialDynamicDescription;
                    break;
                case CredentialSourceMode.NoCredentialSource:
                    Connection.CredentialConnectionID = NO_CREDENTIAL_CONNECTION;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Removes backslashes at both ends and then whitespace at the end, and turns null into an
        /// empty string; "\\Web  " becomes "Web". Leading spaces are kept.
        /// </summary>
        private static string TrimName(string name)
        {
            return StringUtils.NullToEmpty(name).Trim(new[] { '\\' }).TrimEnd(Array.Empty<char>());
        }

        /// <summary>
        /// Opens the credential picker over the data-source service or the private service,
        /// depending on the mode. It returns when the picker is cancelled, when the picked entry is
        /// already selected, or when it is not in the combo list; otherwise it selects the matching
        /// row.
        /// </summary>
        private void BrowseCredentials()
        {
            var cnx = ActionManager.BrowseCredentials(GetCurrentCredentialSourceMode() == CredentialSourceMode.DataSourceCredentials ? ConnectionService.CredentialsAndCredentialDataEntries : PrivateConnectionService.CredentialsAndCredentialDataEntries);
            
            if (cnx == null || !(cbCredentials.Model is ListStore model))
                return;

            if (cbCredentials.GetActiveIter(out var iter))
            {
                var existing = (Connection) model.GetValue(iter, COLUMN_CREDENTIAL_VALUE);
                if (cnx.ID == existing.ID)
                {
                    return;
                }
            }
            
            // Walks the rows by index until IterNthChild fails past the last row.
            for (int i = 0; model.IterNthChild(out var it, i); i++)
            {
                var curr = (Connection) model.GetValue(it, COLUMN_CREDENTIAL_VALUE);

                if (cnx.ID != curr.ID)
                    continue;


                cbCredentials.SetActiveIter(it);
                break;
            }
        }

        /// <summary>
        /// Edits a clone turned into a credential entry, so a cancelled dialog leaves Connection
        /// unchanged; the edited credentials are copied back only on Accept.
        /// </summary>
        private void EditEmbeddedCredentialEntry()
        {
            var conn = Connection.Clone(true, false);
            conn.ConnectionType = ConnectionType.CredentialEntry;

            // When there are no embedded credentials yet, the user first picks a credential type,
            // and that type and subtype are copied onto the clone before the editor opens.
            if (Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var selector = new AddConnectionWindow() {AddConnectionType = AddConnectionType.Credential};
                try
                {
                    if (selector.Run() != (int) ResponseType.Accept)
                    {
                        return;
                    }

                    conn.Credentials.CredentialType = selector.SelectedConnection.Credentials.CredentialType;
                    conn.Credentials.ConnectionSubType = selector.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Each dialog is destroyed in a finally block, so it is released on Accept, on
                    // cancel and on an exception.
                    selector.Destroy();
                }
            }

            var editor = ConnectionEditorManager.GetEditor(conn, false, false, true);
            try
            {
                if (editor.Run() != (int)ResponseType.Accept)
                {
                    return;
                }

                Connection.Credentials = conn.Credentials;
            }
            finally
            {
                editor.Destroy();
            }
        }

        /// <summary>
        /// Builds the list of source modes this connection may offer, then selects the one that
        /// matches the saved credential ID.
        /// </summary>
        private void FillCredentialSource()
        {
            var list = new List<CredentialSourceMode>();

            // Default is offered only for a connection with no parent, and Inherited only for a
            // group.
            if (Connection.Parent == null)
                list.Add(CredentialSourceMode.Default);

            if (Connection.ConnectionType == ConnectionType.Group)
                list.Add(CredentialSourceMode.Inherited);

            // OtherPrivateVault is offered when the current data source is the private vault or
            // private vaults are not supported; MyCurrentPersonalConnection is offered only when
            // the private vault is not current.
            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
            {
                list.Add(CredentialSourceMode.OtherPrivateVault);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                list.Add(CredentialSourceMode.MyCurrentPersonalConnection);
            }

            // On this data source type, NoCredentialSource is hidden only when the server has PAM
            // enabled, the data source supports PAM and the connection is not private; with all
            // three true it is not added. Any other data source always offers it.
            if (DataSourceManager.DataSource is RDMSConnectionDataSource c)
            {
                if (!c.ServerInfo.PamEnabled || !c.SupportPAM || Connection.IsPrivate)
                {
                    list.Add(CredentialSourceMode.NoCredentialSource);
                }
            }
            else
            {
                list.Add(CredentialSourceMode.NoCredentialSource);
            }

            list.Add(CredentialSourceMode.CurrentVault);
            list.Add(CredentialSourceMode.MyDeviceCredentials);
            list.Add(CredentialSourceMode.MeFromDataSource);
            list.Add(CredentialSourceMode.Prompt);
            
            // The saved ID is turned back into a mode, and the predicate makes PopulateLocalized
            // select the entry equal to that mode.
            var credMode = GetCredentialSource(Connection.CredentialConnectionID);

            cbCredentialSource.PopulateLocalized((value) => value == credMode, list.ToArray());
        }

        /// <summary>
        /// Joins Group and the trimmed name with a backslash; Group "Servers" and name "Web" give
        /// "Servers\\Web". When Group is empty or already equals the name, the name alone is
        /// returned.
        /// </summary>
        private string GetCompleteGroupName()
        {
            var group = Group;
            if (group == TrimName(Connection.Name))
                return TrimName(Connection.Name);

            if (!string.IsNullOrEmpty(group))
                group += "\\";
            return group + TrimName(Connection.Name);
        }

        /// <summary>
        /// Maps a source mode to the ID stored for it; DataSourceCredentials gives the string form
        /// of Guid.Empty, and modes with no mapping give an empty string.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.Embedded:
                    return CREDENTIAL_CONNECTION_ID_EMBEDDED;
                case CredentialSourceMode.Inherited:
                    return CREDENTIAL_CONNECTION_ID_INHERITED;
                case CredentialSourceMode.MyPersonalCredentials:
                    return CREDENTIAL_CONNECTION_ID_MY_PERSONAL_CREDENTIALS;
                case CredentialSourceMode.MyLocalDevice:
                    return CREDENTIAL_CONNECTION_ID_MY_LOCAL_DEVICE;
                case CredentialSourceMode.Default:
                    return CREDENTIAL_CONNECTION_ID_DEFAULT;
                case CredentialSourceMode.MyCurrentPersonalConnection:
                    return CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION;
                case CredentialSourceMode.OtherPrivateVault:
                    return CURRENT_OTHER_PRIVATE_CONNECTION_ID;
                case CredentialSourceMode.DataSourceCredentials:
                    var id = Guid.Empty;
                    return id.ToString();
                case CredentialSourceMode.NoCredentialSource:
                    return NO_CREDENTIAL_CONNECTION;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Inverse mapping of stored ID to mode: null or empty gives Empty, each fixed ID gives its
        /// mode, and any other string is treated as the ID of a specific data-source credential.
        /// </summary>
        private CredentialSourceMode GetCredentialSource(string id)
        {
            if (string.IsNullOrEmpty(id))
                return CredentialSourceMode.Empty;

            switch (id)
            {
                case CREDENTIAL_CONNECTION_ID_EMBEDDED:
                    return CredentialSourceMode.Embedded;
                case CREDENTIAL_CONNECTION_ID_DEFAULT:
                case CREDENTIAL_CONNECTION_ID_INHERITED:
                    return CredentialSourceMode.Inherited;
                case CREDENTIAL_CONNECTION_ID_MY_PERSONAL_CREDENTIALS:
                    return CredentialSourceMode.MyPersonalCredentials;
                case CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION:
                    return CredentialSourceMode.MyCurrentPersonalConnection;
                case CREDENTIAL_CONNECTION_ID_MY_LOCAL_DEVICE:
                    return CredentialSourceMode.MyLocalDevice;
                case CURRENT_OTHER_PRIVATE_CONNECTION_ID:
                    return CredentialSourceMode.OtherPrivateVault;
                case NO_CREDENTIAL_CONNECTION:
                    return CredentialSourceMode.NoCredentialSource;
            }

            return CredentialSourceMode.DataSourceCredentials;
        }

        /// <summary>
        /// Falls back to MyLocalDevice when the source combo has no active row.
        /// </summary>
        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            return !cbCredentialSource.GetActiveIter(out var iter) ? CredentialSourceMode.MyLocalDevice : (CredentialSourceMode)cbCredentialSource.Model.GetValue(iter, COLUMN_CREDENTIAL_SOURCE_VALUE);
        }

        /// <summary>
        /// Refills the credential combo from the data-source list or the personal list. The first
        /// row is always selected, then each later row that matches the saved value selects itself,
        /// so the last match wins; with rows A, B, C and saved path B, the selection ends on B.
        /// </summary>
        private void LoadCredentials(CredentialSourceMode mode)
        {
            var model = cbCredentials.Model as ListStore;
            model?.Clear();

            List<Connection> list = mode == CredentialSourceMode.DataSourceCredentials ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            
            Predicate<Connection> m_matchValue;

            // Personal connections are matched by their saved ID, and every other mode by the
            // saved full path.
            if (mode == CredentialSourceMode.MyCurrentPersonalConnection)
            {
                m_matchValue   = (cred) => cred.ID.ToString() == Connection.PersonalConnectionID;
            }
            else
            {
                m_matchValue = (cred) => cred.NameFull == Connection.CredentialConnectionSavedPath;
            }

            bool forceSelected = true;

            foreach (var c in list)
            {
                var it = model?.AppendValues(c.NameFull, c) ?? TreeIter.Zero;
                
                if (forceSelected || m_matchValue(c))
                {
                    cbCredentials.SetActiveIter(it);
                }

                forceSelected = false;
            }
        }

        /// <summary>
        /// Fills the folder combo from the private cache when the private vault is current,
        /// otherwise from the main cache, then puts the connection's current folder in the entry.
        /// </summary>
        private void LoadGroups()
        {
            // Load available dest folder + exiting folders
            var cnxCache = PrivateConnectionService.IsCurrent ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;


            object[] list;

            // With virtual groups, every distinct group in the cache is offered; otherwise only
            // the main group of each available group, with duplicates removed and sorted.
            if (ConnectionManager.DataSourceSettings.AllowVirtualGroups)
            {
                list = ConnectionManager.DistinctGroupList(cnxCache).Cast<object>().ToArray();
            }
            else
            {
                list = GroupConnectionManager.GetAvailableGroups(cnxCache, Connection).Select(c => c.GroupMain).Distinct().OrderBy(s => s).Cast<object>().ToArray();

                // An empty string is the root folder; it is added at the end, after sorting, and
                // only when adding to the root is allowed.
                if (!list.Contains(string.Empty) && RootConnectionManager.CanAddInRoot)
                    list = list.Concat(new[] { string.Empty }).ToArray();
            }

            foreach (var group in list)
            {
                (cbFolderList.Model as ListStore)?.AppendValues(@group);
            }

            cbFolderList.Entry.Text = IsNew ? Connection.Group : FileManager.GetDirectoryName(Connection.Group);
        }

        #region Events
        /// <summary>
        /// Clears both dynamic fields; SetControlStates then hides the clear button and restores
        /// the default link caption.
        /// </summary>
        private void OnClearCredentialDynamicValue(object sender, EventArgs args)
        {
            CredentialDynamicValue = string.Empty;
            CredentialDynamicDescription = string.Empty;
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
        /// Updates the widgets after the source mode changes. The credential list is reloaded only
        /// for the two modes that show it, and SetControlStates runs last because reloading changes
        /// the selected credential.
        /// </summary>
        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var currentMode = GetCurrentCredentialSourceMode();
            cbCredentials.Visible = currentMode == CredentialSourceMode.DataSourceCredentials || currentMode == CredentialSourceMode.MyCurrentPersonalConnection;
            txtUserVaultSearch.Visible = currentMode == CredentialSourceMode.OtherPrivateVault;
            butCredentialSettings.Visible = currentMode == CredentialSourceMode.MyPersonalCredentials || currentMode == CredentialSourceMode.Embedded || currentMode == CredentialSourceMode.DataSourceCredentials || currentMode == CredentialSourceMode.MyCurrentPersonalConnection;

            if (currentMode == CredentialSourceMode.DataSourceCredentials || currentMode == CredentialSourceMode.MyCurrentPersonalConnection)
            {
                LoadCredentials(currentMode);
            }

            // Reports the new mode to OptionChangeManager under the name of the
            // CredentialConnectionID property.
            OptionChangeManager.SignalChanges(this, nameof(CredentialConnectionID), currentMode);

            SetControlStates();
        }

        /// <summary>
        /// ConnectBefore attaches this handler ahead of the label's default link handling.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnCredentialDynamicParameter(object sender, ActivateLinkArgs args)
        {
            CredentialDynamicParameterBrowseResult result;

            // A personal connection is looked up in the private manager by the selected row's ID;
            // every other mode is looked up in the main manager by CredentialConnectionID.
            if (CredentialConnectionID == CREDENTIAL_CONNECTION_ID_MY_CURRENT_PERSONAL_CONNECTION)
            {
                result = CredentialTypeManager.BrowseDynamicValue(Connection, PrivateConnectionManager.FindConnection(PersonalCredentialConnectionID), CredentialDynamicValue, CredentialDynamicDescription);
            }
            else
            {
                result = CredentialTypeManager.BrowseDynamicValue(Connection, ConnectionManager.FindConnection(CredentialConnectionID), CredentialDynamicValue, CredentialDynamicDescription);
            }

            // A null or cancelled browse result leaves the current value and description
            // unchanged.
            if (result == null || !result.Result)
                return;

            CredentialDynamicValue = result.Value;
            CredentialDynamicDescription = result.Description;
            SetControlStates();
        }

        /// <summary>
        /// Sends the settings button to the action for the current mode; other modes do nothing.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            switch (GetCurrentCredentialSourceMode())
            {
                case CredentialSourceMode.DataSourceCredentials:
                case CredentialSourceMode.MyCurrentPersonalConnection:
                    BrowseCredentials();
                    break;
                case CredentialSourceMode.Embedded:
                    EditEmbeddedCredentialEntry();
                    break;
                case CredentialSourceMode.MyPersonalCredentials:
                    ActionManager.EditMyPersonalCredentials();
                    break;
                default:
                    return;
            }
        }
        #endregion


        /// <summary>
        /// Hides the clear button first and returns early when no credential row with a Connection
        /// is active, so in that case the dynamic-value link keeps its previous visibility.
        /// </summary>
        private void SetControlStates()
        {
            butClearCredentialDynamicValue.Visible = false;

            if (!cbCredentials.GetActiveIter(out var iter2))
            {
                return;
            }
            var cnx = cbCredentials.Model.GetValue(iter2, COLUMN_CREDENTIAL_VALUE) as Connection;

            if (cnx == null) 
                return;

            var credMode = GetCurrentCredentialSourceMode();
            // For data-source credentials, support is checked by CredentialConnectionID with the
            // flag false; for a personal connection, it is checked by the selected row's ID with
            // the flag true; for any other mode the link is hidden.
            var isCredMode = credMode == CredentialSourceMode.DataSourceCredentials ? CredentialTypeManager.SupportCredentialDynamicValue(CredentialConnectionID, false) : credMode == CredentialSourceMode.MyCurrentPersonalConnection && CredentialTypeManager.SupportCredentialDynamicValue(cnx.ID.ToString(), true);
            butCredentialDynamicValue.Visible = isCredMode;

            var text = UIResources.butCredentialDynamicValue;

            // The saved description replaces the default caption, and the clear button is shown,
            // only when a description exists and the credential supports dynamic values.
            if (!string.IsNullOrEmpty(CredentialDynamicDescription) & isCredMode)
            {
                text = CredentialDynamicDescription;
                butClearCredentialDynamicValue.Visible = true;
            }
            
            // Wrapping the text in an anchor makes the label show it as a link; clicking it runs
            // OnCredentialDynamicParameter, which does not use the href.
            butCredentialDynamicValue.Markup = "<a href=\"dummy\">" + text + "</a>";
        }
    }
}
