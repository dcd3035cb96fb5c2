/*
 * Asks the registered IConnectionDefinitionService, resolved on each call, whether a connection is
 * a session type. checkForTemplate is passed through unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IConnectionDefinitionService (see ServiceContainer).
    public static partial class ConnectionDefinitionService
    {
        public static IConnectionDefinitionService Instance => ServiceContainer.Resolve<IConnectionDefinitionService>();

        public static bool IsSessionType(Connection connection, bool checkForTemplate) => Instance.IsSessionType(connection, checkForTemplate);
    }
}
