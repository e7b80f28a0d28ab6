namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How much an RDP session compresses its data.
    /// </summary>
    public enum CompressionLevel
    {
        Default,
        Low,
        Medium,
        High
    }
}
