/*
 * Contract behind GroupConnectionService. Its defaults reach only callers using the interface
 * directly, since the facade always passes both flags.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using System.Collections.Generic;

    public interface IGroupConnectionService : IService
    {
        List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true);
    }
}
