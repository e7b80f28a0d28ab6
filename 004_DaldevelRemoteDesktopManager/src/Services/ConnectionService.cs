/*
 * Exposes connection operations as an instance service by forwarding each call to
 * ConnectionManager, except the three status members, which go to ConnectionStatusManager. The
 * class holds no fields of its own. Whatever it reads or assigns, such as DataSource and IsReady,
 * therefore lives in ConnectionManager and is shared with any other code that uses it. A few
 * wrappers fix an argument the caller cannot supply: CanFocusConnection passes false,
 * DeleteConnection passes ConnectionDataSourceDestination.Both, and RefreshDataSourceSettings and
 * ResetCache pass null. Validation, ordering and failure handling all happen in the managers, not
 * in this class.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionService : IConnectionService, IService
    {
        public Connection[] Connections => ConnectionManager.Connections;

        /// <summary>
        /// Assigning here writes straight through to ConnectionManager.DataSource, so the change is
        /// visible to every reader of that manager, not just to this instance.
        /// </summary>
        public BaseConnectionDataSource DataSource
        {
            get => ConnectionManager.DataSource;
            set => ConnectionManager.DataSource = value;
        }
        public string DataSourceID => ConnectionManager.DataSourceID;
        public DataSourceSettings DataSourceSettings => ConnectionManager.DataSourceSettings;
        /// <summary>
        /// Like DataSource, the setter changes the readiness flag held by ConnectionManager rather
        /// than a copy kept by the service.
        /// </summary>
        public bool IsReady
        {
            get => ConnectionManager.IsReady;
            set => ConnectionManager.IsReady = value;
        }
        /// <summary>
        /// Read-only here even though IsReady is writable; any change to this value has to come
        /// from ConnectionManager itself.
        /// </summary>
        public bool IsReadyOrOffline => ConnectionManager.IsReadyOrOffline;

        /// <summary>
        /// Fixed name returned for the IService contract; it does not depend on any state.
        /// </summary>
        public string ServiceName => "ConnectionService";

        /// <summary>
        /// Sessions and Connections are read from ConnectionManager on every access, with nothing
        /// cached here, so each read reflects the manager's current arrays.
        /// </summary>
        public Connection[] Sessions => ConnectionManager.Sessions;

        /// <summary>
        /// The two trailing flags default to false and are passed on in the same order, so callers
        /// that omit them get the manager's behaviour for false.
        /// </summary>
        public void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate, bool forceSharedConnection = false, bool skipPrivateVaultDataSourceCheck = false)
        {
            ConnectionManager.AddConnection(dataSource, connection, isSharedTemplate, forceSharedConnection, skipPrivateVaultDataSourceCheck);
        }

        public bool CanCloseConnection(Connection[] currentConnections)
        {
            return ConnectionManager.CanCloseConnection(currentConnections);
        }

        public QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteQuickScript(currentConnections);
        }

        public bool CanExecuteScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteScript(currentConnections);
        }

        public bool CanExecuteTerminalScript(Connection[] currentConnections)
        {
            return ConnectionManager.CanExecuteTerminalScript(currentConnections);
        }

        /// <summary>
        /// The manager's second argument is always false through this wrapper; callers needing the
        /// other value have no way to request it here.
        /// </summary>
        public bool CanFocusConnection(Connection[] currentConnections)
        {
            return ConnectionManager.CanFocusConnection(currentConnections, false);
        }

        public bool CanLogOffConnections(Connection[] currentConnections)
        {
            return ConnectionManager.CanLogOffConnections(currentConnections);
        }

        public Connection CloneConnection(Connection connection, bool cloneSubConnections)
        {
            return ConnectionManager.CloneConnection(connection, cloneSubConnections);
        }

        public void CloseConnection(Connection connection)
        {
            ConnectionManager.CloseConnection(connection);
        }

        public Connection[] ConnectionsNoMultiGroup()
        {
            return ConnectionManager.ConnectionsNoMultiGroup();
        }

        public Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
        {
            return ConnectionManager.CreateConnectionByTypeName(connectionTypeName, subType);
        }

        public Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.Custom, bool useDefaultSettings = false)
        {
            return ConnectionManager.CreateConnectionDynamicInstance(connectionType, useDefaultSettings);
        }

        public Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.Custom, bool useDefaultSettings = false)
        {
            return ConnectionManager.CreateConnectionInstance(connectionType, useDefaultSettings);
        }

        public Connection CreateDataEntryConnection(IConnectionSource source)
        {
            return ConnectionManager.CreateDataEntryConnection(source);
        }

        public Connection CreateGroupConnection(string currentGroup)
        {
            return ConnectionManager.CreateGroupConnection(currentGroup);
        }

        public Connection CreateNewConnection(string currentGroup, string templateId, ConnectionType connectionType)
        {
            return ConnectionManager.CreateNewConnection(currentGroup, templateId, connectionType);
        }

        public string CreateStamp(Connection[] connectionToStamps)
        {
            return ConnectionManager.CreateStamp(connectionToStamps);
        }

        public Connection CreateVirtualGroupConnection(string currentGroup)
        {
            return ConnectionManager.CreateVirtualGroupConnection(currentGroup);
        }

        /// <summary>
        /// Always deletes with ConnectionDataSourceDestination.Both, unlike SaveConnection, which
        /// lets the caller choose a destination.
        /// </summary>
        public bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            return ConnectionManager.DeleteConnection(connectionDataSource, connection, ConnectionDataSourceDestination.Both);
        }

        public string[] DistinctGroupList(Connection[] items)
        {
            return ConnectionManager.DistinctGroupList(items);
        }

        /// <summary>
        /// mergeToOffline defaults to true, so a two-argument call requests the offline merge.
        /// </summary>
        public void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true)
        {
            ConnectionManager.DoMergeConnections(dataSource, connectionList, mergeToOffline);
        }

        public bool Exists(Guid id)
        {
            return ConnectionManager.Exists(id);
        }

        public CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve)
        {
            return ConnectionManager.ExtractCredentials(connection, applyCredentials, resolve);
        }

        public string ExtractDomain(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractDomain(connection, applyCredentials);
        }

        public string ExtractPassword(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractPassword(connection, applyCredentials);
        }

        public string ExtractUserName(Connection connection, bool applyCredentials)
        {
            return ConnectionManager.ExtractUserName(connection, applyCredentials);
        }

        /// <summary>
        /// The engine is optional and forwarded as null when omitted.
        /// </summary>
        public string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup, ConnectionEngine engine = null)
        {
            return ConnectionManager.FormatCopyName(connectionName, connectionType, destinationGroup, engine);
        }

        /// <summary>
        /// This method and the next two route to ConnectionStatusManager instead of
        /// ConnectionManager.
        /// </summary>
        public ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection)
        {
            return ConnectionStatusManager.GetConnectionStatusBehavior(connection);
        }

        public string GetConnectionStatusText(string status)
        {
            return ConnectionStatusManager.GetConnectionStatusText(status);
        }

        /// <summary>
        /// The manager assigns cancel, and the caller must check it alongside the returned comment.
        /// </summary>
        public OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
        {
            return ConnectionManager.GetMessageOpenSessionFormBrowserExtension(connection, out cancel);
        }

        public OpenSessionComment GetMessagePasswordViewed(Connection connection)
        {
            return ConnectionManager.GetMessagePasswordViewed(connection);
        }

        /// <summary>
        /// Forwards under a different name: IsDefaultStatus calls
        /// ConnectionStatusManager.IsDefault.
        /// </summary>
        public bool IsDefaultStatus(string status)
        {
            return ConnectionStatusManager.IsDefault(status);
        }

        public bool IsExcludedType(IConnectionTypeDescriptor descriptor)
        {
            return ConnectionManager.IsExcludedType(descriptor);
        }

        public bool LoadConnections(BaseConnectionDataSource dataSource)
        {
            return ConnectionManager.LoadConnections(dataSource);
        }

        public void LoadDataSourceSettingsFromOffline(ConnectionEngine engine)
        {
            ConnectionManager.LoadDataSourceSettingsFromOffline(engine);
        }

        public void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource)
        {
            ConnectionManager.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);
        }

        public void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            ConnectionManager.LogConnectionCacheInfo(dataSource);
        }

        public void Logoff()
        {
            ConnectionManager.Logoff();
        }

        public ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode)
        {
            return ConnectionManager.OpenConnection(connection, mode);
        }

        /// <summary>
        /// This overload takes a full parameter object and an optional undocked window, which
        /// defaults to null; the overload above takes only a mode.
        /// </summary>
        public ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, IForm undockedWindow = null)
        {
            return ConnectionManager.OpenConnection(connection, parameter, undockedWindow);
        }

        /// <summary>
        /// The array overload exposes only four flags and none of the copy, isOverrideCredentials
        /// or credentialResolveMode options of the single-connection overload.
        /// </summary>
        public Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternate, bool applyVPN, bool applyOverrideCredentials)
        {
            return ConnectionManager.Prepare(connectionList, applyCredentials, applyAlternate, applyVPN, applyOverrideCredentials);
        }

        /// <summary>
        /// Defaults are copy = true, applyOverrideCredentials = true, isOverrideCredentials = false
        /// and CredentialResolveMode.Prompt, all passed through unchanged.
        /// </summary>
        public Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Prompt)
        {
            return ConnectionManager.Prepare(connection, applyCredentials, applyAlternate, applyVPN, copy, applyOverrideCredentials, isOverrideCredentials, credentialResolveMode);
        }

        /// <summary>
        /// This overload returns a plain bool and takes an optional engine defaulting to null; the
        /// two below return a RefreshConnectionResult for a single connection or a list.
        /// </summary>
        public bool RefreshConnections(ConnectionEngine engine = null)
        {
            return ConnectionManager.RefreshConnections(engine);
        }

        public RefreshConnectionResult RefreshConnections(Connection connection)
        {
            return ConnectionManager.RefreshConnections(connection);
        }

        public RefreshConnectionResult RefreshConnections(Connection[] connectionList)
        {
            return ConnectionManager.RefreshConnections(connectionList);
        }

        /// <summary>
        /// Always calls the manager with null, because this wrapper offers no way to pass an
        /// argument.
        /// </summary>
        public void RefreshDataSourceSettings()
        {
            ConnectionManager.RefreshDataSourceSettings(null);
        }

        /// <summary>
        /// engine defaults to null and is forwarded as given.
        /// </summary>
        public void RemoveConnectionByID(Guid id, ConnectionEngine engine = null)
        {
            ConnectionManager.RemoveConnectionByID(id, engine);
        }

        /// <summary>
        /// The caller supplies the result list; dispose defaults to false.
        /// </summary>
        public bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            return ConnectionManager.RemoveConnectionsInGroup(connectionGroup, result, dispose);
        }

        /// <summary>
        /// Like RefreshDataSourceSettings, this always hands null to the manager.
        /// </summary>
        public void ResetCache()
        {
            ConnectionManager.ResetCache(null);
        }

        public void RestoreConnections(Connection[] newConnections, ConnectionEngine engine = null)
        {
            ConnectionManager.RestoreConnections(newConnections, engine);
        }

        /// <summary>
        /// Every optional parameter is forwarded in order; destination defaults to Both and
        /// refreshTreeWhenOffline to true.
        /// </summary>
        public void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Both, bool refreshTreeWhenOffline = true, bool skipDataSourceDestination = false)
        {
            ConnectionManager.SaveConnection(connectionDataSource, connection, original, destination, refreshTreeWhenOffline, skipDataSourceDestination);
        }

        /// <summary>
        /// Its (Connection, Connection) to int shape lets this method be passed as a
        /// Comparison&lt;Connection&gt;, for example to List&lt;Connection&gt;.Sort.
        /// </summary>
        public int SortConnection(Connection x, Connection y)
        {
            return ConnectionManager.SortConnection(x, y);
        }
    }
}
