/*
 * Signs a hub personal data source in and out and keeps its web tokens. Login runs a browser-based
 * authentication that sends a freshly generated public key. It then connects the data source using
 * the private key returned for the user together with the local private key.
 * RefreshBearerTokenWithoutBrowserWindow trades the stored refresh token for new tokens without a
 * window. The refresh token itself is kept in LucidManager, keyed by the data source user name.
 */
using System;
using System.Collections.Generic;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalWebAuthentication
    {
        private readonly HubPersonalConnectionDataSource dataSource;

        public HubPersonalWebAuthentication(HubPersonalConnectionDataSource dataSource)
        {
            this.dataSource = dataSource;
        }
        
        public string BearerToken { get; set; }
        /// <summary>
        /// Read from LucidManager on every access, so it returns the last value saved by the
        /// refresh method.
        /// </summary>
        public string RefreshToken => LucidManager.GetRefreshToken(dataSource.UserName);
        public string AuthenticatedUserId { get; set; }

        public void Login()
        {
            // Already logged in: nothing is done, and no new key pair is generated.
            if (dataSource.IsLogged)
                return;

            try
            {
                var webAuth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContext());

                KeyPair keyPair = Managed.GenerateKeyPair();
                var publicKeyBase64 = Cryptography.Utils.EncodeToBase64UrlString(keyPair.PublicKey);
                Dictionary<string, string> requestData = new Dictionary<string, string>
                {
                    { "public_key", publicKeyBase64 }
                };
                var user = webAuth.Authenticate(dataSource.UserName, true, requestData);

                if (user == null)
                    throw new UserCancelConnectionException();
                
                if (DaldevelHubPersonalDataSourceManager.Connect(dataSource, user.PrivateKeyBase64Url, keyPair.PrivateKey))
                {
                    dataSource.IsLogged = true;
                    AuthenticatedUserId = user.UserId;
                }
                else
                    throw new UserCancelConnectionException();
            }
            catch (Exception e)
            {
                // Every failure ends here, including a null user, a failed Connect and the
                // cancellations thrown above. It is logged silently, the data source is marked
                // logged out, and callers see a single UserCancelConnectionException.
                LogManager.LogSilentError(e);
                dataSource.IsLogged = false;
                throw new UserCancelConnectionException();
            }
        }

        public void Logoff()
        {
            DaldevelHubPersonalDataSourceManager.Disconnect(dataSource.ID);
        }
        
        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            var context = CloudManager.CreateAuthenticationContextWindowless();
            var webAuth = new WebAuthentication.WebAuthentication(context);
            var refreshToken = RefreshToken;
            
            (var refreshTokenResult, var bearerTokenResult) = webAuth.RefreshTokenWithoutAuthenticationContext(refreshToken);

            // If either token comes back empty, nothing changes and the old refresh token stays
            // stored.
            if (string.IsNullOrEmpty(bearerTokenResult) || string.IsNullOrEmpty(refreshTokenResult))
                return;
            
            BearerToken = bearerTokenResult;
            
            LucidManager.RemoveRefreshToken(dataSource.UserName);
            LucidManager.AddRefreshToken(dataSource.UserName, refreshTokenResult);
        }
    }
}
