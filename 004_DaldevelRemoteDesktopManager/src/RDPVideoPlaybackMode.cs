namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How video plays in an RDP session.
    /// </summary>
    public enum RDPVideoPlaybackMode
    {
        BestEffort,
        Disabled,
        Local
    }
}
