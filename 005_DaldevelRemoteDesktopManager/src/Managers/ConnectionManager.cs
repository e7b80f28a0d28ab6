/*
 * Exposes connection operations through one static class that keeps no state of its own: every
 * property and method reads, writes or calls the member of ConnectionService with the same name
 * and returns its result unchanged. Each property get reads the service again, and each set writes
 * straight into it, so a value set here is what every other reader of ConnectionService sees.
 * Defaults on optional parameters are fixed here, and two methods pass extra false arguments that
 * callers of this class can't choose.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using RemoteDesktopManager.AddOn;
using System.Collections.Generic;
using CredentialInfo = RemoteDesktopManager.AddOn.CredentialInfo;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ConnectionManager
    {
        /// <summary>
        /// Each access reads ConnectionService.Connections again, so two reads may return different
        /// arrays if the service changed in between; keep the result in a local when looping over
        /// it.
        /// </summary>
        internal static Connection[] Connections
        {
            get
            {
                return ConnectionService.Connections;
            }
        }

        /// <summary>
        /// The setter replaces the data source held by ConnectionService rather than a copy kept
        /// here, so the change is seen through both classes.
        /// </summary>
        internal static BaseConnectionDataSource DataSource 
        {
            get
            {
                return ConnectionService.DataSource;
            }

            set
            {
                ConnectionService.DataSource = value;
            }
        }

        internal static string DataSourceID
        {
            get 
            {
                return ConnectionService.DataSourceID;
            }
        }

        internal static DataSourceSettings DataSourceSettings
        {
            get
            {
                return ConnectionService.DataSourceSettings;
            }
        }

        /// <summary>
        /// The setter writes ConnectionService.IsReady directly. IsReadyOrOffline below is
        /// read-only and also comes from the service.
        /// </summary>
        internal static bool IsReady
        {
            get
            {
                return ConnectionService.IsReady;
            }
            set
            {
                ConnectionService.IsReady = value;
            }
        }

        internal static bool IsReadyOrOffline
        {
            get
            {
                return ConnectionService.IsReadyOrOffline;
            }
        }

        /// <summary>
        /// Always passes false for the two trailing arguments of ConnectionService.AddConnection,
        /// so a caller of this wrapper cannot set them; passing true for either means calling the
        /// service directly.
        /// </summary>
        internal static void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate)
        {
            ConnectionService.AddConnection(dataSource, connection, isSharedTemplate, false, false);
        }

        internal static Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
        {
            return ConnectionService.CreateConnectionByTypeName(connectionTypeName, subType);
        }

        /// <summary>
        /// C# binds these defaults (ConnectionType.None and false) at the call site. A call with no
        /// arguments therefore always sends None and false to the service, whatever defaults the
        /// service declares.
        /// </summary>
        internal static Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.None, bool useDefaultSettings = false)
        {
            return ConnectionService.CreateConnectionDynamicInstance(connectionType, useDefaultSettings);
        }

        /// <summary>
        /// Same defaults as CreateConnectionDynamicInstance, but it forwards to the service's
        /// CreateConnectionInstance.
        /// </summary>
        internal static Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.None, bool useDefaultSettings = false)
        {
            return ConnectionService.CreateConnectionInstance(connectionType, useDefaultSettings);
        }

        internal static Connection CreateGroupConnection(string currentGroup)
        {
            return ConnectionService.CreateGroupConnection(currentGroup);
        }

        internal static Connection CreateVirtualGroupConnection(string currentGroup)
        {
            return ConnectionService.CreateVirtualGroupConnection(currentGroup);
        }

        /// <summary>
        /// The result type is the add-on CredentialInfo picked by the using alias at the top, not
        /// any other CredentialInfo in the imported namespaces.
        /// </summary>
        internal static CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve)
        {
            return ConnectionService.ExtractCredentials(connection, applyCredentials, resolve);
        }

        internal static string ExtractDomain(Connection connection, bool applyCredentials)
        {
            return ConnectionService.ExtractDomain(connection, applyCredentials);
        }

        internal static string ExtractPassword(Connection connection, bool applyCredentials)
        {
            return ConnectionService.ExtractPassword(connection, applyCredentials);
        }

        internal static string ExtractUserName(Connection connection, bool applyCredentials)
        {
            return ConnectionService.ExtractUserName(connection, applyCredentials);
        }

        /// <summary>
        /// engine defaults to null, and that null is what reaches the service when the argument is
        /// omitted.
        /// </summary>
        internal static string FormatCopyName(string connectionName, ConnectionType connectionType, string destinationGroup, ConnectionEngine engine = null)
        {
            return ConnectionService.FormatCopyName(connectionName, connectionType, destinationGroup, engine);
        }


        /// <summary>
        /// cancel is an out parameter, so the service must assign it before this returns; check it
        /// before acting on the returned comment.
        /// </summary>
        internal static OpenSessionComment GetMessageOpenSessionFormBrowserExtension(Connection connection, out bool cancel)
        {
            return ConnectionService.GetMessageOpenSessionFormBrowserExtension(connection, out cancel);
        }
        
        internal static bool LoadConnections(BaseConnectionDataSource dataSource)
        {
            return ConnectionService.LoadConnections(dataSource);
        }

        internal static void LoadDataSourceSettingsFromOffline(ConnectionEngine engine)
        {
            ConnectionService.LoadDataSourceSettingsFromOffline(engine);
        }

        internal static void LogConnectionCacheInfo(BaseConnectionDataSource dataSource)
        {
            ConnectionService.LogConnectionCacheInfo(dataSource);
        }

        internal static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode)
        {
            return ConnectionService.OpenConnection(connection, mode);
        }

        /// <summary>
        /// The defaults copy = true, applyOverrideCredentials = true, isOverrideCredentials = false
        /// and CredentialResolveMode.Default are set here. For example, Prepare(c, true, false,
        /// false) reaches the service as (c, true, false, false, true, true, false, Default).
        /// </summary>
        internal static Connection Prepare(Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Default)
        {
            return ConnectionService.Prepare(connection, applyCredentials, applyAlternate, applyVPN, copy, applyOverrideCredentials, isOverrideCredentials, credentialResolveMode);
        }

        internal static bool RefreshConnections(ConnectionEngine engine = null)
        {
            return ConnectionService.RefreshConnections(engine);
        }

        internal static void RefreshDataSourceSettings()
        {
            ConnectionService.RefreshDataSourceSettings();
        }

        /// <summary>
        /// The caller's own list object is handed over, so any changes the service makes to result
        /// are visible to the caller afterwards. dispose defaults to false.
        /// </summary>
        internal static bool RemoveConnectionsInGroup(Connection connectionGroup, List<Connection> result, bool dispose = false)
        {
            return ConnectionService.RemoveConnectionsInGroup(connectionGroup, result, dispose);
        }

        internal static void RestoreConnections(Connection[] newConnections, ConnectionEngine engine = null)
        {
            ConnectionService.RestoreConnections(newConnections, engine);
        }

        /// <summary>
        /// refreshTreeWhenOffline is forwarded in its own position, and a fixed false is appended
        /// as the service's last argument. original defaults to null and destination to
        /// ConnectionDataSourceDestination.None.
        /// </summary>
        internal static void SaveConnection(BaseConnectionDataSource connectionDataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.None, bool refreshTreeWhenOffline = true)
        {
            ConnectionService.SaveConnection(connectionDataSource, connection, original, destination, refreshTreeWhenOffline, false);
        }

        /// <summary>
        /// The signature matches Comparison&lt;Connection&gt;, so it can be passed as a method
        /// group, e.g. list.Sort(ConnectionManager.SortConnection).
        /// </summary>
        internal static int SortConnection(Connection x, Connection y)
        {
            return ConnectionService.SortConnection(x, y);
        }
    }
}
