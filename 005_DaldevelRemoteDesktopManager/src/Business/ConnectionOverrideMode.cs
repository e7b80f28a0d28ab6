namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The connection override mode values: Local, User.
    /// </summary>
    public enum ConnectionOverrideMode
    {
        Local,
        User
    }
}
