using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// One step of the data migration (see MigrationConnectionManager). This base step is the
    /// first data version and changes nothing; each later step overrides Migrate(Connection).
    /// </summary>
    public class MigrateConnectionAction
    {
        /// <summary>
        /// Returns true when the entry was changed.
        /// </summary>
        public virtual bool Migrate(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Migrates each entry and saves the changed ones to their data source. Returns true when
        /// any entry changed.
        /// </summary>
        public bool Migrate(Connection[] connections)
        {
            var hasChanged = false;

            foreach (var connection in connections)
            {
                if (Migrate(connection))
                {
                    ConnectionManager.SaveConnection(DataSourceManager.FindDataSource(connection.DataSourceID), connection);
                    hasChanged = true;
                }
            }

            return hasChanged;
        }
    }
}
