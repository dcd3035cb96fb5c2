using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Entities;

    /// <summary>
    /// The interface of Azure Auth service
    /// </summary>
    public interface IAzureAuthService : IService
    {
        /// <summary>
        /// Gets the result of an authentication.
        /// </summary>
        IAuthenticationResult AuthResult { get; }

        /// <summary>
        /// Gets a value indicating whether the current authentication is valid or not.
        /// </summary>
        bool Valid { get; }

        /// <summary>
        /// Authenticates using the specified username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>The Access Token if authenticated, else string.Empty</returns>
        string Authenticate(string username);

        /// <summary>
        /// Initializes the specified 
        /// </summary>
        /// <param name="wsi">The WebServerInfo.</param>
        /// <param name="cachePath">The cache path.</param>
        /// <param name="alwaysPrompt">if set to <c>true</c> [always password].</param>
        /// <param name="azureInteractiveMode">Mode used to determine which authentication flow to use.</param>
        void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode);

        /// <summary>
        /// Log out
        /// </summary>
        void LogOut();
    }
}
