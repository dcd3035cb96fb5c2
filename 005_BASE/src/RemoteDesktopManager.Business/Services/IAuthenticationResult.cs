namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Defines an authentication result object
    /// </summary>
    public interface IAuthenticationResult
    {
        /// <summary>
        /// Gets the access token
        /// </summary>
        string AccessToken { get; }
    }
}
