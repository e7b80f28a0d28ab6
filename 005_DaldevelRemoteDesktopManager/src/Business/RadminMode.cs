namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The radmin mode values: Connect.
    /// </summary>
    public enum RadminMode
    {
        Connect
    }
}
