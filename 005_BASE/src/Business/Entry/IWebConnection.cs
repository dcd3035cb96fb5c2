using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What the embedded web browser, the browser extension link and the OTP generator read from any web
    /// settings (web browser entries, iLO/iDRAC consoles, web data entries).</summary>
    public interface IWebConnection
    {
        string WebBrowserUrl { get; }

        string WebBrowserUserName { get; }

        string WebBrowserPassword { get; }

        string WebBrowserDomain { get; }

        WebBrowserAuthenticationMode AuthenticationMode { get; }

        bool AutoFillLogin { get; }

        bool AutomaticRefresh { get; }

        /// <summary>Minutes between two automatic refreshes.</summary>
        int AutomaticRefreshTime { get; }

        /// <summary>Seconds before a single refresh after loading (0: none).</summary>
        int DelayedRefreshTime { get; }

        bool UrlEncodeBasicAuthentication { get; }

        string OTPKey { get; }

        int OTPTimeStep { get; }

        OTPHashAlgorithm OTPHashAlgorithm { get; }

        OTPCodeSize OTPCodeSize { get; }
    }

    /// <summary>A field the browser extension fills in a web form besides the user name and password.</summary>
    public class WebCustomAutoFillHtmlItem
    {
        public string Name { get; set; } = string.Empty;

        public string FormID { get; set; } = string.Empty;

        public string HtmlControlID { get; set; } = string.Empty;

        public string InputType { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public bool Prompt { get; set; }

        public bool Secure { get; set; }
    }

    /// <summary>Another address under which a web entry is recognized by the browser extension.</summary>
    public class EquivalentUrlItem
    {
        public string Url { get; set; } = string.Empty;

        public BrowserExtensionLinkerCompareType CompareType { get; set; }
    }
}

namespace Daldevel.RemoteDesktopManager
{
    public enum WebBrowserAuthenticationMode
    {
        Default = 0,
        AutoFill = 1,
        BasicAuthentication = 2,
        NotSupported = 3,
    }

    public enum BrowserExtensionLinkerCompareType
    {
        DomainName = 0,
        RootDomain = 1,
        StartsWith = 2,
        ExactMatch = 3,
        DomainAndPort = 4,
        RegularExpression = 5,
        FullUrlRegularExpression = 6,
        WebURLNameEqualsEntryUrl = 7,
        WebURLNameStartsWithEntryUrl = 8,
        NeverMatch = 9,
    }

    public enum WebBrowserApplication
    {
        Internet = 0,
        Chrome = 1,
        Firefox = 2,
        Opera = 3,
    }
}
