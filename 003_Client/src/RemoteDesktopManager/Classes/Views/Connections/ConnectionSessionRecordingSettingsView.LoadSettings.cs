using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections
{
    // Shows the entry's session recording settings in the widgets (the reverse of CommitIntoConnection).
    public partial class ConnectionSessionRecordingSettingsView
    {
        private void LoadSettings()
        {
            var recording = this.connection.Recording;
            // Each combo is filled with the localized values, and the stored value is selected.
            EnumHelper.PopulateLocalized<SessionRecordingMode>(this.cbMode, value => value == recording.Mode);
            EnumHelper.PopulateLocalized<SessionRecordingTarget>(this.cbRecording, value => value == recording.SessionRecordingTarget);
            EnumHelper.PopulateLocalized<SessionRecordingDirectoryMode>(this.cbDestination, value => value == recording.DirectoryMode);
            EnumHelper.PopulateLocalized<SessionRecordingFileNameMode>(this.cbFilename, value => value == recording.FileNameMode);

            // Null text is shown as empty.
            this.txtDestination.Text = recording.Destination ?? string.Empty;
            this.txtFilename.Text = recording.CustomFileName ?? string.Empty;
            this.chkAlwaysPromptName.Active = recording.CustomPromptForName;
        }
    }
}
