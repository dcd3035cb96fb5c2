/*
 * Decides whether an entry may be reached through temporary access, and whether a request was
 * approved. It does this by forwarding to the registered ITemporaryAccessService on each call. It
 * has no state of its own.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Data;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered ITemporaryAccessService (see ServiceContainer).
    public static class TemporaryAccessService
    {
        public static ITemporaryAccessService Instance => ServiceContainer.Resolve<ITemporaryAccessService>();

        public static bool IsTemporaryAccessAllowed(Connection connection) => Instance.IsTemporaryAccessAllowed(connection);

        /// <summary>
        /// Takes the entry's Guid instead of the Connection, together with the AccessRequestAction
        /// being checked.
        /// </summary>
        public static bool CheckForAccessApproved(Guid connectionID, AccessRequestAction action) => Instance.CheckForAccessApproved(connectionID, action);

        /// <summary>
        /// Unlike the two bool checks, this returns a CanExecuteResult, so the caller gets the
        /// service's verdict as an object.
        /// </summary>
        public static CanExecuteResult ValidateTemporaryAccess(Connection connection, AccessRequestAction action) => Instance.ValidateTemporaryAccess(connection, action);
    }
}
