using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.RDMOProxy.Models;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    /// <summary>
    /// Takes all to-do behaviour from the database-backed base class unchanged.
    /// </summary>
    public class MySQLTodoSubDataSource : DatabaseTodoSubDataSource
    {
    }
}
