namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The VNC client.
    /// </summary>
    public enum VNCType
    {
        Default,
        JavaApplet,
        RealVNC,
        RealVNCPlus,
        TightVNC,
        TightVNCStart,
        UltraVnc,
        VNCConnect,

        // Other names for the same values.
        UltraVNC = UltraVnc
    }
}
