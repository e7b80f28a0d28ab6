using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    /// <summary>
    /// Takes all to-do behaviour from the database-backed base class unchanged.
    /// </summary>
    public class MySQLTodoSubDataSource : DatabaseTodoSubDataSource
    {
    }
}
