using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Microsoft.Win32;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Facade over OpenedConnectionManager, which tracks the sessions now open.
    /// </summary>
    public class OpenedConnectionService : IOpenedConnectionService
    {
        /// <summary>
        /// Determine if a new connection will be open or not.
        /// </summary>
        public bool IsCurrent => OpenedConnectionManager.IsCurrent;

        /// <summary>
        /// Stays set until ClearLastOpenConnection is called.
        /// </summary>
        public Connection LastOpenConnection => OpenedConnectionManager.LastOpenConnection;

        public OpenedConnection[] OpenedConnections => OpenedConnectionManager.OpenedConnections;

        public string ServiceName => "OpenedConnectionService";


        /// <summary>
        /// Determine if multiple connection might be added.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool AllowMultipleConnection(Connection connection)
        {
            return OpenedConnectionManager.AllowMultipleConnection(connection);
        }

        /// <summary>
        /// Clear the last open connection
        /// </summary>
        public void ClearLastOpenConnection()
        {
           OpenedConnectionManager.ClearLastOpenConnection();
        }

        /// <summary>
        /// Sessions are identified by connection Guid.
        /// </summary>
        public void Close(Guid connectionId)
        {
            OpenedConnectionManager.Close(connectionId);
        }

        /// <summary>
        /// Looks up the watcher of an open session by Guid.
        /// </summary>
        public ConnectionWatcher Find(Guid id)
       {
            return OpenedConnectionManager.Find(id);
        }

        public bool IsOpened(Connection connection)
        {
            return OpenedConnectionManager.IsOpened(connection);
        }

        /// <summary>
        /// Update the list of connection opened
        /// </summary>
        public void UpdateOpenedConnections()
        {
            // Refreshes the list so that OpenedConnections and IsOpened report the current state.
            OpenedConnectionManager.UpdateOpenedConnections();
        }

    }
}
