/*
 * Decides whether a connection may be opened or acted on, and edits its status fields.
 * ProcessStatus runs the checks in order and returns false as soon as one refuses. First
 * ProcessConnectionState applies the check-out and offline rules to the connection and to any
 * inherited credential entry. Then ProcessTimeBasedAccess applies the allowed days and hours, and
 * last come the status checks (disabled, locked, warning, expired, default); refusals and
 * questions go through UIService. StatusClick and StatusEdit write status values back, save each
 * connection through ConnectionManager and refresh the view. Time-based settings are resolved by
 * walking the inherited groups from the end of the array toward its start, falling back to the
 * root connection.
 */
#region

using System;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

#endregion

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionStatusUIManager
    {
        /// <summary>
        /// Descriptor ID that StatusClick treats as a request to wipe the status fields instead of
        /// setting a new status.
        /// </summary>
        private const string ClearStatusID = "{B299F468-BC24-43cb-9417-4FEDFC813E7C}";

        /// <summary>
        /// Status value checked while clearing, so that clearing this status also drops an
        /// expiration date that has already passed.
        /// </summary>
        private const string ExpiredStatusID = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";

        /// <summary>
        /// Returns true when the action may continue. The order is: existence, privacy
        /// short-circuits, offline refusals for the credential entry and then the connection,
        /// check-outs held by other users, and finally automatic or prompted check-outs. The
        /// offline refusals run before the IsSupported test, so they apply even when the data
        /// source has no state support.
        /// </summary>
        public static bool ProcessConnectionState(Connection connection, bool automaticCheckOutPossible = true)
        {
            // Verify that connection exists
            if (EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID) == null)
            {
                // A connection the data source engine cannot find skips every state check and is
                // allowed.
                return true;
            }

            // Get the inherited credential link entry
            Connection credentialLinkEntry = CredentialTypeManager.GetInheritedCredentialConnection(connection);

            // Ignore the state control when the connection or its parent is private
            if (credentialLinkEntry == null)
            {
                // The connection's own privacy is only consulted when there is no inherited
                // credential entry; with one, only the entry's privacy below counts.
                if (connection.IsPrivate || (connection.Parent != null && connection.Parent.IsPrivate))
                {
                    return true;
                }
            }

            if (credentialLinkEntry != null)
            {
                // Ignore the state control when the connection or its parent is private
                if (credentialLinkEntry.IsPrivate || (credentialLinkEntry.Parent != null && credentialLinkEntry.Parent.IsPrivate))
                {
                    return true;
                }
            }

            // Return false if the session is linked to a Credential Entry that is not allowed offline while in offline mode
            if (credentialLinkEntry != null &&
                !ConnectionStateManager.IsAllowedOffline(credentialLinkEntry) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(MsgResources.CantDoTheSelectedActionOnASessionLinkedToTheCredentialEntryXWhileInOfflineMode, VariableManager.ReplaceVariables(credentialLinkEntry.Name, credentialLinkEntry)));
                return false;
            }

            // Return false if the session is linked to a check out required Credential Entry while is offline
            if (credentialLinkEntry != null && ConnectionStateManager.IsCheckOutRequired(credentialLinkEntry) &&
                OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(MsgResources.CantOpenASessionUsingTheCredentialEntryXInOfflineModeWhenACheckOutIsRequired, VariableManager.ReplaceVariables(credentialLinkEntry.Name, credentialLinkEntry)));
                return false;
            }

            // Declared outside the block so the automatic check-out step further down can tell
            // whether the entry already had a check-out record (null means none).
            ConnectionStateInformationDetail credentialLinkEntryState = null;
            if (credentialLinkEntry != null)
            {
                // Get the Credential Link check-out
                credentialLinkEntryState = ConnectionManager.DataSource.State.GetCheckOut(credentialLinkEntry.ID.ToString());

                // If connection is checked-out by another user, show a warning message and stop the flow
                // Only administrators can force a check-in
                // If it is checked-in, checkin and checkout back for taking other user afterward
                if (ConnectionStateManager.IsCheckedOutByOtherUser(credentialLinkEntryState))
                {
                    // Administrators can override another user's check-out after confirming;
                    // anyone else is refused and shown the holder's name.
                    if (SecurityManager.IsAdministrator)
                    {
                        if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.TheCredentialEntryXIsCheckedOutByAnotherUseDoYouStillWantToProceed, VariableManager.ReplaceVariables(credentialLinkEntry.Name, credentialLinkEntry))) != DialogResult.Yes)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        UIService.ShowWarningMessage(string.Format(MsgResources.TheCredentialEntryXIsCurrentlyCheckedOutByY, VariableManager.ReplaceVariables(credentialLinkEntry.Name, credentialLinkEntry), credentialLinkEntryState.CreationLoggedUserName));
                        return false;
                    }
                }
            }

            // Return false if the session is not allowed offline while in offline mode
            if (!ConnectionStateManager.IsAllowedOffline(connection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(MsgResources.CantDoTheSelectedActionOnXWhileInOfflineMode, VariableManager.ReplaceVariables(connection.Name, connection)));
                return false;
            }

            // Return false if check-out is required while is offline
            if (ConnectionStateManager.IsCheckOutRequired(connection) && OfflineManager.IsOffline)
            {
                UIService.ShowWarningMessage(string.Format(MsgResources.CantOpenXInOfflineModeWhenACheckOutIsRequired, VariableManager.ReplaceVariables(connection.Name, connection)));
                return false;
            }

            // Connection state is not supported by the current data source
            if (!ConnectionStateManager.IsSupported)
            {
                return true;
            }

            // For a child connection that has a parent, the parent's check-out record is read, so
            // children follow their parent's check-out state.
            ConnectionStateInformationDetail state = ConnectionManager.DataSource.State.GetCheckOut(connection.IsChild && connection.Parent != null
                ? connection.Parent.ID.ToString()
                : connection.ID.ToString());

            // If connection is checked-out by another user, show a warning message and stop the flow
            // Only administrators can force a check-in
            // If it is checked-in, checkin and checkout back for taking other user afterward
            if (ConnectionStateManager.IsCheckedOutByOtherUser(state) && connection.ConnectionType != ConnectionType.VaultEntry)
            {
                // The VaultEntry exclusion in the condition lets vault entries proceed even when
                // checked out by someone else.
                if (SecurityManager.IsAdministrator)
                {
                    if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXIsCheckedOutByAnotherUseDoYouStillWantToProceed, VariableManager.ReplaceVariables(connection.Name, connection))) != DialogResult.Yes)
                    {
                        return false;
                    }
                }
                else
                {
                    UIService.ShowWarningMessage(string.Format(MsgResources.TheSessionXIsCurrentlyCheckedOutByY, VariableManager.ReplaceVariables(connection.Name, connection), state.CreationLoggedUserName));
                    return false;
                }

            }

            // Set only when this call itself checks out the credential entry. A later No to the
            // session prompt can then check the entry back in.
            bool checkedOutCredentialForSession = false;

            if (credentialLinkEntry != null && credentialLinkEntryState == null)
            {

                // Automatic check-out needs three things: the caller allows it, the entry is
                // configured for it, and the app is online. With automaticCheckOutPossible false,
                // only the required-check-out prompt below can check the entry out.
                if (automaticCheckOutPossible && ConnectionStateManager.IsAutomaticCheckOut(credentialLinkEntry) && !OfflineManager.IsOffline)
                {
                    // Tested before CheckOut, so the flag records that the entry was not checked
                    // out before this call.
                    if (!ConnectionStateManager.IsCheckedOut(credentialLinkEntry))
                    {
                        checkedOutCredentialForSession = true;
                    }

                    // Automatic checkout Credential Link if not already checkout
                    ActionService.CheckOut(credentialLinkEntry);
                }

                // If Credential Link Entry requires check-out
                // But it is not checked out, show a warning message and stop the flow
                // If it is checked-in, check-out for taking ourself afterward
                if (!ConnectionStateManager.IsRequiredCheckOutFulfilled(credentialLinkEntry))
                {
                    // Yes checks the entry out and No stops the flow; any other result does
                    // neither and lets the flow continue.
                    DialogResult result = UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.TheCredentialEntryXRequiresACheckOutDoYouWantToProceedByCheckingItOut, VariableManager.ReplaceVariables(credentialLinkEntry.Name, credentialLinkEntry)));

                    if (result == DialogResult.Yes)
                    {
                        ActionService.CheckOut(credentialLinkEntry);
                    }

                    if (result == DialogResult.No)
                    {
                        return false;
                    }
                }
            }

            // If connection is not checked-out
            // Check it out (if automatic check-out enabled) and check if required
            if (state == null)
            {
                if (automaticCheckOutPossible && ConnectionStateManager.IsAutomaticCheckOut(connection) && !OfflineManager.IsOffline)
                {
                    ActionService.CheckOut(connection);
                }

                // If it requires check-out
                // But it is not checked out, show a warning message and stop the flow
                // If it is checked-in, check-out for taking ourself afterward
                if (!ConnectionStateManager.IsRequiredCheckOutFulfilled(connection))
                {
                    DialogResult result = UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXRequiresACheckOutDoYouWantToProceedByCheckingItOut, VariableManager.ReplaceVariables(connection.Name, connection)));

                    if (result == DialogResult.Yes)
                    {
                        ActionService.CheckOut(connection);
                    }

                    if (result == DialogResult.No)
                    {
                        // Undoes the credential entry check-out made earlier in this call before
                        // refusing.
                        if (checkedOutCredentialForSession)
                        {
                            ActionService.CheckIn(credentialLinkEntry, true);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Null connections are refused. Each stage can stop the flow, so the time-based check only
        /// runs after the state check has passed.
        /// </summary>
        public static bool ProcessStatus(Connection connection, bool automaticCheckOutPossible = true)
        {
            if (connection == null)
            {
                return false;
            }

            if (!ProcessConnectionState(connection, automaticCheckOutPossible))
            {
                return false;
            }

            if (!ProcessTimeBasedAccess(connection))
            {
                return false;
            }

            // Lets an expired connection open without any message when all of these hold: it is
            // not disabled, locked, in warning or default status, and the policy's
            // EnableConnectionAfterExpiration is set. Example: status expired with the policy flag
            // on returns true here.
            if (!ConnectionStatusManager.IsDisabled(connection) && !ConnectionStatusManager.IsLocked(connection, SecurityManager.CurrentLoggedUserName, SecurityManager.IsAdministrator) &&
                !ConnectionStatusManager.IsWarning(connection) && ConnectionStatusManager.IsExpired(connection) && PolicyManager.Policy.EnableConnectionAfterExpiration && !ConnectionStatusManager.IsDefault(connection))
            {
                return true;
            }
            
            // Expiration here is tested against the data source settings flag. A default status
            // only enters this block when it carries a custom message.
            if (ConnectionStatusManager.IsDisabled(connection) || ConnectionStatusManager.IsLocked(connection, SecurityManager.CurrentLoggedUserName, SecurityManager.IsAdministrator) || ConnectionStatusManager.IsWarning(connection) ||
                (ConnectionStatusManager.IsExpired(connection) && !ConnectionManager.DataSourceSettings.EnableConnectionAfterExpiration) || (!string.IsNullOrEmpty(connection.StatusMessage) && ConnectionStatusManager.IsDefault(connection)))
            {
                string statusMessage = connection.StatusMessage;

                if (string.IsNullOrEmpty(statusMessage))
                {
                    // With no custom message, a generic text naming the status is used.
                    statusMessage = string.Format(MsgResources.ThisSessionCantBeOpenedWithTheStatus, ConnectionStatusManager. GetConnectionStatusText(connection.Status));                     
                }                
                
                // This IsLocked call takes only the connection, unlike the calls above that also
                // pass the user name and administrator flag.
                if (ConnectionStatusManager.IsLocked(connection))
                {
                    statusMessage += "\r\n\r\n" + MsgResources.LockedBy + connection.StatusLockedBy;
                }

                // Three outcomes: a default status returns the OK/Cancel confirmation result
                // directly; a warning status continues only on OK; every other status shows a
                // warning and refuses.
                if (ConnectionStatusManager.IsDefault(connection))
                {
                    return UIService.ShowOKCancelConfirmationMessage(statusMessage);                    
                }
                if (!ConnectionStatusManager.IsWarning(connection))
                {
                    UIService.ShowWarningMessage(statusMessage);
                    return false;
                }

                return UIService.ShowOKCancelWarningMessage(statusMessage) == DialogResult.OK;
            }
            return true;
        }

        /// <summary>
        /// Applies one status to every connection in the array, but edit permission is checked only
        /// on the first. The message is asked for once and reused for the rest. A cancel there
        /// returns before any connection in this branch is saved, and before RefreshView.
        /// </summary>
        public static void StatusClick(ConnectionStatusDescriptor connectionStatusDescriptor, Connection[] connections)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                return;
            }

            if (!SecurityManager.EnableEdit(connections[0]))
            {
                return;
            }

            if (connectionStatusDescriptor == null)
            {
                return;
            }

            string statusMessage = null;

            foreach (var connection in connections)
            {
                // External vault entries are skipped entirely and are not saved.
                if (connection.ConnectionType == ConnectionType.ExternalVaultEntry)
                {
                    continue;
                }
                
                if (connectionStatusDescriptor.ID == ClearStatusID)
                {
                    // Only a past expiration date is cleared when leaving the expired status, so a
                    // future expiration date survives clearing.
                    if (connection.Status == ExpiredStatusID && connection.MetaInformation.Expiration != null && connection.MetaInformation.Expiration < DateTime.Now)
                    {
                        connection.MetaInformation.Expiration = null;
                    }
                    connection.Status = string.Empty;
                    connection.StatusMessage = string.Empty;
                    connection.StatusLockedBy = string.Empty;
                }
                else
                {
                    if (statusMessage == null)
                    {
                        // The prompt is pre-filled with the descriptor's default message and is
                        // shown only for the first connection processed.
                        var statusMessageResult = UIService.ShowConnectionStatusMessage(connection, ConnectionStatusManager.GetConnectionStatusDefaultMessage(connectionStatusDescriptor.ID));
                        if (statusMessageResult.Canceled)
                        {
                            return;
                        }
                        statusMessage = statusMessageResult.Message;
                    }

                    connection.Status = connectionStatusDescriptor.ID;
                    connection.StatusMessage = statusMessage;

                    // Lock records the current user as the locker. PostExpiration sets the
                    // expiration to now only when none exists, keeping an existing date. Other
                    // behaviors change only the status and message.
                    switch (connectionStatusDescriptor.Behavior)
                    {
                        case ConnectionStatusBehavior.Lock:
                            connection.StatusLockedBy = SecurityManager.CurrentLoggedUserName;
                            break;
                        case ConnectionStatusBehavior.PostExpiration:
                            connection.MetaInformation.Expiration = connection.MetaInformation.Expiration ?? DateTime.Now;
                            break;
                    }
                }

                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
            }

            UIService.RefreshView();
        }

        /// <summary>
        /// Edits the message only, leaving the status value as it is. Permission is checked and the
        /// prompt shown separately for each connection; cancelling skips just that connection.
        /// </summary>
        public static void StatusEdit(Connection[] connections)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                return;
            }

            foreach (var connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.ExternalVaultEntry)
                {
                    continue;
                }

                if (SecurityManager.EnableEdit(connection))
                {
                    var statusMessageResult = UIService.ShowConnectionStatusMessage(connection, connection.StatusMessage);
                    if (statusMessageResult.Canceled == false)
                    {
                        connection.StatusMessage = statusMessageResult.Message;
                        ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                    }
                }
            }

            UIService.RefreshView();
        }

        /// <summary>
        /// Walks backward from startIndex to find the nearest group whose days setting is an
        /// explicit restriction (neither Inherit nor NoRestriction). startIndex is passed by ref
        /// and is left at the found index, so the caller can resume past it. If no group qualifies,
        /// it returns the root connection with startIndex at -1. Example: groups [A,B,C], only A
        /// configured, startIndex 2: it checks C, then B, then A and returns A with startIndex 0.
        /// </summary>
        private static Connection FindConfiguredTimeBasedGroup(ref int startIndex, Connection[] groups)
        {
            while (startIndex > -1)
            {
                var group = groups[startIndex];
                if (group != null && group.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.Inherit && group.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.NoRestriction)
                {
                    return group;
                }

                startIndex--;
            }

            return RootConnectionManager.RootConnection;
        }

        /// <summary>
        /// Administrators, and data sources without time-based support, bypass the check. When
        /// offline the local UTC clock is used; otherwise the data source's current UTC time is
        /// used.
        /// </summary>
        private static bool ProcessTimeBasedAccess(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (!ConnectionManager.DataSource.SupportTimeBasedAccess)
            {
                return true;
            }

            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            bool result = TimeBasedConnectionUsageManager.HasAccess(ResolveTimeBasedUsageSettings(connection), ConnectionManager.DataSourceSettings.ToTimeBasedUsageSettings(),
                OfflineManager.IsOffline ? DateTime.UtcNow : ConnectionManager.DataSource.CurrentUtcTime,
                OfflineManager.IsOffline);

            if (!result)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.XCannotBeOpenedAtThisTime, connection.Name));
            }

            return result;
        }

        /// <summary>
        /// A connection whose days setting is not Inherit uses its own settings. Otherwise the
        /// nearest configured group supplies the settings. If that group leaves the hours at
        /// Inherit, the search continues further up to fill in the hours and the start and end
        /// times.
        /// </summary>
        private static TimeBasedUsageSettings ResolveTimeBasedUsageSettings(Connection connection)
        {
            if (connection.Security.TimeBasedUsageDays != TimeBasedConnectionUsageDays.Inherit)
            {
                return connection.Security.ToTimeBasedUsageSettings();
            }

            var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
            var settings = new TimeBasedUsageSettings();

            int startIndex = groups.Length - 1;
            var currentGroup = FindConfiguredTimeBasedGroup(ref startIndex, groups);
            if (currentGroup != null)
            {
                // Covers the root fallback when the root itself inherits; the data source settings
                // are used in that case.
                if (currentGroup.Security.TimeBasedUsageDays == TimeBasedConnectionUsageDays.Inherit && currentGroup == RootConnectionManager.RootConnection)
                {
                    settings = ConnectionManager.DataSourceSettings.ToTimeBasedUsageSettings();
                }
                 else
                {
                    settings = currentGroup.Security.ToTimeBasedUsageSettings();
                }
                 // Steps past the group just used, so the hours search starts one level further
                 // up. Example: groups [A,B,C] with C configured and hours Inherit: startIndex
                 // becomes 1, so B, then A, then the root are tried.
                 startIndex--;
            }

            if (settings.TimeBasedUsageHours == TimeBasedConnectionUsageHours.Inherit)
            {
                // Once the search has run out, startIndex is -1, the loop does not run and the
                // root's hours and times are copied.
                currentGroup = FindConfiguredTimeBasedGroup(ref startIndex, groups);
                if (currentGroup != null)
                {
                    var groupSettings = currentGroup.Security.ToTimeBasedUsageSettings();
                    settings.TimeBasedUsageHours = groupSettings.TimeBasedUsageHours;
                    settings.TimeBasedUsageStartTime = groupSettings.TimeBasedUsageStartTime;
                    settings.TimeBasedUsageEndTime = groupSettings.TimeBasedUsageEndTime;
                }
            }

            return settings;
        }
    }
}
