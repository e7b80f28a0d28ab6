/*
 * Core connection contract. It exposes the current Connections, a settable DataSource and IsReady
 * flag, and a read-only IsReadyOrOffline. Its members create, clone, load, merge, save, delete,
 * open, close and refresh Connection objects. Many members take a BaseConnectionDataSource
 * argument instead of reading the DataSource property, so a call can target a source other than
 * the current one. Credential extraction and Prepare take separate flags for credentials,
 * alternates, VPN and overrides.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Client;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionService : IService
    {
        Connection[] Connections { get; }
        BaseConnectionDataSource DataSource { get; set; }
        string DataSourceID { get; }
        DataSourceSettings DataSourceSettings { get; }
        bool IsReady { get; set; }
        bool IsReadyOrOffline { get; }
        /// <summary>
        /// isSharedTemplate is required, while forceSharedConnection and
        /// skipPrivateVaultDataSourceCheck default to false and must be named to be set alone.
        /// </summary>
        void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate, bool forceSharedConnection = false, bool skipPrivateVaultDataSourceCheck = false);
        bool CanCloseConnection(Connection[] currentConnections);
        /// <summary>
        /// Each Can check takes the current connections as an array; only CanExecuteQuickScript
        /// returns a QuickScriptActionState instead of a bool.
        /// </summary>
        QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections);
        bool CanExecuteScript(Connection[] currentConnections);
        bool CanExecuteTerminalScript(Connection[] currentConnections);
        bool CanFocusConnection(Connection[] currentConnections);
        bool CanLogOffConnections(Connection[] currentConnections);
        Connection CloneConnection(Connection connection, bool cloneSubConnections);
        void CloseConnection(Connection connection);
        Connection[] ConnectionsNoMultiGroup();
        Connection CreateConnectionByTypeName(string connectionTypeName, string subType);
        /// <summary>
        /// CreateConnectionDynamicInstance and CreateConnectionInstance share defaults, so a bare
        /// call asks for ConnectionType.RemoteDesktop with useDefaultSettings false.
        /// </summary>
        Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.RemoteDesktop, bool useDefaultSettings = false);
        Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.RemoteDesktop, bool useDefaultSettings = false);
        Connection CreateDataEntryConnection(IConnectionSource source);
        Connection CreateGroupConnection(string currentGroup);
        Connection CreateNewConnection(string currentGroup, string templateId, ConnectionType connectionType);
        string CreateStamp(Connection[] connectionToStamps);
        Connection CreateVirtualGroupConnection(string currentGroup);
        bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection);
        string[] DistinctGroupList(Connection[] items);
        /// <summary>
        /// mergeToOffline defaults to true.
        /// </summary>
        void DoMergeConnections(BaseConnectionDataSource dataSource, Connection[] connectionList, bool mergeToOffline = true);
        bool Exists(Guid id);
        /// <summary>
        /// Only ExtractCredentials takes a resolve flag; the three single-field Extract methods
        /// take applyCredentials alone and return a string.
        /// </summary>
        CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve);
        string ExtractDomain(Connection connection, bool applyCredentials);
        string ExtractPassword(Connection connection, bool applyCredentials);
        string ExtractUserName(Connection connection, bool applyCredentials);
        string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup, ConnectionEngine engine = null);
        ConnectionStatusBehavior GetConnectionStatusBehavior(Connection connection);
        string GetConnectionStatusText(string status);
        /// <summary>
        /// Because cancel is an out parameter, every implementation must assign it before
        /// returning, so callers always get a value alongside the OpenSessionComment.
        /// </summary>
        OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel);
        OpenSessionComment GetMessagePasswordViewed(Connection connection);
        bool IsDefaultStatus(string status);
        bool IsExcludedType(IConnectionTypeDescriptor descriptor);
        bool LoadConnections(BaseConnectionDataSource dataSource);
        void LoadDataSourceSettingsFromOffline(ConnectionEngine engine);
        void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource);
        void LogConnectionCacheInfo(BaseConnectionDataSource dataSource);
        void Logoff();
        /// <summary>
        /// A one-argument OpenConnection(c) binds to this overload with OpenConnectionMode.Default,
        /// since the other overload requires an OpenConnectionParameter.
        /// </summary>
        ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode = OpenConnectionMode.Default);
        ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, IForm undockedWindow = null);
        /// <summary>
        /// Prepare(c, a, b, v) with one connection and three bools binds to the single overload,
        /// using copy true, applyOverrideCredentials true, isOverrideCredentials false and
        /// CredentialResolveMode.Everything. The array overload instead needs all four flags.
        /// </summary>
        Connection[] Prepare(Connection[] connectionList, bool applyCredentials, bool applyAlternate, bool applyVPN, bool applyOverrideCredentials);
        Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Everything);
        /// <summary>
        /// A call with no argument reaches this overload, which returns a bool; the overloads
        /// taking a connection or an array return a RefreshConnectionResult.
        /// </summary>
        bool RefreshConnections(ConnectionEngine engine = null);
        RefreshConnectionResult RefreshConnections(Connection connection);
        RefreshConnectionResult RefreshConnections(Connection[] connectionList);
        void RefreshDataSourceSettings();
        void RemoveConnectionByID(Guid id, ConnectionEngine engine = null);
        /// <summary>
        /// The List&lt;Connection&gt; is supplied by the caller, and dispose defaults to false.
        /// </summary>
        bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false);
        void ResetCache();
        void RestoreConnections(Connection[] newConnections, ConnectionEngine engine = null);
        /// <summary>
        /// The defaults are original null, destination DataSource, refreshTreeWhenOffline true and
        /// skipDataSourceDestination false.
        /// </summary>
        void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.DataSource, bool refreshTreeWhenOffline = true, bool skipDataSourceDestination = false);
        /// <summary>
        /// The signature matches Comparison&lt;Connection&gt;, so the method group can be passed to
        /// List&lt;Connection&gt;.Sort or Array.Sort; it must return a negative number, zero or a
        /// positive number.
        /// </summary>
        int SortConnection(Connection x, Connection y);
    }
}
