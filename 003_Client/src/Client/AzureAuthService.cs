/*
 * Adapts the static AzureAuthManager to the IAzureAuthService interface by forwarding each call to
 * it. Sign-in state is held by AzureAuthManager, not by this object, so every instance sees the
 * same state.
 */
using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.AzureAD;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    public class AzureAuthService : IAzureAuthService
    {
        /// <summary>
        /// Exposes only the access token of the manager's result, so callers never depend on the
        /// ADAL result type.
        /// </summary>
        private class AuthenticationResultWrapper : IAuthenticationResult
        {
            private readonly AuthenticationResult authResult;

            public AuthenticationResultWrapper(AuthenticationResult authResult)
            {
                this.authResult = authResult;
            }

            public string AccessToken => this.authResult.AccessToken;
        }

        public IAuthenticationResult AuthResult
        {
            get
            {
                // Null means no result is held yet. Otherwise each read builds a new wrapper, so
                // two reads give distinct objects over the same result.
                if (AzureAuthManager.AuthResult == null)
                {
                    return null;
                }

                return new AuthenticationResultWrapper(AzureAuthManager.AuthResult);
            }
        }

        public string ServiceName => "AzureAuthService";

        public bool Valid => AzureAuthManager.Valid;

        public string Authenticate(string username)
        {
            return AzureAuthManager.Authenticate(username);
        }

        public void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode)
        {
            AzureAuthManager.Initialize(wsi, cachePath, alwaysPrompt, azureInteractiveMode);
        }

        public void LogOut()
        {
            AzureAuthManager.LogOut();
        }
    }
}
