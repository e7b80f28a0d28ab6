namespace Daldevel.RemoteDesktopManager.Business.DataSources.RDMO
{
    /// <summary>
    /// Takes all to-do behaviour from the base class unchanged.
    /// </summary>
    public class RDMOTodoSubDataSource : TodoSubDataSource
    {
    }
}
