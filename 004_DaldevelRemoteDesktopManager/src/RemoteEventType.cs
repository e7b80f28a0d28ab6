namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The remote event type.
    /// </summary>
    public enum RemoteEventType
    {
        Default
    }
}
