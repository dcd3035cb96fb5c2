namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Session recording settings of an entry: <see cref="Connection.Recording"/>.
    /// </summary>
    public class SessionRecordingConnection : BaseEntrySettings
    {
        public SessionRecordingMode Mode { get; set; } = SessionRecordingMode.Inherit;

        public SessionRecordingTarget SessionRecordingTarget { get; set; } = SessionRecordingTarget.InheritFromAncestor;

        public SessionRecordingDirectoryMode DirectoryMode { get; set; } = SessionRecordingDirectoryMode.Inherit;

        /// <summary>Folder of the recordings when <see cref="DirectoryMode"/> is a custom directory.</summary>
        public string Destination { get; set; }

        public SessionRecordingFileNameMode FileNameMode { get; set; } = SessionRecordingFileNameMode.Inherit;

        public string CustomFileName { get; set; }

        public bool CustomPromptForName { get; set; }
    }
}
