/*
 * Stores refresh tokens by username, with add, get and remove, and supplies an authentication
 * browser window.
 */
using Daldevel.IdentityModel;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ILucidService : IService
    {
        void AddRefreshToken(string username, string refreshToken);
        IDaldevelAuthenticationBrowser GetLucidAuthenticationWindow();
        string GetRefreshToken(string username);
        void RemoveRefreshToken(string username);
    }
}
