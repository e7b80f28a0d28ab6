namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The type of a synchronizer entry.
    /// </summary>
    public enum SyncConnectionType
    {
        EC2 = 0
    }
}
