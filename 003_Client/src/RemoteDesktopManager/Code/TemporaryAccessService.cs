/*
 * Exposes temporary-access checks through ITemporaryAccessService by forwarding each member to the
 * static TemporaryAccessManager and returning its result unchanged. The class holds no state of
 * its own.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager
{
    using Services;
    using Managers;

    public class TemporaryAccessService : ITemporaryAccessService
    {
        #region iService

        public string ServiceName
        {
            get { return nameof(TemporaryAccessService); }
        }

        #endregion

        public bool IsSupported
        {
            get { return TemporaryAccessManager.IsSupported; }
        }

        public bool CheckForAccessApproved(Guid connectionID, AccessRequestAction action)
        {
            return TemporaryAccessManager.CheckForAccessApproved(connectionID, action);
        }

        public bool IsTemporaryAccessAllowed(Connection connection)
        {
            return TemporaryAccessManager.IsTemporaryAccessAllowed(connection);
        }

        /// <summary>
        /// Passes refreshCache as true unless the caller gives false. A null userID is forwarded as
        /// null.
        /// </summary>
        public AccessRequestEntity[] GetActiveAccessRequests(Guid connectionID, Guid? userID, bool refreshCache = true)
        {
            return TemporaryAccessManager.GetActiveAccessRequests(connectionID, userID, refreshCache);
        }

        /// <summary>
        /// The CanExecuteResult from TemporaryAccessManager for this connection and action is
        /// returned as is.
        /// </summary>
        public CanExecuteResult ValidateTemporaryAccess(Connection connection, AccessRequestAction action)
        {
            return TemporaryAccessManager.ValidateTemporaryAccess(connection, action);
        }
    }
}
