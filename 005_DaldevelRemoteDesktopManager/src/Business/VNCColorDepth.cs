namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The vnccolor depth values: _24bits, _8bits, Color_256, Color_64, ....
    /// </summary>
    public enum VNCColorDepth
    {
        _24bits,
        _8bits,
        Color_256,
        Color_64,
        Color_8,
        NoColor,
        True_16M
    }
}
