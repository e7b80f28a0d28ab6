namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLServer
{
    /// <summary>
    /// Takes all to-do behaviour from the database-backed base class unchanged.
    /// </summary>
    public class SQLServerTodoSubDataSource : DatabaseTodoSubDataSource
    {
    }
}
