using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Jump;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using LogManager = Daldevel.RemoteDesktopManager.LogManager;
using SecurityManager = Daldevel.RemoteDesktopManager.Managers.SecurityManager;
using ConnectionEngine = Daldevel.RemoteDesktopManager.Business.ConnectionEngine;
using OpenConnectionParameter = Daldevel.RemoteDesktopManager.Business.OpenConnectionParameter;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        private static void DoSaveConnection(Connection connection, Connection originalConnection,
            BaseConnectionDataSource connectionDataSource)
        {
            if (connection == null)
            {
                return;
            }

            if (connectionDataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnection:dataSource is null", true);
                connectionDataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            BeforeSaveConnection(connectionDataSource, connection);

            // The lookup above may still yield no data source; BeforeSaveConnection runs even
            // then, but nothing is saved.
            if (connectionDataSource == null)
            {
                return;
            }

            connection.PermissionChanged = PermissionHasChanged(connection, originalConnection);

            SaveConnectionLogResult saveConnectionLogResult = SaveConnectionLogResult.None;

            // A child entry is saved through its parent, so the data source always receives the
            // top-level entry.
            var changed = connectionDataSource.SaveConnection(connection.IsChild ? connection.Parent : connection);

            // A null result leaves the log result as None; true means saved, with a password
            // change taking precedence, false means nothing changed.
            if (changed != null)
            {
                if (changed.Value)
                {
                    if (PasswordHasChanged(connection, originalConnection))
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.PasswordChanged;
                    }
                    else
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.Saved;
                    }
                }
                else
                {
                    saveConnectionLogResult = SaveConnectionLogResult.NoChanges;
                }
            }

            ProcessSaveResult(saveConnectionLogResult, connection);
            // The flag is cleared only after the result is processed, so it holds for the save
            // call and the result handling.
            connection.PermissionChanged = false;
        }

        private static bool DoSaveConnectionPrivateAttachment(Connection connection, EmbeddedDataInfo embeddedDataInfo, BaseConnectionDataSource dataSource, bool isNew = false)
        {
            if (connection == null)
                return false;

            if (embeddedDataInfo == null)
                return false;

            if (dataSource == null)
            {
                LogManager.LogSilentError("DoSaveConnectionPrivateAttachment:dataSource is null", true);
                dataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
            }

            // For an existing entry, the previous private attachment of the same subtype is
            // deleted first so only one remains per subtype.
            if (!isNew)
            {
                var attachmentToRemove = AttachmentManager.GetEmbeddedAttachment(connection.ID.ToString(), embeddedDataInfo.SubType);
                if (attachmentToRemove != null)
                {
                    // We don't need the result here.
                    dataSource?.Attachment.DeleteAttachment(attachmentToRemove);
                }
            }

            var newItem = new AttachmentItem { IsPrivate = true };
            string path;
            // Don't forget to delete temporary file required within this method after the SaveAttachment.
            var savedTemporaryPath = string.Empty;

            // Raw data with no path is written to a fixed temporary file name, so concurrent calls
            // would share the same file.
            if (string.IsNullOrEmpty(embeddedDataInfo.Path) && embeddedDataInfo.Data != null)
            {
                savedTemporaryPath = FileUtils.Combine(FileManager.TempDirectory, "Embedded.dat");
                File.WriteAllBytes(savedTemporaryPath, embeddedDataInfo.Data);

                path = savedTemporaryPath;
                newItem.Filename = string.Empty;
            }
            else
            {
                path = embeddedDataInfo.Path;
                newItem.Filename = Path.GetFileName(path);
            }

            newItem.PrivateSubType = StringUtils.NullToEmpty(embeddedDataInfo.SubType);
            newItem.ConnectionID = connection.ID;

            // Ensure Non Virtual Folder
            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);

            // The attachment is skipped silently when no data source could be found, yet the
            // method still returns true.
            dataSource?.Attachment.SaveAttachment(newItem, path);

            // With no temporary file the path is empty and File.Exists returns false, so nothing
            // is deleted.
            if (File.Exists(savedTemporaryPath))
                File.Delete(savedTemporaryPath);

            return true;
        }

        private static void DoSaveConnections(List<Connection> connections, BaseConnectionDataSource dataSource)
        {
            var list = new List<Connection>();

            foreach (Connection connection in connections)
            {
                if (connection != null)
                {
                    // The data source is resolved once from the first non-null entry and then
                    // reused for every later entry.
                    if (dataSource == null)
                    {
                        LogManager.LogSilentError("DoSaveConnection:dataSource is null", true);
                        dataSource = DataSourceManager.FindDataSource(connection.DataSourceID);
                    }
                    BeforeSaveConnection(dataSource, connection);

                    // A missing data source aborts the whole batch, so earlier entries that passed
                    // BeforeSaveConnection are not saved either.
                    if (dataSource == null)
                    {
                        return;
                    }

                    // With no original to compare against, the permission flag always becomes
                    // false here.
                    connection.PermissionChanged = PermissionHasChanged(connection, null);
                    list.Add(connection);
                }
            }
            
            dataSource.SaveConnections(list.ToArray());

            // Results come from the data source after the batch save; with a null original,
            // PasswordHasChanged is always false, so a saved entry logs as Saved.
            foreach (var item in dataSource.ConnectionsResult)
            {
                SaveConnectionLogResult saveConnectionLogResult;
                if (item.Item2)
                {
                    if (PasswordHasChanged(item.Item1, null))
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.PasswordChanged;
                    }
                    else
                    {
                        saveConnectionLogResult = SaveConnectionLogResult.Saved;
                    }
                }
                else
                {
                    saveConnectionLogResult = SaveConnectionLogResult.NoChanges;
                }

                ProcessSaveResult(saveConnectionLogResult, item.Item1);
                item.Item1.PermissionChanged = false;

                // Every saved entry's private attachment is rewritten, replacing any existing one
                // of the same subtype.
                DoSaveConnectionPrivateAttachment(item.Item1, item.Item1.EmbeddedDataInfo, dataSource);
            }
        }

        private static void DoSetConnections(BaseConnectionDataSource dataSource, Connection[] connectionList)
        {
            // The engine is reset even when the none repository is current, so the previous list
            // is always cleared.
            dataSource?.Engine?.Reset(true, true, false);

            if (RepositoryManager.IsNoneRepositoryCurrent)
            {
                // No need to process connection if we are using none repository.
                return;
            }

            try
            {
                // The loading flag is reset in finally so an exception during preparation cannot
                // leave it set.
                Connection.IsLoading = true;
                connectionList = PrepareConnectionList(dataSource, connectionList, false);

                if (connectionList == null)
                {
                    connectionList = new Connection[0];
                }

                OfflineManager.Clear(dataSource);

                SyncTypeManager.Clear();

                foreach (var connection in connectionList)
                {
                    // Entries marked for removal by the intelligent cache are skipped rather than
                    // added.
                    if (connection != null && connection.IntelligentCacheAction != IntelligentCacheAction.Remove)
                    {
                        MigrationConnectionManager.MigrateConnection(dataSource, connection);
                        connection.Initialize();

                        // An external credential provider entry becomes the engine root and is
                        // never added to the normal list.
                        if (connection.ConnectionType == ConnectionType.ExternalCredentialProvider)
                        {

                            if (dataSource != null && dataSource.Engine != null)
                            {
                                dataSource.Engine.RootConnection = connection;
                            }
                        }
                        else
                        {
                            // An expired entry whose status is still the default gets a fixed
                            // status identifier.
                            if (connection.IsExpired && ConnectionStatusManager.IsDefault(connection))
                            {
                                connection.Status = "{7B926104-9C7E-4c91-BDAC-DFCCC36B8D70}";
                            }

                            if (string.IsNullOrEmpty(connection.CreatedBy))
                                connection.CreatedBy = UIResources.lblUnknown;


                            if (connection.SharedTemplate)
                            {
                                TemplateManager.AddTemplate(connection);
                            }
                            else if (connection.Groups.Length > 1)
                            {
                                var mainGroup = connection.Groups[0];
                                AddToList(dataSource, connection, connection.GroupMain == mainGroup);
                            }
                            else
                            {
                                AddToList(dataSource, connection, true);
                            }
                        }
                    }
                }

                // Runs after the loop so a root exists even when the list held no credential
                // provider entry.
                dataSource?.Engine?.EnsureRootConnectionExists();
            }
            finally
            {
                Connection.IsLoading = false;
            }
        }

        private static void DoStartupDelay()
        {
            // The delay applies only on the first load and never in console mode.
            if (firstLoad && OptionManager.Options.StartupDelay > 0 && !ConsoleManager.ConsoleMode)
            {
                UIService.ShowWaitProgress(MsgResources.InitialStartupDelay, () =>
                {
                    ApplicationManager.DoEvents();
                    // The startup delay option is in seconds; 5 gives a 5000 ms sleep.
                    UIService.Sleep(OptionManager.Options.StartupDelay * 1000);
                });
            }
        }

        private static Connection ExtractData(Connection connection, bool checkAlreadyOpened, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            ConnectionType type = connection.ConnectionType;
            ConnectionSubType subType = connection.ConnectionSubType;

            // Unknown type and subtype combinations yield null rather than a partial entry.
            if (ConnectionTypeManager.Find(type, subType) == null)
            {
                return null;
            }

            if (checkAlreadyOpened)
            {
                if (!CheckAlreadyOpened(connection))
                    return null;
            }

            return Prepare(connection, applyCredentials, false, false, true, true, false, CredentialResolveMode.All);
        }

        private static void ExtractProtectedGroups(BaseConnectionDataSource dataSource, Connection[] connectionsWithProtectedGroups, Connection[] results)
        {
            // Administrators see everything, so protected groups are neither extracted nor, below,
            // injected.
            if (SecurityManager.IsAdministrator)
                return;

            if (dataSource == null)
                return;

            dataSource.ExtractProtectedGroups(connectionsWithProtectedGroups, results);
        }

        private static Connection[] FilterConnectionsBySecurityGroups(Connection[] connectionList, bool useofflineSecurity)
        {
            if (connectionList.IsNullOrEmpty())
                return new Connection[0];

            if (SecurityManager.IsAdministrator)
            {
                return connectionList;
            }

            Guid[] guids = new Guid[0];

            // Without a user id the group list stays empty, so only entries that pass HasAccess
            // with no groups remain.
            if (SecurityManager.UserInfoID != null)
            {
                if (useofflineSecurity)
                {
                    guids = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                else
                {
                    guids = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
            }

            return connectionList
                .Where(c =>
                    (c.ConnectionType == ConnectionType.ExternalCredentialProvider)
                    || SecurityManager.HasAccess(c.SecurityGroup, guids)
                ).ToArray();
        }

        private static Connection[] FilterConnectionsWithInheritedSecurity(BaseConnectionDataSource dataSource, Connection[] connectionList, bool useofflineSecurity)
        {
            if (connectionList.IsNullOrEmpty())
                return new Connection[0];

            if (SecurityManager.IsAdministrator)
                return connectionList;

            var connections = connectionList.ToList();

            // Assumes a non-null data source with an engine; a null one throws and FilterSecurity
            // then returns an empty list.
            var connectionGroupsHavingSecurity = dataSource.Engine.GetSecureConnectionGroups();

            if (connectionGroupsHavingSecurity.IsNullOrEmpty())
                return connectionList;

            Guid[] guids = new Guid[0];

            if (SecurityManager.UserInfoID != null)
            {
                if (useofflineSecurity)
                {
                    guids = GroupInfoManager.GetOfflineUserGroupInfos();
                }
                else
                {
                    guids = SecurityManager.GetUserGroupInfos(SecurityManager.UserInfoID.Value, true);
                }
            }

            foreach (var connectionGroup in connectionGroupsHavingSecurity)
            {
                // Only groups whose security is inherited remove their contents; other secured
                // groups are handled per entry afterwards.
                if (connectionGroup.SecurityGroupInherited && !SecurityManager.HasAccess(connectionGroup.SecurityGroup, guids))
                {
                    RemoveConnectionsInGroup(connectionGroup, connections, false);
                }
            }

            return connections.ToArray();
        }

        private static Connection[] FilterSecurity(BaseConnectionDataSource dataSource, Connection[] connectionList, bool useofflineSecurity = false)
        {
            if (OfflineManager.IsOffline && !useofflineSecurity)
            {
                LogManager.LogSilentError("ERROR: FilterSecurity called while offline.");
            }

            try
            {
                if (connectionList.Length == 0)
                    return new Connection[0];

                connectionList = FilterConnectionsWithInheritedSecurity(dataSource, connectionList, useofflineSecurity);

                return FilterConnectionsBySecurityGroups(connectionList, useofflineSecurity);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return new Connection[0];
            }
        }

        private static Connection FindJumpHost(Connection connection) 
        {
            // Reusing another open session takes precedence over the jump settings.
            if (connection.VPN.Application == VPNApplication.OtherSession)
            {
                return EngineCurrencyManager.DataSourceEngine.FindConnection(connection.VPN.ExistingSessionID);
            }
            
            switch (connection.Jump.JumpType)
            {
                case JumpType.InheritedJump:
                    var inheritedJumpList = GroupConnectionTypeManager.GetInheritedGroups(connection, true).ToList();
                    // Inherited groups are walked from parent to child, so the closest matching
                    // ancestor is searched after the farther ones.
                    inheritedJumpList.Reverse();//Reverse the connection from Parent -> Child
                    foreach (var jumpConnection in inheritedJumpList)
                    {
                        var cloneConnection = jumpConnection.Clone(true);
                        // Apply override before the IsJumpHost to resolve all connection have the expected jump type.
                        ConnectionOverrideManager.ApplyOverride(cloneConnection, OverrideMode.Process);

                        if (cloneConnection.MetaInformation.IsJumpHost)
                            return cloneConnection;

                        switch (cloneConnection.Jump.JumpType)
                        {
                            case JumpType.InheritedJump:
                                //When we are there it because that the group will Set an Inherited jump
                                //InheritedJump inside child's wont have any Jump defined
                                continue; //Keep looking on down in the list
                            case JumpType.ExistingJump:
                                //It mean that in the inheritance the Guid was find. Return null if current connection is the same.
                                if (cloneConnection.Jump.ConnectionID.ToGuid() == connection.ID)
                                    return null;

                                return EngineCurrencyManager.DataSourceEngine.FindConnection(cloneConnection.Jump.ConnectionID);
                            // The first ancestor with any other jump type ends the search with no
                            // host.
                            default:
                                return null;
                        }
                    }

                    return null;
                case JumpType.ExistingJump:
                    return EngineCurrencyManager.DataSourceEngine.FindConnection(connection.Jump.ConnectionID);
                default:
                    return null;
            }
        }
        
        private static void FormatAzureADUsername(Connection connection)
        {
            if(connection == null)
                return;

            var userName = StringUtils.NullToEmpty(connection.HostUserName);

            if (!userName.Contains("@"))
            {
                userName = userName + "@" + connection.HostDomain;
            }
            // The domain is always cleared because it is now carried in the user name.
            connection.HostDomain = string.Empty;
            // Configure AzureAD Username to work with RDP : https://docs.microsoft.com/en-us/azure/active-directory-domain-services/join-windows-vm#connect-to-the-azure-ad-ds-managed-domain
            if (userName.Contains("AzureAD\\"))
            {
                if (userName.Contains(".\\"))
                {
                    connection.HostUserName = userName;
                }
                else
                {
                    connection.HostUserName = $@".\{userName}";
                }
            }
            else
            {
                connection.HostUserName = $@".\AzureAD\{userName}";
            }
        }

        private static string FromFQDN(string host)
        {
            if (string.IsNullOrEmpty(host) || !host.Contains("."))
                return host;

            // Returns the text before the first dot: server.contoso.com gives server.
            var indexFirstDot = host.IndexOf(".", StringComparison.Ordinal);
            return host.Substring(0, indexFirstDot);
        }
        
        private static string GetArchitectureText()
        {
            if (!string.IsNullOrEmpty(SystemManager.RunningArchitectureBit))
                return " - " + SystemManager.RunningArchitectureBit;

            return string.Empty;
        }

        private static List<OfflineChange> GetOfflineEdits(ConnectionEngine engine)
        {
            if (!OfflineManager.HasOfflineChanges(engine))
                return null;

            // Indicate that offline edit are processing. Note that we should see this log each time the list connection is changed.
            BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage("*** Has offline changes ***"), ProfilerLevel.Security);

            return OfflineManager.GetOfflineEdits(engine);
        }

        private static bool HasChanged(BaseConnectionDataSource dataSource)
        {
            try
            {
                LogConnectionCacheInfo(dataSource);
                using (new ResilientDatabaseConnectionHandlingDisabler())
                {
                    var connectionListHasChanged = dataSource.HasSessionChanged();

                    // Second operator condition prevent double refresh during first startup when connection list is empyt. (no repo will be opened also).
                    return connectionListHasChanged || dataSource.Engine.Connections.IsNullOrEmpty();
                }
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    throw;

                return true;
            }
        }

        private static bool HasConnectionOverridesChanged(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            try
            {
                return dataSource.HasConnectionOverridesChanged();
            }
            catch (Exception ex)
            {
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                    throw;

                LogManager.LogDebug(ex);
                return false;
            }
        }

        private static bool HasSecurityChanged(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
                return false;

            if (dataSource.HasSecurityChanged() || dataSource.IsGoingOnline)
            {
                // Resetting the cache version to the minimum forces a full reload after a security
                // change or when going online.
                dataSource.ConnectionCacheVersion = BaseConnectionDataSource.MinVersion;
                return true;
            }

            return false;
        }

        private static Connection[] InjectProtectedGroups(BaseConnectionDataSource dataSource, ConnectionEngine engine)
        {
            if (engine?.InternalConnectionList == null)
                return null;

            var connections = engine.InternalConnectionList.ToArray();

            if (SecurityManager.IsAdministrator)
                return connections;

            if (dataSource == null)
                return connections;

            return dataSource.InjectProtectedGroups(connections);
        }

        private static bool IsPromptMode(OpenConnectionMode mode)
        {
            switch (mode)
            {
                case OpenConnectionMode.PromptCredential:
                case OpenConnectionMode.PromptCredentialAD:
                    return true;
                default:
                    // Read-only prompting counts as prompt mode alongside the two credential
                    // prompts.
                    return mode == OpenConnectionMode.PromptCredentialReadonly;
            }
        }

        private static void Jump(OpenConnectionParameter parameter, ConnectionResult connectionResult)
        {
            if (parameter == null) return;
            // Early return if no jump action to perform
            if (parameter.Jump == null) return;
            if (connectionResult == null) return;
            // The jump is abandoned when the data source disables the agent and jump feature.
            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump) return;

            // Valide the current session is an embedded session
            var embeddedConnectionResult = connectionResult as EmbeddedConnectionResult;
            if (embeddedConnectionResult == null) return;
            //Focus on the connection to jump only 
            if (!embeddedConnectionResult.Connection.MetaInformation.JumpForceNewSession && CanFocusConnection(embeddedConnectionResult.Connection))
                FocusConnection(embeddedConnectionResult.Connection);

            //Find what we can jump with it, if it is grayed out we know this wont work
            var jumpView = EmbeddedViewService.GetEmbeddedView(embeddedConnectionResult) as IJumpView;
            if (jumpView != null)
            {
                // Kerberos credential jumps are not tracked as opened tabs.
                if (parameter.Jump.ConnectionType != ConnectionType.KerberosCredential)
                {
                    // Add the jumped connection into the watcher manager. That prevent to have two entry in the opened tab.
                    OpenedConnectionManager.AddOpenedConnection(new ConnectionWatcher(new JumpedConnectionResult(parameter.Jump.JumpCommand.ID.ToGuid(), parameter.Jump.ConnectionType, parameter.Jump, parameter.Mode, connectionResult)));
                }

                jumpView.Jump(parameter.Jump);
            }
            else
            {
                // Currency we only support RDAgent for jump host.
                UIService.ShowWarningMessage(MsgResources.CantJumpThroughRDPLegacyEngineSession);
            }
        }

        private static void MergeWithList(ConnectionEngine engine, Connection connection, bool mergeToOffline, bool cleanup = false, IReadOnlyDictionary<Guid, List<Connection>> connectionDictionary = null)
        {
            if (connection == null)
                return;

            List<Connection> duplicatedConnections;

            if (connectionDictionary != null)
            {
                duplicatedConnections = connectionDictionary.ContainsKey(connection.ID) ? connectionDictionary[connection.ID] : new List<Connection>();
            }
            else
            {
                // Without a dictionary, duplicates are collected only when cleanup is true;
                // otherwise the list is always empty because the lambda tests cleanup.
                duplicatedConnections = engine.InternalConnectionList.List.Where(c => c != null && c.ID == connection.ID && cleanup).ToList();
            }

            // An entry with no cache action is added; a group entry with any other action instead
            // has its contained entries removed.
            if (connection.IntelligentCacheAction == IntelligentCacheAction.None)
            {
                engine.InternalConnectionList.Add(connection);
            }
            else if (ConnectionDefinitionManager.IsGroupType(connection))
            {
                RemoveConnectionsInGroup(connection, engine.InternalConnectionList, true);
            }

            // Duplicates are found before the add, so they may include the same instance just
            // added; each one found is removed and disposed.
            duplicatedConnections.ForEach(c =>
            {
                if (c == null) return;

                engine.InternalConnectionList.Remove(c);

                c.Dispose();
            });

            if (mergeToOffline)
            {
                OfflineManager.Merge(engine.DataSource, connection);
            }

            // An entry flagged for removal is disposed only after the offline merge has used it.
            if (connection.IntelligentCacheAction == IntelligentCacheAction.Remove)
                connection.Dispose();
        }

        private static string NextIncrementalName(string name)
        {
            const string ida = "\\d+";
            var t = new Regex(ida, RegexOptions.RightToLeft);
            // Right-to-left matching takes the last run of digits: Server09 gives 09, which
            // becomes 10, padded to the same width; 99 becomes 100.
            var val = t.Match(name).Value;
            int num = val.Length;
            int i;
            if (int.TryParse(val, out i))
            {
                i = i + 1;
                return ReplaceLast(name, val, i.ToString("D" + num));
            }
            // A name without digits gets the configured start suffix appended.
            return name + OptionManager.Options.DuplicateEntryStartAtFormat;
        }

        private static bool PasswordHasChanged(Connection connection, Connection original)
        {
            // Without an original there is nothing to compare, so this reports no password change.
            if (connection == null || original == null) return false;

            var originalPassword = StringUtils.NullToEmpty(ExtractPassword(original));
            var password = StringUtils.NullToEmpty(ExtractPassword(connection));

            return originalPassword != password;
        }

        private static bool PermissionHasChanged(Connection connection, Connection originalConnection)
        {
            if (connection == null || originalConnection == null) 
                return false;

            var originalPermission = originalConnection.Security.GetPermissionStamp();
            var permission = connection.Security.GetPermissionStamp();

            // Permission stamps are compared case-insensitively.
            return string.Compare(permission, originalPermission, StringComparison.OrdinalIgnoreCase) != 0;
        }

        private static bool PingForVPN(Connection connection, ref VpnResult vpnResult)
        {
            // An entry with no resolvable host is reported as not reachable without pinging.
            if (string.IsNullOrEmpty(ConnectionTypeManager.GetHost(connection)))
            {
                LogManager.LogInfo(MsgResources.UnableToDetectTheHostAvailability);
                return false;
            }

            var isOnline = false;
            // The VPN result is copied into a local because a ref parameter cannot be captured by
            // the lambda.
            var result = vpnResult;
            UIService.ShowWaitProgress(MsgResources.PingForVPN, () =>
            {
                ApplicationManager.DoEvents();
                var isOnlineParameter = VPNManager.ToVPNIsOnlineParameter(connection);
                using (DebugStopwatchManager.Create("PingManager.IsOnline: " + isOnlineParameter.Method, true))
                {
                    isOnline = PingManager.IsOnline(isOnlineParameter);

                    if (isOnline)
                    {
                        result = VPNManager.AddVPNGroupInfoAfterPing(connection);
                    }
                }
            });
            vpnResult = result;
            return isOnline;
        }

        private static bool PrepareAlternateHost(Connection newConnection)
        {
            var hosts = new List<string>();

            var toReplace = VariableManager.ReplaceVariables(newConnection.HostFull, newConnection);

            if (!string.IsNullOrEmpty(toReplace))
                hosts.Add(toReplace);

            foreach (var alternateHost in newConnection.AlternateHostList)
            {
                // Each alternate host entry may hold several hosts separated by CRLF lines, and
                // empty lines are kept.
                hosts.AddRange(VariableManager.ReplaceVariables(alternateHost, newConnection).Split(new[] { "\r\n" }, StringSplitOptions.None));
            }
            // With fewer than two hosts there is nothing to choose unless user selection allows a
            // custom host.
            if (hosts.Count < 2)
            {
                if (newConnection.AlternateHostMode != AlternateHostMode.UserSelection || !newConnection.AlternateHostAllowCustomHost)
                    return true;
            }

            switch (newConnection.AlternateHostMode)
            {
                case AlternateHostMode.FirstAvailableOfList:
                case AlternateHostMode.FirstAvailableOfListUsingWebMethod:
                    PingConnectionMethod method = PingConnectionMethod.Port;
                    if (newConnection.AlternateHostMode == AlternateHostMode.FirstAvailableOfListUsingWebMethod)
                    {
                        method = PingConnectionMethod.Web;
                    }

                    var replacement = PingManager.IsOnlineAlternateHostList(newConnection, hosts, method);

                    // If no host answers, the current host is kept.
                    if (!string.IsNullOrEmpty(replacement))
                    {
                        newConnection.HostFull = replacement;
                    }
                    break;
                case AlternateHostMode.UserSelection:
                    var selected = UIService.ShowSelectFromAlternateHostList(hosts.ToArray());

                    // A cancelled or empty selection stops the connection by returning false.
                    if (string.IsNullOrEmpty(selected))
                        return false;

                    newConnection.HostFull = selected;
                    break;
            }

            return true;
        }

        private static Connection[] PrepareConnectionList(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeMode = true)
        {
            if (connectionList == null || connectionList.Length == 0)
                return connectionList;

            connectionList = ProcessMultiGroups(connectionList);

            if (dataSource.PrivateVaultMode)
            {
                foreach (Connection connection in connectionList)
                {
                    connection.RepositoryID = dataSource.RepositoryID;
                    connection.IsPrivate = true;
                    connection.Children?.Where(c => !c.IsPrivate).ForEach(c => c.IsPrivate = true);
                }

                return connectionList;
            }

            // In merge mode while online the list is returned unfiltered; filtering runs only for
            // a full load or while offline.
            if (mergeMode && !OfflineManager.IsOffline)
                return connectionList;

            // Order matters: inherited group security removes whole subtrees first, then per-entry
            // security groups, then roles, then data source filters.
            connectionList = FilterSecurity(dataSource, connectionList, OfflineManager.IsOffline);
            connectionList = SecurityRoleManager.FilterSecurity(connectionList);
            connectionList = ApplyDataSourceFilters(dataSource, connectionList);

            return connectionList;
        }
    }
}
