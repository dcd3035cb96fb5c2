namespace Daldevel.RemoteDesktopManager.Business
{
    // How a data source keeps a local copy of its entries. SQLite offers Enabled/Disabled, the RDMS server
    // NoCaching/Enabled/Legacy, Online and SQL server None/Read/Write/Intelligent; UnlockedSession is read back as
    // Intelligent.
    public enum SessionCachingType
    {
        None = 0,
        Disabled = 1,
        Enabled = 2,
        Read = 3,
        Write = 4,
        Intelligent = 5,
        NoCaching = 6,
        Legacy = 7,
        UnlockedSession = 8,
    }

    // How the program checks that a data source's server is reachable before going online.
    public enum PingOnlineMethod
    {
        None = 0,
        ICMP = 1,
        ProtocolTcp = 2,
        OpenSessionCommand = 3,
        SERVERVERSION = 4,
        ONLINECAPABILITY = 5,
        RdmOnline = 6,
        Icmp = 7,
    }

    // Which login a SQL Server data source uses: the integrated (Windows) one, or a login of its own.
    public enum SqlServerLoginMode
    {
        Integrated = 0,
        CustomizeLogin = 1,
        MasterDatabase = 2,
        SystemEventLog = 3,
        SystemHealthSessionUserName = 4,
        UserXEventsServer = 5,
    }
}

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    // What kind of SQL Server a SQL Server data source talks to.
    public enum SqlServerDataSourceType
    {
        SqlServer = 0,
        SqlAzure = 1,
        SqlAzureManagedInstance = 2,
    }

    // How an online-drive data source signs in: the account password, or an application password of its own.
    public enum RDMOConnectionMode
    {
        Default = 0,
        ApplicationPassword = 1,
    }
}
