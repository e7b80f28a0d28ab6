/*
 * Runs SQL Server-specific database upgrade steps, chosen by each upgrade action's token. It acts
 * on one token only, repairing read-only user grants through the SQL Server security sub-source.
 */
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class SQLServerDatabaseUpdater : DatabaseUpdater
    {
        public SQLServerDatabaseUpdater(IDatabaseUpdater updater) : base(updater)
        {
        }

        public override void ExecuteToken(DatabaseUpgradeAction action)
        {
            if (action == null)
                return;

            if (string.IsNullOrEmpty(action.Token))
                return;

            // Any other kind of wrapped updater, or a missing or empty token, makes this a no-op.
            var sql = Updater as SQLServerConnectionDataSource;

            if (sql == null) 
                return;
            
            if (action.Token == "RDMW-7128")
            {
                SQLServerSecuritySubDataSource security = sql.Security as SQLServerSecuritySubDataSource;

                if (security != null)
                    security.FixReadOnlyUserDBGrants();
            }

        }
    }
}
