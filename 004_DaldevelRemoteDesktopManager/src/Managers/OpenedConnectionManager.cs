/*
 * Keeps a static registry of opened connection sessions, each one a ConnectionWatcher, and sweeps
 * out the ones whose result has closed. AddOpenedConnection registers a watcher, maps its result
 * ID to the connection ID and re-enables a 5-second timer. Each tick is marshalled through
 * UIService.Invoke into UpdateOpenedConnections, which removes closed watchers and logs their
 * disconnection. It may also prompt for a close comment, close an associated VPN and update the
 * main form. Both Close overloads first close jump sessions chained to the connection and abort if
 * the user declines. Terminate sweeps once and then logs the watchers that are still open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class OpenedConnectionManager
    {
        /// <summary>
        /// One entry per tracked session; Add does not check for duplicates, and entries leave only
        /// in UpdateOpenedConnections once their result reports IsClosed.
        /// </summary>
        private static readonly List<ConnectionWatcher> connectionWatchers = new List<ConnectionWatcher>();
        /// <summary>
        /// Maps a result ID string to its connection ID string; entries are written in
        /// AddOpenedConnection and are not removed anywhere in this class.
        /// </summary>
        private static readonly Hashtable resultConnectionIDs = new Hashtable();
        /// <summary>
        /// Fully qualified because System.Threading, also imported, declares its own Timer type.
        /// </summary>
        private static readonly System.Timers.Timer watchConnectionTimer = new System.Timers.Timer();

        /// <summary>
        /// The timer starts enabled before any watcher exists; the first tick with an empty list
        /// sets Enabled to false through the last line of UpdateOpenedConnections.
        /// </summary>
        static OpenedConnectionManager()
        {
            watchConnectionTimer.Elapsed += OnWatchConnectionTimer_Tick;
            watchConnectionTimer.Interval = 5000;
            watchConnectionTimer.Enabled = true;
        }

        #region Properties

        public static bool HasTrackedConnections => connectionWatchers.Count > 0;

        public static bool IsCurrent => ConnectionManager.DataSourceSettings != null && UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.Main;

        public static Connection LastOpenConnection { get; private set; }

        /// <summary>
        /// Built only from EmbeddedViewService, not from connectionWatchers, and rebuilt as a new
        /// array on every read.
        /// </summary>
        public static OpenedConnection[] OpenedConnections
        {
            get
            {
                List<OpenedConnection> connections = new List<OpenedConnection>();

                foreach (IEmbeddedConnectionConnected embededControl in EmbeddedViewService.EmbeddedConnectionsConnected)
                {
                    Connection c = embededControl.Connection;

                    // Skips embedded controls that have no connection, are disconnected or
                    // currently have no embedded view.
                    if (c != null && embededControl.IsConnected && embededControl.HasEmbeddedView)
                    {
                        OpenedConnectionEmbedded openConnection = new OpenedConnectionEmbedded(c.ID, c.ConnectionType, c.ConnectionSubType, embededControl.Title, OpenedMode.Embedded, embededControl.StartTime, embededControl);

                        connections.Add(openConnection);
                    }
                }

                return connections.ToArray();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: the watcher is in the list before the main form is updated and the timer
        /// is re-enabled. The timer may have been switched off when the list last emptied. A null
        /// watcher is ignored.
        /// </summary>
        public static void AddOpenedConnection(ConnectionWatcher connectionWatcher)
        {
            if (connectionWatcher == null)
                return;

            Connection connection = connectionWatcher.ConnectionResult.Connection;

            AnalyticsManager.AddOpenedConnectionEvent(connection);

            // Keeps a clone rather than the watcher's own connection instance, so
            // ClearLastOpenConnection can dispose it independently.
            LastOpenConnection = connection.Clone(true, false);

            resultConnectionIDs[connectionWatcher.ConnectionResult.ID.ToString()] = connection.ID.ToString();

            connectionWatchers.Add(connectionWatcher);

            UIService.FrmMain?.UpdateConnectedConnection(connection.ID, connection.GroupMain, connection.RDP.RemoteApplicationProgram);

            watchConnectionTimer.Enabled = true;

            PlayListManager.SaveOpenedConnections();
        }

        /// <summary>
        /// The connection's tri-state setting wins; only the Default case falls back to the global
        /// AllowMultipleConnectionPerSession option.
        /// </summary>
        public static bool AllowMultipleConnection(Connection connection)
        {
            if (connection == null)
                return false;

            switch (connection.MetaInformation.AllowMultipleConnections)
            {
                case DefaultBoolean.True:
                    return true;
                
                case DefaultBoolean.False:
                    return false;
               
                default:
                    return OptionManager.Options.AllowMultipleConnectionPerSession; 
            }
        }

        /// <summary>
        /// The property is cleared before the old clone is disposed, so readers never see a
        /// disposed connection through it.
        /// </summary>
        public static void ClearLastOpenConnection()
        {
            Connection c = LastOpenConnection;

            LastOpenConnection = null;

            c?.Dispose();
        }

        /// <summary>
        /// Returns early without closing anything if the user refuses to close dependent jump
        /// sessions. Watchers are only asked to close here; they stay in the list until the next
        /// sweep sees IsClosed.
        /// </summary>
        public static void Close(Connection connection)
        {
            if (connection == null)
                return;

            if (!CloseJumpSessions(connection.ID))
                return;

            // Box connections are prepared before their VPN is closed.
            if (connection.ConnectionType == ConnectionType.Box)
            {
                connection = ConnectionManager.Prepare(connection);
                VPNManager.CloseVPN(connection, true);
            }

            // Closes every watcher with this ID, so duplicate sessions of the same connection are
            // all closed.
            connectionWatchers.Where(w => w.ConnectionResult.Connection.ID == connection.ID).ForEach(w =>
            {
                w.ConnectionResult.Close();
            });

            ActionService.CheckInAutomaticallyOnClose(connection);

            // Refreshes the shared connection states only when the connection is reported as
            // running elsewhere.
            if (ConnectionStateManager.IsRunningElsewhere(connection))
            {
                ConnectionStateManager.RefreshConnectionStates();
            }
        }

        /// <summary>
        /// Watchers are closed before the data-source lookup, so a connection ID that is no longer
        /// found still gets its sessions closed; only check-in and VPN handling are skipped.
        /// </summary>
        public static void Close(Guid connectionId)
        {
            if (!CloseJumpSessions(connectionId))
                return;

            connectionWatchers.Where(w => w.ConnectionResult.Connection.ID == connectionId).ForEach(w =>
            {
                w.ConnectionResult.Close();
            });

            Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionId);

            if (connection == null)
                return;

            ActionService.CheckInAutomaticallyOnClose(connection);

            if (ConnectionStateManager.IsRunningElsewhere(connection))
            {
                ConnectionStateManager.RefreshConnectionStates();
            }

            // For Box connections the VPN is closed after check-in; other types get another close
            // pass over matching watchers.
            if (connection.ConnectionType == ConnectionType.Box)
            {
                connection = ConnectionManager.Prepare(connection);
                VPNManager.CloseVPN(connection, true);
            }
            else
            {
                
                connectionWatchers.Where(w => w.ConnectionResult.Connection.ID == connectionId).ForEach(w =>
                {
                    w.ConnectionResult.Close();
                });
            }
        }

        /// <summary>
        /// An empty parent ID counts as success without prompting. Otherwise it selects watchers
        /// whose result is a JumpedConnectionResult whose jump parent has this ID.
        /// </summary>
        public static bool CloseJumpSessions(Guid parentID)
        {
            if (parentID == Guid.Empty)
                return true;

            return CloseJumpSessions(connectionWatchers.Where(x => x.ConnectionResult is JumpedConnectionResult && x.ConnectionResult.Connection.JumpCommand.ParentConnection.ID == parentID).ToArray());
           
        }

        /// <summary>
        /// Returns true for a null or already-exited process. Refresh updates HasExited and
        /// MainWindowHandle before they are read. A process without a main window is killed;
        /// otherwise it receives a close request for its main window. Any exception is logged
        /// silently and reported as false.
        /// </summary>
        public static bool CloseProcess(Process process, Connection connection)
        {
            try
            {
                if (process == null)
                    return true;

                process.Refresh();

                if (!process.HasExited)
                {
                    if (process.MainWindowHandle == IntPtr.Zero)
                        process.Kill();
                    else
                        process.CloseMainWindow();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the first watcher with this connection ID, whatever its type, or null.
        /// </summary>
        public static ConnectionWatcher Find(Guid id)
        {
            foreach (ConnectionWatcher c in connectionWatchers)
            {
                if (c.ConnectionResult.Connection.ID == id)
                    return c;
            }

            return null;
        }

        public static ConnectionWatcher FindByConnectionType(Guid connectionID, ConnectionType connectionType)
        {
            return connectionWatchers.FirstOrDefault(w => w.ConnectionResult.Connection.ID == connectionID && w.ConnectionResult.Connection.ConnectionType == connectionType);
        }

        /// <summary>
        /// The group comparison is an exact string match on GroupMain; only the first match is
        /// focused.
        /// </summary>
        public static bool Focus(Guid id, ConnectionType connectionType, string groupName)
        {
            foreach (ConnectionWatcher c in connectionWatchers)
            {
                if (c.ConnectionResult.Connection.ID == id && c.ConnectionResult.Connection.ConnectionType == connectionType && c.ConnectionResult.Connection.GroupMain == groupName)
                {
                    c.ConnectionResult.Focus();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Keys come from Guid.ToString(), which gives the lowercase hyphenated form, so callers
        /// must pass the same format to get a hit; unknown IDs return null.
        /// </summary>
        public static string GetConnectionFromResultID(string resultID)
        {
            if (!resultConnectionIDs.ContainsKey(resultID))
                return null;

            return resultConnectionIDs[resultID] as string;
        }

        /// <summary>
        /// Nested scan over inputs and watchers; one input connection can yield several watchers,
        /// and a null or empty input gives an empty array.
        /// </summary>
        public static ConnectionWatcher[] GetOpenedConnectionsFromConnections(Connection[] currentConnections, ConnectionType connectionType)
        {
            if (ArrayUtils.IsNullOrEmpty(currentConnections))
                return new ConnectionWatcher[] { };

            List<ConnectionWatcher> list = new List<ConnectionWatcher>();

            foreach (Connection connection in currentConnections)
            {
                foreach (ConnectionWatcher cw in connectionWatchers)
                {
                    Connection con = cw.ConnectionResult.Connection;

                    if (con.ConnectionType == connectionType && con.ID == connection.ID)
                    {
                        list.Add(cw);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Stops at the first connection that IsOpened reports as opened.
        /// </summary>
        public static bool HasOpenedConnection(Connection[] connections)
        {
            foreach (Connection connection in connections)
            {
                if (IsOpened(connection))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Both the option and at least one embedded or tracked connection are required for true.
        /// </summary>
        public static bool HasOpenedConnectionOnClose()
        {
            return OptionManager.Options.CheckOpenedConnectionOnClose && (EmbeddedViewService.HasOpenedConnections() || HasTrackedConnections);

        }

        /// <summary>
        /// Checks direct children only; grandchildren are not visited.
        /// </summary>
        public static bool HasOpenedSubConnection(Connection parentConnection)
        {
            if (parentConnection.Children.Length > 0)
            {
                foreach (Connection connection in parentConnection.Children)
                {
                    if (IsOpened(connection))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// DSSessions entries never count as opened. A Box whose VPN uses adapter detection is
        /// answered by VPNManager instead of the watchers. Otherwise the first equal watcher
        /// passing the optional type check decides, through IsRemoteApp, and later watchers are not
        /// consulted.
        /// </summary>
        public static bool IsOpened(Connection connection, bool checkForConnectionType = false)
        {
            if (connection == null || connection.ConnectionType == ConnectionType.DSSessions)
                return false;

            if (connection.ConnectionType == ConnectionType.Box)
            {
                if (connection.VPN.UseAdapterToDetectOpened)
                    return VPNManager.IsOpened(connection);
            }


            foreach (ConnectionWatcher cw in connectionWatchers)
            {
                if (ConnectionManager.AreEquals(cw.ConnectionResult.Connection, connection))
                {
                    if (!checkForConnectionType || cw.ConnectionResult.ConnectionType == connection.ConnectionType)
                        return cw.ConnectionResult.Connection.IsRemoteApp(connection.RemoteAppName);
                }
            }


            return false;
        }

        /// <summary>
        /// The first watcher matching both ID and GroupMain decides, even if a later one is
        /// embedded.
        /// </summary>
        public static bool IsOpenedEmbedded(Connection connection)
        {
            if (connection == null)
                return false;

            foreach (ConnectionWatcher cw in connectionWatchers)
            {
                if (cw.ConnectionResult.Connection.ID == connection.ID && cw.ConnectionResult.Connection.GroupMain == connection.GroupMain)
                {
                    return cw.ConnectionResult.IsOpenedEmbedded;
                }
            }

            return false;
        }

        /// <summary>
        /// With prompting enabled the dialog supplies both the comment and the ticket; otherwise
        /// there is no comment and the given ticket passes through unchanged.
        /// </summary>
        public static (string comment, string ticket) ProcessCloseComment(Connection connection, DateTime startDate, string logTicketNumber)
        {
            if (connection == null)
                return (null, null);

            
            if (connection.Events.CloseCommentPrompt)
                return UIService.ShowConnectionLogCloseConnectionCommentView(connection.NameFormatted, startDate, logTicketNumber, connection.Events.CloseCommentIsRequired, connection.Events.TicketNumberIsRequiredOnClose);
       

            return (null, logTicketNumber);
        }

        /// <summary>
        /// The sweep runs first, so closed sessions are logged once there. The loop then prompts
        /// and logs only for the watchers still open; the list itself is not cleared.
        /// </summary>
        public static void Terminate()
        {
            watchConnectionTimer.Enabled = false;

            UpdateOpenedConnections();

            foreach (ConnectionWatcher connectionWatcher in connectionWatchers)
            {
                (string comment, string ticket) s = (comment:null, ticket:null);

                if (connectionWatcher.ConnectionResult != null && connectionWatcher.ConnectionResult.Connection != null)
                {
                    s = ProcessCloseComment(connectionWatcher.ConnectionResult.Connection, connectionWatcher.StartDate, connectionWatcher.LogTicketNumber);
                }

                LogDisconnection(connectionWatcher, s.comment, s.ticket);
            }
        }

        /// <summary>
        /// Only the first equal watcher is updated, then the method returns.
        /// </summary>
        public static void UpdateConnectionInfo(Connection connection)
        {
            foreach (ConnectionWatcher cw in connectionWatchers)
            {
                if (ConnectionManager.AreEquals(cw.ConnectionResult.Connection, connection))
                {
                    cw.ConnectionResult.Connection.Group = connection.Group;
                    cw.ConnectionResult.Connection.GroupMain = connection.GroupMain;
                    cw.ConnectionResult.Connection.Name = connection.Name;
                    return;
                }
            }
        }

        /// <summary>
        /// Disabling the timer keeps further Elapsed events from queueing another sweep while this
        /// one runs, since it may show modal dialogs. Iterating a ToArray snapshot lets watchers be
        /// removed from the live list mid-loop.
        /// </summary>
        public static void UpdateOpenedConnections()
        {
            watchConnectionTimer.Enabled = false;

            var w = connectionWatchers.ToArray();

            for (int i = w.Length - 1; i >= 0; i--)
            {
                if (w.Length < i)
                    break;

                var cw = w[i];

                // Null entries are dropped from the live list and skipped.
                if (cw == null)
                {
                    connectionWatchers.Remove(null);
                    continue;
                }

                ConnectionResult cr = cw.ConnectionResult;

                // Watchers whose result is still open are left untouched.
                if (cr != null && cr.IsClosed)
                {
                    if (connectionWatchers.Contains(cw))
                        connectionWatchers.Remove(cw);

                    Connection c = cr.Connection;

                    // Jumped results and results that already have a close comment are not
                    // prompted for or logged here.
                    if (!(cr is JumpedConnectionResult) && !cr.HasCloseComment)
                    {
                        (string comment, string ticket) s = ProcessCloseComment(c, cw.StartDate, cw.LogTicketNumber);
                        LogDisconnection(cw, s.comment, s.ticket);
                    }

                    VpnResult vpn = cw.VpnResult;

                    // VPN handling applies only when this watcher opened a VPN that is still
                    // marked opened.
                    if (vpn != null && vpn.Opened)
                    {
                        

                        if (OptionManager.Options.IsDebugLevel(DebugLevel.Level3))
                        {
                            LogManager.LogDebug("DEBUG - Closing VPN Result Type:" + cr.GetType().Name);
                            LogManager.LogDebug("DEBUG - Closing VPN IsClosed:" + cr.IsClosed.ToString());
                            if (cr.Process == null)
                            {
                                LogManager.LogDebug("DEBUG - Closing VPN Process is null:true");
                                LogManager.LogDebug("DEBUG - Closing VPN Process.HasExited:???");
                            }
                            else
                            {
                                LogManager.LogDebug("DEBUG - Closing VPN Process is null:false");

                                // Reading HasExited can throw, so any exception is swallowed to
                                // keep the diagnostic from stopping the sweep.
                                try
                                {
                                    LogManager.LogDebug("DEBUG - Closing VPN Process.HasExited:" + cr.Process.HasExited.ToString());
                                }
                                catch { }
                            }

                            var stackTrace = new StackTrace();

                            LogManager.LogDebug("DEBUG - Closing VPN Stack: \r\n" + stackTrace?.ToString());

                        }

                        VPNConnection vpnConnection = null;

                        if (c != null)
                        {
                            vpnConnection = c.VPN;
                        }

                        // AlwaysPrompt leads to CloseVPN with closeNotInUse false. CloseIfNotInUse
                        // is decided below. Any other mode, or no VPN settings, leaves the VPN
                        // open.
                        bool prompt = vpnConnection != null && vpnConnection.CloseMode == VPNCloseMode.AlwaysPrompt;
                        bool closeNotInUse = false;

                        // The VPN counts as in use if any embedded opened connection names the
                        // same VPN group directly or inherits it. Example: groups [G1, G2] where
                        // G2 inherits and G1 sets the same group name; index 1 is skipped and
                        // index 0 marks it in use.
                        if (vpnConnection != null && vpnConnection.CloseMode == VPNCloseMode.CloseIfNotInUse)
                        {
                            prompt = false;
                            bool inUse = false;

                            foreach (OpenedConnection openConnection in OpenedConnections)
                            {
                                Connection co = EngineCurrencyManager.DataSourceEngine.FindConnection(openConnection.ConnectionID.ToString());

                                if (co != null && co.VPN.Mode == VPNMode.Inherit)
                                {
                                    var p = GroupConnectionTypeManager.GetInheritedGroups(co, true);

                                    for (var index = p.Length - 1; index > -1; index--)
                                    {
                                        var ii = p[index];
                                        if (ii != null && ii.VPN.Mode != VPNMode.Inherit && ii.VPN.VPNGroupName == vpnConnection.VPNGroupName)
                                        {
                                            inUse = true;
                                            // Leaves only the inner loop; the outer loop keeps
                                            // scanning, but inUse stays true.
                                            break;
                                        }
                                    }
                                }
                                else if (co != null && co.VPN.VPNGroupName == vpnConnection.VPNGroupName)
                                {
                                    inUse = true;
                                    break;
                                }
                            }

                            // The user is asked only when nothing else uses the VPN; confirming
                            // closes it with closeNotInUse true.
                            if (!inUse)
                            {
                                prompt = UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmCloseVPN, vpn.Name));
                            }

                            if (prompt)
                            {
                                closeNotInUse = true;
                            }
                        }

                        if (prompt)
                        {
                            VPNManager.CloseVPN(vpn, closeNotInUse);
                        }
                    }

                    //Needs connections to be removed first so FrmMain.SetControlStates are correct
                    if (cr != null)
                    {
                        // Runs the after-disconnect event even when the connection is null.
                        EventManager.ExecuteOnAfterDisconnect(c);

                        if (UIService.FrmMain != null)
                        {
                            // The tree is marked disconnected only when no other remaining watcher
                            // still holds an equal connection.
                            if (c != null && !IsOpened(c))
                            {
                                UIService.FrmMain.UpdateDisconnectedConnection(c.ID, c.GroupMain, c.RemoteAppName);
                            }

                            UIService.FrmMain.SetControlStates();
                        }
                    }

                    // Embedded results skip the connection-type AfterClose step.
                    if (cr != null && !cr.IsOpenedEmbedded)
                        ConnectionTypeManager.AfterClose(cr);
                }
            }

            // The timer keeps running only while watchers remain; AddOpenedConnection turns it
            // back on.
            watchConnectionTimer.Enabled = connectionWatchers.Count > 0;
        }

        /// <summary>
        /// Embedded and external results ask for different close-log support; only the Full mode
        /// writes a connection-closed log entry with the comment and ticket.
        /// </summary>
        public static void LogDisconnection(ConnectionWatcher connectionWatcher, string comment, string ticketNumber)
        {
            if (connectionWatcher == null || connectionWatcher.ConnectionResult == null)
                return;

            Connection connection = connectionWatcher.ConnectionResult.Connection;

            global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode connectionLogCloseMode;
            
            if (connectionWatcher.ConnectionResult is EmbeddedConnectionResult)
            {
                connectionLogCloseMode = ConnectionTypeManager.SupportLogCloseEmbedded(connectionWatcher.ConnectionResult.ConnectionType, connectionWatcher.ConnectionResult.ConnectionSubType);
            }
            else
            {
                connectionLogCloseMode = ConnectionTypeManager.SupportLogCloseExternal(connectionWatcher.ConnectionResult.ConnectionType, connectionWatcher.ConnectionResult.ConnectionSubType);
            }


            if (connectionLogCloseMode == global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.Full)
            {
                LogConnectionClosedInfo logConnectionClosedInfo = new LogConnectionClosedInfo(connectionWatcher.ConnectionResult.ID.ToString(), connectionWatcher.ConnectionResult.DataSourceID.ToString(), connection.RepositoryID, connection, comment, connectionWatcher.ConnectionResult.HasSessionRecording, connectionWatcher.ConnectionResult.ActiveTime);
                logConnectionClosedInfo.TicketNumber = ticketNumber;
                LogManager.LogConnectionClosed(logConnectionClosedInfo);
            }
       
        }

        /// <summary>
        /// An empty set returns true without prompting. A declined confirmation returns false,
        /// which makes both Close overloads abort.
        /// </summary>
        private static bool CloseJumpSessions(ConnectionWatcher[] jumps)
        {
            if (jumps.Length == 0)
                return true;

            if (!UIService.ShowConfirmationMessage(MsgResources.ClosingJumpSessionDoYouWantToContinue))
                return false;

            UIService.ShowWaitProgress(MsgResources.WaitingForJumpToClose, 1000);

            try
            {
                // The count is captured so the timeout grows with the number of jumps.
                var c = jumps.Length;
                jumps.ForEach(j => j.ConnectionResult.Close());
                Stopwatch s = new Stopwatch();
                s.Start();

                // Polls every 100 ms on the calling thread until all jumps report closed or the
                // timeout passes. For 3 jumps that is 2000 + 1000 × 3 = 5000 ms. A timeout still
                // returns true.
                while (jumps.Any(w => !w.ConnectionResult.IsClosed))
                {
                    if (s.ElapsedMilliseconds > 2000 + (1000*c))
                    {
                        UIService.HideWaitProgress();
                        break;
                    }
                    Thread.Sleep(100);
                }
                s.Stop();

                return true;
            }
            finally
            {
                // Runs on every exit path, including exceptions thrown by Close.
                UIService.HideWaitProgress();
            }
        }

        /// <summary>
        /// A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
        /// thread, so the sweep, which touches forms and dialogs, is marshalled through
        /// UIService.Invoke.
        /// </summary>
        private static void OnWatchConnectionTimer_Tick(object sender, EventArgs e)
        {
            UIService.Invoke(() => { UpdateOpenedConnections(); });
        }
        #endregion
    }
}
