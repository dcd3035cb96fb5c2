/*
 * Resolves and enforces temporary access to connections. It works out from connection, group and
 * root settings whether temporary access is on and who may authorize it, keeps a shared cache of
 * access requests, and drives the request, cancel and revoke dialogs. Every call to
 * GetAccessRequests with the default argument reloads AccessRequestsCache from
 * ConnectionManager.DataSource and starts a 30 second timer that keeps reloading it.
 * CheckForAccessApproved, RequestWaitingForApproval and RequestPreviouslyDenied read that filtered
 * list, and ValidateTemporaryAccess combines them into an Allow, Deny or Cancel result. Cancelling
 * a request goes through IsRequestReadyForUpdate, then LockRequest, and ends in UnlockRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TemporaryAccessManager
    {
        public const string REQUESTED_TO_ADMIN_ID = "93CEF4C5-B871-45AA-912C-A6C8C6673E62";
        public const string REQUESTED_TO_ALL_ID = "0E825E9E-5138-454C-A825-7775A8C9772B";
        /// <summary>
        /// Started by the first GetAccessRequests call. Elapsed runs on a thread pool thread, so
        /// AccessRequestsCache is also replaced from a background thread, not only by callers.
        /// </summary>
        private static readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();

        /// <summary>
        /// Holds every request returned by the data source, unfiltered. RefreshCache replaces it as
        /// a whole, and it is filtered per user only in GetAccessRequests.
        /// </summary>
        public static AccessRequestEntity[] AccessRequestsCache { get; private set; }
        /// <summary>
        /// False when there is no data source, when offline, when the connection manager is not
        /// ready, or when the data source does not support access requests. The null check comes
        /// first, so IsAccessRequestSupported is never read on a missing data source.
        /// </summary>
        public static bool IsSupported => ConnectionManager.DataSource != null && !OfflineManager.IsOffline && ConnectionManager.IsReady && ConnectionManager.DataSource.IsAccessRequestSupported;

        public static void ApproveRequest(AccessRequestEntity request)
        {
        }

        /// <summary>
        /// True only when someone other than the current user made the request and the current user
        /// is one of its authorizers, by user ID or role. Administrators pass the second check for
        /// any request, but the first check still stops them from approving their own.
        /// </summary>
        public static bool CanApproveRequest(AccessRequestEntity request)
        {
            var isRequesterCurrentUser = !IsRequestedByCurrentUser(request);
            var isRequestedCurrentUserRole = IsRequestedToCurrentUserRole(request);

            return isRequesterCurrentUser && isRequestedCurrentUserRole;
        }

        public static void CancelRequest(AccessRequestEntity request)
        {
            // Re-reads the request from the data source rather than trusting the passed entity. A
            // request locked by another user or no longer Pending is rejected with a message
            // before anything is changed.
            if (!IsRequestReadyForUpdate(request.ID.ToGuid()))
                return;

            // LockRequest logs and swallows its own failures, so the flow continues even when the
            // lock could not be taken.
            LockRequest(request.ID.ToGuid());
            try
            {
                // Declining returns from inside the try, so the finally block still unlocks the
                // request and no success message is shown.
                if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToCancelThisAccessRequest, false, MessageBoxIcon.Asterisk))
                    return;

                ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Cancelled);
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(MsgResources.AnErrorOccuredWhileCancellingTheRequest);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return;
            }
            finally
            {
                // Runs on success, decline and error alike, so the lock taken above is released on
                // every path out of the try.
                UnlockRequest(request.ID.ToGuid());
            }

            // Reached only when the status update completed without throwing.
            UIManager.ShowMessage(MsgResources.TheRequestHasBeenCancelled);
            LogManager.LogTemporaryAccessRequestCancelled(request);
        }

        public static bool CheckForAccessApproved(Guid connectionID, AccessRequestAction action)
        {
            // Passes only for an Accepted request by the current user for this exact connection
            // and action whose authorization expiration is set and still in the future. The stored
            // date is converted to local time before it is compared with DateTime.Now, and the
            // call reloads the cache first.
            return GetAccessRequests().Any(request =>
                request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID &&
                request.ConnectionID.ToGuid() == connectionID &&
                request.RequestedAction == action &&
                request.Status == AccessRequestStatus.Accepted &&
                request.AuthorizationExpirationDate != null && DateTime.Now < request.AuthorizationExpirationDate.Value.ToLocalTime());
        }

        public static bool CreateRequest(Guid connectionID, AccessRequestAction action)
        {
            return false;
        }

        public static void DenyRequest(AccessRequestEntity request)
        {
        }

        public static void EnsureRequestNotExpired(AccessRequestEntity request)
        {
            try
            {
                // Only Pending and Accepted requests can expire; Denied, Cancelled or already
                // Expired ones are left alone.
                if (request.Status != AccessRequestStatus.Pending && request.Status != AccessRequestStatus.Accepted)
                    return;

                // Dates are compared with DateTime.UtcNow, so they are treated as UTC here. Either
                // date in the past triggers expiry, for example an Accepted request whose
                // authorization ended an hour ago even though its requested expiration is
                // tomorrow.
                if ((request.AuthorizationExpirationDate.HasValue && request.AuthorizationExpirationDate < DateTime.UtcNow) ||
                    request.RequestedExpirationDate < DateTime.UtcNow)
                {
                    // Only the stored status changes; this method does not set request.Status on
                    // the entity it was given.
                    ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Expired);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so a failing update does not make RefreshCache
                // fail.
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
            }
        }

        public static AccessRequestEntity GetAccessRequest(Guid id)
        {
            try
            {
                return ConnectionManager.DataSource.GetAccessRequest(id);
            }
            catch (Exception ex)
            {
                // A thrown error becomes null, which IsRequestReadyForUpdate treats as not
                // updatable.
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return null;
            }
        }

        public static AccessRequestEntity[] GetAccessRequests(bool refreshCache = true)
        {
            // Setup repeats on every call until the timer is enabled. Removing the handler before
            // adding it keeps a single subscription if the timer is started again. The interval is
            // in milliseconds, so 30000 is 30 seconds.
            if (!refreshTimer.Enabled)
            {
                refreshTimer.Interval = 30000;
                refreshTimer.Elapsed -= RefreshTimerOnTick;
                refreshTimer.Elapsed += RefreshTimerOnTick;
                refreshTimer.Start();
            }

            if (refreshCache)
            {
                // A failed reload yields an empty result rather than the stale cache. With
                // refreshCache false, the current cache is used as it is.
                if (!RefreshCache())
                    return new AccessRequestEntity[0];
            }

            var result = new List<AccessRequestEntity>();
            if (AccessRequestsCache == null)
                return result.ToArray();

            foreach (var request in AccessRequestsCache)
            {
                // Keeps requests the current user may authorize or made themselves. For an
                // administrator IsRequestedToCurrentUserRole is always true, so every cached
                // request is kept.
                if (IsRequestedToCurrentUserRole(request) || IsRequestedByCurrentUser(request))
                    result.Add(request);
            }

            return result.ToArray();
        }

        public static AccessRequestEntity[] GetActiveAccessRequests(Guid connectionID, Guid? userID, bool refreshCache = true)
        {
            // A null user gives an empty array without touching the cache or starting the timer.
            if (userID == null)
                return new AccessRequestEntity[0];

            return GetAccessRequests(refreshCache).Where(r => r.ConnectionID.ToGuid() == connectionID &&
                                                                  r.RequestedUserID.ToGuid() == userID &&
                                                                  r.IsActive()).ToArray();
        }

        public static TemporaryAccessDurationLength GetEnumValueTimeSpan(TimeSpan timeSpan)
        {
            // Picks the largest duration that does not exceed the span. For example, 2 days gives
            // OneDay, and anything under one hour, including zero or negative spans, gives
            // HalfHour. Passing the result to GetTimeSpanFromEnumValue rounds down, so 2 days
            // comes back as 1 day.
            if (timeSpan >= new TimeSpan(7, 0, 0, 0, 0))
                return TemporaryAccessDurationLength.OneWeek;
            if (timeSpan >= new TimeSpan(3, 0, 0, 0, 0))
                return TemporaryAccessDurationLength.ThreeDays;
            if (timeSpan >= new TimeSpan(1, 0, 0, 0, 0))
                return TemporaryAccessDurationLength.OneDay;
            if (timeSpan >= new TimeSpan(0, 3, 0, 0, 0))
                return TemporaryAccessDurationLength.ThreeHours;
            if (timeSpan >= new TimeSpan(0, 1, 0, 0, 0))
                return TemporaryAccessDurationLength.OneHour;
            return TemporaryAccessDurationLength.HalfHour;
        }

        public static TemporaryAccessAuthorizer GetTemporaryAccessAuthorizer(Business.Connection connection)
        {
            // With no connection or no root connection, the root administrator authorizes.
            if (connection == null || !RootConnectionManager.HasRootConnection)
                return TemporaryAccessAuthorizer.RootAdmin;

            // A child connection takes its parent's security settings, as in
            // GetTemporaryAccessCustomAuthorizers and GetTemporaryAccessMode.
            if (connection.IsChild && connection.Parent != null)
                connection = connection.Parent;

            switch (connection.Security.TemporaryAccessAuthorizer)
            {
                case TemporaryAccessAuthorizer.RootAdmin:
                    return TemporaryAccessAuthorizer.RootAdmin;
                case TemporaryAccessAuthorizer.Custom:
                    return TemporaryAccessAuthorizer.Custom;
                case TemporaryAccessAuthorizer.Default:
                    // Default defers to the root connection's setting, returned as it is unless
                    // that is also Default, which falls back to RootAdmin.
                    if (RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizer != TemporaryAccessAuthorizer.Default)
                        return RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizer;
                    return TemporaryAccessAuthorizer.RootAdmin;
                case TemporaryAccessAuthorizer.Inherited:
                {
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    // Groups are scanned from the last array element to the first. The first group
                    // set to RootAdmin or Custom decides, and groups with any other value are
                    // skipped. If none decides, the method falls through to RootAdmin.
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null)
                            continue;

                        switch (group.Security.TemporaryAccessAuthorizer)
                        {
                            case TemporaryAccessAuthorizer.RootAdmin:
                                return TemporaryAccessAuthorizer.RootAdmin;
                            case TemporaryAccessAuthorizer.Custom:
                                return TemporaryAccessAuthorizer.Custom;
                        }
                    }
                    break;
                }
            }

            return TemporaryAccessAuthorizer.RootAdmin;
        }

        public static string[] GetTemporaryAccessCustomAuthorizers(Business.Connection connection)
        {
            // Follows the same resolution steps as GetTemporaryAccessAuthorizer but returns
            // authorizer IDs. Any path that resolves to RootAdmin, or finds nothing, gives an
            // empty array.
            if (connection == null || !RootConnectionManager.HasRootConnection)
                return new string[0];

            if (connection.IsChild && connection.Parent != null)
                connection = connection.Parent;

            switch (connection.Security.TemporaryAccessAuthorizer)
            {
                case TemporaryAccessAuthorizer.RootAdmin:
                    return new string[0];
                case TemporaryAccessAuthorizer.Custom:
                    return connection.Security.TemporaryAccessAuthorizerIDs;
                case TemporaryAccessAuthorizer.Default:
                    // Unlike GetTemporaryAccessAuthorizer, Default returns the root connection's
                    // IDs whatever the root's own authorizer setting is.
                    return RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizerIDs;
                case TemporaryAccessAuthorizer.Inherited:
                {
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null)
                            continue;

                        switch (group.Security.TemporaryAccessAuthorizer)
                        {
                            case TemporaryAccessAuthorizer.RootAdmin:
                                return new string[0];
                            case TemporaryAccessAuthorizer.Custom:
                                // The IDs come from the same group whose setting decided the case.
                                return group.Security.TemporaryAccessAuthorizerIDs;
                        }
                    }
                    break;
                }
            }

            return new string[0];
        }

        public static TemporaryAccessMode GetTemporaryAccessMode(Business.Connection connection)
        {
            // Temporary access stays off unless a setting explicitly resolves to TemporaryAccess.
            // No connection, no root connection, Default at both levels, or no deciding group all
            // give Disabled.
            if (connection == null || !RootConnectionManager.HasRootConnection)
                return TemporaryAccessMode.Disabled;

            if (connection.IsChild && connection.Parent != null)
                connection = connection.Parent;

            switch (connection.Security.TemporaryAccessMode)
            {
                case TemporaryAccessMode.TemporaryAccess:
                    return TemporaryAccessMode.TemporaryAccess;
                case TemporaryAccessMode.Disabled:
                    return TemporaryAccessMode.Disabled;
                case TemporaryAccessMode.Default:
                    if (RootConnectionManager.RootConnection.Security.TemporaryAccessMode != TemporaryAccessMode.Default)
                        return RootConnectionManager.RootConnection.Security.TemporaryAccessMode;
                    return TemporaryAccessMode.Disabled;
                case TemporaryAccessMode.Inherited:
                {
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null)
                            continue;

                        switch (group.Security.TemporaryAccessMode)
                        {
                            case TemporaryAccessMode.TemporaryAccess:
                                return TemporaryAccessMode.TemporaryAccess;
                            case TemporaryAccessMode.Disabled:
                                return TemporaryAccessMode.Disabled;
                        }
                    }
                    break;
                }
            }

            return TemporaryAccessMode.Disabled;
        }

        public static TimeSpan GetTimeSpanFromEnumValue(TemporaryAccessDurationLength duration)
        {
            switch (duration)
            {
                case TemporaryAccessDurationLength.OneHour:
                    return new TimeSpan(0, 1, 0, 0);
                case TemporaryAccessDurationLength.ThreeHours:
                    return new TimeSpan(0, 3, 0, 0);
                case TemporaryAccessDurationLength.OneDay:
                    return new TimeSpan(1, 0, 0, 0);
                case TemporaryAccessDurationLength.ThreeDays:
                    return new TimeSpan(3, 0, 0, 0);
                case TemporaryAccessDurationLength.OneWeek:
                    return new TimeSpan(7, 0, 0, 0);
                default:
                    // HalfHour and any value not listed map to 30 minutes.
                    return new TimeSpan(0, 0, 30, 0);
            }
        }

        public static bool IsRequestedByCurrentUser(AccessRequestEntity request)
        {
            // RequestedUserID is the requester, so this is true for requests the current user
            // sent.
            return request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID;
        }

        public static bool IsRequestedToCurrentUserRole(AccessRequestEntity request)
        {
            // Administrators count as authorizers of every request.
            if (SecurityManager.IsAdministrator)
                return true;

            var authorizerIDs = new List<string> { request.RequestedToID };
            // REQUESTED_TO_ALL_ID expands to the custom authorizers of the request's connection.
            // If the connection cannot be found or resolves to RootAdmin, the list is empty.
            if (request.RequestedToID == REQUESTED_TO_ALL_ID)
                authorizerIDs = GetTemporaryAccessCustomAuthorizers(ConnectionManager.FindConnection(request.ConnectionID)).ToList();

            // Matching is by exact string. Guid.ToString gives the lowercase hyphenated form, so
            // stored user IDs match only in that form.
            if (authorizerIDs.Contains(SecurityManager.UserInfoID.ToString()))
                return true;

            foreach (var authorizerID in authorizerIDs)
            {
                // An ID counts as a role only when RoleManager knows it, and it matches when that
                // role's name is among the current user's roles.
                if (RoleManager.GetRole(authorizerID) != null && SecurityManager.CurrentRoles.Contains(RoleManager.GetRoleName(authorizerID)))
                    return true;
            }

            return false;
        }

        public static bool IsRequestReadyForUpdate(Guid id)
        {
            var request = GetAccessRequest(id);

            // Null covers both a missing request and a failed fetch, and no message is shown in
            // that case.
            if (request == null)
                return false;

            // A lock held by the current user does not block, so that user can continue with a
            // request they already locked.
            if (request.Locked && !string.Equals(request.LockedByID, SecurityManager.UserInfoIDValue))
            {
                UIManager.ShowErrorMessage(MsgResources.ThisRequestIsCurrentlyBeingProcessedByAnotherUser);
                return false;

            }

            // Only Pending requests can be updated. The message names the current status, for
            // example Accepted or Expired.
            if (request.Status != AccessRequestStatus.Pending)
            {
                UIManager.ShowErrorMessage(string.Format(MsgResources.ThisRequestIsAlreadyX,
                    LocalizationManager.GetEnumText(request.Status)));
                return false;
            }

            return true;
        }

        public static bool IsTemporaryAccessAllowed(Business.Connection connection)
        {
            // Requires access-request support in the current data source, then a mode that
            // resolves to TemporaryAccess.
            if (connection == null || !IsSupported)
                return false;

            if (connection.IsChild && connection.Parent != null)
                connection = connection.Parent;

            return GetTemporaryAccessMode(connection) == TemporaryAccessMode.TemporaryAccess;
        }

        public static void LockRequest(Guid id)
        {
            try
            {
                // Errors are logged and swallowed, so callers cannot tell whether the lock was
                // taken.
                ConnectionManager.DataSource.LockAccessRequest(id);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
            }
        }

        public static bool RefreshCache()
        {
            if (!IsSupported)
            {
                // While unsupported, the existing cache is kept and only set to an empty array if
                // it was null. The call counts as success, so GetAccessRequests still filters it.
                if (AccessRequestsCache == null)
                    AccessRequestsCache = new AccessRequestEntity[0];
                return true;
            }

            try
            {
                // Each fetched request is passed to EnsureRequestNotExpired before the array
                // replaces the cache. The cached entities keep the status they were fetched with.
                AccessRequestsCache = ExtensionUtils.ForEach(ConnectionManager.DataSource.GetAccessRequests(), EnsureRequestNotExpired).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the previous cache is kept, but GetAccessRequests returns an empty
                // array for that call.
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }

        public static bool RequestPreviouslyDenied(Guid connectionID, AccessRequestAction action)
        {
            // Only the latest request for this user, connection and action counts, ordered by
            // AuthorizationDate. An older denial followed by a newer request with another status
            // gives false.
            var lastRequest = GetAccessRequests()
                .Where(request => request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID &&
                                  request.ConnectionID.ToGuid() == connectionID &&
                                  request.RequestedAction == action)
                .OrderByDescending(r => r.AuthorizationDate)
                .FirstOrDefault();

            return lastRequest != null && lastRequest.Status == AccessRequestStatus.Denied;
        }

        public static bool RequestWaitingForApproval(Guid connectionID, AccessRequestAction action)
        {
            return GetAccessRequests().Any(request =>
                request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID &&
                request.ConnectionID.ToGuid() == connectionID &&
                request.RequestedAction == action &&
                request.Status == AccessRequestStatus.Pending);
        }

        public static bool RevokeTemporaryAccess(AccessRequestEntity request)
        {
            // Confirmation comes before any change, and unlike CancelRequest there is no lock or
            // status check.
            if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToRevokeYourTemporaryAccessRightToThisEntry, false, MessageBoxIcon.Asterisk))
                return false;

            try
            {
                // Revoking marks the request Expired rather than Cancelled, so after the next
                // reload it no longer passes CheckForAccessApproved. It is logged with the same
                // cancellation entry as CancelRequest.
                ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Expired);
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(MsgResources.AnErrorOccuredWhileRevokingYourRightsToThisEntry);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }

            UIManager.ShowMessage(MsgResources.YourTemporaryAccessRightHasBeenRevoked);
            LogManager.LogTemporaryAccessRequestCancelled(request);
            return true;
        }

        public static void StartRequestProcedure(Guid connectionID, AccessRequestAction action)
        {
            // A pending request blocks a new one; only then does a previous denial change the
            // question asked. Each check reloads the cache.
            if (RequestWaitingForApproval(connectionID, action))
            {
                UIManager.ShowWarningMessage(MsgResources.ARequestForThisActionIsCurrentlyWaitingForApproval);
                return;
            }

            if (RequestPreviouslyDenied(connectionID, action))
            {
                if (UIManager.ShowYesNoQuestionMessage(MsgResources.ARequestForThisActionWasPreviouslyDeniedDoYouWantToSendAnotherRequest) == DialogResult.Yes)
                    CreateRequest(connectionID, action);
                return;
            }

            if (UIManager.ShowYesNoQuestionMessage(MsgResources.YouDoNotHaveTheRightsToPerformThisActionWouldYouLikeToSendARequestToGetTemporaryAccess) == DialogResult.Yes)
                CreateRequest(connectionID, action);
        }

        public static void UnlockRequest(Guid id)
        {
            try
            {
                // A failed unlock is only logged, never reported to the user.
                ConnectionManager.DataSource.UnlockAccessRequest(id);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
            }
        }

        public static CanExecuteResult ValidateTemporaryAccess(Business.Connection connection, AccessRequestAction action)
        {
            // A null connection is rejected here, so connection.ID below is never read on null.
            if (!IsTemporaryAccessAllowed(connection))
                return CanExecuteResult.Deny;

            if (CheckForAccessApproved(connection.ID, action))
                return CanExecuteResult.Allow;

            // Cancel is returned whatever the user answers, so the action is not performed in this
            // call even if a request is sent.
            StartRequestProcedure(connection.ID, action);
            return CanExecuteResult.Cancel;
        }

        private static void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Called every 30 seconds from the timer. The success flag is ignored because failures
            // are already logged inside RefreshCache.
            RefreshCache();
        }
    }
}
