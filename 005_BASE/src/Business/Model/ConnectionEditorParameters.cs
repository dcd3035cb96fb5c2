namespace Daldevel.RemoteDesktopManager.Business
{
    // What the entry settings window opens with.
    public class ConnectionEditorParameters : Services.IConnectionEditorParameters
    {
        public bool CanChangeType { get; set; }

        public Connection Connection { get; set; }

        public ConnectionEditMode ConnectionEditMode { get; set; }

        public bool IsMyDefaultCredentialsMode { get; set; }

        // Editing the user's default private key (the personal private key template).
        public bool IsMyDefaultPrivateKeyMode { get; set; }

        public bool IsNew { get; set; }

        public bool ShowGeneralTab { get; set; } = true;

        public bool ShowSidebar { get; set; } = true;
    }

    // How the entry settings window was closed.
    public class ConnectionEditorResult
    {
        public ConnectionEditorResult(bool edited)
        {
            this.Edited = edited;
        }

        public bool Edited { get; }
    }
}
