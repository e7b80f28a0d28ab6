/*
 * SQL Server handbook sub data source that inherits all behavior from
 * DatabaseHandbookSubDataSource.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    public class SQLServerHandbookSubDataSource : DatabaseHandbookSubDataSource
    {
    }
}
