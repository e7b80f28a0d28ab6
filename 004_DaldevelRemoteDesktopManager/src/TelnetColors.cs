namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The terminal palette colours.
    /// </summary>
    public enum TelnetColors
    {
        Black,
        LightGrey
    }
}
