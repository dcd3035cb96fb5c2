namespace Daldevel.RemoteDesktopManager
{
    /// <summary>How a web entry logs in the site.</summary>
    public enum WebBrowserAuthenticationMode
    {
        Default = 0,
        AutoFill = 1,
        BasicAuthentication = 2,
        NotSupported = 3,
    }

    /// <summary>When the tab bar of an embedded web browser entry is shown.</summary>
    public enum WebTabPageMode
    {
        Default = 0,
        Always = 1,
        Never = 2,
    }

    /// <summary>How the browser extension matches a page URL with an entry URL.</summary>
    public enum BrowserExtensionLinkerCompareType
    {
        DomainName = 0,
        RootDomain = 1,
        DomainAndPort = 2,
        StartsWith = 3,
        ExactMatch = 4,
        RegularExpression = 5,
        FullUrlRegularExpression = 6,
        NeverMatch = 7,
        WebURLNameStartsWithEntryUrl = 8,
        WebURLNameEqualsEntryUrl = 9,
    }
}
