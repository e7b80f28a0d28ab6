/*
 * Tracks which data sources have authenticated in this process, keyed by each source's ID string,
 * so a source is asked to authenticate only once. Later calls just set its logged flag.
 * Authenticate checks IsAuthenticated before calling the source and records the ID on success.
 * Logoff removes every entry matching the ID.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceAuthenticationManager
    {
        static readonly List<string> authenticatedDataSource = new List<string>();

        public static bool Authenticate(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            // Sources without authentication support count as a success, but they are neither
            // recorded nor marked logged.
            if (!dataSource.IsAuthenticateSupported)
            {
                return true;
            }

            if (IsAuthenticated(dataSource))
            {
                dataSource.IsLogged = true;
                return true;
            }

            if (!dataSource.Authenticate())
            {
                return false;
            }

            // The ID is recorded only after the source's own Authenticate succeeds, so a failed
            // attempt is retried on the next call.
            authenticatedDataSource.Add(dataSource.ID.ToString());
            dataSource.IsLogged = true;

            return true;
        }

        public static bool IsAuthenticated(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            return authenticatedDataSource.Any(id => id == dataSource.ID.ToString());
        }

        public static void Logoff(BaseConnectionDataSource dataSource)
        {
            authenticatedDataSource.RemoveAll(s => s == dataSource.ID.ToString());
        }
    }
}
