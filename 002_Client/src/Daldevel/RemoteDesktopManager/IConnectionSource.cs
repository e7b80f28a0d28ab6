using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A view the actions take their entries from: the main window, a connection tree, a dashboard.
    /// </summary>
    public interface IConnectionSource
    {
        Connection CurrentConnection { get; }
        Connection[] CurrentConnections { get; }
        Connection[] CurrentConnectionsWithGroups { get; }
        Connection CurrentConnectionWithGroup { get; }
        Connection CurrentFocusedConnection { get; }
        string CurrentGroup { get; }
        Connection CurrentGroupConnection { get; }
        bool IsConnectionRootSelected { get; }
        bool IsGroupSelected { get; }
        void RefreshView(bool checkOnline);
        void SelectConnection(Connection connection);
        void SelectConnections(Connection[] connections, bool includeGroups = false);
    }
}
