namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What is done to wake the host before an entry opens (ConnectionEvents.BeforeConnectionPowerOnMode).
    /// </summary>
    public enum BeforeConnectionPowerOnMode
    {
        None,
        WakeOnLanThenPortKnock
    }
}
