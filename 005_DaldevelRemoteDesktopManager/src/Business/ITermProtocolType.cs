namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The iterm protocol type values: SSH1.
    /// </summary>
    public enum ITermProtocolType
    {
        SSH1
    }
}
