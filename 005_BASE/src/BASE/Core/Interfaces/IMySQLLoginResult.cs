/*
 * Holds a login outcome: a cancel flag, a user name and a SecureString password.
 */
using System.Security;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IMySQLLoginResult
    {
        bool Cancel { get; }
        SecureString Password { get; }
        string UserName { get; }
    }
}
