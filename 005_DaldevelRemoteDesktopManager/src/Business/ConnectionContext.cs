namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Who a remote command is run for: the user name of the host it is run on.
    /// </summary>
    public class ConnectionContext
    {
        public string HostUsername { get; set; }
    }
}
