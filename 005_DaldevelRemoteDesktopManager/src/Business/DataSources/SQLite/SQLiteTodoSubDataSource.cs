namespace Daldevel.RemoteDesktopManager.Business.DataSources.SQLite
{
    /// <summary>
    /// Takes all to-do behaviour from the database-backed base class unchanged.
    /// </summary>
    public class SQLiteTodoSubDataSource : DatabaseTodoSubDataSource
    {
    }
}
