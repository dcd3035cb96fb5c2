/*
 * Drives sign-in to a Hub data source through a web authentication flow. Login creates a fresh key
 * pair and sends the public half as "public_key". It then hands the returned user key and the
 * local private key to DaldevelHubDataSourceManager.Connect, which decides whether the data source
 * counts as logged in. Refresh tokens are kept per user name in LucidManager. The windowless
 * refresh exchanges the stored token for a new access token, which becomes BearerToken, and a new
 * refresh token, which replaces the stored one.
 */
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubWebAuthentication
    {
        private readonly HubConnectionDataSource dataSource;

        public HubWebAuthentication(HubConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        public string BearerToken { get; set; }

        /// <summary>
        /// Read from LucidManager on every access, so it always reflects the token currently stored
        /// for the user name.
        /// </summary>
        public string RefreshToken => LucidManager.GetRefreshToken(dataSource.UserName);

        public void Login()
        {
            // Nothing is done when the data source is already logged in, so calling Login again
            // does not start another browser flow.
            if (dataSource.IsLogged)
                return;

            try
            {
                var authenticationContext = CloudManager.CreateAuthenticationContext();
                var webAuthentication = new WebAuthentication.WebAuthentication(authenticationContext);

                // A new key pair is made on each attempt, and its private key is used only in the
                // Connect call below.
                var keyPair = Cryptography.Managed.GenerateKeyPair();
                
                var publicKey = Cryptography.Utils.EncodeToBase64UrlString(keyPair.PublicKey);

                var arguments = new System.Collections.Generic.Dictionary<string, string>();
                arguments.Add("public_key", publicKey);

                var user = webAuthentication.Authenticate(dataSource.UserName, true, arguments);

                // A null user is treated as cancellation.
                if (user == null)
                    throw new UserCancelConnectionException();

                if (DaldevelHubDataSourceManager.Connect(dataSource, user.PrivateKeyBase64Url, keyPair.PrivateKey))
                {
                    dataSource.IsLogged = true;
                }
                else
                    throw new UserCancelConnectionException();
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                dataSource.IsLogged = false;
                throw new UserCancelConnectionException();
            }
        }

        public void Logoff()
        {
            DaldevelHubDataSourceManager.Disconnect(dataSource.ID);
        }

        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            var authenticationContext = CloudManager.CreateAuthenticationContextWindowless();
            var webAuthentication = new WebAuthentication.WebAuthentication(authenticationContext);
            var refreshToken = RefreshToken;
            
            var (newRefreshToken, accessToken) =
                webAuthentication.RefreshTokenWithoutAuthenticationContext(refreshToken);

            // When either returned token is empty, the method returns without changing BearerToken
            // or the stored refresh token.
            if (string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(newRefreshToken)) 
                return;
            
            BearerToken = accessToken;
            // The old refresh token is removed before the new one is added, so only the latest
            // token stays stored for this user name.
            LucidManager.RemoveRefreshToken(dataSource.UserName);
            LucidManager.AddRefreshToken(dataSource.UserName, newRefreshToken);
        }
    }
}
