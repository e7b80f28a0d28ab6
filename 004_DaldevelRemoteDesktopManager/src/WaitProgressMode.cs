namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How waiting is shown.
    /// </summary>
    public enum WaitProgressMode
    {
        Classic
    }
}
