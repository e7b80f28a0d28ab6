using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        #region Operations

        /// <summary>
        /// Applies option defaults and per-type display settings to a new entry. A null connection
        /// is ignored.
        /// </summary>
        public static void SetDefaultOptions(Connection connection, ConnectionType type)
        {
            if (connection == null)
                return;

            connection.Ftp.Application = OptionManager.Options.DefaultFtpApplication;
            connection.LogMeIn.WebBrowserApplication = OptionManager.Options.DefaultLogMeInApplication;
            connection.VNC.VNCType = OptionManager.Options.DefaultVNCApplication;
            connection.WebBrowserApplication = OptionManager.Options.DefaultWebBrowserApplication;
            connection.OpenEmbedded = OptionManager.Options.DefaultOpenEmbedded;
            connection.UsesSerialPorts = false;
            connection.RDP.RedirectDirectX = false;
            connection.RDP.NetworkLevelAuthentication = true;
            connection.RDP.VideoPlaybackMode = RDPVideoPlaybackMode.Local;

            connection.VNC.VNCEmbeddedType = VNCEmbeddedType.VNC;

            // Shell, Telnet and configured RDP entries open embedded by default. PowerShell
            // entries also reset their SubMode to 0.
            if (type == ConnectionType.SSHShell || type == ConnectionType.Telnet || type == ConnectionType.RDPConfigured)
            {
                connection.DisplayMode = ConnectionDisplayMode.Embedded;
            }

            if (type == ConnectionType.PowerShell)
            {
                connection.SubMode = 0;
                connection.DisplayMode = ConnectionDisplayMode.Embedded;
            }

            connection.DesktopComposition = false;

            if (type == ConnectionType.IntelAMT)
            {
                connection.Tools.IntelAMTIsSupported = true;
            }
        }

        /// <summary>
        /// Sort connections
        /// </summary>
        /// <param name="x">First connection</param>
        /// <param name="y">Second connection</param>
        /// <returns>and integer</returns>
        public static int SortConnection(Connection x, Connection y)
        {
            // Null sorts before any non-null entry. Two nulls, or the same reference twice,
            // compare equal.
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            // Equal ID and equal GroupMain count as the same entry, whatever their names are.
            if (x.ID == y.ID && x.GroupMain == y.GroupMain)
            {
                return 0;
            }

            // Entries that have a group sort before entries that have none.
            if (!x.GroupMain.IsNullOrEmpty() && y.GroupMain.IsNullOrEmpty())
            {
                return -1;
            }
            if (!y.GroupMain.IsNullOrEmpty() && x.GroupMain.IsNullOrEmpty())
            {
                return 1;
            }

            // Group
            var r = String.Compare(StringUtils.NullToEmpty(x.GroupMain), StringUtils.NullToEmpty(y.GroupMain), StringComparison.CurrentCultureIgnoreCase);
            if (r != 0)
            {
                return r;
            }

            if (x.SortPriority != y.SortPriority)
            {
                // The operands are reversed, so a higher SortPriority sorts first.
                return y.SortPriority.CompareTo(x.SortPriority);
            }

            // When the formatted name is empty, the template name stands in for it.
            string n = x.NameFormatted;
            if (n.IsNullOrEmpty())
            {
                n = x.TemplateName;
            }

            string o = y.NameFormatted;
            if (o.IsNullOrEmpty())
            {
                o = y.TemplateName;
            }

            // The default sort is a plain culture-aware, case-insensitive comparison that returns
            // 0 on equal names. Otherwise a natural comparison is used (for example, "Srv2" before
            // "Srv10"), and ties on name are broken by connection type.
            if (OptionManager.Options.UseDefaultSort)
            {
                r = String.Compare(StringUtils.NullToEmpty(n), StringUtils.NullToEmpty(o), StringComparison.CurrentCultureIgnoreCase);
                return r;
            }


            r = AlphaNumericComparator.Compare(StringUtils.NullToEmpty(n), StringUtils.NullToEmpty(o));

            return r == 0 ? x.ConnectionType.CompareTo(y.ConnectionType) : r;
        }

        
        #endregion

        #region Methods

        /// <summary>
        /// Reports how an opened session can be logged as closed: through the still-open embedded
        /// view, or through a live external process. Entries excluded from opened sessions report
        /// None.
        /// </summary>
        public static ConnectionLogCloseMode SupportLogClose(Connection connection, ConnectionResult connectionResult)
        {
            if (connection == null || connectionResult == null || connection.ExludeFromOpenedSession)
            {
                return ConnectionLogCloseMode.None;
            }

            EmbeddedConnectionResult embedded = connectionResult as EmbeddedConnectionResult;
            if (embedded != null && embedded.IsClosed == false)
            {
                return ConnectionTypeManager.SupportLogCloseEmbedded(connection.ConnectionType, connection.ConnectionSubType);
            }

            try
            {
                // The check against this application's own process Id avoids treating the host
                // application as the external session. Any failure while inspecting the process is
                // logged and reported as None.
                if (connectionResult.Process != null && !connectionResult.Process.HasExited() && connectionResult.Process.Id != SystemManager.Process.Id)
                {
                    return ConnectionTypeManager.SupportLogCloseExternal(connection.ConnectionType, connection.ConnectionSubType);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }

            return ConnectionLogCloseMode.None;
        }

        /// <summary>
        /// Replaces the attachment of a document entry from a file path. An empty path does
        /// nothing.
        /// </summary>
        public static void UpdateDocument(Connection connection, string path)
        {
            if (path.IsNullOrEmpty())
            {
                return;
            }

            // Folder documents store the file bytes inline and are saved straight away.
            if (connection.Document.DocumentType == DocumentConnectionType.Folder)
            {
                connection.Document.Data = FileUtils.ReadAllBytes(path);
                connection.Document.Filename = System.IO.Path.GetFileName(path);
                LogManager.LogDocumentUpdated(connection);
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                return;
            }
            else
            {
                global::RemoteDesktopManager.AddOn.EmbeddedDataInfo dataInfo = new global::RemoteDesktopManager.AddOn.EmbeddedDataInfo(path, string.Empty);
                // For any other document type, the filename is updated and the entry saved only
                // when the attachment save succeeds and the entry is a Document. In DataSource
                // mode the full path is kept; otherwise only the file name is kept.
                if (ConnectionManager.DoSaveConnectionPrivateAttachment(connection, dataInfo, ConnectionManager.DataSource) && connection.ConnectionType == ConnectionType.Document)
                {
                    string filename = System.IO.Path.GetFileName(path);
                    connection.Document.Filename = connection.Document.DocumentDataMode == DocumentDataMode.DataSource ? path : filename;
                    LogManager.LogDocumentUpdated(connection);
                    ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
                }
            }
        }

        /// <summary>
        /// Merges a loaded or changed set of entries into the data source engine, then rebuilds the
        /// engine list through the security and data-source filters. When mergeToOffline is false,
        /// the offline cache is not updated for regular entries.
        /// </summary>
        internal static void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true)
        {
            try
            {
                ConnectionEngine engine = dataSource.Engine;

                // IsLoading is set for the whole merge and cleared in the finally block, so an
                // early return or an exception still resets it.
                Connection.IsLoading = true;
                using (DebugStopwatch timer = DebugStopwatchManager.Create(nameof(PrepareConnectionList)))
                {
                    connectionList = ConnectionManager.PrepareConnectionList(dataSource, connectionList, true);
                }

                // An empty or null list after preparation leaves the engine untouched. The
                // filtering, reset and root check further down are skipped.
                if (connectionList == null || connectionList.Length == 0)
                {
                    return;
                }

                // Duplicates of one ID end up adjacent, and the copy whose GroupMain is its first
                // group sorts ahead of the others. Entries are ordered by cache action first, so
                // with several actions present the same ID can appear in more than one run.
                Connection[] ordered = connectionList.OrderBy(c => c.IntelligentCacheAction).ThenBy(c => c.ID).ThenBy(c => c.Groups.Length > 1 && c.GroupMain == c.Groups[0] ? 0 : 1).ToArray();

                // A bulk add is used only when the engine list is empty and every entry is Noop.
                // In that case nothing already in the list needs merging, so all entries are
                // appended at the end in one AddRange.
                bool forceAddToList = engine.InternalConnectionList.Count == 0 && ordered.All(c => c.IntelligentCacheAction == IntelligentCacheAction.Noop);

                HashSet<Guid> ids = new HashSet<Guid>();
                List<Connection> test = new List<Connection>();
                List<Connection> offline = new List<Connection>();

                using (DebugStopwatch loop = DebugStopwatchManager.Create("Loop"))
                {
                    Dictionary<Guid, List<Connection>> connectionListTarget = null;

                    using (DebugStopwatch mergeTimer = DebugStopwatchManager.Create("Merge With List", loop, false, false))
                    using (DebugStopwatch mergeContainsTimer = DebugStopwatchManager.Create("Merge With List - Contains", loop, false, false))
                    using (DebugStopwatch offlineMergeTimer = DebugStopwatchManager.Create("OfflineManager.Merge", loop, false, false))
                    using (DebugStopwatch migrateConnectionTimer = DebugStopwatchManager.Create("Migrate Connection", loop, false, false))
                    using (DebugStopwatch initializeTimer = DebugStopwatchManager.Create("Initialize", loop, false, false))
                    {
                        foreach (Connection connection in ordered)
                        {
                            if (connection == null) continue;

                            if (connection.IntelligentCacheAction == IntelligentCacheAction.Noop)
                            {
                                migrateConnectionTimer.Run(false);
                                MigrationConnectionManager.MigrateConnection(dataSource, connection);
                                migrateConnectionTimer.Pause();

                                initializeTimer.Run(false);
                                connection.Initialize();
                                // An expired entry that still has the default status gets a fixed
                                // status ID. Entries with a status already set are left as they
                                // are.
                                if (connection.HasMetaInformation && connection.IsExpired && ConnectionStatusManager.IsDefault(connection))
                                {
                                    connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                                }

                                if (connection.CreatedBy.IsNullOrEmpty())
                                {
                                    connection.CreatedBy = UIResources.lblUnknown;
                                }

                                initializeTimer.Pause();
                            }

                            // Shared templates are registered as templates and merged offline.
                            // They never enter the engine list or the duplicate-ID set.
                            if (connection.SharedTemplate)
                            {
                                offlineMergeTimer.Run(false);
                                TemplateManager.AddTemplate(connection);
                                OfflineManager.Merge(dataSource, connection);
                                offlineMergeTimer.Pause();
                                continue;
                            }
                            
                            // The Report entry becomes the engine root only when it is unchanged
                            // (Noop). It is kept out of the main list and the ID set.
                            if (connection.ConnectionType == ConnectionType.Report)
                            {
                                if(connection.IntelligentCacheAction == IntelligentCacheAction.Noop)
                                    dataSource.Engine.RootConnection = connection;

                                offlineMergeTimer.Run(false);
                                OfflineManager.Merge(dataSource, connection);
                                offlineMergeTimer.Pause();
                                continue;
                            }

                            // A repeated ID means a second copy of an entry already handled in
                            // this pass. Such a copy is never added to the offline merge list; in
                            // the non-bulk path it goes through the MergeWithList overload without
                            // the prebuilt lookup.
                            if (ids.Contains(connection.ID))
                            {
                                if (forceAddToList)
                                {
                                    test.Add(connection);
                                }
                                else
                                {
                                    mergeContainsTimer.Run(false);
                                    MergeWithList(engine, connection);
                                    mergeContainsTimer.Pause();
                                }

                                continue;
                            }

                            ids.Add(connection.ID);
                            if (forceAddToList)
                            {
                                test.Add(connection);
                                if (mergeToOffline)
                                    offline.Add(connection);
                            }
                            else
                            {
                                mergeTimer.Run(false);
                                if (connectionListTarget == null)
                                {
                                    // The lookup of existing entries by ID is built lazily, at
                                    // most once per call, from the list as it was at that point.
                                    // Any entries added later by MergeWithList are not in this
                                    // dictionary.
                                    connectionListTarget = engine.InternalConnectionList.List.GroupBy(t => t.ID, r => r).ToDictionary(f => f.Key, f => f.ToList());
                                }
                                MergeWithList(engine, connection, mergeToOffline, true, connectionListTarget);
                                mergeTimer.Pause();
                            }
                        }
                    }
                }

                if (forceAddToList)
                {
                    using (DebugStopwatch timerMergeFinalList = DebugStopwatchManager.Create("Merge Full List"))
                    {
                        using (DebugStopwatch timer = DebugStopwatchManager.Create("Connections", timerMergeFinalList, false, false))
                        using (DebugStopwatch timerOffline = DebugStopwatchManager.Create("Offline", timerMergeFinalList, false, false))
                        {
                            timer.Run(false);
                            engine.InternalConnectionList.AddRange(test.ToArray());
                            timer.Pause();

                            if (mergeToOffline)
                            {
                                timerOffline.Run(false);
                                OfflineManager.Merge(dataSource, offline.ToArray());
                                timerOffline.Pause();
                            }
                        }
                    }
                }
                
                Connection[] filtered;
                using (DebugStopwatch timerFilterTimer = DebugStopwatchManager.Create("Filter"))
                {
                    engine.SetConnectionsPrivateVaultModeIfRequired();
                    // Must inject protected group first or requirement will not be aggregated
                    Connection[] connections = InjectProtectedGroups(dataSource, engine);
                    filtered = FilterSecurity(dataSource, connections, OfflineManager.IsOffline);
                    // Filter by user security
                    filtered = SecurityRoleManager.FilterSecurity(filtered);
                    filtered = ApplyDataSourceFilters(dataSource, filtered);
                    ExtractProtectedGroups(dataSource, connections, filtered);
                }

                // The engine is cleared and refilled with only the filtered entries. Anything
                // removed by the security or data-source filters is dropped from the list here.
                engine.Reset(false, false, false);
                engine.InternalConnectionList.AddRange(filtered);
                // The root is ensured after the reset, so a list with no Report entry still ends
                // up with a root.
                dataSource.Engine.EnsureRootConnectionExists();
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        /// <summary>
        /// When no engine is given, the current UI engine is used. An empty ID removes nothing.
        /// Every entry with a matching ID is removed, including duplicates.
        /// </summary>
        internal static void RemoveConnectionByID(Guid id, ConnectionEngine engine = null)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            if (id == Guid.Empty)
            {
                return;
            }

            engine.InternalConnectionList.RemoveAll(c => c.ID == id);
        }

        /// <summary>
        /// Removes from result the entries that lie under the given group's path. Entries marked
        /// for removal and Report entries are skipped. Returns true if anything was removed.
        /// </summary>
        internal static bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            if (connectionGroup == null || result == null || result.Count == 0)
            {
                return false;
            }

            // A trailing slash is added to both sides so that only the group and its subgroups
            // match. For example, "A/B/" matches "A/B/C/" but not "A/BC/".
            string groupFilter = StringUtils.EnsureTraillingSlash(connectionGroup.GroupMain);

            bool b = false;
            // The loop walks backwards so that RemoveAt does not shift indexes that have not been
            // visited yet.
            for (int i = result.Count - 1; i > -1; i--)
            {
                Connection item = result[i];
                if (item.IntelligentCacheAction == IntelligentCacheAction.Remove)
                    continue;

                if (item.ConnectionType == ConnectionType.Report)
                    continue;

                // make sure item is part of group
                if (!item.GroupMain.IsNullOrEmpty() && !connectionGroup.Group.IsNullOrEmpty() &&
                    item.GroupMain[0] == connectionGroup.Group[0] && item.GroupMain.StartsWith(connectionGroup.Group) &&
                    StringUtils.EnsureTraillingSlash(item.GroupMain).StartsWith(groupFilter))
                {
                    result.RemoveAt(i);
                    b = true;

                    if (dispose)
                    {
                        item.Dispose();
                    }
                }
            }
            return b;
        }

        private static void AddToList(BaseConnectionDataSource dataSource, Connection connection, bool addToOffline)
        {
            dataSource?.Engine?.InternalConnectionList.Add(connection);

            if (addToOffline)
            {
                OfflineManager.Merge(dataSource, connection);
            }
        }

        private static Connection[] ApplyDataSourceFilters(BaseConnectionDataSource dataSource, Connection[] connectionList)
        {
            if (dataSource == null)
            {
                return connectionList;
            }

            if (connectionList.IsNullOrEmpty())
            {
                return connectionList;
            }

            // The flag is read from the DataSource member, but the filters applied below come from
            // the dataSource parameter.
            if (!DataSource.Filters.HasFilters)
            {
                return connectionList;
            }

            return connectionList.Where(c => dataSource.Filters.Include(c)).ToArray();
        }

        /// <summary>
        /// Adjusts the entry for the chosen open mode. Returns false when the user cancels a prompt
        /// or the custom-open preparation fails, in which case the open should stop.
        /// </summary>
        private static bool ApplyOpenConnectionMode(Connection connection, ref OpenConnectionMode openConnectionMode)
        {
            switch (openConnectionMode)
            {
                case OpenConnectionMode.PreferInternalIp:
                    {
                        connection.AlternateHostMode = AlternateHostMode.Persistent;
                        break;
                    }
                case OpenConnectionMode.PromptCredential:
                case OpenConnectionMode.PromptCredentialDomain:
                case OpenConnectionMode.PromptCredentialInline:
                    {
                        // Stored and linked credentials are cleared so that the prompt becomes the
                        // only source of credentials.
                        connection.HostDomain = string.Empty;
                        connection.HostUserName = string.Empty;
                        connection.HostPassword = string.Empty;
                        connection.CredentialConnectionID = string.Empty;
                        connection.PersonalConnectionID = string.Empty;
                        connection.PromptCredentials = true;
                        // Configured RDP with host-handled prompting keeps PromptCredentials set
                        // to true. Every other case asks for the credentials here instead, and
                        // then continues in Normal mode.
                        if (connection.ConnectionType != ConnectionType.RDPConfigured || !OptionManager.Options.RDPOpenPromptCredentialHandleByHost)
                        {
                            connection.PromptCredentials = false;
                            openConnectionMode = OpenConnectionMode.Normal;
                            var result = UIService.ShowUserLogin(connection.RDP.UserName, connection.RDP.Domain);
                            if (result.Cancel)
                            {
                                return false;
                            }

                            connection.HostUserName = result.UserName;
                            connection.HostDomain = result.Domain;
                            connection.HostPassword = result.Password;
                        }
                        break;
                    }
                case OpenConnectionMode.Connect:
                case OpenConnectionMode.ConnectAdminMode:
                    {
                        break;
                    }
                case OpenConnectionMode.CustomOpen:
                    if (!ConnectionTypeManager.PrepareCustomOpen(connection))
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sets the clear-text password according to the data-source mode and records password
        /// history for the entry and its children before the save.
        /// </summary>
        private static void BeforeSaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            switch (DataSource.ClearTextPasswordMode)
            {
                case ClearTextPasswordMode.DoNotSave:
                    connection.ClearTextPassword = string.Empty;
                    break;
                case ClearTextPasswordMode.SaveCurrentConnectionPassword:
                    connection.ClearTextPassword = ConnectionTypeManager.GetHostPassword(connection, true).NullToEmpty();
                    break;
                case ClearTextPasswordMode.SaveAllPasswords:
                    connection.ClearTextPassword = connectionDataSource.GetClearTextPassword(connection).NullToEmpty();
                    break;
            }

            if (connection.ConnectionType != ConnectionType.DynamicCredentials || connection.Credentials.CredentialType != CredentialResolverConnectionType.Custom)
            {
                // When the history is empty, the previous password is seeded into it first so that
                // the old value is kept.
                if (connection.MetaInformation.PasswordHistory.Length == 0)
                {
                    connection.MetaInformation.SavePasswordHistory(connection.OldPassword, true);
                }

                connection.MetaInformation.SavePasswordHistory(ConnectionTypeManager.GetHostPassword(connection));
            }
            else
            {
                connection.MetaInformation.SavePasswordHistory(connection.Credentials.PasswordList);
            }

            foreach (Connection child in connection.Children)
            {
                if (child.MetaInformation.PasswordHistory.Length == 0)
                {
                    child.MetaInformation.SavePasswordHistory(child.OldPassword, true);
                }

                child.MetaInformation.SavePasswordHistory(ConnectionTypeManager.GetHostPassword(child));
            }

            GroupConnectionTypeManager.NormalizeGroup(connection);
        }

        /// <summary>
        /// Returns false only when the entry is logged as open and the user declines to open it
        /// again. It returns true when the warning is off, logging is unsupported, or the
        /// application is offline. Only the first log record is shown.
        /// </summary>
        private static bool CheckAlreadyOpened(Connection connection)
        {
            if (connection == null || !connection.Events.WarnIfAlreadyOpened || !DataSource.Log.IsSupported || OfflineManager.IsOffline)
            {
                return true;
            }

            ConnectionLogEntity[] info = DataSource.Log.GetOpenedConnectionInfo(connection.ID);

            if (info == null || info.Length == 0)
            {
                return true;
            }

            string username = info[0].Username;
            string loggedUserName = info[0].LoggedUserName;
            string connectionUsername = info[0].ConnectionUsername;
            string machineName = info[0].MachineName;
            string startDateTime = info[0].StartDateTime.GetValueOrDefault().ToString(FormatManager.GetDateTimeFormat(false, false));
            string prompt = info[0].Prompt;

            string cname = "?";
            if (!connection.Name.IsNullOrEmpty())
            {
                cname = connection.Name;
                if (!connection.GroupMain.IsNullOrEmpty())
                {
                    cname += " (" + connection.GroupMain + ")";
                }
            }

            bool result = UIService.ShowConnectionAlreadyOpenedConfirmation(connection, username, loggedUserName, connectionUsername, machineName, startDateTime, prompt, cname);

            if (!result)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the VPN should be opened before the entry. An enabled VPN that is not
        /// yet open always requires opening, whatever the mode.
        /// </summary>
        private static bool CheckOpenVPN(Connection connection, ref VpnResult vpnResult)
        {
            if (connection == null || connection.VPN.Application == VPNApplication.None)
            {
                return false;
            }

            if (connection.VPN.Enabled && !VPNManager.IsOpened(connection))
            {
                return true;
            }

            switch (connection.VPN.Mode)
            {
                case VPNMode.NotSet:
                    return false;
                case VPNMode.NotIfLocal:
                    return !PingForVPN(connection, ref vpnResult);
                case VPNMode.ProgramNotEnabledAndNotOpenedIfNoOpenedConnectionOfTheVPNGroup:
                    {
                        // Asks only when no open entry shares this entry's non-empty VPN group
                        // name. An empty group name on either side never counts as a match.
                        int count = 0;
                        foreach (OpenedConnection openedConnection in OpenedConnectionManager.OpenedConnections)
                        {
                            Connection openedConnectionFinal = EngineCurrencyManager.DataSourceEngine.FindConnection(openedConnection.ConnectionID.ToString());
                            if (openedConnectionFinal != null && !string.IsNullOrEmpty(openedConnectionFinal.VPN.VPNGroupName) && !string.IsNullOrEmpty(connection.VPN.VPNGroupName) && openedConnectionFinal.VPN.VPNGroupName == connection.VPN.VPNGroupName)
                            {
                                count++;
                            }
                        }

                        if (count == 0)
                        {
                            DialogResult result = UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                            if (result == DialogResult.Yes)
                            {
                                return true;
                            }
                        }
                        return false;
                    }

                case VPNMode.FirstConnectionIsOpening:
                    return false;

                case VPNMode.VPNNotDetected:
                    {
                        if (string.IsNullOrEmpty(connection.VPN.DetectNetworkAdapterName))
                        {
                            return false;
                        }

                        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                        // The VPN is needed when no local adapter has the configured name. An
                        // empty name means it is never needed.
                        return interfaces.All(networkInterface => networkInterface.Name != connection.VPN.DetectNetworkAdapterName);
                    }

                case VPNMode.ProgramNotEnabledAndNotOpenedIfPingSuccess:
                    {
                        if (PingForVPN(connection, ref vpnResult))
                        {
                            return false;
                        }

                        DialogResult result = UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToOpenTheVPN);
                        return result == DialogResult.Yes;
                    }

            }
            return false;
        }

        private static bool CheckOpenVPNJumpHost(Connection connection)
        {
            try
            {
                VpnResult vpnResult = null;
                return CheckOpenVPN(connection, ref vpnResult);
            }
            finally
            {
                // The mode is reset to NotSet even if the check throws. Note that this changes the
                // entry's stored VPN mode.
                connection.VPN.Mode = VPNMode.NotSet;
            }
        }

        /// <summary>
        /// Offers offline mode at most once per data source. The verified flag is set before the
        /// later exits, so going online, being offline already, or lacking offline sessions still
        /// consumes the single prompt.
        /// </summary>
        private static bool CheckPromptForOfflineMode(ConnectionEngine engine)
        {
            BaseConnectionDataSource datasource = engine?.DataSource;
            if (datasource == null)
            {
                return false;
            }

            if (engine.DataSourceSettings == null)
            {
                LoadDataSourceSettingsFromOffline(engine);
            }

            if (!datasource.PromptForOfflineMode)
            {
                return false;
            }

            if (datasource.HasVerifiedPromptForOfflineMode)
            {
                return false;
            }

            datasource.HasVerifiedPromptForOfflineMode = true;

            if (datasource.IsGoingOnline)
            {
                return false;
            }

            if (datasource.IsOffline)
            {
                return false;
            }


            if (!OfflineManager.OfflineModeAvailable(datasource) || !datasource.OfflineEngine.HasSessions)
            {
                return false;
            }

            // Stopwatch timing is suspended while the dialog waits for the user and always resumed
            // afterwards.
            DebugStopwatchManager.Suspend();

            try
            {
                if (UIService.ShowYesNoQuestionMessage(MsgResources.DoYouWantToConnectInOfflineMode) == DialogResult.Yes)
                {
                    OfflineManager.GoOffline(datasource);
                    // Readiness is reported only when going offline actually took effect.
                    if (OfflineManager.IsOffline)
                    {
                        IsReady = true;
                        return true;
                    }
                }
            }
            finally
            {
                DebugStopwatchManager.Resume();
            }

            return false;
        }

        /// <summary>
        /// Backs up the root entry followed by all other entries. Nothing happens when backup is
        /// not configured, while a batch is running, or when the engine is null.
        /// </summary>
        private static void DoBackup(ConnectionEngine engine)
        {
            if (!BackupManager.IsConfigured || BackupManager.IsInBatch || engine == null)
            {
                return;
            }

            List<Connection> connections = new List<Connection> { engine.RootConnection };
            connections.AddRange(engine.Connections);

            BackupManager.Backup(engine.DataSource, connections.ToArray(), engine.Stats.EntryCount);
        }
        #endregion
    }
}
