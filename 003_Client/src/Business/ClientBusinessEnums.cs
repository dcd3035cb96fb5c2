namespace Daldevel.RemoteDesktopManager.Business
{
    // Time frame of a log list; DateRange takes the dates the user picks.
    public enum DateFilter
    {
        None = 0,
        Today = 1,
        Yesterday = 2,
        Last7Days = 3,
        Last30Days = 4,
        ThisMonth = 5,
        LastMonth = 6,
        ThisYear = 7,
        DateRange = 8,
    }

    // Where the secret of a one-time password comes from: typed in the entry, or another credential entry.
    public enum OTPCredentialSourceMode
    {
        Default = 0,
        SessionRepository = 1,
        PrivateVault = 2,
        PublicVault = 3,
    }

    // Which nodes of Password Manager Pro the selection window lists.
    public enum PasswordManagerProFilterMode
    {
        All = 0,
        ResourceOnly = 1,
        AccountOnly = 2,
        AccountChildNode = 3,
    }

    // Kinds (1 to 4) and roles of a server, as the asset settings of an entry list them.
    public enum ServerFeatureRole
    {
        DomainController = 1,
        MemberServer = 2,
        StandaloneServer = 3,
        Workstation = 4,
        ActiveDirectoryCertificateServices = 5,
        ActiveDirectoryFederationServices = 6,
        DhcpServer = 7,
        DnsServer = 8,
        FileServer = 9,
        HyperV = 10,
        PrintServer = 11,
        RemoteDesktopServices = 12,
        WebServer = 13,
        SqlServer = 14,
        ExchangeServer = 15,
        WindowsServerUpdateServices = 16,
    }
}

namespace Daldevel.RemoteDesktopManager
{
    // Why a two-factor window is shown: configuring a user's factor, or logging in with it.
    public enum TwoFactorUsageMode
    {
        Configure = 0,
        Login = 1,
    }
}
