/*
 * Builds grouped connection lists by handing a Connection array and two flags to the registered
 * IGroupConnectionService.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Collections.Generic;

    // Static access to the registered IGroupConnectionService (see ServiceContainer).
    public static class GroupConnectionService
    {
        public static IGroupConnectionService Instance => ServiceContainer.Resolve<IGroupConnectionService>();

        /// <summary>
        /// Both flags are always passed explicitly, so callers of this facade get its defaults
        /// (false, true) whatever the interface declares. C# bakes defaults into each call site, so
        /// changing them here reaches callers only once they are recompiled.
        /// </summary>
        public static List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true) => Instance.GetConnectionGroupList(connections, showCredentialGroupOnly, loadCredentialsInSessions);
    }
}
