/*
 * Lets callers reach a data source's SecuritySubDataSource through one read-only property, without
 * knowing the concrete data source type.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public interface IDatabaseConnectionDataSource
    {
        SecuritySubDataSource Security { get; }

    }
}
