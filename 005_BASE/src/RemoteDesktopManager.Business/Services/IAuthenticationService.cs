namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    /// <summary>
    /// The interface of authentication Service.
    /// </summary>
    public interface IAuthenticationService : IService
    {
        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the authentication succeeded, else false.</returns>
        bool AuthenticateUser(string user, string password);
    }
}
