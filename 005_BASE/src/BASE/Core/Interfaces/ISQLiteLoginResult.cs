/*
 * Holds a database password prompt outcome: a cancel flag and the password.
 */
using System.Security;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISQLiteLoginResult
    {
        bool Cancel { get; }
        string Password { get; }
    }
}
