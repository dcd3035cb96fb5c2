/*
 * Holds a single process-wide Azure AD sign-in setup and the last token result in static state.
 * Initialize copies the tenant, client, resource and redirect settings from a WebServerInfo, but
 * only when all four are present, and sets the validity flag that Authenticate checks.
 * Authenticate then shows an interactive sign-in view, blocks until a token arrives and returns
 * the signed-in user's displayable id. It returns null when not configured or on failure, and
 * throws to the caller if the user cancels. Initialize must run first; until then Valid is false
 * and Authenticate returns null.
 */
using System;
using System.Web;

using Daldevel.ADAL;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Business.AzureAD
{
    public static class AzureAuthManager
    {
        private static string clientID;
        private static Uri redirectUri;
        private static string resourceID;
        private static string tenantID;
        /// <summary>
        /// Set only by the Validate overloads, so it stays false until Initialize has seen all four
        /// settings.
        /// </summary>
        private static bool valid = false;

        public static AuthenticationContext AuthContext { get; set; }
        public static AuthenticationResult AuthResult { get; set; }
        public static bool Valid => valid;

        public static string Authenticate(string username)
        {
            if (valid)
            {
                try
                {
                    var authority = new Uri("https://login.microsoftonline.com/");
                    AuthContext = new AuthenticationContext(authority, tenantID, resourceID, clientID, redirectUri, username);

                    var authenticationView = new Client.Views.Login.AzureAuthenticationView();

                    // Blocks the calling thread on the async acquisition through Result; the view
                    // is passed in so the user signs in through it.
                    var authResult = AuthContext.AcquireTokenAsync(authenticationView).Result;

                    // A cancel in the view takes precedence over any returned result, so
                    // AuthResult keeps its previous value.
                    if (authenticationView.Canceled)
                    {
                        throw new UserCancelConnectionException();
                    }
                    else
                    {
                        AuthResult = authResult;
                        return authResult.UserInfo.DisplayableId;
                    }
                }
                catch (UserCancelConnectionException ex)
                {
                    // Cancellation goes on to the caller instead of being logged; every other
                    // exception is logged and falls through to return null.
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogManager.LogInfo(string.Format(MsgResources.FailedToGetOffice365TokenForUserX, username));
                    LogManager.LogError(ex);
                }
            }

            return null;
        }

        public static void Initialize(WebServerInfo wsi, string cachePath, bool alwaysPrompt, AzureInteractiveMode azureInteractiveMode)
        {
            Validate(wsi);
            // On invalid settings the previous field values stay in place; Valid being false keeps
            // Authenticate from using them.
            if (valid)
            {
                tenantID = wsi.AzureADTenantID;
                clientID = wsi.AzureADClientID;
                redirectUri = new Uri(wsi.AzureADRedirectUri);
                resourceID = wsi.AzureADResourceId;
            }
        }

        public static void LogOut()
        {
        }

        private static void Validate(WebServerInfo wsi)
        {
            // Starts true and each null or empty setting clears it, so all four must be non-empty;
            // an empty resource id alone leaves valid false.
            valid = true;

            if (string.IsNullOrEmpty(wsi.AzureADTenantID))
            {
                valid = false;
            }

            if (string.IsNullOrEmpty(wsi.AzureADClientID))
            {
                valid = false;
            }

            if (string.IsNullOrEmpty(wsi.AzureADResourceId))
            {
                valid = false;
            }

            if (string.IsNullOrEmpty(wsi.AzureADRedirectUri))
            {
                valid = false;
            }
        }

        private static void Validate(string tenantId, string clientId, string redirectUri)
        {
            // Same rule as the other overload, but over three values and without a resource id.
            valid = true;

            if (string.IsNullOrEmpty(tenantId))
            {
                valid = false;
            }

            if (string.IsNullOrEmpty(clientId))
            {
                valid = false;
            }

            if (string.IsNullOrEmpty(redirectUri))
            {
                valid = false;
            }
        }
    }
}
