/*
 * Turns on the database state sub data source for MySQL by returning true for both IsSupported and
 * IsSupportedMarkAsClosedRunnings.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    public class MySQLStateSubDataSource : DatabaseStateSubDataSource
    {
        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSupportedMarkAsClosedRunnings
        {
            get
            {
                return true;
            }
        }
    }
}
