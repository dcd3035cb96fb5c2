namespace Daldevel.RemoteDesktopManager
{
    // The kinds of item a type descriptor describes (the add-entry window lists the types of one kind).
    public enum ItemTypeEnum
    {
        NoType,
        Connection,
        ContactConnection,
        Credential,
        CredentialConnection,
        DataEntry,
        DataEntryConnection,
        DbConnection,
        Document,
        DocumentConnection,
        Group,
        GroupConnection,
        MacroConnection,
        MacroScriptTool,
        OpenSessionTool,
        SyncConnection,
        VPN,
        VPNConnection
    }

    // The categories under which session types are listed.
    public enum ConnectionCategory
    {
        RemoteConnection,
        RemoteControl,
        Terminal,
        WebBrowser,
        Cloud,
        CloudExplorer,
        VirtualMachine,
        Protocols,
        Tools,
        Credentials,
        Misc
    }

    // The categories under which credential types are listed.
    public enum CredentialCategory
    {
        IntegratedLogin,
        Indirect,

        // The credentials are kept in the entry itself (user name and password, private key, OTP...).
        Direct,
    }

    // The categories under which VPN types are listed.
    public enum VPNTypeCategory
    {
        VPN,
        DedicatedWithCredentials,
        Custom,
        Other
    }

    // The categories under which data entry types are listed.
    public enum DataEntryCategory
    {
    }

    // The categories under which document types are listed.
    public enum DocumentTypeCategory
    {
    }

    // The categories under which folder types are listed.
    public enum GroupCategory
    {
    }

    // The categories under which macro, script and tool types are listed.
    public enum MacroScriptToolCategory
    {
    }
}
