/*
 * Presents the private connection store through a service interface. Every property and method
 * reads from or calls the static PrivateConnectionManager and keeps nothing itself. The
 * expression-bodied properties are evaluated on each access, not captured once. Connections,
 * IsReady or IsReadOnly read after Refresh or SaveConnectionContent therefore reflect whatever the
 * manager holds at that point.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class PrivateConnectionService : IPrivateConnectionService
    {
        /// <summary>
        /// Evaluated on every access. It hands back whatever array
        /// PrivateConnectionManager.Connections yields at that moment.
        /// </summary>
        public Connection[] Connections => PrivateConnectionManager.Connections;

        public Connection[] ConnectionWithSubConnections => PrivateConnectionManager.ConnectionWithSubConnections;

        public BaseConnectionDataSource PrivateDataSource => PrivateConnectionManager.PrivateDataSource;

        public ConnectionEngine Engine => PrivateConnectionManager.Engine;

        public bool IsCurrent => PrivateConnectionManager.IsCurrent;

        public bool IsReadOnly => PrivateConnectionManager.IsReadOnly;

        public bool IsReady => PrivateConnectionManager.IsReady;

        /// <summary>
        /// Returns "PersonalConnectionService", which differs from the class name. Code that looks
        /// services up by this string must use that exact text.
        /// </summary>
        public string ServiceName
        {
            get
            {
                return "PersonalConnectionService";
            }
        }

        public Connection[] ConnectionsNoMultiGroup()
        {
            return PrivateConnectionManager.ConnectionsNoMultiGroup();
        }

        /// <summary>
        /// connectionType defaults to ConnectionType.None and is forwarded as given.
        /// </summary>
        public PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = ConnectionType.None)
        {
            return PrivateConnectionManager.FindConnectionIDByName(name, connectionType);
        }

        public string GetPrivateConnectionCacheID()
        {
            return PrivateConnectionManager.GetPrivateConnectionCacheID();
        }

        public BaseConnectionDataSource GetPrivateDataSource(BaseConnectionDataSource dataSource)
        {
            return PrivateConnectionManager.GetPrivateDataSource(dataSource);
        }

        public bool IsPrivateConnection(Connection connection)
        {
            return PrivateConnectionManager.IsPrivateConnection(connection);
        }

        /// <summary>
        /// dataSource defaults to null and is passed through unchanged. Refresh below follows the
        /// same pattern, and the manager decides what a null source means.
        /// </summary>
        public bool IsSupported(BaseConnectionDataSource dataSource = null)
        {
            return PrivateConnectionManager.IsSupported(dataSource);
        }

        /// <summary>
        /// nullIfNotChanged defaults to false and is forwarded as is, along with the cacheID.
        /// GetPrivateConnectionCacheID supplies such an ID.
        /// </summary>
        public string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false)
        {
            return PrivateConnectionManager.LoadConnectionContent(cacheID, nullIfNotChanged);
        }

        public void Refresh(BaseConnectionDataSource dataSource = null)
        {
            PrivateConnectionManager.Refresh(dataSource);
        }

        public void SaveConnectionContent(string content)
        {
            PrivateConnectionManager.SaveConnectionContent(content);
        }

        public string SelectConnectionFromList(List<string> connectionIDs)
        {
            return PrivateConnectionManager.SelectConnectionFromList(connectionIDs);
        }
    }
}
