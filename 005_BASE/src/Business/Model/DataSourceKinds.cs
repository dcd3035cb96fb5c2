namespace Daldevel.RemoteDesktopManager
{
    // Kind of data source; "DataSource" + value forms its name ID.
    public enum DataSourceType
    {
        Unknown = 0,
        SQLite = 1,
        Xml = 2,
        MySQL = 3,
        MariaDB = 4,
        SQLServer = 5,
        Hub = 6,
        HubPersonal = 7,
        DaldevelServer = 8,
        RDMO = 9,
        GoogleDrive = 10,
        Dropbox = 11,
        Repository = 12,
        Offline = 13,

        SqlServer = SQLServer,
        LocalDataSource = SQLite,
        DatabaseServer = DaldevelServer,
        JsonServer = DaldevelServer,
        RemoteDesktopManagerDaldevel = DaldevelServer,
        OnlineVaultDataSource = RDMO,
        RDMCloud = RDMO,
        WebRepo = RDMO,
    }

    // Where a data source keeps the user's private vault.
    public enum PrivateVaultConnectionType
    {
        None = 0,
        Disabled = 1,
        FILE = 2,
        DaldevelOnlineDrive = 3,

        LocalFile = FILE,
        ConnectionFileName = FILE,
    }

    // How a data source is backed up. Value 2 (HTML export) is not offered by the Linux backup page.
    public enum BackupConnectionType
    {
        NoBackup = 0,
        RDM = 1,
        HtmlExport = 2,
        OnlineBackup = 3,

        None = NoBackup,
    }

    public enum TwoFactorAuthenticationType
    {
        None = 0,
        GoogleAuthenticator = 1,
        Yubikey = 2,
        Duo = 3,

        NONE = None,
        GoogleAuth = GoogleAuthenticator,
        YubiKey = Yubikey,
        DUO = Duo,
    }
}
