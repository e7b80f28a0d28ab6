using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Resolves the host of an entry that does not hold its own: one taken from another entry
    /// (Session), from the nearest folder that has one (Inherited), or none (CurrentSession).
    /// </summary>
    public static class HostTypeManager
    {
        /// <summary>
        /// Entry types may take their host from another entry.
        /// </summary>
        public static bool IsRepositorySupported => true;

        public static string GetHost(Connection connection, bool resolve = false)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            switch (connection.HostSourceMode)
            {
                case HostSourceMode.Direct:
                    return connection.Host ?? string.Empty;

                case HostSourceMode.Session:
                    var hostConnection = FindHostConnection(connection);
                    return hostConnection == null ? string.Empty : ConnectionTypeManager.GetHost(hostConnection, resolve);

                case HostSourceMode.Inherited:
                    var groups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
                    // The nearest folder comes last.
                    for (var index = groups.Length - 1; index >= 0; index--)
                    {
                        var host = GroupConnectionTypeManager.GetHost(groups[index]);
                        if (!string.IsNullOrEmpty(host))
                        {
                            return host;
                        }
                    }

                    return string.Empty;

                default:
                    return string.Empty;
            }
        }

        public static bool HasHost(Connection connection)
        {
            return !string.IsNullOrEmpty(ConnectionTypeManager.GetHost(connection));
        }

        /// <summary>
        /// Puts the resolved host into the entry before it is opened, for an entry whose host
        /// comes from elsewhere.
        /// </summary>
        public static void PrepareHost(Connection connection)
        {
            if (connection == null || connection.HostSourceMode == HostSourceMode.Direct || connection.HostSourceMode == HostSourceMode.CurrentSession)
            {
                return;
            }

            connection.Host = GetHost(connection, true);
        }

        private static Connection FindHostConnection(Connection connection)
        {
            if (!Guid.TryParse(connection.HostConnectionID, out var id))
            {
                return null;
            }

            return EngineCurrencyManager.CurrentUIEngine?.FindConnection(id) ?? EngineCurrencyManager.DataSourceEngine?.FindConnection(id);
        }
    }
}
