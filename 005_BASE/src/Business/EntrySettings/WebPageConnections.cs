namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>HP iLO web console settings of an entry: <see cref="Connection.ILO"/>.</summary>
    public class ILOConnection : WebConnection
    {
    }

    /// <summary>Dell iDRAC web console settings of an entry: <see cref="Connection.IDrac"/>.</summary>
    public class IDracConnection : WebConnection
    {
    }

    /// <summary>LogMeIn settings of an entry: <see cref="Connection.LogMeIn"/>.</summary>
    public class LogMeInConnection : WebConnection
    {
        /// <summary>Name of the computer in the LogMeIn RSS feed it was imported from.</summary>
        public string RssImportName { get; set; }

        public WebBrowserApplication WebBrowserApplication { get; set; }
    }

    /// <summary>BeyondTrust Password Safe console settings of an entry: <see cref="Connection.BeyondTrustPasswordSafeConsole"/>.</summary>
    public class BeyondTrustPasswordSafeConsoleConnection : WebConnection
    {
        public string Host { get; set; }
    }
}
