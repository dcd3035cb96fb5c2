using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a data source may do while its server cannot be reached. Bits: 1 = keep a local cache (sessions),
    /// 2 = open from the cache (one session at a time), 4 = edit in the cache (whole vault); Edit holds all three.
    /// NotAvailable (also Unknown) means "not known yet / no override" and is not a combination of the bits.
    /// </summary>
    [Flags]
    public enum OfflineMode
    {
        None = 0,
        Cache = 1,
        View = 3,
        Edit = 7,
        NotAvailable = 8,
        ExplicitlyRequested = 16,

        Disabled = None,
        Unknown = NotAvailable,
        Available = Cache,
        Full = Cache,
        Synchronize = Cache,
        Overwrite = Cache,
        CloudServer = Cache,
        Sessions = 1,
        Session = 2,
        Vault = 4,
        NORMAL = Cache,
        ONLYNOVALIDATEDATAOFFLINEMODE = View,
    }

    /// <summary>Storage used for the offline cache file.</summary>
    public enum OfflineEngineType
    {
        None = 0,
        OpenMCDF = 1,
        OpenMCDFv2 = 2,
        SQLite = 3,
    }

    /// <summary>Who a data source is meant for.</summary>
    public enum DataSourceUsage
    {
        Default = 0,
        Enterprise = 1,
        Online = 2,
    }

    /// <summary>What the data source hands to plugins as the entry's password in clear.</summary>
    public enum ClearTextPasswordMode
    {
        Allowed = 0,
        None = 1,
        Host = 2,
        Metadata = 3,
    }

    /// <summary>VPN opened before the data source connects.</summary>
    public enum DataSourceVPNType
    {
        None = 0,
        OpenVPN = 1,
        Custom = 2,
    }

    /// <summary>Kinds of per-user settings that roam with the data source.</summary>
    public enum UserRoamingSettingType
    {
        Favorites = 0,
        Layout = 1,
    }
}

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Family of a data source in the add-data-source window: a local file (Document) or a server (Server).
    /// </summary>
    public enum DataSourceCategory
    {
        Unknown = 0,
        Document = 1,
        Server = 2,

        Default = Document,
        Xml = Document,
        Advanced = Server,
    }
}
