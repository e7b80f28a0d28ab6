using System;
using System.Collections.Generic;
using System.Text;

using System.Linq;
using System.Windows;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;



using Daldevel.Analytics;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        #region Method

        /// <summary>
        /// Create new connection instance with default configuration
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="useDefaultSettings">Use the default template</param>
        /// <returns>Connection instance</returns>
        public static Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            var newConnection = CreateConnectionInstance(connectionType, useDefaultSettings);

            // On top of the normal instance, checkout is recommended, the checkout comment is
            // optional and offline use is recommended.
            newConnection.Security.CheckOutMode = CheckOutMode.Recommended;
            newConnection.Security.CheckOutCommentMode = CheckOutCommentMode.Optional;
            newConnection.Security.AllowOffline = AllowOffline.Recommended;

            return newConnection;
        }

        /// <summary>
        /// Create new connection instance with default configuration
        /// </summary>
        /// <param name="connectionType">Connection type</param>
        /// <param name="useDefaultSettings">Use the default template</param>
        /// <returns>Connection instance</returns>
        public static Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.RDPConfigured, bool useDefaultSettings = false)
        {
            // A default type template takes precedence; if none can be created, a plain instance
            // with type defaults is built.
            if (useDefaultSettings)
            {
                var defaultTypeTemplate = TemplateManager.CreateDefaultTypeTemplate(connectionType, string.Empty, true, string.Empty);

                if (defaultTypeTemplate != null)
                {
                    return defaultTypeTemplate;
                }
            }

            var newConnection = new Connection()
            {
                ConnectionType = connectionType
            };

            SetDefaultOptions(newConnection, connectionType);

            return newConnection;
        }

        /// <summary>
        /// Cretae a new data entry connection with Library current settings
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Connection CreateDataEntryConnection(IConnectionSource source)
        {
            // Without a source there is no current group to place the entry in, so null is
            // returned.
            if (source == null)
            {
                return null;
            }

            return ConnectionManager.CreateNewConnection(source.CurrentGroup, string.Empty, ConnectionType.DataEntry);
        }

        /// <summary>
        /// Create group connection
        /// </summary>
        /// <param name="currentGroup"></param>
        /// <returns></returns>
        public static Connection CreateGroupConnection(string currentGroup)
        {
            Connection groupConnection = CreateConnectionInstance(ConnectionType.GroupConnection);
            groupConnection.Group = currentGroup;
            // The name is the last segment of a backslash path; for example "A\B\C" gives "C". A
            // null group gives an empty name.
            groupConnection.Name = currentGroup?.Split('\\').LastOrDefault() ?? string.Empty;

            return groupConnection;
        }

        /// <summary>
        /// Create new connection
        /// </summary>
        /// <param name="currentGroup">Current group</param>
        /// <param name="templateId">Template identifier</param>
        /// <param name="connectionType">Connection type</param>
        public static Connection CreateNewConnection(string currentGroup, string templateId, ConnectionType connectionType)
        {
            // Creation is refused while the manager is not ready, unless the application works
            // offline, where entries can still be created locally.
            if (!IsReady && !OfflineManager.IsOffline)
            {
                return null;
            }

            Connection result = null;

            // Only an exact empty string means "no template": a null id falls through to the
            // template count check below, and a non-empty id is resolved as a template.
            if (templateId == string.Empty)
            {
                //Create new normal connection
                result = ConnectionManager.CreateConnectionInstance(connectionType, true);
            }
            else if (!string.IsNullOrEmpty(templateId))
            {
                //Create from selected template
                result = TemplateManager.CreateFromTemplate(templateId, true);
            }
            else if (OptionManager.Options.Templates.Count == 0)
            {
                //Create new normal connection
                result = ConnectionManager.CreateConnectionInstance(connectionType, true);
            }

            //No template selected
            if (result == null)
            {
                result = TemplateManager.SelectAddEntryTemplate();

                if (result == null)
                {
                    return null;
                }
            }

            // A group set by the template wins; the caller's current group is only a fallback for
            // templates without one.
            if (string.IsNullOrEmpty(result.Group))
            {
                result.Group = currentGroup;
            }

            // Runs after the group is settled, so initialization sees the final group of the new
            // entry.
            TemplateManager.InitializeTemplateInstance(result, true);

            return result;
        }

        public static Connection CreateNewDataEntryConnection(string currentGroup)
        {
            return CreateNewConnection(currentGroup, string.Empty, ConnectionType.DataEntry);
        }

        public static string CreateStamp(Connection[] connectionToStamps)
        {
            // Null or empty input gives an empty stamp.
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(connectionToStamps))
            {
                return string.Empty;
            }

            StringBuilder success = new StringBuilder();

            foreach (Connection connection in connectionToStamps)
            {
                // Each entry adds its update time, or its creation time if it was never updated,
                // or its id if neither is set. Values are concatenated without separators, so the
                // stamp changes when any entry changes.
                if (connection.UpdateDateTime == null)
                {
                    if (connection.CreationDateTime == null)
                    {
                        success.Append(connection.ID);
                    }
                    else
                    {
                        success.Append(connection.CreationDateTime);
                    }
                }
                else
                {
                    success.Append(connection.UpdateDateTime);
                }
            }

            return success.ToString();
        }

        /// <summary>
        /// Create virtual group connection
        /// </summary>
        /// <param name="currentGroup">Current group path</param>
        /// <returns>New virtual group connection</returns>
        public static Connection CreateVirtualGroupConnection(string currentGroup)
        {
            Connection virtualGroupConnection = CreateGroupConnection(currentGroup);

            if (virtualGroupConnection == null)
            {
                return null;
            }

            // The name is replaced with the file-name form of the group path, and the group is
            // reassigned after that.
            virtualGroupConnection.Name = FileManager.GetFileName(currentGroup);
            virtualGroupConnection.Group = currentGroup;
            virtualGroupConnection.GroupDetails.IsVirtual = true;

            return virtualGroupConnection;
        }

        /// <summary>
        /// Delete the selected connection
        /// </summary>
        /// <param name="connection">current connection</param>
        public static bool DeleteConnection(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource dataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Current)
        {
            if (connection == null)
            {
                return false;
            }

            // The engine is taken from the caller's data source before the data source may be
            // replaced by the private one, so list changes always apply to the caller's engine.
            var engine = dataSource.Engine;

            // Deleting from Current targets the private data source while the private vault is
            // active; Private always does.
            switch (destination)
            {
                case ConnectionDataSourceDestination.Current:

                    if (PrivateConnectionManager.IsCurrent)
                    {
                        dataSource = PrivateConnectionManager.PrivateDataSource;
                    }

                    break;
                case ConnectionDataSourceDestination.Private:

                    dataSource = PrivateConnectionManager.PrivateDataSource;

                    break;
            }

            switch (destination)
            {
                case ConnectionDataSourceDestination.Current:

                    if (PrivateConnectionManager.IsCurrent)
                    {
                        dataSource = PrivateConnectionManager.PrivateDataSource;
                    }

                    break;
                case ConnectionDataSourceDestination.Private:

                    dataSource = PrivateConnectionManager.PrivateDataSource;

                    break;
            }

            // Offline, the deletion is recorded as an offline action on the entry and synced to
            // the offline store, so it can be replayed later; nothing is sent to the data source.
            if (OfflineManager.IsOffline)
            {
                if (OfflineManager.AllowOfflineEdit)
                {
                    connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                    connection.UpdateDateTime = DateTime.Now;
                    connection.OfflineAction = OfflineAction.Deleted;
                    OfflineManager.SyncWithOffline(connection, dataSource);

                    // The entry is removed from the engine list and disposed only after the
                    // offline sync, which still needs its data.
                    engine.InternalConnectionList.Remove(connection);
                    LogManager.LogConnectionDeleted(connection);
                    FavoriteManager.RemoveFromFavorite(connection);
                    connection.Dispose();

                    // Outside the private vault, the engine list is reloaded from the offline
                    // store so it matches what was just written.
                    if (!PrivateConnectionManager.IsCurrent)
                    {
                        LoadConnectionsFromOffline(engine, true);
                    }

                    if (!PrivateConnectionManager.IsCurrent)
                    {
                        LoadConnectionsFromOffline(engine, true);
                    }

                    return false;
                }

                return false;
            }

            // Online deletion needs the manager ready; otherwise nothing is changed.
            if (!IsReady)
            {
                return false;
            }

            // The entry leaves the engine list and its states are cleared before the data source
            // delete. If that delete fails, false is returned, but the entry is already gone from
            // the list.
            engine.InternalConnectionList.Remove(connection);

            DataSource.State.DeleteAllStatesFromConnection(connection.ID);

            if (!dataSource.DeleteConnection(connection))
            {
                return false;
            }

            FavoriteManager.RemoveFromFavorite(connection);
            LogManager.LogConnectionDeleted(connection);

            // Disposed last, after favorites and logging have used it; a backup of the engine
            // follows each successful online delete.
            connection.Dispose();
            DoBackup(engine);

            return true;
        }

        /// <summary>
        /// Delete connection shortcut
        /// </summary>
        /// <param name="connectionDataSource">Data source holding the connection</param>
        /// <param name="connection">connection to be deleted</param>
        /// <returns>false if an error has occur</returns>
        public static bool DeleteConnectionShortcut(Daldevel.RemoteDesktopManager.Business.DataSources.BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            // Allowed when ready, or when offline with offline editing enabled.
            if (!IsReady)
                if (!OfflineManager.IsOffline || !OfflineManager.AllowOfflineEdit)
                    return false;
            connectionDataSource.Engine.InternalConnectionList.Remove(connection);
            LogManager.LogConnectionShortcutDeleted(connection);
            // The shortcut's group entries are removed and the connection is then saved, so the
            // data source keeps the entry without this shortcut.
            GroupConnectionTypeManager.DeleteMultiGroups(connection, connection.GroupMain);
            SaveConnection(connectionDataSource, connection, null, ConnectionDataSourceDestination.Current, true, false);
            connection.Dispose();
            return true;
        }

        /// <summary>
        /// Distinct all the group name
        /// </summary>
        /// <param name="items">Connection</param>
        /// <returns>All distincted group name</returns>
        public static string[] DistinctGroupList(Connection[] items)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(items)) { return new string[0]; }

            // Null items are skipped; the order of first appearance is kept.
            return items.Where(c => c != null).Select(c => c.GroupMain).Distinct().ToArray();
        }

        /// <summary>
        /// Execute channel test
        /// </summary>
        /// <param name="list"></param>
        public static void ExecuteChannelTest(Connection[] list)
        {
            // Entries without an open embedded jump view on an open channel are skipped silently;
            // the others receive a test message.
            list.ForEach(c =>
            {
                var watcher = OpenedConnectionManager.Find(c.ID);

                if (watcher?.ConnectionResult == null)
                {
                    return;
                }

                if (!(watcher.ConnectionResult is EmbeddedConnectionResult forTest))
                {
                    return;
                }

                if (!(EmbeddedViewService.GetEmbeddedView(forTest) is IJumpView embedded))
                {
                    return;
                }

                if (!JumpManager.IsChannelOpened(embedded.JumpClient))
                {
                    return;
                }

                JumpMessage message = new JumpMessage
                {
                    Type = JumpMessageType.Test,
                    Message = "Hello World!"
                };

                embedded.SendMessage(message);
            });
        }

        public static bool Exists(Guid id)
        {
            // Null or empty Connections means nothing exists.
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(Connections))
            {
                return false;
            }

            foreach (Connection connection in Connections)
            {
                if (connection.ID == id)
                {
                    return true;
                }
            }

            return false;
        }

        public static string ExtractConnectionString(Connection connection, bool applyCredentials)
        {
            var con = ExtractDataConnectionString(connection, applyCredentials);

            if (con == null)
            {
                return null;
            }

            return con.ConnectionString;
        }

        public static CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve)
        {
            // Returns an empty CredentialInfo instead of null, so callers can read its members
            // without a null check.
            if (connection == null)
            {
                return new CredentialInfo();
            }

            // Works on a clone with password variables disabled, so the caller's connection keeps
            // its setting and the returned credentials never come from a variable.
            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            // When credentials are applied, the resolved data must allow insecure use; otherwise
            // an empty CredentialInfo is returned rather than null.
            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return new CredentialInfo();
                }
            }

            return ConnectionTypeManager.GetHostCredentialInfo(connection, resolve);
        }

        public static DataConnectionString ExtractDataConnectionString(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            // The connection string needs no insecure-use check, only a successful ExtractData.
            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetConnectionString(connection, applyCredentials);
        }

        public static DataPrivateKey ExtractDataPrivateKey(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetPrivateKey(connection, applyCredentials);
        }

        public static string ExtractDomain(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostDomain(connection, applyCredentials);
        }

        public static string ExtractHostName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null)
                {
                    return null;
                }
            }

            // The host may hold variables; they are expanded against this connection before the
            // host name is returned.
            return VariableManager.FormatAddhoc(ConnectionTypeManager.GetHost(connection), false, connection);
        }

        public static string ExtractPassword(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            // Same clone step as ExtractCredentials: the password is read with variables turned
            // off, and the caller's object is not modified.
            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                // A password is only given when the resolved connection allows insecure use; the
                // user name and domain extractors apply the same rule.
                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostPassword(connection, applyCredentials);
        }

        public static string ExtractSerial(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            string tmpReturn = SelectSerial(connection.Name, connection.DataEntry.SoftwareSerials);

            // An empty serial is returned as null, so callers only check for null.
            if (string.IsNullOrEmpty(tmpReturn))
            {
                return null;
            }

            return tmpReturn;
        }

        public static string ExtractUrl(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                // The URL is resolved with ExtractData(connection, false, false), unlike the other
                // extractors, which use the default overload.
                connection = ConnectionManager.ExtractData(connection, false, false);

                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetUrl(connection);
        }

        public static string ExtractUserName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ConnectionManager.ExtractData(connection);

                if (connection == null || !connection.Credentials.CanUseInsecure)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostUserName(connection, applyCredentials);
        }

        public static void FocusConnection(Connection currentConnection)
        {
            if (currentConnection == null)
            {
                return;
            }

            OpenedConnectionManager.Focus(currentConnection.ID, currentConnection.ConnectionType, currentConnection.GroupMain);
        }

        /// <summary>
        /// A null engine means the current UI engine, so names are checked against what the user
        /// currently sees.
        /// </summary>
        public static string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup, ConnectionEngine engine = null)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            string tmpNewName = connectionName;

            int connectionNameCount = 1;

            // Groups are matched by parent group name and other entries by their own group, so a
            // copied group is compared with its sibling groups rather than with its own children.
            Connection[] connections = engine.ConnectionsCache.Where(x => (connectionType == ConnectionType.GroupConnection ? x.ParentGroupName : x.Group) == destinationGroup).ToArray();

            // Loops until no entry of the same type in the destination has the candidate name. An
            // entry of another type with the same name does not count as a clash.
            while (connections.Count(x => x.Name == tmpNewName && x.ConnectionType == connectionType) > 0)
            {
                if (OptionManager.Options.DuplicateEntrySuffixMethod == DuplicateEntrySuffixMethod.Increment)
                {
                    // Increment mode derives each candidate from the previous one, so the name
                    // keeps changing until it is free.
                    tmpNewName = NextIncrementalName(tmpNewName);
                }
                else //Method.suffix
                {
                    // In suffix mode the first clash appends the suffix alone, and later ones
                    // append a counter starting at 2. For example "Server" with suffix " - Copy"
                    // gives "Server - Copy", then "Server - Copy (2)", then "Server - Copy (3)".
                    if (connectionNameCount == 1)
                    {
                        // Each candidate is built from the original name rather than the previous
                        // candidate, so suffixes never pile up.
                        tmpNewName = String.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));

                        ++connectionNameCount;
                    }
                    else
                    {
                        tmpNewName = String.Format("{0}{1} ({2})", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix), connectionNameCount++);
                    }
                }
            }

            return tmpNewName;
        }

        public static string FormatCopyName(Connection connection, string destinationGroup, ConnectionEngine engine = null)
        {
            return FormatCopyName(connection.Name, connection.ConnectionType, destinationGroup, engine);
        }

        /// <summary>
        /// Method to format duplicated connection label based on format options
        /// </summary>
        /// <param name="connectionName">Connection to duplicate</param>
        /// <returns>Duplicated connection label with suffix</returns>
        public static string FormatDuplicateConnectionLabel(string connectionName)
        {
            return String.Format("{0}{1}", connectionName, VariableManager.ExpandEnvironmentVariables(OptionManager.Options.DuplicateEntrySuffix));
        }

        /// <summary>
        /// Each item category has its own type manager; unknown categories give an empty array, not
        /// null.
        /// </summary>
        public static IConnectionTypeDescriptor[] GetDescriptors(ItemTypeEnum itemTypeEnum)
        {
            switch (itemTypeEnum)
            {
                case ItemTypeEnum.Session:
                    return ConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Contact:
                    return ContactTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Credential:
                    return CredentialTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Document:
                    return DocumentTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Group:
                    return GroupConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.DataEntry:
                    return DataEntryConnectionTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Tool:
                    return SessionToolTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.Sync:
                    return SyncTypeManager.Descriptors.ToArray();
                case ItemTypeEnum.VPN:
                    return VPNManager.Descriptors.ToArray();
                default:
                    return new IConnectionTypeDescriptor[] { };
            }
        }

        /// <summary>
        /// Method called to count both data entry and session
        /// </summary>
        /// <param name="connectionItems">List of connection item to scan</param>
        /// <returns>The amount of increment found</returns>
        public static int GetEntryCount(Connection[] connectionItems)
        {
            if (Daldevel.Utils.ArrayUtils.IsNullOrEmpty(connectionItems))
            {
                return 0;
            }

            // Only sessions, data entries and credentials are counted; groups and other types are
            // not.
            return
            connectionItems.Count(connection =>
                ConnectionDefinitionManager.IsSessionType(connection, true)
                || ConnectionDefinitionManager.IsDataEntryType(connection, true)
                || ConnectionDefinitionManager.IsCredentialType(connection, true));
        }

        /// <summary>
        /// Get group name from connection
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public static string GetGroupName(object selectedItem)
        {
            if(!(selectedItem is Connection connection))
            {
                return null;
            }

            return connection.GroupMain;
        }

        /// <summary>
        /// A null engine means the current UI engine. Tabs are listed in order of first appearance,
        /// without duplicates or empty names.
        /// </summary>
        public static string[] GetGroupTabs(ConnectionEngine engine)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.CurrentUIEngine;
            }

            List<string> groupTabs = new List<string>();

            foreach (Connection connection in engine.ConnectionsCache)
            {
                if (!string.IsNullOrEmpty(connection.GroupTab) && groupTabs.IndexOf(connection.GroupTab) < 0)
                {
                    groupTabs.Add(connection.GroupTab);
                }
            }

            return groupTabs.ToArray();
        }

        /// <summary>
        /// Get ID from connection
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public static string GetId(object selectedItem)
        {
            if (!(selectedItem is Connection connection))
            {
                return null;
            }

            return connection.ID.ToString();
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessageOpenSession(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.Events.OpenCommentPrompt)
            {
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    // Cancelling throws so that the session is not opened; null means no comment
                    // was requested.
                    throw new UserCancelConnectionException();
                }
            }

            return null;
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
        {
            bool c = false;

            OpenSessionComment prompt = null;

            // The prompt runs through ThreadManager.Invoke, and the results are copied out of the
            // closure, because out parameters cannot be assigned inside a lambda.
            ThreadManager.Invoke(() =>
            {
                if (connection != null)
                {
                    if (connection.Events.OpenCommentPromptOnBrowserExtensionLink)
                    {
                        Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameFormatted, connection.Events.OpenCommentIsRequired, connection.Events.TicketNumberIsRequiredOnOpen);

                        if (!ctlLogOpenSession.Canceled)
                        {
                            prompt = new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                        }
                        else
                        {
                            c = true;
                        }
                    }
                }
            });

            // cancel is true only when a prompt was shown and then cancelled; no prompt gives
            // false and a null comment.
            cancel = c;
            return prompt;
        }

        public static OpenSessionComment GetMessagePasswordRevealed(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.Events.CredentialViewedPrompt)
            {
                // The trailing true selects the credential-viewed form of the same comment view.
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }

            }

            return null;
        }

        /// <summary>
        /// Open the open session message
        /// </summary>
        public static OpenSessionComment GetMessagePasswordViewed(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            var credentialConnectionId = connection.CredentialConnectionID;
            Connection credentialConnection = null;


            // For data entries, the credential to check depends on the entry kind: a credential
            // entry uses its own credential id, and a send-keys entry uses its send-keys
            // credential id. Otherwise the id of the connection itself is kept.
            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.CredentialConnection))
                {
                    credentialConnectionId = connection.DataEntry.CredentialConnectionID;
                }
                else if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.SendKeys))
                {
                    credentialConnectionId = connection.DataEntry.SendKeyCredentialConnectionID;
                }
            }

            if (!string.IsNullOrEmpty(credentialConnectionId))
            {
                credentialConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
            }


            // A private vault search string takes precedence over any credential found above, even
            // when the search finds nothing; in that case no credential is linked.
            if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString))
            {
                var result = PrivateConnectionManager.FindConnectionIDByName(connection.CredentialPrivateVaultSearchString, ConnectionType.Credential);
                credentialConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(result?.GetConnectionID());
            }

            if (credentialConnection != null)
            {
                // The prompt is shown if either the entry or its linked credential asks for it,
                // but the required flags always come from the entry.
                if (!connection.Events.CredentialViewedPrompt && !credentialConnection.Events.CredentialViewedPrompt)
                {
                    return null;
                }

                // The linked credential's formatted name is shown, so the user sees which
                // credential is being revealed.
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(credentialConnection.NameFormatted, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    // Cancelling aborts the whole operation through an exception rather than
                    // returning null; null means no prompt was needed.
                    throw new UserCancelConnectionException();
                }
            }
            else if (connection.Events.CredentialViewedPrompt)
            {
                Core.ILogOpenConnectionComment ctlLogOpenSession = UIService.ShowConnectionLogOpenConnectionCommentView(connection.NameLabel, connection.Events.CredentialViewedCommentIsRequired, connection.Events.TicketNumberIsRequiredOnCredentialViewed, true);

                if (!ctlLogOpenSession.Canceled)
                {
                    return new OpenSessionComment(ctlLogOpenSession.Message, ctlLogOpenSession.TicketNumber);
                }
                else
                {
                    throw new UserCancelConnectionException();
                }
            }

            return null;
        }

        public static Connection[] GetProcessedMultiGroups(IEnumerable<Connection> connectionList)
        {
            return ProcessMultiGroups(connectionList);
        }

        public static void InvokeConnectionChanged()
        {
            CurrentConnectionChanged?.Invoke();
        }

        public static bool IsExcludedType(string typeID)
        {
            if (OptionManager.Options.IsExludedType(typeID))
            {
                return true;
            }

            // An exclusion in the global options is enough; otherwise the current data source
            // settings decide, and missing settings mean not excluded.
            return EngineCurrencyManager.DataSourceEngine.DataSourceSettings?.IsExludedType(typeID) ?? false;
        }

        #endregion
    }
}
