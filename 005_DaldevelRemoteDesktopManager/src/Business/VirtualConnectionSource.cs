using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A connection source with no view behind it: one entry, taken as selected, so the command
    /// states can be worked out for an entry that is not shown anywhere.
    /// </summary>
    public class VirtualConnectionSource : IConnectionSource
    {
        private Connection connection;

        public VirtualConnectionSource(Connection connection)
        {
            this.connection = connection;
        }

        public Connection CurrentConnection => connection;

        public Connection[] CurrentConnections => connection == null ? new Connection[0] : new[] { connection };

        public Connection[] CurrentConnectionsWithGroups => CurrentConnections;

        public Connection CurrentConnectionWithGroup => connection;

        public Connection CurrentFocusedConnection => connection;

        public string CurrentGroup => connection?.Group;

        public Connection CurrentGroupConnection => string.IsNullOrEmpty(CurrentGroup) ? null : EngineCurrencyManager.DataSourceEngine?.FindConnectionGroup(CurrentGroup);

        public bool IsConnectionRootSelected => false;

        public bool IsGroupSelected => connection != null && connection.ConnectionType == ConnectionType.Group;

        /// <summary>
        /// Nothing is shown, so there is nothing to refresh.
        /// </summary>
        public void RefreshView(bool checkOnline)
        {
        }

        public void SelectConnection(Connection connection)
        {
            this.connection = connection;
        }

        public void SelectConnections(Connection[] connections, bool includeGroups = false)
        {
            connection = connections?.FirstOrDefault(c => includeGroups || c.ConnectionType != ConnectionType.Group);
        }
    }
}
