/*
 * Contract for a Wayk data source: Connect takes the source object, while listing, saving,
 * deleting, validating and disconnecting identify it only by its Guid.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IWaykDataSourceService : IService
    {
        bool Connect(WaykConnectionDataSource dataSource);
        bool DeleteConnection(Guid dataSourceID, Guid connectionId);
        void Disconnect(Guid dataSourceID);
        Connection[] GetConnections(Guid dataSourceID);
        bool SaveConnection(Guid dataSourceID, Connection toSave);
        bool ValidateConnection(Guid dataSourceID, Connection connection, out string message);
    }
}
