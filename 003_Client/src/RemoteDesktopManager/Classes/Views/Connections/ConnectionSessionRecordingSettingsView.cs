/*
 * Edits a connection's session recording options: the recording mode, the recording target, the
 * destination folder and the file name. Each of the four combo boxes keeps its enum value in
 * column 1 of its ListStore, and the Current* properties read that value or fall back to a default
 * when no row is active. Any combo change writes every current value straight into
 * connection.Recording and then recomputes which controls are visible, so the connection follows
 * the combos before Save is called. Visibility comes from SessionRecordingManager resolving the
 * connection itself, which is why values are committed before SetControlsState runs. Save checks
 * that custom choices have non-blank text and then commits once more, which also picks up the
 * entries and the checkbox.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using System;

namespace Client.Views.Connections
{
    public partial class ConnectionSessionRecordingSettingsView : Grid, ISettingPage
    {
#pragma warning disable 649
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly ListStore storeMode;

        [Builder.Object] private readonly Label lblRecording;
        [Builder.Object] private readonly ComboBox cbRecording;
        [Builder.Object] private readonly ListStore storeRecording;

        [Builder.Object] private readonly Label lblDestination;
        [Builder.Object] private readonly ComboBox cbDestination;
        [Builder.Object] private readonly ListStore storeDestination;
        [Builder.Object] private readonly Entry txtDestination;

        [Builder.Object] private readonly Label lblFilename;
        [Builder.Object] private readonly ComboBox cbFilename;
        [Builder.Object] private readonly ListStore storeFilename;
        [Builder.Object] private readonly Entry txtFilename;
        [Builder.Object] private readonly CheckButton chkAlwaysPromptName;
#pragma warning restore 649

        private readonly Connection connection;

        public ConnectionSessionRecordingSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSessionRecordingSettingsView"))
        {

        }

        /// <summary>
        /// The change handlers are attached only after LoadSettings, so whatever LoadSettings does
        /// to the combos cannot fire OnDataChange and commit half-loaded values.
        /// </summary>
        private ConnectionSessionRecordingSettingsView(Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            LoadSettings();

            cbMode.Changed += OnDataChange;
            cbRecording.Changed += OnDataChange;
            cbDestination.Changed += OnDataChange;
            cbFilename.Changed += OnDataChange;

            SetControlsState();
        }

        /// <summary>
        /// Reads column 1 of the active row as the mode enum; with no active row the result is None
        /// rather than an exception.
        /// </summary>
        private SessionRecordingMode CurrentMode
        {
            get
            {
                if (!cbMode.GetActiveIter(out var iter))
                    return SessionRecordingMode.None;

                return (SessionRecordingMode)storeMode.GetValue(iter, 1);
            }
        }

        /// <summary>
        /// Falls back to Local when no recording row is active; that fallback keeps destination and
        /// filename controls eligible for display.
        /// </summary>
        private SessionRecordingTarget CurrentRecordingMode
        {
            get
            {
                if (!cbRecording.GetActiveIter(out var iter))
                    return SessionRecordingTarget.Local;

                return (SessionRecordingTarget)storeRecording.GetValue(iter, 1);
            }
        }

        /// <summary>
        /// No active destination row counts as InheritFromPreferences, so the custom path entry
        /// stays hidden and is not validated.
        /// </summary>
        private SessionRecordingDirectoryMode CurrentDestinationMode
        {
            get
            {
                if (!cbDestination.GetActiveIter(out var iter))
                    return SessionRecordingDirectoryMode.InheritFromPreferences;

                return (SessionRecordingDirectoryMode)storeDestination.GetValue(iter, 1);
            }
        }

        private SessionRecordingFileNameMode CurrentFileNameMode
        {
            get
            {
                if (!cbFilename.GetActiveIter(out var iter))
                    return SessionRecordingFileNameMode.GeneratedFilename;

                return (SessionRecordingFileNameMode)storeFilename.GetValue(iter, 1);
            }
        }

        /// <summary>
        /// A false return leaves the text entries uncommitted, though combo values may already have
        /// been written by OnDataChange.
        /// </summary>
        public bool Save()
        {
            // Validate input
            if (CurrentDestinationMode == SessionRecordingDirectoryMode.CustomLocation && String.IsNullOrWhiteSpace(txtDestination.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheRecordingPathIsRequired);
                return false;
            }

            // Only the CustomFilename choice needs text; with a generated name a blank entry
            // passes.
            if (CurrentFileNameMode == SessionRecordingFileNameMode.CustomFilename && String.IsNullOrWhiteSpace(txtFilename.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheRecordingFileNameIsRequired);
                return false;
            }

            CommitIntoConnection();
            return true;
        }

        private void CommitIntoConnection()
        {
            // Called on every combo change as well as on Save; text entries and the checkbox are
            // written only here, so typing alone does not update the connection until the next
            // combo change or Save.
            connection.Recording.Mode = CurrentMode;
            connection.Recording.SessionRecordingTarget = CurrentRecordingMode;
            
            connection.Recording.DirectoryMode = CurrentDestinationMode;
            // Destination and file name text are stored even when their mode is not custom, so a
            // value typed earlier survives switching modes back and forth.
            connection.Recording.Destination = txtDestination.Text;
            
            connection.Recording.FileNameMode = CurrentFileNameMode;
            connection.Recording.CustomFileName = txtFilename.Text;
            connection.Recording.CustomPromptForName = chkAlwaysPromptName.Active;
        }

        private void SetControlsState()
        {
            // localMode is true when the target resolves to Local or when the data source cannot
            // record to a server; for example, a Server target with SupportRecordingServer false
            // still counts as local and shows the destination controls.
            var invisible = SessionRecordingManager.ResolveSessionRecordingMode(connection) == SessionRecordingMode.Disable;
            var localMode = SessionRecordingManager.ResolveSessionRecordingTarget(connection) == SessionRecordingTarget.Local || !DataSourceManager.DataSource.SupportRecordingServer;

            // The target combo appears only for a JsonServer data source, and never while
            // recording is disabled.
            lblRecording.Visible = cbRecording.Visible = DataSourceManager.DataSource.DataSourceType == DataSourceType.JsonServer && !invisible;

            lblDestination.Visible = cbDestination.Visible = !invisible && localMode;
            txtDestination.Visible = CurrentDestinationMode == SessionRecordingDirectoryMode.CustomLocation && !invisible && localMode;

            // Each filename control needs a connection type other than RDPLive, recording not
            // disabled, and local mode.
            lblFilename.Visible = cbFilename.Visible = connection.ConnectionType != ConnectionType.RDPLive && !invisible && localMode; // filename is not used within RDP Live
            // The entry and the prompt checkbox additionally require the CustomFilename choice;
            // with a generated name both hide.
            txtFilename.Visible = chkAlwaysPromptName.Visible = (CurrentFileNameMode == SessionRecordingFileNameMode.CustomFilename && connection.ConnectionType != ConnectionType.RDPLive && !invisible && localMode);
        }

        /// <summary>
        /// Commit comes first because SetControlsState resolves mode and target from the
        /// connection, not from the combos.
        /// </summary>
        private void OnDataChange(object sender, EventArgs args)
        {
            CommitIntoConnection();
            SetControlsState();
        }
    }
}
