/*
 * Service contract over a private store of Connection entries: it exposes the connections with and
 * without sub-connections, the data source and engine, and ready and read-only flags. It also has
 * calls to refresh, to load and save content as strings, to check support, and to look up or
 * select entries by name or id.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.DataSources;
    using Daldevel.RemoteDesktopManager.Managers;

    public interface IPrivateConnectionService : IService
    {
        bool IsCurrent { get; }

        Connection[] Connections { get; }

        Connection[] ConnectionWithSubConnections { get; }

        ConnectionEngine Engine { get; }

        bool IsReadOnly { get; }

        bool IsReady { get; }

        BaseConnectionDataSource PrivateDataSource { get; }

        Connection[] ConnectionsNoMultiGroup();

        /// <summary>
        /// connectionType defaults to ConnectionType.Group, so a call with only a name passes that
        /// type.
        /// </summary>
        PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = ConnectionType.Group);

        string GetPrivateConnectionCacheID();

        BaseConnectionDataSource GetPrivateDataSource(BaseConnectionDataSource dataSource);

        bool IsPrivateConnection(Connection connection);

        /// <summary>
        /// Both IsSupported and Refresh default their data source argument to null.
        /// </summary>
        bool IsSupported(BaseConnectionDataSource dataSource = null);

        /// <summary>
        /// When omitted, nullIfNotChanged defaults to false.
        /// </summary>
        string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false);

        void Refresh(BaseConnectionDataSource dataSource = null);

        void SaveConnectionContent(string content);

        /// <summary>
        /// Takes a list of connection id strings and returns one string.
        /// </summary>
        string SelectConnectionFromList(System.Collections.Generic.List<string> connectionIDs);
    }
}
