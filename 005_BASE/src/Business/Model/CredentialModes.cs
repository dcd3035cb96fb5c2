namespace Daldevel.RemoteDesktopManager
{
    // How hard a credential resolver may work to get the secret (prompt, fetch from a vault, only show an image...).
    public enum CredentialResolveMode
    {
        None = 0,
        Never = 1,
        Always = 2,
        AlwaysNew = 3,
        Interactive = 4,
        UserShow = 5,
        Image = 6,
        RestApi = 7,
        WithExecuteMessage = 8,
        Full = 9,
        Local = 10,
    }

    // Which part of an entry receives resolved credentials.
    public enum CredentialRepositoryDestination
    {
        Connection = 0,
        VPN = 1,
        GatewayRDP = 2,
        OpenConnectionDataEntry = 3,
        Terminal = 4,
        PuttyProxy = 5,
        ToolsExceptExternalApp = 6,
        FallBackCredential = 7,
        ConnectionPolicies = 8,
        Document = 9,
        FileTransfer = 10,

        // The entry's own credentials (resolvers that prepare a folder or parent entry to read its values).
        Auto = Connection,
        Default = Connection,
        Host = Connection,
        Vpn = VPN,
        Gateway = GatewayRDP,
        DataEntry = OpenConnectionDataEntry,
        SendKeys = Terminal,
        ProxyCredential = PuttyProxy,
        Tools = ToolsExceptExternalApp,
    }

    // How an entry inherits credentials from its parents.
    public enum CredentialInheritedMode
    {
        None = 0,
        Closest = 1,
        SpecificEntry = 2,
        ThisEntry = 3,
        InheritFromStoredOrParent = 4,
        InheritFromStoredOnly = 5,
        Inherit = 6,
        ParentIncludeCredential = 7,
        False = 8,
    }

    // Which overrides of an entry apply.
    public enum OverrideMode
    {
        None = 0,
        Both = 1,
        Global = 2,
        Inherit = 3,
        Installed = 4,
        Credential = 5,
        CredentialConnection = 6,
        LinkingPersonnalCredential = 7,
        OpenConnection = 8,
        VPNHost = 9,
        Clone = 10,
    }

    // Scope a variable ($NAME$, $HOST$...) is resolved against.
    public enum VariableMode
    {
        None = 0,
        Default = 1,
        Global = 2,
        OnlyCurrent = 3,
        OnlyParent = 4,
        Computer = 5,
        ComputerTemplate = 6,
        Domain = 7,
        Software = 8,
    }
}
