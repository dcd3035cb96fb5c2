/*
 * Builds a Hub host URL and signs a user in to Hub, then refreshes that user's bearer token
 * without a browser window. Login makes a fresh key pair and sends its base64url public key as the
 * "public_key" extra claim during authentication. It then hands the authenticated user's key and
 * the new private key to DaldevelHubCredentialManager.Connect and returns the private key string
 * that call yields. The refresh path reads the refresh token kept by LucidManager under the
 * username, asks a windowless context for a new token pair, and swaps the stored entry.
 */
using System;
using System.Collections.Generic;
using Daldevel.Cloud.ApiWrapper;
using Daldevel.RemoteDesktopManager.Business.WebAuthentication;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Cryptography;
using Devolution.RemoteDesktopManager.Managers;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubCredentialWebAuthentication
    {
        readonly string host;
        readonly string username;
        public HubCredentialWebAuthentication(string host, string username)
        {
            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = "https://" + host;
            }

            this.host = host;
            this.username = username;
        }

        /// <summary>
        /// Public setter; in this class it is only assigned by
        /// RefreshBearerTokenWithoutBrowserWindow after a successful refresh.
        /// </summary>
        public string BearerToken { get; set; }

        public bool IsLogged { get; private set; }

        public string RefreshToken
        {
            // Read from LucidManager on every access, so it reflects whatever was last stored for
            // this username.
            get { return LucidManager.GetRefreshToken(username); }
        }

        public string Login()
        {
            try
            {
                var auth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContext());

                var keyPair = Managed.GenerateKeyPair();
                var publicKeyBase64Url = Daldevel.Cryptography.Utils.EncodeToBase64UrlString(keyPair.PublicKey);

                var extraClaims = new Dictionary<string, string> { { "public_key", publicKeyBase64Url } };

                // Passing true is the second argument of Authenticate; the extra claims carry the
                // public half of the key pair made above.
                var user = auth.Authenticate(username, true, extraClaims);

                if (user == null)
                {
                    // Thrown inside the try, so it is caught below, logged, and replaced by a new
                    // UserCancelConnectionException.
                    throw new UserCancelConnectionException();
                }

                // Connect receives this instance as well as the host, so it can use this object's
                // state during the connection.
                var (userResult, privateKeyReceived) =
                    DaldevelHubCredentialManager.Connect(this, this.host, username, user.PrivateKeyBase64Url, keyPair.PrivateKey);

                if (userResult)
                {
                    this.IsLogged = true;
                    return privateKeyReceived;
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
            }
            catch (Exception e)
            {
                // Every failure path, including the deliberate throws above, ends here. The error
                // is logged, IsLogged is cleared and callers see only
                // UserCancelConnectionException.
                LogManager.LogSilentError(e);
                this.IsLogged = false;
                throw new UserCancelConnectionException();
            }
        }

        public void RefreshBearerTokenWithoutBrowserWindow()
        {
            WebAuthentication.WebAuthentication auth = new WebAuthentication.WebAuthentication(CloudManager.CreateAuthenticationContextWindowless());
            string refreshToken = RefreshToken;
            
            (string privateKey, string bearerToken) = auth.RefreshTokenWithoutAuthenticationContext(refreshToken);

            // When either returned value is null or empty, BearerToken and the stored refresh
            // token both stay unchanged and no error is raised.
            if (!string.IsNullOrEmpty(bearerToken) && !string.IsNullOrEmpty(privateKey))
            {
                BearerToken = bearerToken;
                // Remove then add replaces the stored entry for this username with the returned
                // privateKey value.
                LucidManager.RemoveRefreshToken(username);
                LucidManager.AddRefreshToken(username, privateKey);
            }
        }
    }
}
