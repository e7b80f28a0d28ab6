namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The compression utils mode values: Compatibility, Compress, Default, Ionic.
    /// </summary>
    public enum CompressionUtilsMode
    {
        Compatibility,
        Compress,
        Default,
        Ionic
    }
}
