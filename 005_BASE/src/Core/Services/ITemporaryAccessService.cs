/*
 * Declares temporary-access checks for connections. It covers whether the feature is supported,
 * whether a connection allows temporary access, whether an approved request exists for an action,
 * the active requests, and a combined validation result.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Data;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITemporaryAccessService : IService
    {
        bool IsSupported { get; }
        bool IsTemporaryAccessAllowed(Connection connection);
        bool CheckForAccessApproved(Guid connectionID, AccessRequestAction action);
        /// <summary>
        /// userID may be null, and refreshCache defaults to true.
        /// </summary>
        AccessRequestEntity[] GetActiveAccessRequests(Guid connectionID, Guid? userID, bool refreshCache = true);
        CanExecuteResult ValidateTemporaryAccess(Connection connection, AccessRequestAction action);
    }
}
