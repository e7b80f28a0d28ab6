namespace Daldevel.RemoteDesktopManager.Business.ProxyServer
{
    /// <summary>
    /// A client of a remote management proxy through which commands reach a computer. Commands
    /// here run locally or through the data source, so none is created.
    /// </summary>
    public class RemoteManagementClient
    {
    }
}
