/*
 * Exposes the available data source types as an array of BaseConnectionDataSource instances.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDataSourceTypeService : IService
    {
        BaseConnectionDataSource[] DataSourceTypes { get; }
    }
}
