/*
 * Forwards refresh-token storage, lookup and removal, all keyed by username, to LucidManager. It
 * also supplies the login window used for Lucid authentication.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Client.Views.Login;

namespace Client
{
    public class LucidService : ILucidService
    {
        public string ServiceName => "LucidService";

        public void AddRefreshToken(string username, string refreshToken)
        {
            LucidManager.AddRefreshToken(username, refreshToken);
        }

        /// <summary>
        /// Builds a new view on every call, so no window is reused between logins.
        /// </summary>
        public IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow()
        {
            return new LucidAuthenticationView();
        }

        public string GetRefreshToken(string username)
        {
            return LucidManager.GetRefreshToken(username);
        }

        public void RemoveRefreshToken(string username)
        {
            LucidManager.RemoveRefreshToken(username);
        }
    }
}
