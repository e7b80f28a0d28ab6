/*
 * Service contract that tracks open connections: it tells whether a Connection is open, finds a
 * ConnectionWatcher by Guid, closes by Guid, keeps and clears the last opened connection, and
 * lists OpenedConnection items.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

    public interface IOpenedConnectionService : IService
    {
        bool IsCurrent { get; }

        Connection LastOpenConnection { get; }

        bool AllowMultipleConnection(Connection connection);

        void ClearLastOpenConnection();

        /// <summary>
        /// Close and Find take a Guid rather than a Connection, so callers refer to open sessions
        /// by id.
        /// </summary>
        void Close(Guid connectionId);

        ConnectionWatcher Find(Guid id);

        bool IsOpened(Connection connection);

        void UpdateOpenedConnections();

        OpenedConnection[] OpenedConnections { get; }
    }
}
