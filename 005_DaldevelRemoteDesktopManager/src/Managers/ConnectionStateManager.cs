/*
 * Keeps a local cache of the data source's per-connection state records (checked out, lock edit,
 * running) and answers checkout and offline policy questions for connections.
 * RefreshConnectionStates drives the cache: it marks this machine's stale running sessions closed,
 * fetches every state record, swaps the cache only when records differ, expires old checkouts and
 * lock edits, and then refreshes the main form and tree on the UI thread. The query methods read
 * the cached array or the dictionary built from it, and most map a child connection to its parent
 * first. The policy methods resolve a Security setting on the connection, fall back to the root
 * connection for Inherit, and walk the inherited groups for InheritFromParent.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionStateManager
    {
        /// <summary>
        /// Records grouped by ConnectionID, rebuilt from scratch by the ConnectionStateInformations
        /// setter and never edited in place. It stays null until the property is first assigned,
        /// and the lookup methods return null or false while it is null.
        /// </summary>
        private static Dictionary<Guid, ConnectionStateInformation[]> connectionStateInformationDictionary = null;
        /// <summary>
        /// Backing array for the cache. Each write in this class goes through the
        /// ConnectionStateInformations property so that the dictionary stays in step with the
        /// array.
        /// </summary>
        private static ConnectionStateInformation[] connectionStateInformations = null;

        /// <summary>
        /// Counts CheckedOut records across the whole cache for every user and machine, not only
        /// the current user's. For example, records [CheckedOut, LockEdit, CheckedOut] give 2. It
        /// gives 0 when states are unsupported or the cache is null or empty.
        /// </summary>
        public static int CheckoutCount
        {
            get
            {
                if (!IsCheckoutSupported) return 0;
                if (ArrayUtils.IsNullOrEmpty(connectionStateInformations)) return 0;

                int count = 0;
                foreach (ConnectionStateInformation connectionStateInformation in connectionStateInformations)
                {
                    if (connectionStateInformation.State == ConnectionStateType.CheckedOut)
                    {
                        count++;
                    }
                }

                return count;
            }
        }
        public static ConnectionStateInformation[] ConnectionStateInformations
        {
            get { return connectionStateInformations; }
            set
            {
                connectionStateInformations = value;

                // A null assignment leaves an empty dictionary rather than a null one, so later
                // lookups miss the key instead of taking the null guard.
                if (connectionStateInformations == null)
                {
                    connectionStateInformationDictionary = new Dictionary<Guid, ConnectionStateInformation[]>();
                    return;
                }

                // GroupBy keeps source order within each group, so FirstOrDefault in the Find
                // methods returns the earliest record in the array for that connection and state.
                connectionStateInformationDictionary = connectionStateInformations.GroupBy(c => c.ConnectionID, d => d).ToDictionary(k => k.Key, g => g.ToArray());
            }
        }
        public static bool IsCheckoutSupported => IsSupported;
        /// <summary>
        /// States are available only when a data source exists, its state feature is supported, the
        /// data source settings allow connection states, and the private connection manager is not
        /// the current one.
        /// </summary>
        public static bool IsSupported => ConnectionManager.DataSource != null && ConnectionManager.DataSource.State.IsSupported && ConnectionManager.DataSourceSettings.AllowConnectionStates && !PrivateConnectionManager.IsCurrent;

        /// <summary>
        /// Releases a LockEdit only when the record belongs to the current user on this machine,
        /// and returns the data source's release result. Any other state, another user or another
        /// machine returns false without calling the data source.
        /// </summary>
        public static bool ClearCurrentUserLockEdit(ConnectionStateInformationDetail connectionStateInformation)
        {
            if (connectionStateInformation == null)
            {
                return false;
            }

            if (connectionStateInformation.State == ConnectionStateType.LockEdit)
            {
                Guid connectionUserId = connectionStateInformation.UserID.GetValueOrDefault();
                if (connectionUserId == SecurityManager.UserInfoID && connectionStateInformation.MachineName == Environment.MachineName)
                {
                    return ConnectionManager.DataSource.State.ReleaseLockEdit(connectionStateInformation.ConnectionID);
                }
            }

            return false;
        }
        /// <summary>
        /// Returns the first CheckedOut record for the connection by any user, with no expiration
        /// check. The stopwatch argument is not read.
        /// </summary>
        public static ConnectionStateInformation FindCheckOutState(Connection connection, DebugStopwatch stopwatch = null)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            // State records are looked up under the parent's ID, so a child shares its parent's
            // checkout.
            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            return connectionStateInformationDictionary.ContainsKey(connection.ID) ? connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.CheckedOut) : null;
        }
        /// <summary>
        /// Skips only the records held by the current user on this machine. The same user on a
        /// different machine still counts, because either differing UserID or differing MachineName
        /// qualifies a record.
        /// </summary>
        public static ConnectionStateInformation FindLockEditState(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            return connectionStateInformationDictionary.ContainsKey(connection.ID) ? connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.LockEdit && (c.UserID != SecurityManager.UserInfoID || c.MachineName != Environment.MachineName)) : null;
        }
        /// <summary>
        /// Unlike the checkout and lock edit lookups, this does not map a child to its parent, so a
        /// child is looked up under its own ID. The same user on another machine counts here as
        /// well.
        /// </summary>
        public static ConnectionStateInformation FindRunningState(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connectionStateInformationDictionary == null)
            {
                return null;
            }

            return connectionStateInformationDictionary.ContainsKey(connection.ID) ? connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.Running && (c.UserID != SecurityManager.UserInfoID || c.MachineName != Environment.MachineName)) : null;
        }
        /// <summary>
        /// Fills the check-out tooltip with the holder's user name and machine name, or returns an
        /// empty string when no CheckedOut record exists.
        /// </summary>
        public static string GetCheckOutToolTip(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            var connectionStateInformation = FindCheckOutState(connection);
            return connectionStateInformation != null ? string.Format(MsgResources.CheckOutByToolTip, UserManager.GetUserName(connectionStateInformation.UserID.GetValueOrDefault()), connectionStateInformation.MachineName) : string.Empty;
        }
        public static string GetLockEditToolTip(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            var connectionStateInformation = FindLockEditState(connection);
            return connectionStateInformation != null ? string.Format(MsgResources.LockEditByToolTip, UserManager.GetUserName(connectionStateInformation.UserID.GetValueOrDefault()), connectionStateInformation.MachineName) : string.Empty;
        }
        public static string GetRunningToolTip(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            ConnectionStateInformation connectionStateInformation = FindRunningState(connection);
            return connectionStateInformation != null ? string.Format(MsgResources.RunningOnToolTip, UserManager.GetUserName(connectionStateInformation.UserID.GetValueOrDefault()), connectionStateInformation.MachineName) : string.Empty;
        }
        /// <summary>
        /// Compares nullable Guids, so a null userId matches CheckedOut records that have no
        /// UserID. Returns false while the cache is null.
        /// </summary>
        public static bool HasCheckedOutEntriesByUser(Guid? userId)
        {
            if (ConnectionStateInformations == null) return false;
            return ConnectionStateInformations.Where(csi => csi.State == ConnectionStateType.CheckedOut).Any(csi => csi.UserID == userId);
        }
        /// <summary>
        /// Resolves AllowOffline for the connection itself, with no child-to-parent mapping. It
        /// returns false without a root connection. Inherit allows offline unless the root is No,
        /// so a root set to Inherit also allows it. InheritFromParent takes the first group holding
        /// Yes or No, and allows offline when no group decides.
        /// </summary>
        public static bool IsAllowedOffline(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // Local connections are always offline not managed by this setting for now...
            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            switch (connection.Security.AllowOffline)
            {
                case AllowOffline.No:
                    return false;
                case AllowOffline.Yes:
                    return true;
                case AllowOffline.Inherit:
                    return RootConnectionManager.RootConnection.Security.AllowOffline != AllowOffline.No;
                case AllowOffline.InheritFromParent:
                    // The inherited groups are scanned from the end of the array toward the start.
                    // Null entries and groups set to Inherit or InheritFromParent are skipped.
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.AllowOffline)
                        {
                            case AllowOffline.Inherit:
                                continue;
                            case AllowOffline.InheritFromParent:
                                continue;
                            case AllowOffline.Yes:
                                return true;
                            case AllowOffline.No:
                                return false;
                        }
                    }
                    // When no group decides, control falls to the final return, so the default is
                    // to allow offline.
                    break;
            }

            return true;
        }
        /// <summary>
        /// Returns true only when the mode resolves to Automatic. InheritFromParent returns false
        /// at the first group holding any mode other than Inherit or InheritFromParent, and also
        /// returns false when no group decides.
        /// </summary>
        public static bool IsAutomaticCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            //LocalConnection is not managed by this setting for now...
            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Automatic:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Automatic;
                case CheckOutMode.InheritFromParent:
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.CheckOutMode)
                        {
                            case CheckOutMode.Inherit:
                                continue;
                            case CheckOutMode.InheritFromParent:
                                continue;
                            case CheckOutMode.Automatic:
                                return true;
                            default:
                                return false;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// With checkExpired left true, expired records are purged first, which can check in or
        /// release states on the data source and rebuild the cache. It then reports any CheckedOut
        /// record by any user. Passing false avoids these side effects.
        /// </summary>
        public static bool IsCheckedOut(Connection connection, bool checkExpired = true)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (checkExpired)
            {
                DeleteIfExpired();
            }

            return FindCheckOutState(connection) != null;
        }
        /// <summary>
        /// With checkLocally false, the data source is queried for a fresh checkout record. With
        /// true, only the cached states are used.
        /// </summary>
        public static bool IsCheckedOutByOtherUser(Connection connection, bool checkLocally = false)
        {
            if (connection == null)
            {
                return false;
            }

            return checkLocally ? IsCheckedOutByOtherUserInLocalStates(connection) : IsCheckedOutByOtherUserInDatabase(connection);
        }
        /// <summary>
        /// A record counts when its UserID differs from the current user and it has not expired,
        /// meaning ExpirationDate is null or later than UtcNow. For example, another user's record
        /// expiring in one hour gives true, and one that expired an hour ago gives false. The
        /// machine name is not compared.
        /// </summary>
        public static bool IsCheckedOutByOtherUser(ConnectionStateInformation connectionStateInformationDetail)
        {
            if (connectionStateInformationDetail == null)
            {
                return false;
            }

            return connectionStateInformationDetail.UserID != SecurityManager.UserInfoID && (connectionStateInformationDetail.ExpirationDate > DateTime.UtcNow || connectionStateInformationDetail.ExpirationDate == null);
        }
        /// <summary>
        /// Defaults toward requiring a comment. Inherit requires one unless the root is Disable. A
        /// deciding group requires one only when it holds Enable. When no group decides, a comment
        /// is required. Without a root connection the answer is false.
        /// </summary>
        public static bool IsCheckOutCommentRequired(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutCommentMode)
            {
                case CheckOutCommentMode.Enable:
                    return true;
                case CheckOutCommentMode.Disable:
                    return false;
                case CheckOutCommentMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutCommentMode != CheckOutCommentMode.Disable;
                case CheckOutCommentMode.InheritFromParent:
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.CheckOutCommentMode)
                        {
                            case CheckOutCommentMode.Inherit:
                                continue;
                            case CheckOutCommentMode.InheritFromParent:
                                continue;
                            case CheckOutCommentMode.Enable:
                                return true;
                            default:
                                return false;
                        }
                    }
                    break;
            }

            return true;
        }
        /// <summary>
        /// True when any CheckedOut record for the parent ID carries the current user's ID,
        /// whatever the machine or expiration date.
        /// </summary>
        public static bool IsCheckOutFromCurrentUser(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (ConnectionStateInformations == null)
            {
                return false;
            }

            if (connectionStateInformationDictionary == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            return connectionStateInformationDictionary.ContainsKey(connection.ID) && connectionStateInformationDictionary[connection.ID].Any(c => c.State == ConnectionStateType.CheckedOut && c.UserID == SecurityManager.UserInfoID);
        }
        /// <summary>
        /// Disable and ManualWithAdminApproval set directly on the connection return false before
        /// mode resolution. An inherited ManualWithAdminApproval also yields false, because
        /// IsManualOrAutomaticCheckOut accepts only Automatic and Manual. Any exception is logged
        /// at debug level and treated as not required.
        /// </summary>
        public static bool IsCheckOutRequired(Connection connection)
        {
            try
            {
                if (connection == null)
                {
                    return false;
                }

                if (!RootConnectionManager.HasRootConnection)
                {
                    return false;
                }

                if (connection.IsChild)
                {
                    connection = connection.Parent;
                }

                // The null-conditional covers a child whose Parent is null after the mapping
                // above.
                if (connection?.Security == null)
                {
                    return false;
                }

                if (connection.Security.CheckOutMode == CheckOutMode.Disable || connection.Security.CheckOutMode == CheckOutMode.ManualWithAdminApproval)
                {
                    return false;
                }

                return IsManualOrAutomaticCheckOut(connection);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e);
            }

            return false;
        }
        /// <summary>
        /// Excludes connections that IsSyncType reports as sync types (called with true) and macro
        /// script tools. Every other type is allowed, and child connections are judged by their
        /// parent.
        /// </summary>
        public static bool IsConnetionTypeAllowedForCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (ConnectionDefinitionManager.IsSyncType(connection, true))
            {
                return false;
            }

            if (SessionToolManager.IsMacroScriptTool(connection))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// True when someone other than the current user on this machine holds a lock edit on the
        /// connection's parent, based on the cached records.
        /// </summary>
        public static bool IsLockEditElsewhere(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return FindLockEditState(connection) != null;
        }
        /// <summary>
        /// Treats ManualWithAdminApproval as manual. For Inherit, a root set to Inherit also counts
        /// as manual. A deciding group counts only when it holds Manual or ManualWithAdminApproval,
        /// and the result is false when no group decides.
        /// </summary>
        public static bool IsManualCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Manual:
                case CheckOutMode.ManualWithAdminApproval:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Manual || RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.ManualWithAdminApproval || RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Inherit;
                case CheckOutMode.InheritFromParent:
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.CheckOutMode)
                        {
                            case CheckOutMode.Inherit:
                                continue;
                            case CheckOutMode.InheritFromParent:
                                continue;
                            case CheckOutMode.Manual:
                            case CheckOutMode.ManualWithAdminApproval:
                                return true;
                            default:
                                return false;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// Returns true when the mode resolves to Disable, either directly, through the root for
        /// Inherit, or through the first deciding group. Any other deciding value and the case
        /// where no group decides both give false.
        /// </summary>
        public static bool IsNotSupportedCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Disable:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Disable;
                case CheckOutMode.InheritFromParent:
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.CheckOutMode)
                        {
                            case CheckOutMode.Inherit:
                                continue;
                            case CheckOutMode.InheritFromParent:
                                continue;
                            case CheckOutMode.Disable:
                                return true;
                            default:
                                return false;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// A null connection counts as fulfilled, so this method never blocks on null.
        /// </summary>
        public static bool IsRequiredCheckOutFulfilled(Connection connection)
        {
            if (connection == null)
            {
                return true;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            // These special cases need to run even with checkout
            if (connection.ConnectionType == ConnectionType.Meta || ConnectionType.MetaSync == connection.ConnectionType || SessionToolManager.IsMacroScriptTool(connection))
            {
                return true;
            }

            if (!IsCheckOutRequired(connection))
            {
                return true;
            }

            // Checkout by any user satisfies the rule here. Passing false for checkExpired keeps
            // this query free of data source calls.
            return IsAutomaticCheckOut(connection) || IsCheckedOut(connection, false);
        }
        public static bool IsRunningElsewhere(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return FindRunningState(connection) != null;
        }
        /// <summary>
        /// Requests a lock edit from the data source. It does nothing when offline, unsupported,
        /// private, or when the parent's ID is not in the loaded connection list.
        /// </summary>
        public static void LockEdit(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (OfflineManager.IsOffline)
            {
                return;
            }

            if (!IsSupported)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (connection.IsPrivate)
            {
                return;
            }

            // All with a != test is true when no loaded connection has this ID, which includes an
            // empty list.
            if (ConnectionManager.Connections.All(c => c.ID != connection.ID))
            {
                return;
            }

            ConnectionManager.DataSource.State.LockEdit(connection);
        }
        /// <summary>
        /// Without support, a ready connection manager or a logged-in data source, the cache is
        /// reset to an empty array, which also empties the dictionary. In that case no UI refresh
        /// is triggered.
        /// </summary>
        public static void RefreshConnectionStates()
        {
            using (var stopwatch = DebugStopwatchManager.Create("Connection States: Refresh", active: true))
            {
                if (!IsSupported || !ConnectionManager.IsReady || !ConnectionManager.DataSource.IsLogged)
                {
                    ConnectionStateInformations = new ConnectionStateInformation[0];
                    return;
                }
                // The data source has already marked this machine's closed running sessions as
                // closed by the time the following fetch reads all states.
                ClearClosedRunning();
                TickManager.ResetTickCounter(nameof(ConnectionStateManager));

                ConnectionStateInformation[] newConnectionStateInformations;
                using (DebugStopwatch debugStopwatch = DebugStopwatchManager.Create("GetAllConnectionStates", active: true))
                {
                    newConnectionStateInformations = ConnectionManager.DataSource.State.GetAllConnectionStates();
                    debugStopwatch.Count = newConnectionStateInformations == null ? 0 : newConnectionStateInformations.Length;
                }


                // A change is detected at once when exactly one of the old and new arrays is null.
                bool hasChanges = ConnectionStateInformations == null && newConnectionStateInformations != null || ConnectionStateInformations != null && newConnectionStateInformations == null;
                using (DebugStopwatchManager.Create("HasChanges", active: true))
                {
                    // When lengths match, records are compared by position on ConnectionID and
                    // State only. A record whose user, machine or expiration changed but whose ID
                    // and state stayed the same keeps the old cache. For example, old [A
                    // CheckedOut] against new [A CheckedOut by another user] reports no change. A
                    // length difference stops the loop at its first pass.
                    if (!hasChanges && ConnectionStateInformations != null && newConnectionStateInformations != null)
                    {
                        hasChanges = newConnectionStateInformations.Length != ConnectionStateInformations.Length;

                        for (int i = 0; i < ConnectionStateInformations.Length; ++i)
                        {
                            if (hasChanges)
                            {
                                break;
                            }

                            if (newConnectionStateInformations[i].ConnectionID != ConnectionStateInformations[i].ConnectionID ||
                                newConnectionStateInformations[i].State != ConnectionStateInformations[i].State)
                            {
                                hasChanges = true;
                            }
                        }
                    }
                }

                // Without a detected change the old array and dictionary stay in place, so the
                // expiry pass below works on the cached records.
                if (hasChanges)
                {
                    ConnectionStateInformations = newConnectionStateInformations;
                }

                // The expiry pass can check in or release states on the data source and rebuild
                // the cache, so it also counts as a reason to refresh the UI.
                var deleteIfExpired = DeleteIfExpired();

                if (hasChanges || deleteIfExpired)
                {
                    // The UI update is marshalled through ThreadManager.Invoke, and it is skipped
                    // when the main form or the current tree view is null.
                    ThreadManager.Invoke(() =>
                    {
                        if (UIService.FrmMain != null && UIService.CurrentTreeView != null)
                        {
                            UIService.FrmMain.SetControlStates();
                            UIService.CurrentTreeView.Refresh(true);
                        }
                    });
                }
            }
        }
        public static void TickAutoRefresh()
        {
            RefreshConnectionStates();
        }
        /// <summary>
        /// The first prompt is shown only to administrators, and only when the data source reports
        /// another user's checkout. Answering anything but Yes aborts. Non-administrators pass this
        /// step without a prompt.
        /// </summary>
        public static bool VerifyCheckOutBeforeAction(Connection connection)
        {
            if (IsCheckedOutByOtherUser(connection, false) && SecurityManager.IsAdministrator)
            {
                if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXIsCheckedOutByAnotherUseDoYouStillWantToProceed, VariableManager.ReplaceVariables(connection.Name, connection))) != DialogResult.Yes)
                {
                    return false;
                }
            }

            // When a checkout is required but missing, answering Yes calls ActionService.CheckOut
            // and the method returns true. Any other answer returns false.
            if (!IsRequiredCheckOutFulfilled(connection))
            {
                if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.TheSessionXRequiresACheckOutDoYouWantToProceedByCheckingItOut, VariableManager.ReplaceVariables(connection.Name, connection))) != DialogResult.Yes)
                {
                    return false;
                }
                ActionService.CheckOut(connection);
            }

            return true;
        }

        /// <summary>
        /// Checks the parent's ID in on the data source and logs only when the data source reports
        /// success. A null connection, for example when FindConnection found nothing, does nothing.
        /// </summary>
        private static void CheckIn(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!IsSupported)
            {
                return;
            }

            if (ConnectionManager.DataSource.State.CheckIn(connection.ID))
            {
                LogManager.LogConnectionCheckedIn(connection);
            }
        }
        /// <summary>
        /// Walks the cached records backwards so that RemoveAt does not shift indices still to be
        /// visited. Only expired CheckedOut and LockEdit records are checked in or released and
        /// then dropped. Expired Running records stay, and a record with a null ExpirationDate
        /// never expires. For example, [A CheckedOut expired, B LockEdit valid] checks A in, leaves
        /// [B] in the cache and returns true.
        /// </summary>
        private static bool DeleteIfExpired()
        {
            if (ConnectionStateInformations == null || ConnectionStateInformations.Length == 0)
            {
                return false;
            }

            List<ConnectionStateInformation> connectionStateInformations = ConnectionStateInformations.ToList();

            bool hasChanges = false;

            for (int i = connectionStateInformations.Count - 1; i >= 0; i--)
            {
                if (connectionStateInformations.Count < 1) break;

                if (connectionStateInformations[i].ExpirationDate is not null && connectionStateInformations[i].ExpirationDate < DateTime.UtcNow)
                {

                    switch (connectionStateInformations[i].State)
                    {
                        case ConnectionStateType.CheckedOut:
                            CheckIn(EngineCurrencyManager.DataSourceEngine.FindConnection(connectionStateInformations[i].ConnectionID, null));
                            connectionStateInformations.RemoveAt(i);
                            hasChanges = true;
                            break;
                        case ConnectionStateType.LockEdit:
                            ConnectionManager.DataSource.State.ReleaseLockEdit(connectionStateInformations[i].ConnectionID);
                            connectionStateInformations.RemoveAt(i);
                            hasChanges = true;
                            break;
                    }
                }
            }

            if (hasChanges)
            {
                // Reassigning through the property rebuilds the dictionary so that later lookups
                // no longer see the removed records.
                ConnectionStateInformations = connectionStateInformations.ToArray();
            }

            return hasChanges;
        }
        /// <summary>
        /// Asks the data source for the checkout of the connection's own ID without mapping a child
        /// to its parent, then applies the same other-user and expiry test as the cached path.
        /// </summary>
        private static bool IsCheckedOutByOtherUserInDatabase(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            return IsCheckedOutByOtherUser(ConnectionManager.DataSource.State.GetCheckOut(connection.ID.ToString(), true));
        }
        /// <summary>
        /// Uses the first cached CheckedOut record for the parent ID, so another CheckedOut record
        /// later in the array for the same connection is not tested.
        /// </summary>
        private static bool IsCheckedOutByOtherUserInLocalStates(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connectionStateInformationDictionary == null)
            {
                return false;
            }

            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            if (!connectionStateInformationDictionary.ContainsKey(connection.ID))
            {
                return false;
            }

            return IsCheckedOutByOtherUser(connectionStateInformationDictionary[connection.ID].FirstOrDefault(c => c.State == ConnectionStateType.CheckedOut));
        }
        /// <summary>
        /// Only Automatic and Manual count. ManualWithAdminApproval, Disable and any other deciding
        /// value give false. Here a child without a parent keeps itself rather than becoming null.
        /// </summary>
        private static bool IsManualOrAutomaticCheckOut(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (!RootConnectionManager.HasRootConnection)
            {
                return false;
            }

            if (connection.IsChild && connection.Parent != null)
            {
                connection = connection.Parent;
            }

            switch (connection.Security.CheckOutMode)
            {
                case CheckOutMode.Automatic:
                case CheckOutMode.Manual:
                    return true;
                case CheckOutMode.Inherit:
                    return RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Automatic || RootConnectionManager.RootConnection.Security.CheckOutMode == CheckOutMode.Manual;
                case CheckOutMode.InheritFromParent:
                    Connection[] groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    for (int i = groups.Length - 1; i > -1; i--)
                    {
                        Connection group = groups[i];
                        if (group == null) continue;

                        switch (group.Security.CheckOutMode)
                        {
                            case CheckOutMode.Inherit:
                                continue;
                            case CheckOutMode.InheritFromParent:
                                continue;
                            case CheckOutMode.Automatic:
                            case CheckOutMode.Manual:
                                return true;
                            default:
                                return false;
                        }
                    }
                    break;
            }

            return false;
        }
        /// <summary>
        /// Finds Running records owned by the current user on this machine whose connection ID is
        /// not among the opened connections. Each one is marked closed on the data source and
        /// dropped from the cache.
        /// </summary>
        private static void ClearClosedRunning()
        {
            using (var stopwatch = DebugStopwatchManager.Create(nameof(ClearClosedRunning), active: true))
            {
                try
                {
                    if (ConnectionStateInformations == null || ConnectionStateInformations.Length == 0)
                    {
                        return;
                    }

                    List<ConnectionStateInformation> connectionStateInformations = ConnectionStateInformations.ToList();
                    // Opened connections are grouped by ConnectionID so that each record needs
                    // only a key lookup.
                    Dictionary<Guid, OpenedConnection[]> openedConnections = OpenedConnectionService.OpenedConnections.GroupBy(t => t.ConnectionID, r => r).ToDictionary(t => t.Key, r => r.ToArray());

                    bool hasChanges = false;
                    for (int i = connectionStateInformations.Count - 1; i >= 0; i--)
                    {
                        if (!openedConnections.ContainsKey(connectionStateInformations[i].ConnectionID) && connectionStateInformations[i].UserID == SecurityManager.UserInfoID && connectionStateInformations[i].State == ConnectionStateType.Running && connectionStateInformations[i].MachineName == Environment.MachineName)
                        {
                            DataSourceService.DataSource.State.MarkAsClosed(connectionStateInformations[i].ConnectionID);
                            connectionStateInformations.RemoveAt(i);
                            hasChanges = true;
                        }
                    }

                    if (hasChanges)
                    {
                        ConnectionStateInformations = connectionStateInformations.ToArray();
                    }
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e);
                }
            }
        }
    }
}
