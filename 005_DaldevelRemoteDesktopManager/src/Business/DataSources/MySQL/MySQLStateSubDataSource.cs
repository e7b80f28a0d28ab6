using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.RDMOProxy.Models;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    /// <summary>
    /// MySQL turns on session state tracking and marking stale running sessions as closed.
    /// </summary>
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
