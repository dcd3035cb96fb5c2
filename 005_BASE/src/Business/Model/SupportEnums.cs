namespace Daldevel.RemoteDesktopManager
{
    // Result of a permission check before running an entry (or asking for temporary access).
    public enum CanExecuteResult
    {
        Granted = 0,
        AccessDenied = 1,
        Cancel = 2,

        Allow = Granted,
        Ok = Granted,
        Yes = Granted,
        Authorized = Granted,
        Deny = AccessDenied,
    }

    // Which change a save permission check is about.
    public enum SaveMode
    {
        Add = 0,
        Edit = 1,
        Delete = 2,
    }

    // State an entry is in on the server (checked out, locked for edit, opened elsewhere).
    public enum ConnectionStateType
    {
        None = 0,
        Running = 1,
        CheckedOut = 2,
        LockEdit = 3,
    }

    public enum PortKnockProtocolType
    {
        Tcp = 0,
        Udp = 1,
    }

    // Password generator modes. The views name some modes differently; those names are aliases, so that a
    // configuration saved by a view selects that view again.
    public enum PasswordGeneratorMode
    {
        SimpleRandomPassword = 0,
        PronounceablePassword = 1,
        Readable = 2,
        AdvancedSettings = 3,
        Pattern = 4,
        SSH = 5,
        Regex = 6,

        Default = SimpleRandomPassword,
        ClassicMode = SimpleRandomPassword,
        Pronounceable = PronounceablePassword,
        Advanced = AdvancedSettings,
        CharacterMode = AdvancedSettings,
    }

    public enum PronounceableCaseMode
    {
        MixCase = 0,
        LowerCase = 1,
        UpperCase = 2,
    }
}
