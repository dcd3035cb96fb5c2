/*
 * Holds a login outcome: domain, user name, password as a plain string, the remember-credentials
 * choice, and a cancel flag.
 */
using System.Security;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLServerLoginResult
    {
        bool Cancel { get; }
        string Domain { get; }
        string Password { get; }
        bool RememberCredentials { get; }
        string UserName { get; }
    }
}
