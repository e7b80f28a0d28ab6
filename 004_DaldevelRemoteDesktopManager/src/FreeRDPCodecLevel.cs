namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The FreeRDP codec level.
    /// </summary>
    public enum FreeRDPCodecLevel
    {
        Default,
        All,
        Lossless,
        Medium,
        NotDefined,
        Off
    }
}
