/*
 * Tracks temporary access requests, where a user without rights to a connection asks for access
 * and an authorized approver approves or denies it, and the requester can cancel or revoke it.
 * Requests are stored in the current data source and mirrored in a static cache. Any
 * GetAccessRequests call refreshes the cache by default, and a 30-second timer started on the
 * first call also refreshes it. Approve, deny and cancel share one sequence: re-read and check the
 * request, lock it, prompt the user, write to the data source, and unlock it in a finally block.
 * Mode and authorizer settings are resolved from the connection, or its parent, through the root
 * connection or inherited groups. ValidateTemporaryAccess combines these steps into a single
 * allow, refuse or pending answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    /// <summary>
    /// All state is static, so the cache and the timer are shared by every caller in the process.
    /// </summary>
    public static class TemporaryAccessManager
    {
        #region Fields

        public const string REQUESTED_TO_ADMIN_ID = "93CEF4C5-B871-45AA-912C-A6C8C6673E62";

        /// <summary>
        /// When a request's RequestedToID equals this marker, IsRequestedToCurrentUserRole replaces
        /// that single target with the custom authorizer list resolved for the request's
        /// connection.
        /// </summary>
        public const string REQUESTED_TO_ALL_ID = "0E825E9E-5138-454C-A825-7775A8C9772B";

        /// <summary>
        /// One timer serves the whole class. GetAccessRequests starts it lazily, and
        /// RefreshTimerOnTick stops it and restarts it around each refresh.
        /// </summary>
        private static readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();

        #endregion



        #region Properties

        /// <summary>
        /// Holds the unfiltered requests from the last successful fetch, and GetAccessRequests
        /// filters them per user. It is null until the first RefreshCache. A failed fetch leaves
        /// the previous array in place.
        /// </summary>
        public static AccessRequestEntity[] AccessRequestsCache { get; private set; }



        public static bool IsReady
        {
            get
            {
                // A null data source passes the first clause, but IsSupported is false on null, so
                // the whole result is false when there is no data source.
                return ((ConnectionManager.DataSource == null || ConnectionManager.DataSource.IsAccessRequestReady) && IsSupported && !OfflineManager.IsOffline && ConnectionManager.IsReady);
            }
        }



        public static bool IsSupported
        {
            get
            {
                // Requires a data source, a current repository other than the none repository, and
                // a data source that reports access-request support.
                return ConnectionManager.DataSource != null && (!RepositoryManager.IsNoneRepositoryCurrent && ConnectionManager.DataSource.IsAccessRequestSupported);
            }
        }

        #endregion



        #region Methods

        public static void ApproveRequest(AccessRequestEntity request)
        {
            // This re-reads the request from the data source, so the lock and status checks use
            // current values rather than the possibly stale entity passed in.
            if (!IsRequestReadyForUpdate(request.ID.ToGuid())) return;
            // The lock is taken before the dialog opens, so other approvers are refused while this
            // user edits. A failure to lock is only logged.
            LockRequest(request.ID.ToGuid());
            // The ID is captured before the dialog because the dialog's result can be null when
            // cancelled, and the unlock in finally still needs the ID.
            var requestID = request.ID.ToGuid();
            request = Kernel.UIService.PromptTemporaryAccessResponseDialog(request, AccessRequestStatus.Approved);
            try
            {
                // Returning inside the try block still runs finally, so cancelling the dialog
                // releases the lock without a write or a success message.
                if (request == null) return;
                // The approval records the current Windows user name and the expiry date chosen in
                // the dialog.
                ConnectionManager.DataSource.ApproveAccessRequest(request.ID.ToGuid(), request.AuthorizationMessage, SecurityManager.CurrentWindowsUserName, request.AuthorizationExpirationDate);
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.AnErrorOccuredWhileApprovingTheRequest, false);
                LogManager.LogSilentError(ex);
                // On failure the success message and the approval log are skipped, while finally
                // still unlocks.
                return;
            }
            finally
            {
                UnlockRequest(requestID);
            }

            Kernel.UIService.ShowMessage(MsgResources.TheRequestHasBeenApproved);
            LogManager.LogTemporaryAccessRequestApproved(request);
        }



        /// <summary>
        /// A user never approves their own request, even as an administrator, because the
        /// own-request test is combined with the role test through &amp;&amp;.
        /// </summary>
        public static bool CanApproveRequest(AccessRequestEntity request)
        {
            return !IsRequestedByCurrentUser(request) && IsRequestedToCurrentUserRole(request);
        }



        public static void CancelRequest(AccessRequestEntity request)
        {
            // There is no response dialog here, only a confirmation. The ID for unlocking is read
            // from the entity passed in.
            if (!IsRequestReadyForUpdate(request.ID.ToGuid())) return;
            LockRequest(request.ID.ToGuid());
            try
            {
                // Declining returns through finally, so the lock is released and the status is
                // left unchanged.
                if (!Kernel.UIService.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToCancelThisAccessRequest))
                {
                    return;
                }

                ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Cancelled);
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.AnErrorOccuredWhileCancellingTheRequest, false);
                LogManager.LogSilentError(ex);
                return;
            }
            finally
            {
                UnlockRequest(request.ID.ToGuid());
            }

            Kernel.UIService.ShowMessage(MsgResources.TheRequestHasBeenCancelled);
            LogManager.LogTemporaryAccessRequestCancelled(request);
        }



        public static bool CheckForAccessApproved(Guid connectionID, AccessRequestAction action)
        {
            // With the default refresh, the cache is first reloaded from the data source. The
            // stored expiry is converted to local time before it is compared with DateTime.Now. An
            // approval without an expiry date never counts.
            return GetAccessRequests().Any(request => request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID
                                                      && request.ConnectionID.ToGuid() == connectionID
                                                      && request.RequestedAction == action
                                                      && request.Status == AccessRequestStatus.Approved
                                                      && request.AuthorizationExpirationDate.HasValue
                                                      && DateTime.Now < request.AuthorizationExpirationDate.Value.ToLocalTime());
        }



        /// <summary>
        /// Returns false both when the user cancels the request dialog and when the write fails.
        /// Only a request that was sent shows the confirmation and is logged.
        /// </summary>
        public static bool CreateRequest(Guid connectionID, AccessRequestAction action)
        {
            AccessRequestEntity entity;

            try
            {
                entity = Kernel.UIService.PromptTemporaryAccessRequestDialog(connectionID, action);
                if (entity == null) return false;
                ConnectionManager.DataSource.CreateAccessRequest(entity);
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.AnErrorOccuredWhileSendingTheRequest, false);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }

            Kernel.UIService.ShowMessage(MsgResources.TheRequestHasBeenSent);
            LogManager.LogTemporaryAccessRequestSent(entity);
            return true;
        }



        public static void DenyRequest(AccessRequestEntity request)
        {
            // Follows the same check, lock, prompt, write and unlock order as ApproveRequest, but
            // passes no expiry date to the data source.
            if (!IsRequestReadyForUpdate(request.ID.ToGuid())) return;
            LockRequest(request.ID.ToGuid());
            var requestID = request.ID.ToGuid();
            request = Kernel.UIService.PromptTemporaryAccessResponseDialog(request, AccessRequestStatus.Denied);
            try
            {
                if (request == null) return;
                ConnectionManager.DataSource.DenyAccessRequest(request.ID.ToGuid(), request.AuthorizationMessage, SecurityManager.CurrentWindowsUserName);
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.AnErrorOccuredWhileDenyingTheRequest, false);
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return;
            }
            finally
            {
                UnlockRequest(requestID);
            }

            Kernel.UIService.ShowMessage(MsgResources.TheRequestHasBeenDenied);
            LogManager.LogTemporaryAccessRequestDenied(request);
        }



        /// <summary>
        /// Only pending or approved requests can expire. Denied, cancelled and already expired ones
        /// are left as they are. The authorization expiry passing, or the requested expiry passing
        /// when no authorization expiry is set, marks the request Expired.
        /// </summary>
        public static void EnsureRequestNotExpired(AccessRequestEntity request)
        {
            try
            {
                if (request.Status != AccessRequestStatus.Pending && request.Status != AccessRequestStatus.Approved) return;

                // Times are compared in UTC. For example, an approved request whose authorization
                // expiry was an hour ago becomes Expired. A pending request with no authorization
                // expiry is judged by RequestedExpirationDate instead.
                if ((request.AuthorizationExpirationDate != null && request.AuthorizationExpirationDate < DateTime.UtcNow) || (request.AuthorizationExpirationDate == null && request.RequestedExpirationDate < DateTime.UtcNow))
                {
                    // Only the stored status is written here, through the request's ID.
                    ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Expired);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so RefreshCache keeps going and still caches the fetched
                // requests.
                LogManager.LogSilentError(ex);
            }
        }



        public static AccessRequestEntity GetAccessRequest(Guid id)
        {
            try
            {
                // Any data source error gives null, which IsRequestReadyForUpdate treats as not
                // ready.
                return ConnectionManager.DataSource.GetAccessRequest(id);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }



        public static AccessRequestEntity[] GetAccessRequests(bool refreshCache = true)
        {
            // The handler is removed before it is added, so restarting the timer never attaches it
            // twice.
            if (!refreshTimer.Enabled)
            {
                // 30000 milliseconds gives one background refresh every 30 seconds.
                refreshTimer.Interval = 30000;
                refreshTimer.Elapsed -= RefreshTimerOnTick;
                refreshTimer.Elapsed += RefreshTimerOnTick;
                refreshTimer.Start();
            }

            if (refreshCache)
            {
                // When a fresh fetch fails, an empty array is returned rather than stale cached
                // data.
                if (!RefreshCache())
                {
                    return new AccessRequestEntity[0];
                }
            }

            var requests = new List<AccessRequestEntity>();

            if (AccessRequestsCache == null) return requests.ToArray();

            foreach (var request in AccessRequestsCache)
            {
                // The caller sees requests they may approve, which for administrators means every
                // request, together with their own requests.
                if (IsRequestedToCurrentUserRole(request)
                    || IsRequestedByCurrentUser(request))
                {
                    requests.Add(request);
                }
            }

            return requests.ToArray();
        }



        public static AccessRequestEntity[] GetActiveAccessRequests(Guid connectionID, Guid? userID, bool refreshCache = true)
        {
            // A null user gives an empty array without reading the cache or starting the timer.
            if (userID == null) return new AccessRequestEntity[0];
            // Whether a request is active is decided by the entity's own IsActive.
            return GetAccessRequests(refreshCache).Where(r => r.ConnectionID.ToGuid() == connectionID && r.RequestedUserID.ToGuid() == userID && r.IsActive()).ToArray();
        }



        /// <summary>
        /// Maps a span to the largest bucket it reaches. For example, 2 days is under 3 days but at
        /// least 1 day, so it gives OneDay. Anything under an hour, including zero or a negative
        /// span, gives ThirtyMinutes.
        /// </summary>
        public static TemporaryAccessDurationLength GetEnumValueTimeSpan(TimeSpan timeSpan)
        {
            if (timeSpan >= TimeSpan.FromDays(7))
            {
                return TemporaryAccessDurationLength.SevenDays;
            }
            if (timeSpan >= TimeSpan.FromDays(3))
            {
                return TemporaryAccessDurationLength.ThreeDays;
            }
            if (timeSpan >= TimeSpan.FromDays(1))
            {
                return TemporaryAccessDurationLength.OneDay;
            }
            if (timeSpan >= TimeSpan.FromHours(3))
            {
                return TemporaryAccessDurationLength.ThreeHours;
            }
            if (timeSpan >= TimeSpan.FromHours(1))
            {
                return TemporaryAccessDurationLength.OneHour;
            }

            return TemporaryAccessDurationLength.ThirtyMinutes;
        }



        public static TemporaryAccessAuthorizer GetTemporaryAccessAuthorizer(Connection connection)
        {
            // With no connection or no root connection, requests default to rights administrators.
            if (connection == null || !RootConnectionManager.HasRootConnection) return TemporaryAccessAuthorizer.RightsAdmin;
            // A child connection is judged by its parent's security settings.
            if (connection.IsChild && connection.Parent != null)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.TemporaryAccessAuthorizer)
            {
                case TemporaryAccessAuthorizer.RightsAdmin:
                    return TemporaryAccessAuthorizer.RightsAdmin;
                case TemporaryAccessAuthorizer.CustomAdminOrUser:
                    return TemporaryAccessAuthorizer.CustomAdminOrUser;
                case TemporaryAccessAuthorizer.InheritFromParent:
                    // InheritFromParent takes the root connection's setting. If the root also
                    // inherits, it falls back to RightsAdmin.
                    if (RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizer != TemporaryAccessAuthorizer.InheritFromParent)
                    {
                        return RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizer;
                    }
                    return TemporaryAccessAuthorizer.RightsAdmin;
                case TemporaryAccessAuthorizer.InheritFromGroup:
                    // The true argument is passed through to GetInheritedGroups.
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

                    // The loop starts at the last group, so the last group in the array with an
                    // explicit setting decides. Null groups and groups that themselves inherit are
                    // skipped. If nothing is explicit, break falls through to RightsAdmin.
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null) continue;
                        switch (group.Security.TemporaryAccessAuthorizer)
                        {
                            case TemporaryAccessAuthorizer.InheritFromParent:
                            case TemporaryAccessAuthorizer.InheritFromGroup:
                                continue;
                            case TemporaryAccessAuthorizer.RightsAdmin:
                                return TemporaryAccessAuthorizer.RightsAdmin;
                            case TemporaryAccessAuthorizer.CustomAdminOrUser:
                                return TemporaryAccessAuthorizer.CustomAdminOrUser;
                        }
                    }
                    break;
            }

            return TemporaryAccessAuthorizer.RightsAdmin;
        }



        public static string[] GetTemporaryAccessCustomAuthorizers(Connection connection)
        {
            // Returns an empty array, never null, when there is no connection or root.
            if (connection == null || !RootConnectionManager.HasRootConnection) return new string[] { };
            if (connection.IsChild && connection.Parent != null)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.TemporaryAccessAuthorizer)
            {
                case TemporaryAccessAuthorizer.RightsAdmin:
                    return new string[] { };
                case TemporaryAccessAuthorizer.CustomAdminOrUser:
                    // The ID strings are matched in IsRequestedToCurrentUserRole against the
                    // user's ID or against role IDs.
                    return connection.Security.TemporaryAccessAuthorizerIDs;
                case TemporaryAccessAuthorizer.InheritFromParent:
                    return RootConnectionManager.RootConnection.Security.TemporaryAccessAuthorizerIDs;
                case TemporaryAccessAuthorizer.InheritFromGroup:
                    // The groups are walked from last to first as in GetTemporaryAccessAuthorizer.
                    // A group set to RightsAdmin ends the search with no custom IDs.
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null) continue;
                        switch (group.Security.TemporaryAccessAuthorizer)
                        {
                            case TemporaryAccessAuthorizer.InheritFromParent:
                            case TemporaryAccessAuthorizer.InheritFromGroup:
                                continue;
                            case TemporaryAccessAuthorizer.RightsAdmin:
                                return new string[] { };
                            case TemporaryAccessAuthorizer.CustomAdminOrUser:
                                return group.Security.TemporaryAccessAuthorizerIDs;
                        }
                    }
                    break;
            }

            return new string[] { };
        }



        public static TemporaryAccessMode GetTemporaryAccessMode(Connection connection)
        {
            // Every path that does not resolve ends in Disabled, so access is only enabled by an
            // explicit Enabled on the connection, the root or a group.
            if (connection == null || !RootConnectionManager.HasRootConnection) return TemporaryAccessMode.Disabled;
            if (connection.IsChild && connection.Parent != null)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.TemporaryAccessMode)
            {
                case TemporaryAccessMode.Enabled:
                    return TemporaryAccessMode.Enabled;
                case TemporaryAccessMode.Disabled:
                    return TemporaryAccessMode.Disabled;
                case TemporaryAccessMode.InheritFromParent:
                    // If the root also says InheritFromParent, the mode is Disabled.
                    if (RootConnectionManager.RootConnection.Security.TemporaryAccessMode != TemporaryAccessMode.InheritFromParent)
                    {
                        return RootConnectionManager.RootConnection.Security.TemporaryAccessMode;
                    }
                    return TemporaryAccessMode.Disabled;
                case TemporaryAccessMode.InheritFromGroup:
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);

                    // The last group in the array with an explicit mode decides. Skipped and null
                    // groups fall through to Disabled.
                    for (var i = groups.Length - 1; i > -1; i--)
                    {
                        var group = groups[i];
                        if (group == null) continue;
                        switch (group.Security.TemporaryAccessMode)
                        {
                            case TemporaryAccessMode.InheritFromParent:
                            case TemporaryAccessMode.InheritFromGroup:
                                continue;
                            case TemporaryAccessMode.Enabled:
                                return TemporaryAccessMode.Enabled;
                            case TemporaryAccessMode.Disabled:
                                return TemporaryAccessMode.Disabled;
                        }
                    }
                    break;
            }

            return TemporaryAccessMode.Disabled;
        }



        /// <summary>
        /// This is the inverse of GetEnumValueTimeSpan. Each returned span sits exactly on a bucket
        /// boundary, so converting it back gives the same value. An unknown value gives 30 minutes.
        /// </summary>
        public static TimeSpan GetTimeSpanFromEnumValue(TemporaryAccessDurationLength duration)
        {
            switch (duration)
            {
                case TemporaryAccessDurationLength.ThirtyMinutes:
                    return new TimeSpan(0, 30, 0);
                case TemporaryAccessDurationLength.OneHour:
                    return new TimeSpan(1, 0, 0);
                case TemporaryAccessDurationLength.ThreeHours:
                    return new TimeSpan(3, 0, 0);
                case TemporaryAccessDurationLength.OneDay:
                    return new TimeSpan(1, 0, 0, 0);
                case TemporaryAccessDurationLength.ThreeDays:
                    return new TimeSpan(3, 0, 0, 0);
                case TemporaryAccessDurationLength.SevenDays:
                    return new TimeSpan(7, 0, 0, 0);
            }
            return new TimeSpan(0, 30, 0);
        }



        public static bool IsRequestedByCurrentUser(AccessRequestEntity request)
        {
            // Compares the request's user ID as a Guid with the signed-in user's info ID.
            return request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID;
        }



        public static bool IsRequestedToCurrentUserRole(AccessRequestEntity request)
        {
            // Administrators count as approvers for every request, so they see all requests in
            // GetAccessRequests.
            if (SecurityManager.IsAdministrator) return true;

            var approvers = new List<string>() { request.RequestedToID };

            if (request.RequestedToID == REQUESTED_TO_ALL_ID)
            {
                // The connection is looked up by the request's ConnectionID. If the resolved
                // authorizer is not custom, or the connection is null, the list is empty and
                // non-administrators get false.
                approvers = GetTemporaryAccessCustomAuthorizers(EngineCurrencyManager.DataSourceEngine.FindConnection(request.ConnectionID)).ToList();
            }

            // List.Contains compares strings exactly, so a stored ID only matches the lowercase
            // hyphenated form that Guid.ToString gives.
            if (approvers.Contains(SecurityManager.UserInfoID.ToString()))
            {
                return true;
            }

            foreach (var requestedToID in approvers)
            {
                // Each approver ID is also tried as a role ID. A match needs the role's user
                // security name to be among the current user's roles.
                var role = RoleManager.GetRole(requestedToID);

                if (role != null && SecurityManager.CurrentRoles.Contains(role.UserSecurity.Name))
                {
                    return true;
                }
            }

            return false;
        }



        public static bool IsRequestReadyForUpdate(Guid id)
        {
            // A read failure returns false silently apart from the log, while the two checks below
            // show a message before refusing.
            var entity = GetAccessRequest(id);

            if (entity == null) return false;

            // A lock held by the current user does not block, so a user can act again on a request
            // they locked themselves.
            if (entity.Locked && !String.Equals(entity.LockedByID, SecurityManager.UserInfoIDValue))
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.ThisRequestIsCurrentlyBeingProcessedByAnotherUser, false);
                return false;
            }

            // Only pending requests can be approved, denied or cancelled. The message names the
            // current status, for example an already approved request.
            if (entity.Status != AccessRequestStatus.Pending)
            {
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.ThisRequestIsAlreadyX, LocalizationManager.GetEnumText(entity.Status)), false);
                return false;
            }

            return true;
        }



        public static bool IsTemporaryAccessAllowed(Connection connection)
        {
            // Access also needs the data source to be ready, so being offline or having no
            // repository refuses it.
            if (connection == null || !IsReady) return false;
            if (connection.IsChild && connection.Parent != null)
            {
                connection = connection.Parent;
            }
            return GetTemporaryAccessMode(connection) == TemporaryAccessMode.Enabled ? true : false;
        }



        public static void LockRequest(Guid id)
        {
            try
            {
                // A failure is only logged, and the caller continues as if the lock had been
                // taken.
                ConnectionManager.DataSource.LockAccessRequest(id);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }



        public static bool RefreshCache()
        {
            // Not being ready counts as success with an empty cache, so GetAccessRequests returns
            // the current filtered cache, or nothing, instead of an error.
            if (!IsReady)
            {
                if (AccessRequestsCache == null)
                {
                    AccessRequestsCache = new AccessRequestEntity[0];
                }
                return true;
            }

            try
            {
                // Each fetched request goes through EnsureRequestNotExpired before caching, which
                // writes Expired statuses back to the data source.
                AccessRequestsCache = ConnectionManager.DataSource.GetAccessRequests().ForEach(EnsureRequestNotExpired).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }



        public static bool RequestPreviouslyDenied(Guid connectionID, AccessRequestAction action)
        {
            // Takes the current user's most recent request for this connection and action, ordered
            // by AuthorizationDate. A newer request with another status hides an older denial.
            var previousRequest = GetAccessRequests()
                .Where(request => request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID
                                  && request.ConnectionID.ToGuid() == connectionID
                                  && request.RequestedAction == action)
                .OrderByDescending(r => r.AuthorizationDate)
                .FirstOrDefault();

            return previousRequest != null && previousRequest.Status == AccessRequestStatus.Denied;
        }



        public static bool RequestWaitingForApproval(Guid connectionID, AccessRequestAction action)
        {
            // Any pending request by the current user for the same connection and action counts,
            // regardless of its dates.
            return GetAccessRequests().Any(request => request.RequestedUserID.ToGuid() == SecurityManager.UserInfoID
                                                      && request.ConnectionID.ToGuid() == connectionID
                                                      && request.RequestedAction == action
                                                      && request.Status == AccessRequestStatus.Pending);
        }



        public static bool RevokeTemporaryAccess(AccessRequestEntity request)
        {
            // No lock or status check is made before revoking.
            if (!Kernel.UIService.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToRevokeYourTemporaryAccessRightToThisEntry))
            {
                return false;
            }

            try
            {
                // Revocation stores Expired, the same status a timeout produces, so
                // CheckForAccessApproved stops finding the request approved.
                ConnectionManager.DataSource.UpdateAccessRequestStatus(request.ID.ToGuid(), AccessRequestStatus.Expired);
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.AnErrorOccuredWhileRevokingYourRightsToThisEntry, false);
                LogManager.LogSilentError(ex);
                return false;
            }

            Kernel.UIService.ShowMessage(MsgResources.YourTemporaryAccessRightHasBeenRevoked);
            // Revocation is logged through the cancelled-request logger.
            LogManager.LogTemporaryAccessRequestCancelled(request);
            return true;
        }



        public static void StartRequestProcedure(Guid connectionID, AccessRequestAction action)
        {
            // A pending request blocks a duplicate. Each of the two checks calls GetAccessRequests
            // with a refresh, so up to two fetches happen here.
            if (RequestWaitingForApproval(connectionID, action))
            {
                Kernel.UIService.ShowWarningMessage(MsgResources.ARequestForThisActionIsCurrentlyWaitingForApproval, false);
                return;
            }

            // The denial prompt takes the place of the generic prompt, and either way the method
            // ends after it.
            if (RequestPreviouslyDenied(connectionID, action))
            {
                if (Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.ARequestForThisActionWasPreviouslyDeniedDoYouWantToSendAnotherRequest) == System.Windows.Forms.DialogResult.Yes)
                {
                    CreateRequest(connectionID, action);
                }
                return;
            }

            if (Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.YouDoNotHaveTheRightsToPerformThisActionWouldYouLikeToSendARequestToGetTemporaryAccess) == System.Windows.Forms.DialogResult.Yes)
            {
                CreateRequest(connectionID, action);
            }
        }



        public static void UnlockRequest(Guid id)
        {
            try
            {
                // A failure is only logged. The callers in this class call this method from
                // finally blocks.
                ConnectionManager.DataSource.UnlockAccessRequest(id);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }



        public static CanExecuteResult ValidateTemporaryAccess(Connection connection, AccessRequestAction action)
        {
            // A null connection is refused here, before connection.ID is read below.
            if (!IsTemporaryAccessAllowed(connection))
            { 
                return CanExecuteResult.Refused;
            }

            if (CheckForAccessApproved(connection.ID, action))
            {
                return CanExecuteResult.Allow;
            }

            // TemporaryAccessPending is returned whatever the user answers, including when a
            // pending request already exists or the user declines.
            StartRequestProcedure(connection.ID, action);
            return CanExecuteResult.TemporaryAccessPending;
        }



        private static void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Stopping the timer first keeps a slow refresh from overlapping the next tick. Start
            // in finally restarts it even if Invoke throws, and the next tick comes 30 seconds
            // after the restart.
            refreshTimer.Stop();
            try
            {
                ThreadManager.Invoke(() => RefreshCache());
            }
            finally
            {
                refreshTimer.Start();
            }
        }

        #endregion
    }
}
