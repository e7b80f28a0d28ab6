namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The citrix color depth values: _16, _16BIT, _24BIT, _256, ....
    /// </summary>
    public enum CitrixColorDepth
    {
        _16,
        _16BIT,
        _24BIT,
        _256,
        Bpp16,
        Bpp24,
        Bpp8
    }
}
