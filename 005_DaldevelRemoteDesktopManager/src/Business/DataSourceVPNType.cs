namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The data source vpntype values: None.
    /// </summary>
    public enum DataSourceVPNType
    {
        None
    }
}
