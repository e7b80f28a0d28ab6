/*
 * Serves the array of available data source types, read from the static DataSourceTypeManager, and
 * keeps no state.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DataSourceTypeService : IDataSourceTypeService
    {
        public string ServiceName
        {
            get
            {
                return "DataSourceTypeService";
            }
        }

        /// <summary>
        /// Returns the manager's array exactly as the manager provides it, with each entry typed as
        /// a BaseConnectionDataSource.
        /// </summary>
        public BaseConnectionDataSource[] DataSourceTypes
        {
            get
            {
                return DataSourceTypeManager.DataSourceTypes;
            }
        }
    }
}
