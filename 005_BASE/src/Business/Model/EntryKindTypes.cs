namespace Daldevel.RemoteDesktopManager
{
    // Sub-kinds of entries; each is stored with the entry and forms type IDs through ToString().

    public enum GroupConnectionType
    {
        Folder = 0,
        Company = 1,
        Customer = 2,
        Database = 3,
        Device = 4,
        Domain = 5,
        Identity = 6,
        Printer = 7,
        Server = 8,
        Site = 9,
        Software = 10,
        Workstation = 11,
        Template = 12,
        CredConnString = 13,
    }

    public enum DataEntryConnectionType
    {
        None = 0,
        Credential = 1,
        Web = 2,
        Alarm = 3,
        BankAccount = 4,
        CreditCard = 5,
        Email = 6,
        Passport = 7,
        SafetyDeposit = 8,
        SecureNote = 9,
        Software = 10,
        Wallet = 11,
        WiFi = 12,
        Other = 13,
        PasswordList = 14,
        DriverLicense = 15,
        Membership = 16,
        SocialSecurityNumber = 17,
        ApplicationSendKey = 18,

        CredentialEntry = Credential,
        UsernamePassword = Credential,
        User = Credential,
        Account = Credential,
        DynamicCredential = Credential,
        WebBrowser = Web,
        WebPage = Web,
        Alarm2 = Alarm,
        BankAccount2 = BankAccount,
        Card = CreditCard,
        SoftwareLicense = Software,
        WifiNetwork = WiFi,
        KeySend = ApplicationSendKey,
    }

    public enum CredentialResolverConnectionType
    {
        None = 0,
        Default = 1,
        PrivateKey = 2,
        ConnectionString = 3,
        MultiCredentials = 4,
        CredentialStorage = 5,
        ActiveDirectory = 6,
        AuthAnvil = 7,
        AzureKeyVault = 8,
        CyberArk = 9,
        CyberArkAim = 10,
        DaldevelHub = 11,
        DaldevelPasswordServer = 12,
        PasswordmanagerDashlaneVault = 13,
        KeePass = 14,
        Keeper = 15,
        LastPass = 16,
        OnePassword = 17,
        PasswordManagerPro = 18,
        Passwordstate = 19,
        PleasantPasswordServer = 20,
        SecretServer = 21,
        StickyPassword = 22,
        TeamPass = 23,
        TrueKey = 24,
        ZohoVault = 25,
        OTP = 26,

        Manual = Default,
        Static = Default,
        SshKey = PrivateKey,
        CredConnString = ConnectionString,
        PasswordList = MultiCredentials,
        ActiveDirectory1 = ActiveDirectory,
        Dashlane = PasswordmanagerDashlaneVault,
        PMPro = PasswordManagerPro,
        PassPortal = 27,
        PasswordSafe = 28,
    }

    public enum DocumentConnectionType
    {
        None = 0,
        Pdf = 1,
        Text = 2,
        Rtf = 3,
        Html = 4,
        Markdown = 5,
        Word = 6,
        Excel = 7,
        PowerPoint = 8,
        Image = 9,
        Certificate = 10,
        Embedded = 11,
        Phonebook = 12,
        Other = 13,
    }

    public enum SessionToolConnectionType
    {
        Custom = 0,
        Command = 1,
        TerminalScript = 2,
        PowerShell = 3,
        Ping = 4,
        TraceRoute = 5,
        WakeOnLan = 6,
        PortScan = 7,
    }

    public enum SyncConnectionType
    {
        None = 0,
        ActiveDirectory = 1,
        Csv = 2,
        RemoteDesktopManager = 3,
        HyperV = 4,
        VMware = 5,
        Spiceworks = 6,
        AddOn = 7,
    }
}
