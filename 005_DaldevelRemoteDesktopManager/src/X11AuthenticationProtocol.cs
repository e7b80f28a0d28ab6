namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The x11 authentication protocol values: Default, MagicKey, MitMagicCookie1, Xdm.
    /// </summary>
    public enum X11AuthenticationProtocol
    {
        Default,
        MitMagicCookie1,
        Xdm,
        MagicKey = MitMagicCookie1
    }
}
