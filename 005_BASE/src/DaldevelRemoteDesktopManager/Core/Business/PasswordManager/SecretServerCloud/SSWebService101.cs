namespace Daldevel.RemoteDesktopManager.SSWebService101
{
    /// <summary>The answer of Secret Server's SOAP web service (SSWebService.asmx) to Authenticate.</summary>
    public class AuthenticateResult
    {
        /// <summary>
        /// These are the error messages the service returned for this authentication.
        /// </summary>
        public string[] Errors { get; set; }

        public string Token { get; set; }
    }
}
