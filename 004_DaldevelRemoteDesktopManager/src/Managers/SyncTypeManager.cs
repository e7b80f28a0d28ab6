/*
 * Keeps the registered synchronizer types, the current list of synchronizer connections and the
 * time each one last ran, and runs those synchronizers and applies what they return. Synchronize
 * runs one connection on a background task behind a wait dialog. SynchronizeAll runs every
 * registered synchronizer one after another on a pool task. Each run fills a SyncConnectionResult
 * through DoSynchronize, and ProcessResult then writes the deleted, moved, expired, updated and
 * new entries to the public or private data source in one batch. Two triggers call SynchronizeAll:
 * a one-time delay counted by Tick, and a one-second timer that fires after a configurable number
 * of minutes.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;

    public static class SyncTypeManager
    {
        /// <summary>
        /// Registered synchronizer types, matched by Find on type and subtype; Load adds the only
        /// entry.
        /// </summary>
        private static readonly List<SyncTypeDescriptor> descriptors = new List<SyncTypeDescriptor>();

        /// <summary>
        /// One pair per connection ID, kept unique by SetLastSychronizationDate; read with a linear
        /// scan.
        /// </summary>
        private static readonly List<KeyValuePair<Guid, DateTime>> lastSynchronizationDates = new List<KeyValuePair<Guid, DateTime>>();

        /// <summary>
        /// Seconds counted by TimerForceRefresh_Tick since the last forced refresh; reset to zero
        /// whenever the option is off.
        /// </summary>
        private static int forceRefreshTickCount;

        private static Connection[] syncConnections;

        /// <summary>
        /// Set once Tick has started its delayed SynchronizeAll, so that sync runs only once until
        /// Reset clears it.
        /// </summary>
        private static bool synched;

        /// <summary>
        /// Number of Tick calls since the last time it passed 30.
        /// </summary>
        private static int tickCount;

        /// <summary>
        /// The timer starts as soon as the type is first used, and its Elapsed handler runs on a
        /// pool thread. SyncConnections starts empty until SetSynchronizers fills it.
        /// </summary>
        static SyncTypeManager()
        {
            SyncConnections = new Connection[0];
            TimerForceRefresh = new System.Timers.Timer();
            TimerForceRefresh.Interval = 1000;
            TimerForceRefresh.Elapsed += new ElapsedEventHandler(TimerForceRefresh_Tick);
            TimerForceRefresh.Start();
            Load();
        }

        /// <summary>
        /// Returns a copy, so callers cannot add or remove registered descriptors.
        /// </summary>
        public static SyncTypeDescriptor[] Descriptors
        {
            get
            {
                return descriptors.ToArray();
            }
        }

        public static bool Disabled { get; set; }

        public static bool Running { get; private set; }

        /// <summary>
        /// Raised and lowered around each descriptor.Sync call in DoSynchronize, so it counts syncs
        /// in progress.
        /// </summary>
        public static int RunningSynchronizerCount { get; set; }

        /// <summary>
        /// Never returns null: a null field reads as an empty array.
        /// </summary>
        public static Connection[] SyncConnections
        {
            get
            {
                if (syncConnections == null)
                {
                    return new Connection[0];
                }

                return syncConnections;
            }

            private set
            {
                syncConnections = value;
            }
        }

        public static System.Timers.Timer TimerForceRefresh { get; set; }

        public static void Clear()
        {
            SyncConnections = new Connection[0];
        }

        /// <summary>
        /// Returns null for a null connection or one that is not a Sync connection. Otherwise it
        /// matches the sync type, and it matches the subtype ignoring case, with null treated as
        /// empty, so a descriptor with a null SubType matches a document subtype of "" or null. The
        /// subtype is read from connection.Document.ConnectionSubType.
        /// </summary>
        public static SyncTypeDescriptor Find(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.Sync)
            {
                return null;
            }

            foreach (SyncTypeDescriptor descriptor in descriptors)
            {
                if (descriptor.ConnectionType == connection.Sync.SyncType)
                {
                    if (StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connection.Document.ConnectionSubType).ToUpper())
                    {
                        return descriptor;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same matching as the other overload, but the type and subtype are given directly.
        /// DoSynchronize uses this one, with the subtype from connection.Sync.
        /// </summary>
        public static SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType)
        {
            foreach (SyncTypeDescriptor descriptor in descriptors)
            {
                if (descriptor.ConnectionType == connectionType)
                {
                    if (StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
                    {
                        return descriptor;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when the connection has never been recorded by SetLastSychronizationDate.
        /// </summary>
        public static DateTime? GetLastSynchronizationDate(Guid connectionId)
        {
            foreach (KeyValuePair<Guid, DateTime> pair in lastSynchronizationDates)
            {
                if (pair.Key == connectionId)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds "Sync" + the enum name + the subtype. For example, a type whose name is A with
        /// subtype B gives "SyncAB", and a null or empty subtype gives "SyncA".
        /// </summary>
        public static string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return "Sync" + connectionType.ToString();
            }
            return "Sync" + connectionType.ToString() + connectionSubType;
        }

        /// <summary>
        /// Returns null without changing anything unless three things hold: every task in the
        /// result has completed, there is at least one action, and the data source and repository
        /// that were captured when the result was created are still the current ones. Otherwise it
        /// applies each action's lists in a fixed order, deleted, moved, expired, updated, then
        /// new, and adds one message per entry to the returned log.
        /// </summary>
        public static SyncConnectionLog ProcessResult(SyncConnectionResult result, bool isPrivate)
        {
            if (((result.TaskCount != result.CompletedTaskCount) || (result.Actions.Length == 0)) || !RepositoryManager.IsCurrentRepository(result.DataSourceId, result.RepositoryId))
            {
                return null;
            }

            BaseConnectionDataSource datasource;
            if (!isPrivate)
            {
                datasource = ConnectionManager.DataSource;
            }
            else
            {
                datasource = PrivateConnectionManager.PrivateDataSource;
            }

            SyncConnectionLog log = new SyncConnectionLog();
            // All writes go between BeginBatch and EndBatch, and EndBatch runs in the finally
            // block even if a save throws.
            ThreadManager.Invoke(delegate
            {
                datasource.BeginBatch();
                try
                {
                    foreach (SyncConnectionAction action in result.Actions)
                    {
                        foreach (Connection connection in action.DeletedConnections)
                        {
                            // A top-level entry is deleted outright. A child entry is instead
                            // removed from its parent, and the parent is saved.
                            if (connection.Parent == null)
                            {
                                ConnectionManager.DeleteConnection(datasource, connection, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public);
                            }
                            else
                            {
                                Connection parent = connection.Parent;
                                parent.RemoveChild(connection);
                                ConnectionManager.SaveConnection(datasource, parent, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                            }
                            string message = string.Format(BusinessResources.LogMessage_SyncDeletedConnectionX, connection.NameExpanded);
                            LogManager.LogConnectionInformation(action.Source, message, true);
                            log.AddMessage(message);
                        }
                        foreach (Connection connection in action.MovedConnections)
                        {
                            Connection parent = connection.Parent;
                            // A moved entry with a parent first has its sub-connections
                            // unparented, then it is detached from the parent, and the parent is
                            // saved.
                            if (parent != null)
                            {
                                ActionService.UnParentSubConnections(ExtensionUtils.ToSingleArray(connection));
                                parent.RemoveChild(connection);
                                ConnectionManager.SaveConnection(datasource, parent, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                            }
                            // Each group path is prefixed with the source's mismatch destination
                            // group. For example, destination "X" with Groups "A" and "B\C" gives
                            // "X\A;X\B\C". A group entry uses only its single Group value.
                            string group = string.Empty;
                            if (connection.ConnectionType == ConnectionType.Group)
                            {
                                group = action.Source.Sync.EntryMismatchDestinationGroup + "\\" + connection.Group;
                            }
                            else
                            {
                                foreach (string currentGroup in connection.Groups)
                                {
                                    if (String.IsNullOrEmpty(group))
                                    {
                                        group = action.Source.Sync.EntryMismatchDestinationGroup + "\\" + currentGroup;
                                    }
                                    else
                                    {
                                        group = group + ";" + action.Source.Sync.EntryMismatchDestinationGroup + "\\" + currentGroup;
                                    }
                                }
                            }
                            connection.Group = group;
                            // Clearing CreationSource keeps the moved entry, now placed under the
                            // destination group.
                            connection.CreationSource = string.Empty;
                            ConnectionManager.SaveConnection(datasource, connection, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                            // The message names the entry and the destination group.
                            string message = string.Format(BusinessResources.LogMessage_SyncMovedConnectionXToY, connection.NameExpanded, action.Source.Sync.EntryMismatchDestinationGroup);
                            LogManager.LogConnectionInformation(action.Source, message, true);
                            log.AddMessage(message);
                        }
                        foreach (Connection connection in action.ExpiredConnections)
                        {
                            // The entry is kept but marked with a fixed status ID. It shows the
                            // source's expiration message, or a default text when that message is
                            // empty.
                            connection.CreationSource = string.Empty;
                            connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                            if (string.IsNullOrEmpty(action.Source.Sync.EntryMismatchExpirationMessage))
                            {
                                connection.StatusMessage = MsgResources.ThisEntryIsExpired;
                            }
                            else
                            {
                                connection.StatusMessage = action.Source.Sync.EntryMismatchExpirationMessage;
                            }
                            ConnectionManager.SaveConnection(datasource, connection, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                            string message = string.Format(BusinessResources.LogMessage_SyncExpiredConnectionX, connection.NameExpanded);
                            LogManager.LogConnectionInformation(action.Source, message, true);
                            log.AddMessage(message);
                        }
                        foreach (Connection connection in action.UpdatedConnections)
                        {
                            ConnectionManager.SaveConnection(datasource, connection, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                            string message = string.Format(BusinessResources.LogMessage_SyncUpdatedConnectionX, connection.NameExpanded);
                            LogManager.LogConnectionInformation(action.Source, message, true);
                            log.AddMessage(message);
                        }
                        foreach (Connection connection in action.NewConnections)
                        {
                            // A new group entry that GroupConnectionTypeManager reports as a
                            // duplicate is skipped, and it gets no log message. Any entry that is
                            // not a group is always saved.
                            if (connection.ConnectionType != ConnectionType.Group || !GroupConnectionTypeManager.IsDuplicate(connection, false, true))
                            {
                                ConnectionManager.SaveConnection(datasource, connection, null, isPrivate ? ConnectionDataSourceDestination.Private : ConnectionDataSourceDestination.Public, true, false);
                                string message = string.Format(BusinessResources.LogMessage_SyncAddedConnectionX, connection.NameExpanded);
                                LogManager.LogConnectionInformation(action.Source, message, true);
                                log.AddMessage(message);
                            }
                        }
                    }
                }
                finally
                {
                    datasource.EndBatch();
                    // Whether to close the VPN is decided only from the first action's source.
                    // AfterSync closes without asking. AfterSyncConfirmation asks the user, and a
                    // yes forces the close. In both cases the VPN mode must not be None.
                    if ((result.Actions.Length != 0) && (result.Actions[0].Source != null))
                    {
                        VPNConnection vpn = result.Actions[0].Source.VPN;
                        bool close = vpn != null && vpn.CloseMode == VPNCloseMode.AfterSync && vpn.Mode != VPNMode.None;
                        bool forceClose = false;
                        if ((vpn != null) && ((vpn.CloseMode == VPNCloseMode.AfterSyncConfirmation) && (vpn.Mode != VPNMode.None)))
                        {
                            close = UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmCloseVPN, result.Actions[0].Source.VPN.VPNName), false, MessageBoxIcon.Question);
                            if (close)
                            {
                                forceClose = true;
                            }
                        }
                        if (close)
                        {
                            VPNManager.CloseVPN(result.Actions[0].Source, forceClose);
                        }
                    }
                }
                UIService.RefreshView();
            }, false, false);
            return log;
        }

        /// <summary>
        /// Re-arms the delayed one-time sync that Tick performs and restarts both tick counters.
        /// </summary>
        public static void Reset()
        {
            synched = false;
            tickCount = 0;
            forceRefreshTickCount = 0;
        }

        /// <summary>
        /// The list is emptied first, so a null list or a failing query leaves no synchronizers
        /// instead of the previous ones. Only entries of type Sync are kept.
        /// </summary>
        public static void SetSynchronizers(List<Connection> list)
        {
            SyncConnections = new Connection[0];
            if (list == null)
            {
                return;
            }

            try
            {
                SyncConnections = (from c in list where c.ConnectionType == ConnectionType.Sync select c).ToArray<Connection>();
            }
            catch (Exception err)
            {
                LogManager.LogDebug(err);
            }
        }

        /// <summary>
        /// Checks run in this order: the edition, then administrator rights or the data source
        /// setting that allows non-administrators, then the role check, then offline mode. A
        /// Refused role result returns silently, and any other failure shows a generic error.
        /// force=true lets DoSynchronize run even when automatic sync is off for the connection.
        /// </summary>
        public static void Synchronize(Connection connection)
        {
            if (!RegistrationManager.IsEnterpriseEdition)
            {
                RegistrationManager.ShowFeatureNotSupported(MsgResources.SynchronizationIsOnlySupportedInTheEnterpriseEdition);
                return;
            }
            if (!(SecurityManager.IsAdministrator || ConnectionManager.DataSourceSettings.EnableSynchronizationByNonAdministrators))
            {
                UIService.ShowErrorMessage(MsgResources.SynchronizationCanOnlyBeStartedByAnAdministrator, false);
                return;
            }
            CanExecuteResult result = SecurityRoleManager.CanExecute(connection, true);
            if (result != CanExecuteResult.Success)
            {
                if (result == CanExecuteResult.Refused)
                {
                    return;
                }
                UIService.ShowErrorMessage(MsgResources.UnableToExecuteAction, false);
                return;
            }

            if (OfflineManager.IsOffline)
            {
                return;
            }

            // One expected task, stamped with the current data source and repository IDs so that
            // ProcessResult can reject the result if either changes while the sync runs.
            SyncConnectionResult syncResult = new SyncConnectionResult(1, ConnectionManager.DataSourceID, RepositoryManager.RepositoryID);
            Task task = new Task(delegate
            {
                UIService.ShowWaitProgress(MsgResources.Synchronizing, delegate
                {
                    DoSynchronize(syncResult, connection, true);
                });
            });
            // The continuation runs after the task whether or not it succeeded. An empty log
            // message means the sync applied no changes, and a null log means ProcessResult
            // rejected the result. Neither message is shown for silent synchronizers.
            task.ContinueWith(delegate (Task t)
            {
                SyncConnectionLog log = ProcessResult(syncResult, connection.IsPrivate);
                // When auto-open is set to close on disconnect and no embedded connections are
                // left, the application exits after the sync.
                if (AutoOpenManager.CloseOnDisconnnect && (EmbeddedViewService.ConnectionCount == 0))
                {
                    UIService.ExitApplication();
                }
                if (log != null)
                {
                    if (string.IsNullOrEmpty(log.Message))
                    {
                        if (!connection.Sync.IsSilent)
                        {
                            UIService.ShowMessage(MsgResources.NoNewComputerFound);
                        }
                    }
                    else if (!connection.Sync.IsSilent)
                    {
                        UIService.ShowMessage(log.Message);
                    }
                }
            });
            task.Start();
        }
        
        /// <summary>
        /// Returns at once if disabled, if the user is neither an administrator nor allowed by the
        /// data source settings, if this is not the enterprise edition, if offline, or if there are
        /// no synchronizers. Connections are processed one at a time, each sync followed by its
        /// ProcessResult.
        /// </summary>
        public static void SynchronizeAll()
        {
            if (Disabled)
            {
                return;
            }
            if (!SecurityManager.IsAdministrator && !ConnectionManager.DataSourceSettings.EnableSynchronizationByNonAdministrators || (!RegistrationManager.IsEnterpriseEdition || OfflineManager.IsOffline))
            {
                return;
            }

            // The array and its clones are taken on the calling thread, so a later
            // SetSynchronizers or Clear does not change the set being processed.
            Connection[] currentSynchronizers = SyncConnections.ToArray();
            if (currentSynchronizers.Length == 0)
            {
                return;
            }

            Connection[] syncArray = new Connection[currentSynchronizers.Length];
            for (int i = 0; i < syncArray.Length; i++)
            {
                syncArray[i] = currentSynchronizers[i].Clone(true, false);
            }

            Task.Factory.StartNew(delegate
            {
                // Captured once for the whole run, so results are rejected if the repository
                // changes partway through.
                string dataSourceId = ConnectionManager.DataSourceID;
                string repositoryId = RepositoryManager.RepositoryID;
                Running = true;
                try
                {
                    foreach (Connection connection in syncArray)
                    {
                        // Checked before each connection, so setting Disabled stops the run after
                        // the current connection finishes. The finally block still clears Running.
                        if (Disabled)
                        {
                            return;
                        }

                        if (SecurityRoleManager.CanExecute(connection, false) == CanExecuteResult.Success)
                        {
                            // The VPN is opened through ThreadManager only for automatic
                            // synchronizers whose VPN mode is not None.
                            if (connection.Sync.AutomaticSync && connection.VPN.Mode != VPNMode.None)
                            {
                                ThreadManager.Invoke(delegate
                                {
                                    VPNManager.OpenVPN(connection);
                                });
                            }
                            SyncConnectionResult syncResult = new SyncConnectionResult(1, dataSourceId, repositoryId);
                            // force=false, so DoSynchronize skips connections without
                            // AutomaticSync. The role check above still applies to every
                            // connection.
                            DoSynchronize(syncResult, connection,false);
                            ProcessResult(syncResult, connection.IsPrivate);
                        }
                    }
                }
                finally
                {
                    Running = false;
                }
            });
        }

        /// <summary>
        /// Meant to be called repeatedly. The call after 30 earlier ones (the 31st) triggers
        /// SynchronizeAll, but only the first time until Reset clears synched. Later calls just
        /// keep wrapping the counter.
        /// </summary>
        public static void Tick()
        {
            tickCount++;
            if (tickCount > 30)
            {
                tickCount = 0;
                if (!synched)
                {
                    synched = true;
                    SynchronizeAll();
                }
            }
        }

        /// <summary>
        /// Returns without running for a null connection, when execution is turned off in the
        /// options, when automatic sync is off and force is false, or when no descriptor matches
        /// the type and subtype.
        /// </summary>
        private static void DoSynchronize(SyncConnectionResult result, Connection connection, bool force)
        {
            if (connection == null)
            {
                return;
            }

            if (!OptionManager.Options.SynchronizerEnableExecution)
            {
                return;
            }

            if (!force && !connection.Sync.AutomaticSync)
            {
                return;
            }

            SyncTypeDescriptor descriptor = Find(connection.Sync.SyncType, connection.Sync.ConnectionSubType);
            if (descriptor == null)
            {
                return;
            }
            RunningSynchronizerCount++;
            try
            {
                // The date is recorded before the sync runs, so it is set even if descriptor.Sync
                // throws.
                SetLastSychronizationDate(connection);
                descriptor.Sync(result, connection);
            }
            finally
            {
                RunningSynchronizerCount--;
            }
        }

        private static void Load()
        {
            descriptors.Add(new EC2SyncDescriptor());
        }

        /// <summary>
        /// Records the current time only for an ID found in SyncConnections, replacing any earlier
        /// entry, so each ID has at most one date.
        /// </summary>
        private static void SetLastSychronizationDate(Connection connection)
        {
            foreach (Connection currentContainer in SyncConnections)
            {
                if (currentContainer.ID == connection.ID)
                {
                    if (lastSynchronizationDates.Any(c => c.Key == connection.ID))
                    {
                        lastSynchronizationDates.Remove(lastSynchronizationDates.FirstOrDefault(c => c.Key == connection.ID));
                    }
                    lastSynchronizationDates.Add(new KeyValuePair<Guid, DateTime>(connection.ID, DateTime.Now));
                }
            }
        }

        /// <summary>
        /// Runs once per second on a timer thread. Its count must reach
        /// SynchronizerAutomaticRefreshTimer × 60. For example, a setting of 5 needs 300 ticks,
        /// which is about five minutes between forced runs. Turning the option off resets the
        /// count.
        /// </summary>
        private static void TimerForceRefresh_Tick(object sender, EventArgs e)
        {
            if (!OptionManager.Options.SynchronizerForceAutomaticRefresh)
            {
                forceRefreshTickCount = 0;
                return;
            }
            forceRefreshTickCount++;
            if (forceRefreshTickCount >= (OptionManager.Options.SynchronizerAutomaticRefreshTimer * 60))
            {
                forceRefreshTickCount = 0;
                SynchronizeAll();
            }
        }
    }
}
