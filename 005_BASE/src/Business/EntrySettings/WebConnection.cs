/*
 * Holds the settings of an entry opened as a web page and exposes them through IWebConnection.
 * WebConnection maps its Url and credentials onto the interface's WebBrowser members through
 * explicit implementations, so those names are visible only through an interface reference.
 * WebConnectionWithUrl wraps any IWebConnection and forwards each member to it. The one exception
 * is the address: a non-empty url given to its constructor replaces the wrapped one. This lets a
 * web browser entry, which keeps its address on the entry, be passed to code that reads the
 * address from the settings.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Web browser settings of an entry: <see cref="Connection.Web"/>.
    /// Also the base of the other kinds opened as a web page (iLO, iDRAC, LogMeIn, BeyondTrust console).
    /// </summary>
    public class WebConnection : BaseEntrySettings, IWebConnection
    {
        /// <summary>
        /// OTPTimeStep starts at this value.
        /// </summary>
        public const int DefaultOTPTimeStep = 30;

        /// <summary>Address of the page (the web browser entry keeps its address in <see cref="Connection.WebBrowserUrl"/>).</summary>
        public string Url { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// AutoFill is the default, and it is one of the two modes for which
        /// IWebConnection.AutoFillLogin returns true.
        /// </summary>
        public WebBrowserAuthenticationMode AuthenticationMode { get; set; } = WebBrowserAuthenticationMode.AutoFill;

        public bool UrlEncodeBasicAuthentication { get; set; }

        // Browser extension
        public bool EnableWebBrowserExtension { get; set; } = true;

        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; } = BrowserExtensionLinkerCompareType.DomainName;

        public string RegularExpression { get; set; }

        /// <summary>
        /// Starts as an empty array so a new object can be enumerated without a null check.
        /// </summary>
        public EquivalentUrlItem[] EquivalentUrlItems { get; set; } = new EquivalentUrlItem[0];

        // Display
        public bool ShowFavicon { get; set; } = true;

        public bool ShowUrl { get; set; } = true;

        public bool ShowToolbar { get; set; } = true;

        public bool ForceHttps { get; set; }

        public WebTabPageMode TabPageMode { get; set; } = WebTabPageMode.Default;

        public bool AutomaticRefresh { get; set; }

        /// <summary>Minutes between automatic refreshes.</summary>
        public int AutomaticRefreshTime { get; set; }

        /// <summary>Seconds before the single delayed refresh; 0 for none.</summary>
        public int DelayedRefreshTime { get; set; }

        // HTML control IDs for the login form
        public string FormId { get; set; }

        public string UserNameControlId { get; set; }

        public string DomainControlId { get; set; }

        public string PasswordControlId { get; set; }

        public string OTPControlId { get; set; }

        public string SubmitControlId { get; set; }

        public string MobileFormId { get; set; }

        public string MobileUserNameControlId { get; set; }

        public string MobileDomainControlId { get; set; }

        public string MobilePasswordControlId { get; set; }

        public string MobileOTPControlId { get; set; }

        public string MobileSubmitControlId { get; set; }

        public string CustomJavaScript { get; set; }

        /// <summary>
        /// Starts as an empty array, for the same reason as EquivalentUrlItems.
        /// </summary>
        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; } = new WebCustomAutoFillHtmlItem[0];

        // One-time password
        public string OTPKey { get; set; }

        public int OTPTimeStep { get; set; } = DefaultOTPTimeStep;

        public OTPCodeSize OTPCodeSize { get; set; } = OTPCodeSize.Six;

        /// <summary>
        /// Has no initializer, so a new object holds the enum value 0.
        /// </summary>
        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        // Proxy
        public bool ProxyEnabled { get; set; }

        public string ProxyUrl { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        /// <summary>
        /// These explicit implementations are reachable only through an IWebConnection reference.
        /// They return the same values as Url, UserName, Domain and Password.
        /// </summary>
        string IWebConnection.WebBrowserUrl => Url;

        string IWebConnection.WebBrowserUserName => UserName;

        string IWebConnection.WebBrowserDomain => Domain;

        string IWebConnection.WebBrowserPassword => Password;

        /// <summary>
        /// Computed on every read and never stored. AuthenticationMode AutoFill or Default gives
        /// true; any other mode gives false.
        /// </summary>
        bool IWebConnection.AutoFillLogin => AuthenticationMode == WebBrowserAuthenticationMode.AutoFill
                                             || AuthenticationMode == WebBrowserAuthenticationMode.Default;
    }

    /// <summary>
    /// A web settings object seen with the address kept outside of it (the web browser entry keeps it on the entry).
    /// </summary>
    internal sealed class WebConnectionWithUrl : IWebConnection
    {
        /// <summary>
        /// Kept by reference. Every member except WebBrowserUrl reads through it live, so later
        /// changes to the wrapped object show through this view.
        /// </summary>
        private readonly IWebConnection settings;

        private readonly string url;

        /// <summary>
        /// Stores both arguments as given. A null or empty url means the wrapped object's own
        /// address is used.
        /// </summary>
        public WebConnectionWithUrl(IWebConnection settings, string url)
        {
            this.settings = settings;
            this.url = url;
        }

        /// <summary>
        /// An empty string counts the same as null. For example, url "intranet" returns "intranet",
        /// while url "" returns settings.WebBrowserUrl.
        /// </summary>
        public string WebBrowserUrl => string.IsNullOrEmpty(url) ? settings.WebBrowserUrl : url;

        public string WebBrowserUserName => settings.WebBrowserUserName;

        public string WebBrowserDomain => settings.WebBrowserDomain;

        public string WebBrowserPassword => settings.WebBrowserPassword;

        public WebBrowserAuthenticationMode AuthenticationMode => settings.AuthenticationMode;

        public bool UrlEncodeBasicAuthentication => settings.UrlEncodeBasicAuthentication;

        /// <summary>
        /// Forwarded as is; for a wrapped WebConnection it still comes from that object's
        /// AuthenticationMode.
        /// </summary>
        public bool AutoFillLogin => settings.AutoFillLogin;

        public bool AutomaticRefresh => settings.AutomaticRefresh;

        public int AutomaticRefreshTime => settings.AutomaticRefreshTime;

        public int DelayedRefreshTime => settings.DelayedRefreshTime;

        public string FormId => settings.FormId;

        public string UserNameControlId => settings.UserNameControlId;

        public string DomainControlId => settings.DomainControlId;

        public string PasswordControlId => settings.PasswordControlId;

        public string OTPControlId => settings.OTPControlId;

        public string SubmitControlId => settings.SubmitControlId;

        public string CustomJavaScript => settings.CustomJavaScript;

        public string OTPKey => settings.OTPKey;

        public int OTPTimeStep => settings.OTPTimeStep;

        public OTPCodeSize OTPCodeSize => settings.OTPCodeSize;

        public OTPHashAlgorithm OTPHashAlgorithm => settings.OTPHashAlgorithm;
    }
}
