namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the embedded web browser, the browser extension and the OTP helper need from an entry opened as a web page
    /// (web browser, iLO, iDRAC, LogMeIn... settings and web data entries).
    /// </summary>
    public interface IWebConnection
    {
        string WebBrowserUrl { get; }

        string WebBrowserUserName { get; }

        string WebBrowserDomain { get; }

        string WebBrowserPassword { get; }

        WebBrowserAuthenticationMode AuthenticationMode { get; }

        bool UrlEncodeBasicAuthentication { get; }

        /// <summary>True when the login form is filled automatically.</summary>
        bool AutoFillLogin { get; }

        bool AutomaticRefresh { get; }

        /// <summary>Minutes between automatic refreshes.</summary>
        int AutomaticRefreshTime { get; }

        /// <summary>Seconds before the single delayed refresh; 0 for none.</summary>
        int DelayedRefreshTime { get; }

        string FormId { get; }

        string UserNameControlId { get; }

        string DomainControlId { get; }

        string PasswordControlId { get; }

        string OTPControlId { get; }

        string SubmitControlId { get; }

        string CustomJavaScript { get; }

        string OTPKey { get; }

        int OTPTimeStep { get; }

        OTPCodeSize OTPCodeSize { get; }

        OTPHashAlgorithm OTPHashAlgorithm { get; }
    }
}
