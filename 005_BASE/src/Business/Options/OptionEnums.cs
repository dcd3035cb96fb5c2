namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How the main window shows at start.</summary>
    public enum StartupFormState
    {
        Normal,
        Maximized,
        Minimized,
        Fullscreen
    }

    /// <summary>What "copy user name" puts on the clipboard.</summary>
    public enum CredentialCopyOptionMode
    {
        Both, // the default: user name and password are copied together and one by one
        User,
        UserDomain,
        DomainUser,
        Separate
    }

    /// <summary>How the words of a navigation filter combine.</summary>
    public enum NavigationFilterMode
    {
        And,
        Or
    }

    /// <summary>Where the application log records go.</summary>
    public enum LocalLogRecordType
    {
        None,
        File,
        Database,
        FileAndDatabase
    }

    /// <summary>Where the connection (session) log goes besides the data source.</summary>
    public enum LogConnectionType
    {
        None,
        File
    }

    /// <summary>The macro sent to log off an RDP session.</summary>
    public enum RDPLogOffMacroType
    {
        Default,
        StartMenu,
        CtrlAltEnd,
        Shutdown
    }

    /// <summary>Where the vault selector shows.</summary>
    public enum RepositoryLocation
    {
        Default,
        Username,
        TreeView
    }

    /// <summary>The small overlay drawn on shortcut entries in the tree.</summary>
    public enum ShortcutOverlayMode
    {
        Default,
        Arrow,
        None
    }

    /// <summary>How entries opened through a jump host are marked in the tree.</summary>
    public enum JumpDisplayClue
    {
        Default,
        Overlay,
        Text,
        None
    }

    /// <summary>What selecting text in a terminal copies.</summary>
    public enum TerminalCopyMode
    {
        Default,
        CopyOnSelect,
        Manual
    }

    /// <summary>What happens to an existing terminal log file.</summary>
    public enum TerminalLogOverwriteMode
    {
        Default,
        Overwrite,
        Append,
        Prompt
    }

    /// <summary>The initial keypad mode of a terminal.</summary>
    public enum TerminalKeypadMode
    {
        Default,
        Numeric,
        Application
    }

    /// <summary>What the backspace key sends in a terminal.</summary>
    public enum TerminalBackspaceKeyMode
    {
        Default,
        Delete,
        ControlH
    }
}
