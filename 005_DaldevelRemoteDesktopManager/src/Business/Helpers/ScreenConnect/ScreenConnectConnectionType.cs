namespace Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect
{
    /// <summary>
    /// The kind of a ScreenConnect session.
    /// </summary>
    public enum ScreenConnectConnectionType
    {
        Support,
        Meet,
        Access
    }
}
