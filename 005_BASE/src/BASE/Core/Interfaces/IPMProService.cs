/*
 * Reads the account name and password for a credentials connection, and resolves a stored token
 * into a local one.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPMProService : IService
    {
        string GetAccountName(CredentialsConnection connection);
        string GetPassword(CredentialsConnection connection);
        string ResolveLocalToken(string storedToken);
    }
}
