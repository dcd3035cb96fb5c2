/*
 * Holds resolved credentials: domain, user name and password, plus a Result flag.
 */
using System.Security;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IResolvedAuthAnvilResult
    {
        string Domain { get; }
        string Password { get; }
        bool Result { get; }
        string UserName { get; }
    }
}
